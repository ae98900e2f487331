/*
 * NPC state that turns the NPC to face the main camera over half a second, blending from the
 * rotation captured in Initiate, then marks the NPC as not idle.
 */
using UnityEngine;

namespace JalleNor.PixCraft.NPCs.States
{
    public class NPCStateTurnTowardsCamera : INPCState
    {
        private float TimeToTurn
        {
            get
            {
                return 0.5f;
            }
        }
        private float _currentTurnTime = 0;

        public float CurrentTurnTime
        {
            get { return _currentTurnTime; }
            set { _currentTurnTime = value; }
        }

        private Quaternion _npcOriginalRotation = Quaternion.identity;

        public Quaternion NPCOriginalRotation
        {
            get { return _npcOriginalRotation; }
            set { _npcOriginalRotation = value; }
        }

        private bool _isComplete = false;

        public bool IsComplete
        {
            get { return _isComplete; }
            set { _isComplete = value; }
        }

        public void Initiate(NPC npc)
        {
            this.NPCOriginalRotation = npc.gameObject.transform.rotation;
            CurrentTurnTime = 0;
            IsComplete = false;
        }

        public INPCState Update(NPC npc)
        {
            CurrentTurnTime += Time.deltaTime;

            // Recomputed every frame from Camera.main, so the target follows a moving camera. The
            // direction includes height, which matters only on axes the avatar leaves unlocked;
            // the Avatar defaults lock X and Z.
            Vector3 directionTowardsCamera = (Camera.main.transform.position - npc.gameObject.transform.position).normalized;
            Quaternion desiredRotation = Quaternion.LookRotation(directionTowardsCamera, Vector3.up);


            // Blending from the fixed start rotation makes t = elapsed / 0.5 grow linearly, so at
            // 0.25 s the NPC is about halfway round.
            Quaternion newRotation = Quaternion.Slerp(NPCOriginalRotation, desiredRotation, CurrentTurnTime / TimeToTurn);
            if (npc.Avatar.LockRotationXAxis)
            {
                newRotation.eulerAngles = new Vector3(0, newRotation.eulerAngles.y, newRotation.eulerAngles.z);
            }
            if (npc.Avatar.LockRotationYAxis)
            {
                newRotation.eulerAngles = new Vector3(newRotation.eulerAngles.x, 0, newRotation.eulerAngles.z);
            }
            if (npc.Avatar.LockRotationZAxis)
            {
                newRotation.eulerAngles = new Vector3(newRotation.eulerAngles.x, newRotation.eulerAngles.y, 0);
            }

            npc.gameObject.transform.rotation = newRotation;

            // Completion and SetIsIdle(false) happen together once the full 0.5 seconds have
            // passed.
            if (CurrentTurnTime >= TimeToTurn)
            {
                IsComplete = true;
                npc.SetIsIdle(false);
            }

            return null;
        }
    }
}

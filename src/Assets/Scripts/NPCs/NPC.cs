using JalleNor.PixCraft.Advertising;
using JalleNor.PixCraft.NPCs.States;
using JalleNor.PixCraft.NPCs.States.Librarian;
using JalleNor.PixCraft.NPCs.States.PixBot;
using JalleNor.PixCraft.NPCs.States.ShopKeeper;
using JalleNor.PixCraft.NPCs.States.VillageMayor;
using UnityEngine;

namespace JalleNor.PixCraft.NPCs
{
    /// <summary>
    /// A person or bot of the world. Each frame it runs its current state: a state's non-null return
    /// is the next state, and a completed state falls back to the class's idle state. Targeted by the
    /// player it turns towards the camera, activated it runs its class's OnActivate state, and once
    /// no longer targeted (and done talking) it turns back.
    /// </summary>
    public class NPC : MonoBehaviour
    {
        private Avatar _avatar;
        private NPCClass _npcClass;
        private INPCData _data;
        private GameObject _mesh;
        private INPCState _currentState;
        private bool _isActivated;
        private bool _isTargeted;
        /// <summary>
        /// Stays identity until the first targeting, so an NPC activated without ever being
        /// targeted turns back to identity.
        /// </summary>
        private Quaternion _rotationBeforeTargeted = Quaternion.identity;

        public Avatar Avatar { get { return _avatar; } private set { _avatar = value; } }

        public NPCClass NPCClass { get { return _npcClass; } private set { _npcClass = value; } }

        /// <summary>
        /// The class's own data (PixBotData for the PixBot), null for classes without any.
        /// </summary>
        public INPCData Data { get { return _data; } set { _data = value; } }

        /// <summary>
        /// The child game object made from the avatar's model.
        /// </summary>
        public GameObject Mesh { get { return _mesh; } private set { _mesh = value; } }

        public INPCState CurrentState { get { return _currentState; } private set { _currentState = value; } }

        /// <summary>
        /// True while the class's OnActivate state runs.
        /// </summary>
        public bool IsActivated { get { return _isActivated; } private set { _isActivated = value; } }

        public bool IsTargeted { get { return _isTargeted; } private set { _isTargeted = value; } }

        private Quaternion RotationBeforeTargeted { get { return _rotationBeforeTargeted; } set { _rotationBeforeTargeted = value; } }

        private bool IsIdle
        {
            // Includes the turn-back state, so an NPC targeted again while turning back is turned
            // towards the camera again.
            get { return CurrentState is NPCStateIdle || CurrentState is NPCStatePixBotIdle || CurrentState is NPCStateTurnBackFromCamera; }
        }

        public void SetAvatar(Avatar avatar)
        {
            Avatar = avatar;
            if (Mesh != null)
            {
                Destroy(Mesh);
            }

            // Destroy takes effect at the end of the frame, so the old mesh and the new one both
            // exist until then.
            Mesh = Instantiate(avatar.Model, transform.position, transform.rotation);
            Mesh.name = "Mesh";
            Mesh.transform.SetParent(transform);
        }

        public void SetNPCClass(NPCClass npcClass)
        {
            NPCClass = npcClass;
        }

        /// <summary>
        /// Called once the avatar, class and data are set; subclasses wire up their parts.
        /// </summary>
        public virtual void Setup()
        {
        }

        public virtual void OnActivate()
        {
            IsActivated = true;
            SetState(CreateOnActivateState());
            // NPCClass must be set before activation, since CreateOnActivateState dereferences it.
            AnalyticsController.Current.NPCActivated(NPCClass.NPCClassType);
        }

        /// <summary>
        /// Called by the turn states: false once facing the player, true once turned back.
        /// </summary>
        public virtual void SetIsIdle(bool isIdle)
        {
        }

        public void OnTargetAcquired()
        {
            IsTargeted = true;
            // Keep the saved rotation while activated or mid turn-back; the current rotation then
            // is not the one to return to.
            if (!IsActivated && !(CurrentState is NPCStateTurnBackFromCamera))
            {
                RotationBeforeTargeted = transform.rotation;
            }
        }

        /// <summary>
        /// Each frame the player targets it, an idle NPC (again) turns towards the camera.
        /// </summary>
        public void OnTargetFrame()
        {
            if (IsIdle)
            {
                SetState(new NPCStateTurnTowardsCamera());
            }
        }

        public void OnTargetLost()
        {
            IsTargeted = false;
            // An activated NPC is left alone here; Update turns it back once its activate state
            // completes.
            if (IsIdle || CurrentState is NPCStateTurnTowardsCamera)
            {
                TurnBackFromCamera();
            }
        }

        /// <summary>
        /// Initiates the state and makes it the current one.
        /// </summary>
        public void SetState(INPCState state)
        {
            // Initiate runs while CurrentState is still the previous state.
            state.Initiate(this);
            CurrentState = state;
        }

        public void Start()
        {
            // Update does nothing until this first state is set.
            SetState(CreateIdleState());
            OnNPCStart();
        }

        public void Update()
        {
            if (CurrentState == null)
            {
                return;
            }

            // A returned state was initiated by the state that returned it.
            INPCState next = CurrentState.Update(this);
            if (next != null)
            {
                CurrentState = next;
            }
            else if (CurrentState.IsComplete)
            {
                // Any completed state clears IsActivated, not only the OnActivate one.
                bool wasActivated = IsActivated;
                IsActivated = false;
                if (wasActivated && !IsTargeted)
                {
                    TurnBackFromCamera();
                }
                else
                {
                    // Still targeted, so it goes idle and the next OnTargetFrame turns it to the
                    // camera again.
                    SetState(CreateIdleState());
                }
            }
        }

        protected virtual void OnNPCStart()
        {
        }

        private void TurnBackFromCamera()
        {
            var turnBack = new NPCStateTurnBackFromCamera();
            SetState(turnBack);
            // Set after SetState, so the state's Initiate cannot read it yet.
            turnBack.NPCOriginalRotation = RotationBeforeTargeted;
        }

        private INPCState CreateIdleState()
        {
            // Without a class the generic idle state is used.
            if (NPCClass != null && NPCClass.NPCClassType == NPCClassTypes.PixBot)
            {
                return new NPCStatePixBotIdle();
            }

            return new NPCStateIdle();
        }

        private INPCState CreateOnActivateState()
        {
            // The Librarian and any class not listed here get the Librarian state.
            switch (NPCClass.NPCClassType)
            {
                case NPCClassTypes.Shopkeeper: return new NPCStateShopKeeperOnActivate();
                case NPCClassTypes.VillageMayor: return new NPCStateVillageMayorOnActivate();
                case NPCClassTypes.PixBot: return new NPCStatePixBotOnActivate();
                default: return new NPCStateLibrarianOnActivate();
            }
        }
    }
}

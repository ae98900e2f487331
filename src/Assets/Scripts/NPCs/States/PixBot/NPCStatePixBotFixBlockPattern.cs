/*
 * PixBot state that repairs one block of its village pattern. For half a second the bot turns
 * toward the block, then drifts closer until within BlockFixDistance. It then counts BlockFixTime
 * seconds and asks the pattern to fix the block, stops the laser and marks the state complete.
 * Every frame it also aims the laser and places the world's highlighter cube at the block. All
 * settings and the village come from the PixBotData on the NPC.
 */
using JalleNor.PixCraft.World;
using UnityEngine;

namespace JalleNor.PixCraft.NPCs.States.PixBot
{
    public class NPCStatePixBotFixBlockPattern : INPCState
    {
        private bool _isComplete = false;
        private Vector3 _positionToFix = new Vector3();
        private float _currentTurnTime = 0;
        private float _currentBlockFixTime = 0;
        private Quaternion _npcOriginalRotation = Quaternion.identity;

        /// <summary>
        /// positionToFix is a position within the pattern, not a world position; Update converts it
        /// each frame.
        /// </summary>
        public NPCStatePixBotFixBlockPattern(Vector3 positionToFix)
        {
            PositionToFix = positionToFix;
        }

        public bool IsComplete
        {
            get { return _isComplete; }
            set { _isComplete = value; }
        }

        public Vector3 PositionToFix
        {
            get { return _positionToFix; }
            set { _positionToFix = value; }
        }

        private float TimeToTurn
        {
            get
            {
                return 0.5f;
            }
        }
        public float CurrentTurnTime
        {
            get { return _currentTurnTime; }
            set { _currentTurnTime = value; }
        }

        public float CurrentBlockFixTime
        {
            get { return _currentBlockFixTime; }
            set { _currentBlockFixTime = value; }
        }

        public Quaternion NPCOriginalRotation
        {
            get { return _npcOriginalRotation; }
            set { _npcOriginalRotation = value; }
        }

        public void Initiate(NPC npc)
        {
            this.NPCOriginalRotation = npc.gameObject.transform.rotation;
            CurrentTurnTime = 0;
            this.CurrentBlockFixTime = 0;
            IsComplete = false;
        }

        public INPCState Update(NPC npc)
        {
            // Without PixBotData the state logs an error and does nothing for that frame.
            PixBotData botData = npc.Data as PixBotData;
            if (botData == null)
            {
                Debug.LogError("Failed to get PixBotData");
                return null;
            }

            //--------------------------------------------------------
            //--------------------------------------------------------
            //Get the position of the block to fix..
            Vector3 chunkPosition = PositionToFix;
            // The pattern's starting height on the chunk is added before the chunk-local position
            // is turned into a world position.
            chunkPosition.y += botData.Village.PatternStartingPointOnChunk;
            Vector3 blockToFixLocation = botData.Village.Chunk.LocalPositionToWorldPosition(chunkPosition);

            // The laser aims half a unit further on each axis than the block location, while the
            // highlighter and the distance check use the unshifted location.
            Vector3 lookLocationToUse = blockToFixLocation + new Vector3(0.5f, 0.5f, 0.5f);
            //--------------------------------------------------------
            //--------------------------------------------------------
            //Fire the laser..            
            if (npc is PixBotController)
            {
                var pixBotController = (PixBotController)npc;
                pixBotController.FireLaser(lookLocationToUse);                
            }

            //--------------------------------------------------------
            //--------------------------------------------------------
            //Place the cube highlighter..            
            World.WorldController.Current.PlacePixBotRegenerateCubeHighlighter(blockToFixLocation);

            //--------------------------------------------------------
            //--------------------------------------------------------
            //Rotate to face the block.. awh..
            if (CurrentTurnTime >= TimeToTurn)
            {
                // Full 3D distance from the bot to the block location, compared against the
                // default of 5 units.
                if ((npc.transform.position - blockToFixLocation).magnitude <= botData.BlockFixDistance)
                {
                    // The fix timer advances only while the bot is in range; leaving range pauses
                    // it without resetting it.
                    if (CurrentBlockFixTime >= botData.BlockFixTime)
                    {
                        // Uses the same chunk, starting point and pattern position that located
                        // the block above.
                        botData.Village.Pattern.FixBlockDifference(botData.Village.Chunk, botData.Village.PatternStartingPointOnChunk, PositionToFix, true);

                        if (npc is PixBotController)
                        {
                            var pixBotController = (PixBotController)npc;
                            pixBotController.StopLaser();
                            pixBotController.AudioSource.PlayOneShot(Player.PlayerScopeSoundController.Current.PlaceBlockSound);
                        }

                        World.WorldController.Current.DisablePixBotRegenerateCubeHighlighter();
                        // No successor state is returned; completion is reported only through
                        // IsComplete.
                        IsComplete = true;
                    }
                    else
                    {
                        CurrentBlockFixTime += Time.deltaTime;
                    }
                    
                }
                else
                {
                    // A lerp with t = deltaTime closes a fraction of the remaining gap each frame,
                    // about 1.7% at 60 fps, so the approach slows as the bot nears the block.
                    npc.gameObject.transform.position = Vector3.Lerp(npc.gameObject.transform.position, blockToFixLocation, Time.deltaTime);
                }                
            }
            else
            {
                CurrentTurnTime += Time.deltaTime;

                Vector3 directionTowardsBlock = (blockToFixLocation - npc.gameObject.transform.position).normalized;
                Quaternion desiredRotation = Quaternion.LookRotation(directionTowardsBlock, Vector3.up);


                // t = elapsed / 0.5 grows linearly from the rotation captured in Initiate,
                // reaching the block-facing rotation at 0.5 seconds.
                Quaternion newRotation = Quaternion.Slerp(NPCOriginalRotation, desiredRotation, CurrentTurnTime / TimeToTurn);

                npc.gameObject.transform.rotation = newRotation;
            }            

            return null;
        }        
    }
}

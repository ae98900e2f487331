/*
 * PixBot idle state. The bot first settles at a height four units above the highest point of its
 * village chunk, then circles the chunk center while turning to face outward. Once a second it
 * asks the village pattern for its first difference. When one is found, it builds and initiates a
 * NPCStatePixBotFixBlockPattern and returns it as the next state; otherwise the one-second timer
 * restarts. IsComplete is always false.
 */
using UnityEngine;

namespace JalleNor.PixCraft.NPCs.States.PixBot
{
    public class NPCStatePixBotIdle : INPCState
    {
        private Util.CountdownTimer _searchForVillageFixesCounter = new Util.CountdownTimer();
        
        public bool IsComplete
        {
            get { return false; }
        }

        public Util.CountdownTimer SearchForVillageFixesCounter
        {
            get { return _searchForVillageFixesCounter; }
            private set { _searchForVillageFixesCounter = value; }
        }

        public void Initiate(NPC npc)
        {
            SearchForVillageFixesCounter.Reset();
            // One second between searches, set after Reset.
            SearchForVillageFixesCounter.TotalTime = 1f;
        }

        public INPCState Update(NPC npc)
        {
            PixBotData botData = npc.Data as PixBotData;
            if (botData == null)
            {
                Debug.LogError("Failed to get PixBotData");
                return null;
            }

            Vector3 center = botData.Village.Chunk.CenterPosInWorldSpace;
            // Hover height is the chunk center's Y plus HighestYPos plus 4.
            center.y += botData.Village.Chunk.HighestYPos + 4;

            // Heights are compared after truncation to whole numbers, so 13.2 and 13.9 both count
            // as level 13. Each frame closes Speed × deltaTime of the gap, about 0.17 at Speed 10
            // and 60 fps. While adjusting height the bot neither circles nor searches.
            if ((int)npc.transform.position.y != (int)center.y)
            {
                Vector3 newPosition = npc.transform.position;
                newPosition.y = center.y;
                npc.transform.position = Vector3.Lerp(npc.transform.position, newPosition, botData.Speed * Time.deltaTime);

                return null;
            }

            // Speed serves as degrees per second here; at 10 a full lap takes 36 seconds.
            npc.transform.RotateAround(center, Vector3.up, botData.Speed * Time.deltaTime);            
            // Position minus center points away from the center, so the bot eases round toward
            // facing outward.
            npc.transform.rotation = Quaternion.Slerp(npc.transform.rotation, Quaternion.LookRotation(npc.transform.position - center), Time.deltaTime);

            // The search timer runs only while circling, not while the height is being adjusted.
            SearchForVillageFixesCounter.Update();
            if (SearchForVillageFixesCounter.IsComplete)
            {
                var location = botData.Village.Pattern.GetFirstDifference(botData.Village.Chunk, botData.Village.PatternStartingPointOnChunk);
                if (location != null)
                {
                    // Initiated here so the fix state captures the bot's current rotation before
                    // it is handed back.
                    NPCStatePixBotFixBlockPattern npcFix = new NPCStatePixBotFixBlockPattern(location.Value);
                    npcFix.Initiate(npc);
                    return npcFix;
                }
                else
                {
                    SearchForVillageFixesCounter.Reset();
                }
            }

            return null;
        }
    }
}

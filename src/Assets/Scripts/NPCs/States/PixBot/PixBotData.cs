/*
 * Per-bot settings and village link that the PixBot states read through NPC.Data.
 */
using JalleNor.PixCraft.World.Villages;

namespace JalleNor.PixCraft.NPCs.States.PixBot
{
    public class PixBotData : INPCData
    {
        private Village _village = null;
        public Village Village
        {
            get { return _village; }
            set { _village = value; }
        }

        /// <summary>
        /// Used by the idle state both as the height lerp rate and as degrees per second of
        /// circling.
        /// </summary>
        private float _speed = 10;
        public float Speed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        /// <summary>
        /// Seconds the bot must stay in range before a block is fixed.
        /// </summary>
        private float _blockFixTime = 3;
        public float BlockFixTime
        {
            get { return _blockFixTime; }
            set { _blockFixTime = value; }
        }

        /// <summary>
        /// Maximum 3D distance from the bot to the block location at which fixing can proceed.
        /// </summary>
        private int _blockFixDistance = 5;
        public int BlockFixDistance
        {
            get { return _blockFixDistance; }
            set { _blockFixDistance = value; }
        }
    }
}

/*
 * Shows save progress as two plain numbers, total chunks and current chunk, which
 * LevelCanvasController sets and resets to zero when hiding.
 */
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.World;
using UnityEngine;
using UnityEngine.UI;

namespace JalleNor.PixCraft.UI
{
    public class PanelSavingGame : MonoBehaviour
    {

        public Text textTotalChunks;
        public Text textCurrentChunk;

        public void SetChunkStatus(int totalChunks, int currentChunk)
        {
            textTotalChunks.text = totalChunks.ToString();
            textCurrentChunk.text = currentChunk.ToString();
        }
    }
}

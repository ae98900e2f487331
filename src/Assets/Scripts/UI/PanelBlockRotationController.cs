/*
 * Empty component that marks the block rotation panel toggled by LevelCanvasController.
 */
using UnityEngine;
using UnityEngine.UI;
using JalleNor.PixCraft.World;

namespace JalleNor.PixCraft.UI
{
    public class PanelBlockRotationController : MonoBehaviour
    {
    }
}

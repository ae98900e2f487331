/*
 * Drives the held-tool visuals by playing the swing and put-away animator states. It also swaps
 * the tool model for the one whose PlayerState matches. At most one tool instance lives in
 * ToolPrefab at a time, parented to ToolAnchor.
 */
using System.Collections.Generic;
using System.Linq;
using JalleNor.PixCraft.Player;
using UnityEngine;

namespace JalleNor.PixCraft.Tools
{
    public class ToolController : MonoBehaviour
    {
        public Animator Animator;

        public List<Tool> Tools;

        public GameObject ToolAnchor;
        public GameObject ToolPrefab;

        public void Swing()
        {
            // Layer -1 with normalised time 0 restarts the named state from its beginning, even if
            // it is already playing.
            Animator.Play("Swing", -1, 0);
        }

        public void PutAway()
        {
            Animator.Play("GetOut", -1, 0);
        }

        public void SetToolForPlayerState(PlayerStates state)
        {
            // SingleOrDefault throws if two tools share a state. When no tool matches, the error
            // is logged and the current tool is kept.
            var tool = Tools.Where(t => t.PlayerState == state).SingleOrDefault();
            if (tool == null)
            {
                Debug.LogErrorFormat("Failed to find tool for PlayerStates: '{0}'.", state);
                return;
            }

            if (ToolPrefab != null)
            {
                Destroy(ToolPrefab.gameObject);
                ToolPrefab = null;
            }

            // Spawned at the origin, then reparented and reset so it sits exactly on the anchor.
            ToolPrefab = Instantiate(tool.Prefab, new Vector3(), Quaternion.identity);
            if (ToolPrefab == null)
            {
                Debug.LogErrorFormat("Failed to create tool prefab for PlayerStates: '{0}'.", state);
                return;
            }

            ToolPrefab.transform.SetParent(ToolAnchor.transform);
            ToolPrefab.transform.localPosition = new Vector3();
            ToolPrefab.transform.localRotation = Quaternion.identity;
        }
    }
}

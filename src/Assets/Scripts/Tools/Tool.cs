/*
 * Serializable entry pairing a tool name and player state with the prefab shown for it.
 */
using System;
using JalleNor.PixCraft.Player;
using UnityEngine;

namespace JalleNor.PixCraft.Tools
{
    [Serializable]
    public class Tool
    {
        public string Name;
        public PlayerStates PlayerState;
        public GameObject Prefab;
    }
}

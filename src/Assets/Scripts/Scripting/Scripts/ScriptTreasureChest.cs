/*
 * Builds the treasure chest sequence. The lid opens and a sound plays; then the chest either gives
 * a random item, with a rarity drawn from the chest type, or shows an "Empty!" text; finally the
 * lid closes. The two lid steps start with AnimationFinished false, and in this class only
 * OnTreasureChestOpenLidFinished and OnTreasureChestCloseLidFinished mark them finished. Setup
 * returns false without changes when steps already exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.Items.TreasureChests;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.Scripting.ScriptActions;

namespace JalleNor.PixCraft.Scripting.Scripts
{
    public class ScriptTreasureChest : Script
    {
        private List<IScriptAction> _actions = new List<IScriptAction>();
        private ScriptActionPlayAnimation _openTreasureChest  = new ScriptActionPlayAnimation();
        private ScriptActionPlayAnimation _closeTreasureChest = new ScriptActionPlayAnimation();


        public override List<IScriptAction> Actions
        {
            get { return _actions;  }
        }
        
        public ScriptActionPlayAnimation OpenTreasureChest
        {
            get { return _openTreasureChest;  }
            set { _openTreasureChest = value; }
        }
        
        public ScriptActionPlayAnimation CloseTreasureChest
        {
            get { return _closeTreasureChest;  }
            set { _closeTreasureChest = value; }
        }


        public bool Setup(Animator animator, TreasureChestTypes type, bool canGiveItem)
        {
            if (Actions.Count > 0)
                return false;

            OpenTreasureChest.Animator = animator;
            OpenTreasureChest.VariableName = "Open";
            OpenTreasureChest.VariableValue = true;
            // Left unfinished here; OnTreasureChestOpenLidFinished sets it to true.
            OpenTreasureChest.AnimationFinished = false;
            Actions.Add(OpenTreasureChest);

            // canGiveItem selects between two branches of two steps each, so after Setup the list
            // holds four steps either way.
            if (canGiveItem)
            {
                ScriptActionPlayPlayerScopeSound action1 = new ScriptActionPlayPlayerScopeSound();
                action1.AudioClip = PlayerScopeSoundController.Current.GiveItemSound;
                Actions.Add(action1);

                ScriptActionGiveRandomItem action2 = new ScriptActionGiveRandomItem();
                // The rarity is drawn now, during Setup, not when the step runs.
                action2.RarityType = GetItemRarityType(type);
                Actions.Add(action2);
            }
            else
            {
                ScriptActionPlayPlayerScopeSound action1 = new ScriptActionPlayPlayerScopeSound();
                action1.AudioClip = PlayerScopeSoundController.Current.GiveNoItemSound;
                Actions.Add(action1);

                ScriptActionOutputText action2 = new ScriptActionOutputText();
                action2.Title = "Empty!";
                action2.TextToOutput = "Looks like there's nothing in here. Perhaps check again a little later.";
                Actions.Add(action2);
            }

            CloseTreasureChest.Animator = animator;
            CloseTreasureChest.VariableName = "Close";
            CloseTreasureChest.VariableValue = true;
            CloseTreasureChest.AnimationFinished = false;
            Actions.Add(CloseTreasureChest);

            return true;
        }


        /// <summary>
        /// Sets the open step's VariableValue back to false and marks that step finished; the close
        /// callback does the same for the close step.
        /// </summary>
        public void OnTreasureChestOpenLidFinished()
        {
            OpenTreasureChest.VariableValue = false;
            OpenTreasureChest.AnimationFinished = true;
        }


        public void OnTreasureChestCloseLidFinished()
        {
            CloseTreasureChest.VariableValue = false;
            CloseTreasureChest.AnimationFinished = true;
        }


        /// <summary>
        /// Keeps the chest's own rarity with 95% chance and goes one tier higher otherwise, based
        /// on a single Random.value in [0, 1]. For a Rare chest, 0.42 gives Rare and 0.97 gives
        /// Epic. A value of exactly 0.95 also goes up a tier, because the test is strict.
        /// </summary>
        private ItemRarityTypes GetItemRarityType(TreasureChestTypes type)
        {
            float random = UnityEngine.Random.value;

            switch (type)
            {
                case TreasureChestTypes.Common:
                    return random < 0.95f ? ItemRarityTypes.Common : ItemRarityTypes.Uncommon;

                case TreasureChestTypes.Uncommon:
                    return random < 0.95f ? ItemRarityTypes.Uncommon : ItemRarityTypes.Rare;

                case TreasureChestTypes.Rare:
                    return random < 0.95f ? ItemRarityTypes.Rare : ItemRarityTypes.Epic;

                // Legendary chests always give Legendary; the random value is drawn but not used.
                case TreasureChestTypes.Legendary:
                    return ItemRarityTypes.Legendary;

                default:
                    // Unknown types are logged as an error and fall back to Common.
                    Debug.LogErrorFormat("Unknown TreasureChestTypes value: '{0}'", type);
                    return ItemRarityTypes.Common;
            }
        }
    }
}

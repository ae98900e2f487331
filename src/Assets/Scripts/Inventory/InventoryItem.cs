/*
 * Abstract base for inventory entries: subclasses supply the type, usage policy and flags, and can
 * fill Name and Thumbnail in Load. Changes made through IncreaseAmount are clamped to the range 0
 * to MaximumAmount and written to the player's persistent properties, whereas setting Amount
 * directly does neither.
 */
using UnityEngine;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.Player;

namespace JalleNor.PixCraft.Inventory
{
    public abstract class InventoryItem
    {
        private string _name = string.Empty;
        private Sprite _thumbnail;
        private int _amount;
        /// <summary>
        /// Default cap that IncreaseAmount uses; subclasses can override MaximumAmount or set it.
        /// </summary>
        private int _maxAmount = 999999;

        public abstract InventoryItemTypes InventoryItemType { get; }
        public abstract InventoryItemUsagePolicies UsagePolicy { get; }
        public abstract bool IsCopyable { get; }
        public abstract bool IsUsable { get; }

        public string Name
        {
            get {
                return _name;
            }
            protected set {
                _name = value;
            }
        }

        public Sprite Thumbnail
        {
            get {
                return _thumbnail;
            }
            protected set {
                _thumbnail = value;
            }
        }

        public int Amount
        {
            get {
                return _amount;
            }
            set {
                _amount = value;
            }
        }

        public virtual int MaximumAmount
        {
            get {
                return _maxAmount;
            }
            protected set {
                _maxAmount = value;
            }
        }

        public virtual void Load() { }

        /// <summary>
        /// Only items whose IsUsable is true are handed to the level canvas as the item to use.
        /// </summary>
        public virtual void Activate()
        {
            if (IsUsable)
            {
                LevelCanvasController.Current.SetInventoryItemToUse(this);
            }
        }

        /// <summary>
        /// Clamps after adding: 999998 + 5 becomes 999999, and 1 + (-3) becomes 0. The result is
        /// saved after every call, including clamped ones.
        /// </summary>
        public virtual void IncreaseAmount(int amount)
        {
            Amount += amount;

            if (Amount > MaximumAmount)
            {
                Amount = MaximumAmount;
            }
            else if (Amount < 0)
            {
                Amount = 0;
            }

            PlayerController.Current.PersistentPlayerProperties.UpdateInventoryItemAmount(this);
        }
    }
}

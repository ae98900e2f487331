/*
 * Shows a mining material's thumbnail on this object's Image and destroys the object once
 * OnReachedToolbar is called. An unknown material type is logged and leaves the sprite unchanged.
 */
using JalleNor.PixCraft.World.Mining;
using UnityEngine;
using UnityEngine.UI;

namespace JalleNor.PixCraft.UI
{
    public class AnimatedSpriteBezier : MonoBehaviour
    {
        public void OnReachedToolbar()
        {
            Destroy(gameObject);
        }

        public void SetMiningMaterialToRepresent(MiningMaterialTypes type)
        {
            var miningMaterial = MiningController.Current.GetMiningMaterialByType(type);
            if (miningMaterial == null)
            {
                Debug.LogErrorFormat("Failed to get mining material for type: '{0}'.", type);
                return;
            }

            var image = GetComponent<Image>();
            image.sprite = miningMaterial.Thumbnail;
        }
    }
}

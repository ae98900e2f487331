using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.Items.Mapping;
using UnityEngine;

namespace PixCraft.Host
{
    /// <summary>The map items' inspector data.</summary>
    public static class MapPrefabs
    {
        /// <summary>The map marker's cube and podium models and its starting colour (its particles' start colour).</summary>
        public static Item WithMapMarkerParts(this Item item)
        {
            // The prefab built by Item holds a MapMarker component, so GetComponent does not
            // return null here.
            var marker = item.Prefab.GetComponent<MapMarker>();
            marker.Cube = Inspector.Child(marker.transform, "Cube", typeof(MeshFilter), typeof(MeshRenderer));
            marker.Podium = Inspector.Child(marker.transform, "Podium", typeof(MeshFilter), typeof(MeshRenderer));
            // The marker's colour and its particles' start colour get the same magenta.
            marker.ParticleSystem.startColor = marker.Color = new Color(1f, 0f, 1f, 1f);
            return item;
        }
    }
}

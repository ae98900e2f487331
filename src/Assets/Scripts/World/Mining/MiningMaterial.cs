 /*
  * Describes a minable material by name, type, starting hit points and two block details for its
  * undamaged and damaged look; its thumbnail is the undamaged detail's, and SetupDetails passes
  * the tile grid size to both.
  */
 using UnityEngine;

namespace JalleNor.PixCraft.World.Mining
{
    [System.Serializable]
    public class MiningMaterial
    {
        public string Name;
        public MiningMaterialTypes Type;


        public Sprite Thumbnail
        {
            get
            {
                return UndamagedDetail.Thumbnail;
            }
        }

        public BlockPack.BlockDetail UndamagedDetail;
        public BlockPack.BlockDetail DamagedDetail;

        public int StartingHP;

        public void SetupDetails(int widthInTiles, int heightInTiles)
        {
            UndamagedDetail.Setup( widthInTiles, heightInTiles);
            DamagedDetail.Setup( widthInTiles, heightInTiles);
        }
    }
}

using JalleNor.PixCraft.Core.Extensions;
using UnityEngine;

namespace JalleNor.PixCraft.Items.Mapping
{
    public class AnimalEgg : MonoBehaviour
    {
    }
}

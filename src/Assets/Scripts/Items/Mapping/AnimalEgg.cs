/*
 * Empty MonoBehaviour component that declares no fields or behaviour.
 */
using UnityEngine;

namespace JalleNor.PixCraft.Items.Mapping
{
    public class AnimalEgg : MonoBehaviour
    {
    }
}

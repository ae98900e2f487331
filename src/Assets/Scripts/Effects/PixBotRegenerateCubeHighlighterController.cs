/*
 * Spins this object about the up axis and InnerObject about the right axis, both at RotateSpeed
 * degrees per second.
 */
using UnityEngine;

namespace JalleNor.PixCraft.Effects
{
    public class PixBotRegenerateCubeHighlighterController : MonoBehaviour
    {
        public GameObject InnerObject;
        public float RotateSpeed = 1.0f;

        public void Update()
        {
            transform.Rotate(Vector3.up * RotateSpeed * Time.deltaTime);
            // Multiplying by -1 turns the inner object in the negative direction about its axis.
            InnerObject.transform.Rotate(Vector3.right * RotateSpeed * Time.deltaTime * -1);
        }
    }
}

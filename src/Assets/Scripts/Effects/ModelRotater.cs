/*
 * Spins its GameObject about Axis at Speed degrees per second, scaled by frame time so the rate
 * does not depend on frame rate.
 */
using UnityEngine;

namespace JalleNor.PixCraft.Effects
{
    public class ModelRotater : MonoBehaviour
    {
        public Vector3 Axis = new Vector3(0, 0, 1);
        public float Speed = 1;

        // Update is called once per frame
        void Update()
        {
            gameObject.transform.Rotate(Axis * Speed * Time.deltaTime);
        }
    }

}

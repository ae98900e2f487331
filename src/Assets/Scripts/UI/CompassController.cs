/*
 * Each frame, turns the compass image around its Z axis by the camera's yaw in degrees.
 */
using JalleNor.PixCraft.Controllers;
using UnityEngine;
using UnityEngine.UI;

namespace JalleNor.PixCraft.UI
{
    public class CompassController : MonoBehaviour
    {
        public Image imageCompass;

        private void Update()
        {
            var cameraRotation = CameraController.Current.transform.rotation.eulerAngles.y;
            imageCompass.transform.rotation = Quaternion.Euler(0, 0, cameraRotation);
        }
    }
}

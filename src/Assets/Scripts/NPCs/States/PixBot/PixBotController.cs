/*
 * PixBot NPC with a laser beam, a lens flare and sound. FireLaser moves the beam ends on every
 * call, but plays the sound and starts the scrolling-beam coroutine only while the line is off.
 * StopLaser ends the coroutine, hides the line and flare and stops the audio. Setup attaches the
 * laser origin to the mesh, switches the laser off and mutes audio to match the player's SFX
 * setting.
 */
using System.Collections;
using UnityEngine;

namespace JalleNor.PixCraft.NPCs.States.PixBot
{
    public class PixBotController : NPC
    {
        public GameObject LaserStartingPoint;
        public GameObject LensFlare;
        public LineRenderer LaserLine;

        public AudioSource AudioSource;
        public AudioClip LaserSound;

        public void FireLaser(Vector3 destinationPosition)
        {
            LaserLine.SetPosition(0, LaserStartingPoint.transform.position);
            LaserLine.SetPosition(1, destinationPosition);

            //Already firing: the line follows, the sound and the laser go on
            if (LaserLine.enabled)
            {
                return;
            }

            AudioSource.PlayOneShot(LaserSound);

            // Stopping first keeps a single UpdateLaser coroutine running.
            StopCoroutine("UpdateLaser");
            StartCoroutine("UpdateLaser");
        }

        public void StopLaser()
        {
            StopCoroutine("UpdateLaser");
            LaserLine.enabled = false;
            LensFlare.SetActive(false);
            AudioSource.Stop();
        }

        public override void Setup()
        {
            // Parenting the origin to the mesh makes the beam start follow the mesh's movement and
            // rotation.
            LaserStartingPoint.transform.parent = Mesh.transform;
            StopLaser();
            AudioSource.mute = !Player.PlayerController.Current.PersistentPlayerProperties.AudioSFXOn;
        }

        private IEnumerator UpdateLaser()
        {
            // The line and flare turn on here, so LaserLine.enabled doubles as the "already
            // firing" flag that FireLaser checks.
            LaserLine.enabled = true;
            LensFlare.SetActive(true);
            while (true)
            {
                // The offset moves by -0.2 per second of Time.time, scrolling the beam texture
                // every frame until StopLaser ends the loop.
                LaserLine.material.SetTextureOffset("_MainTex", new Vector2(Time.time * -0.2f, 0.0f));
                yield return null;
            }
        }
    }
}

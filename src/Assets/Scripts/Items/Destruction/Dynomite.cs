using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.World;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace JalleNor.PixCraft.Items.Destruction
{
    /// <summary>
    /// A placed charge. Activate lights the fuse, and two seconds later the charge clears a box of
    /// blocks, sets off nearby charges, waits for its effects and destroys itself.
    /// </summary>
    public class Dynomite : MonoBehaviour, IActivatableItem
    {
        public ParticleSystem ParticleSparks;
        public ParticleSystem ParticleDetonate;
        public int Radius = 3;
        public LayerMask LayerMaskExplodable;
        public AudioSource AudioSource;
        public AudioClip ExplosionSound;
        public AudioClip FuseSound;

        private bool _isDetonating = false;
        private string _name = string.Empty;
        private ChunkKey _parentChunkKey = ChunkKey.Empty;
        private Vector3 _positionInChunk = new Vector3();

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string ActivateButtonText
        {
            get
            {
                return LocalizationController.Current.GetValue("text.Detonate");
            }
        }

        public string SecondaryButtonText
        {
            get
            {
                return string.Empty;
            }
        }

        public bool CanRecallItem
        {
            get
            {
                return true;
            }
        }

        public ChunkKey ParentChunkKey
        {
            get { return _parentChunkKey; }
            set { _parentChunkKey = value; }
        }

        public Vector3 PositionInChunk
        {
            get { return _positionInChunk; }
            set { _positionInChunk = value; }
        }

        public bool IsDetonating
        { 
            get
            {
                return this._isDetonating;
            }
            private set
            {
                this._isDetonating = value;
            }
        }

        public void OnPlace(Vector3 worldPos)
        {
            this.AudioSource.mute = !Player.PlayerController.Current.PersistentPlayerProperties.AudioSFXOn;
        }

        public void OnRecall(Vector3 worldPos)
        {

        }

        public void Activate()
        {
            // Chain reactions call Activate on every charge found, possibly this one again; this
            // guard keeps it to one coroutine.
            if (this.IsDetonating)
            {
                return;
            }

            this.IsDetonating = true;

            // Enable Fuse Particle System -- this can serve as a decision token for the player to move or not!
            ParticleSparks.Play();

            // Enable Fuse Sound -- Hiss independent from explosion sound as decision token for player.
            AudioSource.loop = true;
            AudioSource.clip = FuseSound;
            AudioSource.Play();

            // The coroutine is started by name, so this string must match the Detonate method.
            this.StartCoroutine("Detonate");
        }

        public void ActivateSecondary()
        {
        }

        /// <summary>
        /// Nothing is restored on load, yet three doubles (24 bytes) are always written, so the
        /// record keeps a fixed size.
        /// </summary>
        public void SaveData(BinaryWriter writer)
        {
            // No save data.
            writer.Write(0d);
            writer.Write(0d);
            writer.Write(0d);
        }

        public void SetLoadedData(double[] data)
        {
            // No save data.
        }

        private IEnumerator ExplodeNow()
        {
            // Coordinates are local to the parent chunk and truncated to ints. The eight
            // neighbours are passed to each removal for indexes that fall past this chunk's edge.
            Chunk currentChunk = WorldController.Current.GetChunkSafe(this.ParentChunkKey);
            Chunk left, right, near, far, farLeft, farRight, nearLeft, nearRight;
            WorldController.Current.GetSurroundingChunks(currentChunk, out left, out right, out near, out far, out farLeft, out farRight, out nearLeft, out nearRight);

            // Begin Explosion
            int xInChunk = (int)PositionInChunk.x;
            int yInChunk = (int)PositionInChunk.y;
            int zInChunk = (int)PositionInChunk.z;

            // Begin Core Block Removal.
            currentChunk.RemoveNewBlockAtQuickWithBounds(xInChunk, yInChunk, zInChunk, left, right, near, far, farLeft, farRight, nearLeft, nearRight);

            // Radius is used to go upwards pyramid wise, the max THIS is the point of the explosion.
            for (int j = 0; j <= this.Radius; ++j)
            {
                // Each layer y±j is cleared by centre plus rings i = 1..Radius, which makes a full
                // square, not a pyramid. With Radius 3, that is 7 layers of 7x7, or 343 cells.
                int yIndexUp = yInChunk + j; // Always checks the middle for j 0
                int yIndexDown = yInChunk - j;

                for (int i = 1; i <= this.Radius; ++i)
                {
                    // Ring i is the border of a (2i+1)-wide square: 4 edges of 2i cells each. For
                    // i = 2, that is 16 cells around a 5x5 square.
                    int removeSizePerLayer = i * 2;
                    int xIndex = xInChunk;
                    int zIndex = zInChunk;

                    // Remove Middle of the layer. 
                    currentChunk.RemoveNewBlockAtQuickWithBounds(xIndex, yIndexUp, zIndex, left, right, near, far, farLeft, farRight, nearLeft, nearRight);
                    if (yIndexUp != yIndexDown)
                    {
                        currentChunk.RemoveNewBlockAtQuickWithBounds(xIndex, yIndexDown, zIndex, left, right, near, far, farLeft, farRight, nearLeft, nearRight);
                    }

                    // Remove Outside -- we dont need to remove any from the outside we only need to build up the frame.
                    //Final Inwards Pass

                    xIndex += i;
                    // Starting from the (+i,+i) corner, the four edges run along -x, -z, +x and
                    // +z. Each edge starts one step past the previous corner, so every border cell
                    // is hit once.
                    zIndex += i;

                    // Remove the Cube!
                    for (int k = 0; k < removeSizePerLayer; ++k)
                    {
                        // This is the X,Z distribution according to X quadrent in layer
                        // Going clock wise

                        // From center, to -x,+z aligned in that direction.
                        int xIndx = xIndex - k - 1;
                        currentChunk.RemoveNewBlockAtQuickWithBounds(xIndx, yIndexUp, zIndex, left, right, near, far, farLeft, farRight, nearLeft, nearRight);

                        // From center to -z,-x aligned in that direction!
                        int zIndx = zIndex - k - 1;
                        currentChunk.RemoveNewBlockAtQuickWithBounds(xIndex - removeSizePerLayer, yIndexUp, zIndx, left, right, near, far, farLeft, farRight, nearLeft, nearRight);

                        // From center to -x,-z to +x -z
                        int xIndz = xIndex - removeSizePerLayer + k + 1;
                        currentChunk.RemoveNewBlockAtQuickWithBounds(xIndz, yIndexUp, zIndex - removeSizePerLayer, left, right, near, far, farLeft, farRight, nearLeft, nearRight);

                        // From center to +x -z -> +z
                        int zIndz = zIndex - removeSizePerLayer + k + 1;
                        currentChunk.RemoveNewBlockAtQuickWithBounds(xIndex, yIndexUp, zIndz, left, right, near, far, farLeft, farRight, nearLeft, nearRight);

                        if (yIndexUp != yIndexDown)
                        {
                            // Down Pass

                            // From center, to -x,+z aligned in that direction.
                            currentChunk.RemoveNewBlockAtQuickWithBounds(xIndx, yIndexDown, zIndex, left, right, near, far, farLeft, farRight, nearLeft, nearRight);
                            
                            // From center to -z,-x aligned in that direction!
                            currentChunk.RemoveNewBlockAtQuickWithBounds(xIndex - removeSizePerLayer, yIndexDown, zIndx, left, right, near, far, farLeft, farRight, nearLeft, nearRight);
                            
                            // From center to -x,-z to +x -z
                            currentChunk.RemoveNewBlockAtQuickWithBounds(xIndz, yIndexDown, zIndex - removeSizePerLayer, left, right, near, far, farLeft, farRight, nearLeft, nearRight);
                            
                            // From center to +x -z -> +z
                            currentChunk.RemoveNewBlockAtQuickWithBounds(xIndex, yIndexDown, zIndz, left, right, near, far, farLeft, farRight, nearLeft, nearRight);
                        }
                    }
                }
            }


            // We are now dirty and should cleanup We have updated some blocks around us!
            if (currentChunk.IsDirty)
            {
                // Removals near an edge can dirty any neighbour, so each of the nine chunks is
                // checked and rebuilt on its own.
                currentChunk.CleanupMeshData();
                WorldController.Current.UpdateChunk(ChunkKey.Empty, currentChunk.Key, -1, -1, -1, false);
            }

            if (left.IsDirty)
            {
                left.CleanupMeshData();
                WorldController.Current.UpdateChunk(ChunkKey.Empty, left.Key, -1, -1, -1, false);
            }            
            if (right.IsDirty)
            {
                right.CleanupMeshData();
                WorldController.Current.UpdateChunk(ChunkKey.Empty, right.Key, -1, -1, -1, false);
            }            
            if (near.IsDirty)
            {
                near.CleanupMeshData();
                WorldController.Current.UpdateChunk(ChunkKey.Empty, near.Key, -1, -1, -1, false);
            }            
            if (far.IsDirty)
            {
                far.CleanupMeshData();
                WorldController.Current.UpdateChunk(ChunkKey.Empty, far.Key, -1, -1, -1, false);
            }            
            if (farLeft.IsDirty)
            {
                farLeft.CleanupMeshData();
                WorldController.Current.UpdateChunk(ChunkKey.Empty, farLeft.Key, -1, -1, -1, false);
            }            
            if (farRight.IsDirty)
            {
                farRight.CleanupMeshData();
                WorldController.Current.UpdateChunk(ChunkKey.Empty, farRight.Key, -1, -1, -1, false);
            }            
            if (nearLeft.IsDirty)
            {
                nearLeft.CleanupMeshData();
                WorldController.Current.UpdateChunk(ChunkKey.Empty, nearLeft.Key, -1, -1, -1, false);
            }
            if (nearRight.IsDirty)
            {
                nearRight.CleanupMeshData();

                WorldController.Current.UpdateChunk(ChunkKey.Empty, nearRight.Key, -1, -1, -1, false);
            }

            // Everything has been removed, dirty updated, now play our effect.
            
            // Detonate effect.
            ParticleDetonate.Play();
            
            // Hiss -> Bang
            AudioSource.Stop();
            // The looping fuse hiss is stopped and looping is turned off before the bang plays as
            // a one-shot.
            AudioSource.loop = false;
            AudioSource.PlayOneShot(ExplosionSound);

            // Stop Smoke.
            ParticleSparks.Stop();
            
            // Remove Core.
            MeshRenderer renderer = this.GetComponentInChildren<MeshRenderer>();
            // Only the visible mesh is hidden; the object must stay alive until the effects
            // finish.
            if (renderer != null)
            {
                renderer.gameObject.SetActive(false);
            }

            // Detonate other Dynamites in range.
            this.DetonateExplodableItemsInRadius();

            // Waits for the longer of the particle lifetime and the explosion clip so neither is
            // cut off; for example, 1.5 s particles and a 2.2 s clip wait 2.2 s.
            yield return new WaitForSeconds(Math.Max(this.ParticleDetonate.startLifetime, this.ExplosionSound.length));

            // The charge is removed from the chunk by position before the GameObject is destroyed.
            currentChunk.RemoveActivatableObjectAt(this, this.gameObject.transform.position);

            GameObject.Destroy(this.gameObject);
        }

        private IEnumerator Detonate()
        {
            // Wait for the block to engage and ultimatley cease mining animation overlaps
            yield return new WaitForSeconds(2f);

            // Yielding the enumerator runs ExplodeNow as a nested coroutine, so Detonate ends only
            // when it does.
            yield return this.ExplodeNow(); // Explode
        }

        private void DetonateExplodableItemsInRadius()
        {
            // For each dynomite in cube of Radius explosion range,
            // Detonate it
            // This will chain explode all other Dynomites.
            Collider[] colliders = Physics.OverlapSphere(this.transform.position, this.Radius, this.LayerMaskExplodable);

            // This sphere uses Radius in world units, while the block clearing above uses a box in
            // block indexes.
            if (colliders == null)
            {
                Debug.LogErrorFormat("Failed to get colliders for dynamite explosion at: '{0}'", this.transform.position);
                return;
            }

            foreach (var col in colliders)
            {
                // Chained charges still run their own two-second fuse before exploding.
                Items.Destruction.Dynomite dyno = col.gameObject.GetComponentInChildren<Items.Destruction.Dynomite>();
                if (dyno != null)
                {
                    dyno.Activate();
                }
            }
        }
    }
}

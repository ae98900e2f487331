/*
 * First-person camera driven each in-game frame: touch drags turn it, axis and button input move
 * it while walking or flying, and while walking it follows the ground below with a simple jump.
 * Moves are blocked by raycasts against WalkingColliderMask, and after each applied move the water
 * overlay and underwater sound follow the camera's height against the world water level. Entering
 * a chunk's collider picks the overlay and biome sounds from that chunk's biome. The cloud
 * container is moved to the camera whenever the movement step runs to its end.
 */
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Biomes;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace JalleNor.PixCraft.Controllers
{
    public class CameraController : MonoBehaviour 
    {
        public static CameraController Current;
        public Camera MinimapCamera;
        public GameObject CloudContainer;
        public GameObject ChunkDetector;
        public GameObject ChunkCreator;
        /// <summary>
        /// FlyUp or FlyDown input sets this; nothing here clears it, only SetIsFlying can.
        /// </summary>
        public bool IsFlying;
        public bool IsJumping;
        public bool IsFlyingStraight;
        public float RotationSpeed = 2.0f;
        public float MovementSpeed = 6.0f;
        /// <summary>
        /// Used as a jump height in world units added to the current Y, not as a velocity.
        /// </summary>
        public float JumpSpeed = 4.0f;
        public float Height = 2.0f;   
        /// <summary>
        /// Pitch limits in degrees for the accumulated RotationY.
        /// </summary>
        public float MaximumY = 85;
        public float MinimumY = -85;
        public float FOVWalking = 60;
        public float FOVRunning = 90;
        /// <summary>
        /// Multiplier on each frame's step length that sets the reach of the collision probe ray.
        /// </summary>
        public float WalkingCollisionDistance = 5;
        public GameObject WaterEffect;
        public GameObject WaterEffectLava;
        public GameObject WaterEffectSwamp;
        /// <summary>
        /// The overlay UpdateWaterEffect toggles; set in Start and replaced on each chunk entry.
        /// </summary>
        private GameObject _waterEffectToUse;
        public LayerMask WalkingColliderMask;
        /// <summary>
        /// Accumulated pitch, clamped and written as negative X rotation; yaw is instead read back
        /// from the transform each time.
        /// </summary>
        private float _rotationY;
        private float _targetFOV;        
        /// <summary>
        /// Height eased toward while walking: ground plus Height, or a jump apex falling under
        /// gravity.
        /// </summary>
        private float _targetYPos;

        private GameObject WaterEffectToUse
        {
            get { return _waterEffectToUse; }
            set { _waterEffectToUse = value; }
        }

        public float RotationY
        {
            get { return _rotationY; }
            set { _rotationY = value; }
        }

        public float TargetFOV
        {
            get { return _targetFOV; }
            set { _targetFOV = value; }
        }

        private float TargetYPos
        {
            get { return _targetYPos; }
            set { _targetYPos = value; }
        }

        public void SetIsFlying(bool isFlying)
        {
            IsFlying = isFlying;
        }

        private void Awake()
        {
            Current = this;
        }

        private void Start()
        {
            TargetFOV = FOVWalking;
            WaterEffectToUse = WaterEffect;
        }

        void Update() 
        {
            if (GameController.Current.GameMode != GameController.GameModes.InGame)
            {
                return;
            }

            UpdateRotation();
            UpdateMovement();
            UpdateFOV();
        }

        private void UpdateFOV()
        {
        }

        private void UpdateRotation()
        {
            // Rotates only while TouchInputController has a touch assigned to camera rotation.
            if (TouchInputController.Current.CameraRotateTouchId != TouchInputController.EmptyCameraRotateTouchId)
            {
                if (TouchInputController.Current.TouchDelta.magnitude > 0.0f)
                {
                    // A drag delta of (50, 0) becomes 10 degrees of yaw.
                    Vector2 delta = TouchInputController.Current.TouchDelta / 5;
                    float rotationX = delta.x;
                    float rotationY = delta.y;
                    float localRotationX = transform.localEulerAngles.y + rotationX;
                    RotationY += rotationY;
                    // Negated because a positive X rotation tilts the view downward in Unity.
                    RotationY = Mathf.Clamp(RotationY, MinimumY, MaximumY);
                    transform.localEulerAngles = new Vector3(-RotationY, localRotationX, 0);
                    // Setting world rotation to identity keeps these objects axis-aligned
                    // whichever way the camera faces.
                    ChunkDetector.transform.rotation = Quaternion.identity;
                    ChunkCreator.transform.rotation = Quaternion.identity;
                }
            }
        }

        private void UpdateMovement()
        {
            // Movement from the Input.
            Vector3 forceVector = new Vector3();
            float movementSpeed = MovementSpeed;
            bool flyStraight = false;
            // Cross-platform input takes priority; the legacy Input axis is read only when it
            // reports exactly 0.
            float vertical = CrossPlatformInputManager.GetAxis("Vertical");
            if (vertical == 0)
            {
                vertical = Input.GetAxis("Vertical");
            }

            bool flyDown = CrossPlatformInputManager.GetButton("FlyDown") || Input.GetButton("FlyDown");
            bool flyUp = CrossPlatformInputManager.GetButton("FlyUp") || Input.GetButton("FlyUp");

            IsFlyingStraight = CrossPlatformInputManager.GetButton("FlyStraight") || Input.GetButton("FlyStraight");
            if(flyDown || flyUp)
            {
                IsFlying = true;
            }

            // Only the sign of the axis matters: any push moves at full MovementSpeed, and
            // diagonal input sets both x and z, giving about 1.41 times that speed.
            if(vertical > 0.0f)
            {
                forceVector.z = movementSpeed;
                if(IsFlyingStraight)
                {
                    flyStraight = true;
                }              
            }
            else if(vertical < 0)
            {
                forceVector.z = -movementSpeed;
                if (IsFlyingStraight)
                {
                    flyStraight = true;
                }                
            }

            float horizontal = CrossPlatformInputManager.GetAxis("Horizontal");
            if(horizontal == 0)
            {
                horizontal = Input.GetAxis("Horizontal");
            }

            if(horizontal < 0.0f)
            {
                forceVector.x = -movementSpeed;
            }
            else if(horizontal > 0.0f)
            {
                forceVector.x = movementSpeed;
            }

            if (IsFlying)
            {
                if (flyDown)
                {
                    forceVector.y = -movementSpeed;
                }
                else if (flyUp)
                {
                    forceVector.y = movementSpeed;
                }
            }

            // Scaled by frame time in local space, then rotated into world space; at speed 6 and
            // 0.02 s that is 0.12 units along each pressed axis.
            forceVector *= Time.deltaTime;
            forceVector = transform.rotation * forceVector;

            // Zeroing world Y after rotation keeps walking, or flying straight, level even while
            // the camera is pitched.
            if(flyStraight || !IsFlying)
            {
                forceVector.y = 0;
            }

            Ray forceRay = new Ray(transform.position, forceVector.normalized);
            // The probe reaches WalkingCollisionDistance times the step, 5 × 0.12 = 0.6 units in
            // the example; any hit cancels the whole step, not just the blocked part.
            if (!Physics.Raycast(forceRay, forceVector.magnitude * WalkingCollisionDistance, WalkingColliderMask))
            {
                transform.position += forceVector;
                UpdateWaterEffect();
            }

            if (!IsFlying)
            {
                Ray downwards = new Ray(transform.position, Vector3.down);
                RaycastHit hit;
                bool hitSomething = Physics.Raycast(downwards, out hit, Mathf.Infinity, WalkingColliderMask);

                // On the ground the target tracks the surface below; with no ground hit the method
                // returns early and skips the cloud container move.
                if (!IsJumping)
                {
                    if (hitSomething)
                    {
                        TargetYPos = hit.point.y + Height;
                    }
                    else
                    {
                        return;
                    }

                    if (CrossPlatformInputManager.GetButtonDown("Jump") || Input.GetButtonDown("Jump"))
                    {
                        IsJumping = true;
                        // The target is set JumpSpeed above the current height, not above the
                        // ground.
                        TargetYPos = transform.position.y + JumpSpeed;
                        PlayerScopeSoundController.Current.PlayJumpSound();
                    }
                }
                else
                {
                    // Physics.gravity.y is negative, so the target falls each frame; the jump ends
                    // once it reaches ground plus Height.
                    TargetYPos += Physics.gravity.y * Time.deltaTime;
                    if(TargetYPos <= (hit.point.y + Height))
                    {
                        IsJumping = false;
                    }
                }

                Vector3 targetYVector = transform.position;
                targetYVector.y = TargetYPos;
                Ray yCollisionRay = new Ray(targetYVector, Vector3.up);
                // Casts upward from the target height for a distance of target minus current
                // height; a hit skips this frame's height change.
                if(!Physics.Raycast(yCollisionRay, targetYVector.y - transform.position.y, WalkingColliderMask))
                {
                    // Easing covers deltaTime × 2 of the remaining gap, four times that when
                    // stepping up while not jumping; at 0.02 s that is 4% or 16% per frame.
                    float lerpSpeed = Time.deltaTime * 2.0f;
                    if (!IsJumping)
                    {
                        if (targetYVector.y > transform.position.y)
                        {
                            lerpSpeed = lerpSpeed * 4;
                        }                        
                    }

                    transform.position = Vector3.Lerp(transform.position, targetYVector, lerpSpeed);
                    UpdateWaterEffect();
                }
            }

            CloudContainer.transform.position = transform.position;
        }

        private void UpdateWaterEffect()
        {
            // Example: ChunkYPos 10 and WaterLevelYPos 20 put the threshold at 11; at or below it
            // the overlay and underwater sound turn on.
            float waterYPos = -WorldController.Current.ChunkYPos + WorldController.Current.WaterLevelYPos + 1;
            bool setActive = transform.position.y <= waterYPos;

            WaterEffectToUse.SetActive(setActive);
            if (setActive)
            {
                PlayerScopeSoundController.Current.PlayUnderWaterSound();
            }
            else
            {
                PlayerScopeSoundController.Current.StopUnderWaterSound();
            }
        }

        //
        // 
        // Trigger Events
        //
        // *******************************************************************************

        public void OnTriggerEnter(Collider other)
        {
            // Only chunk colliders whose parent has a ChunkMeshController, and whose chunk
            // WorldController can find, go on to change the overlay and sound.
            if(other == null)
            {
                return;
            }

            if(other.tag != "ChunkCollider")
            {
                return;
            }

            ChunkMeshController chunkMeshController = other.gameObject.GetComponentInParent<ChunkMeshController>();
            if(chunkMeshController == null)
            {
                return;
            }

            Chunk chunk = WorldController.Current.GetChunkSafe(new ChunkKey(chunkMeshController.Id));
            if(chunk == null)
            {
                Debug.LogErrorFormat("Failed to find chunk with id: '{0}'.", chunkMeshController.Id);
                return;
            }
            
            // All three overlays are switched off first; the next UpdateWaterEffect turns the
            // chosen one back on if the camera is under water.
            WaterEffect.SetActive(false);
            WaterEffectLava.SetActive(false);
            WaterEffectSwamp.SetActive(false);
            if(chunk.BiomeType == BiomeTypes.Volcanic)
            {
                WaterEffectToUse = WaterEffectLava;
            }
            else if(chunk.BiomeType == BiomeTypes.Swamp)
            {
                WaterEffectToUse = WaterEffectSwamp;
            }
            else
            {
                WaterEffectToUse = WaterEffect;
            }

            // The biome sound is set on every chunk entry, even when the biome has not changed.
            BiomeController biome = BiomesController.Current.GetBiomeFromChunk(chunk.Key);
            PlayerScopeSoundController.Current.SetBiome(biome);
        }
    }
}

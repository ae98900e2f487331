/*
 * Drives a wandering sheep with two loops that share the public fields. A coroutine started in
 * Start wakes about every UpdatePeriod seconds and moves State along: Idle picks a random nearby
 * point and the facing toward it, RotationToDestinationPoint arms a turn, and
 * TravelToDestinationPoint arms a walk. Update carries out whichever turn or walk is armed. When
 * that action finishes, Update writes the completion state that was stored with it, so the cycle
 * runs Idle, rotate, travel, then back to Idle.
 */
using JalleNor.PixCraft.NPCs.Animals;
using System.Collections;
using UnityEngine;

namespace JalleNor.PixCraft.NPCs.Animals.Implementations
{
    public class SheepController : MonoBehaviour
    {
        // Settings (regardless of state)
        public float UpdatePeriod = 3f;
        /// <summary>
        /// Half-width of the random jitter added to UpdatePeriod; with the defaults each wait lies
        /// between 2.5 and 3.5 seconds.
        /// </summary>
        public float UpdatePeriodRandomLimit = 0.5f;
        /// <summary>
        /// Walking speed in units per second, applied on the X and Z axes only.
        /// </summary>
        public float Speed = 0.4f;
        /// <summary>
        /// Turning speed in degrees per second, used as the per-frame step limit of
        /// Quaternion.RotateTowards.
        /// </summary>
        public float RotationSpeed = 90f;
        public float JumpDistance = 20f;
        /// <summary>
        /// When true the next decision wait is 0.1 seconds instead of the jittered period;
        /// MakeDecision clears it after every wait.
        /// </summary>
        public bool UpdateInstantly = false;

        // States
        public enum States
        {
            Idle,
            TravelToDestinationPoint,
            RotationToDestinationPoint,
        }        

        // Movement
        public bool MoveToPosition = false;
        /// <summary>
        /// Horizontal distance at which a walk counts as arrived, copied from the proximity
        /// argument of SetupMoveToPosition.
        /// </summary>
        public float MoveToPositionProximity = 0f;
        /// <summary>
        /// Written into State when the walk ends, whether by arrival or by a blocked step.
        /// </summary>
        public States MoveToPositionCompleteSetToState = States.Idle;
        public bool RotateToPosition = false;
        public States RotateToPositionCompleteSetToState = States.Idle;
        public States State = States.Idle;

        // Collider
        public LayerMask ColliderLayer;
        /// <summary>
        /// Its center is added to the transform position so the obstacle ray starts from the
        /// capsule center.
        /// </summary>
        public CapsuleCollider CapsuleCollider;
        public LayerMask GroundColliderLayer;

        // State: Idle
        public float IdleState_DistanceSelectionRadius = 5f;

        // State: TravelToDestinationPoint
        public Vector3 TravelToDestinationPoint_DestinationPoint = new Vector3();
        /// <summary>
        /// Arrival tolerance handed to the walk when travel starts.
        /// </summary>
        public float TravelToDestinationPoint_Proximity = 0.5f;

        // State: RotationToDestinationPoint
        public Quaternion RotateToDestinationPoint_DestinationPoint = Quaternion.identity;

        // Move to position properties (used internally)
        public Vector3 MoveFromPositionLocation = new Vector3();
        /// <summary>
        /// Start and end of the armed walk. The step direction comes from these two, not from the
        /// current position, so every step keeps the heading fixed at setup. Both are reset to zero
        /// when the walk ends.
        /// </summary>
        public Vector3 MoveToPositionLocation = new Vector3();

        // Rotate to position properties (used internally)
        public Quaternion RotateFromPositionLocation = Quaternion.identity;
        /// <summary>
        /// Recorded when a turn is armed and reset when it ends; the per-frame turn itself aims at
        /// RotateToDestinationPoint_DestinationPoint.
        /// </summary>
        public Quaternion RotateToPositionLocation = Quaternion.identity;

        private void Start()
        {
            // Starts the decision loop by name; each MakeDecision pass restarts itself by name, so
            // this single call keeps it running.
            StartCoroutine("MakeDecision");
        }

        private void Update()
        {
            // Each handler returns at once unless its flag is set, so between armed actions Update
            // changes nothing.
            HandleMoveToPosition();
            HandleRotateToPosition();
        }

        private void HandleMoveToPosition()
        {
            if (!MoveToPosition)
                return;

            Vector3 directionCanonical = MoveToPositionLocation - MoveFromPositionLocation;
            Vector3 directionInstant = (MoveToPositionLocation - gameObject.transform.position).normalized;
            // Step length for this frame: with Speed 0.4 at 60 fps, about 0.4 × 0.0167 ≈ 0.0067
            // units, so a 5-unit walk takes about 12.5 seconds.
            float dist = Speed * Time.deltaTime;
            if (directionInstant.magnitude < 0f)
                dist *= -1;
            Vector3 newPosition = gameObject.transform.position;
            // Only X and Z change; the sheep keeps its current height.
            newPosition.x += dist * directionCanonical.normalized.x;
            newPosition.z += dist * directionCanonical.normalized.z;

            Vector3 oldPosWithCapsuleAdjust = gameObject.transform.position + CapsuleCollider.center;
            Vector3 newPosWithCapsuleAdjust = newPosition + CapsuleCollider.center;

            Vector3 raycastDirection = newPosWithCapsuleAdjust - oldPosWithCapsuleAdjust;

            bool collidedWithGround = false;
            // The ray starts at the capsule center and reaches five step lengths ahead along this
            // frame's step. Any hit on ColliderLayer cancels the step and also ends the walk
            // below.
            if (Physics.Raycast(oldPosWithCapsuleAdjust, raycastDirection, out RaycastHit hit,  raycastDirection.magnitude * 5, ColliderLayer))
            {
                collidedWithGround = true;
            }
            if (!collidedWithGround) gameObject.transform.position = newPosition;

            Vector3 oldPosition = new Vector3();
            oldPosition = gameObject.transform.position;
            Vector3 oldPositionRemoveY = oldPosition;
            oldPositionRemoveY.y = gameObject.transform.position.y;

            // Both points take the current Y so arrival is judged on horizontal distance only.
            Vector3 newPositionRemoveY = MoveToPositionLocation;
            newPositionRemoveY.y = gameObject.transform.position.y;

            Vector3 distance = (oldPositionRemoveY - newPositionRemoveY);
            // A blocked step ends the walk the same way arrival does, sending the sheep to the
            // completion state. A destination already within the proximity ends the walk on its
            // first frame.
            if (collidedWithGround || distance.magnitude <= MoveToPositionProximity)
            {
                State = MoveToPositionCompleteSetToState;
                MoveToPosition = false;
                MoveToPositionLocation = new Vector3();
                MoveFromPositionLocation = new Vector3();
            }                
        }

        private void HandleRotateToPosition()
        {
            if (!RotateToPosition)
                return;

            // Turns at most RotationSpeed × deltaTime degrees per frame; at 90 degrees per second
            // a half turn takes about 2 seconds.
            Quaternion newRotation = Quaternion.RotateTowards(gameObject.transform.rotation, RotateToDestinationPoint_DestinationPoint, RotationSpeed * Time.deltaTime);
            gameObject.transform.rotation = newRotation;

            // The turn is treated as finished once within 2 degrees of the target, and that last
            // gap is left as it is.
            if (Quaternion.Angle(newRotation, RotateToDestinationPoint_DestinationPoint) < 2f)
            {
                State = RotateToPositionCompleteSetToState;
                RotateToPosition = false;
                RotateToPositionLocation = Quaternion.identity;
                RotateFromPositionLocation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Arms a walk for HandleMoveToPosition; MoveToPosition is set last, after the values that
        /// the handler reads.
        /// </summary>
        private void SetupMoveToPosition(Vector3 currentPosition, Vector3 destinationPosition, States destinationSetToState, float proximity)
        {
            MoveFromPositionLocation = currentPosition;
            MoveToPositionLocation = destinationPosition;
            MoveToPositionCompleteSetToState = destinationSetToState;
            MoveToPositionProximity = proximity;
            MoveToPosition = true;
        }

        /// <summary>
        /// Arms a turn for HandleRotateToPosition and records the state to enter once the target is
        /// reached.
        /// </summary>
        private void SetupRotateToPosition(Quaternion currentPosition, Quaternion destinationPosition, States destinationSetToState)
        {
            RotateFromPositionLocation = currentPosition;
            RotateToPositionLocation = destinationPosition;
            RotateToPositionCompleteSetToState = destinationSetToState;
            RotateToPosition = true;
        }

        /// <summary>
        /// One decision pass: run the handler for the current State, wait, then start a fresh copy
        /// of itself, so one pass is pending at a time.
        /// </summary>
        private IEnumerator MakeDecision()
        {
            switch (State)
            {
                case States.Idle:
                    OnIdle();
                    break;

                case States.TravelToDestinationPoint:
                    OnTravelToDestinationPoint();
                    break;

                case States.RotationToDestinationPoint:
                    OnRotateToDestinationPoint();
                    break;

                default:
                    Debug.LogErrorFormat("Unkown States value: '{0}'", State);
                    break;
            }

            // 0.1 seconds is the quick retry that OnRotateToDestinationPoint requests while a turn
            // is in progress.
            float waitTime = 0.1f;
            if (!UpdateInstantly)
            {
                float randomTime = Random.Range(-UpdatePeriodRandomLimit, UpdatePeriodRandomLimit);
                waitTime = UpdatePeriod + randomTime;
            }

            yield return new WaitForSeconds(waitTime);

            // Cleared after the wait, so a handler has to ask again for each quick retry.
            UpdateInstantly = false;
            StartCoroutine("MakeDecision");
        }

        private void OnIdle()
        {
            // insideUnitCircle gives a point within radius 1; scaled by the default radius of 5,
            // the target lies up to 5 units away on the horizontal plane.
            Vector2 randomPositionOnUnitCircle = Random.insideUnitCircle;
            Vector3 randomDirection = new Vector3(randomPositionOnUnitCircle.x, 0, randomPositionOnUnitCircle.y);

            TravelToDestinationPoint_DestinationPoint = gameObject.transform.position + (randomDirection * IdleState_DistanceSelectionRadius);

            Vector3 directionToDestination = TravelToDestinationPoint_DestinationPoint - gameObject.transform.position;
            // Zeroing Y keeps the facing upright, so the sheep turns only around the vertical
            // axis.
            directionToDestination.y = 0;

            RotateToDestinationPoint_DestinationPoint = Quaternion.LookRotation(directionToDestination, Vector3.up);

            State = States.RotationToDestinationPoint;
        }


        private void OnTravelToDestinationPoint()
        {
            // While a walk is armed, repeated passes leave it alone; Update ends the walk and sets
            // Idle.
            if (MoveToPosition)
            {
                return;
            }
            SetupMoveToPosition(gameObject.transform.position, TravelToDestinationPoint_DestinationPoint, States.Idle, TravelToDestinationPoint_Proximity);
        }

        private void OnRotateToDestinationPoint()
        {
            // Unless a walk is active, a turn is re-armed toward the same target on every pass
            // through this state.
            if (!MoveToPosition)
            {
                SetupRotateToPosition(gameObject.transform.rotation, RotateToDestinationPoint_DestinationPoint, States.TravelToDestinationPoint);
            }

            // Keeps the loop polling every 0.1 seconds while the turn runs, so travel starts soon
            // after the turn sets TravelToDestinationPoint.
            UpdateInstantly = true;            
        }
    }
}

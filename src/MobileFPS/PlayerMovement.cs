/*
 * Moves a CharacterController-driven player from the input and flag fields of MovementInputOutput,
 * covering walking, sprint stamina, crouching, jumping, gravity and air control. Update refreshes
 * the grounded state and calls OnLand on touchdown; FixedUpdate reads input, then runs ground
 * movement, crouch, jump and air updates in that order and sums their velocity parts into one Move
 * call. Crouch height changes run as a coroutine, and upward sphere casts stop standing up or
 * jumping under a ceiling.
 */
using UnityEngine;
using System.Collections;

namespace MobileFPS
{
	[RequireComponent(typeof(CharacterController))]
	public class PlayerMovement : MovementInputOutput
	{
		[SerializeField]
		private MovementSettings movement;
		[SerializeField]
		private SprintSettings sprinting;
		[SerializeField]
		private CrouchSettings crouching;
		[SerializeField]
		private JumpSettings jumping;
		[SerializeField]
		private FallSettings falling;
		[SerializeField]
		private PhysicsSettings physics;
		[SerializeField]
		private AimSettings aiming;
		[SerializeField]
		private OtherSettings other;

		private Transform thisTransform;
		private CharacterController controller;

		/// <summary>
		/// Smoothed horizontal direction, eased toward targetDirection and kept on the ground
		/// plane.
		/// </summary>
		private Vector3 currentDirection;
		private Vector3 targetDirection;
		private Vector3 slidingVelocity;
		private Vector3 airControlVelocity;
		private Vector3 groundNormal;
		/// <summary>
		/// Vertical velocity: a steady downward push while grounded, the jump impulse, or
		/// accumulated gravity in the air.
		/// </summary>
		private Vector3 yVelocity;

		private float nextTimeSprintRecovers;
		private float nextTimeCanCrouch;
		/// <summary>
		/// Sprint stamina in seconds, kept between 0 and sprinting.duration.
		/// </summary>
		private float remainedSprint;
		private float groundSlope;
		/// <summary>
		/// Controller height at Awake, used as the standing height and to size the ceiling and
		/// ground casts.
		/// </summary>
		private float uncrouchedHeight;
		private float currentSpeed;
		private float targetSpeed;

		private void Awake()
		{
			thisTransform = transform;
			controller = GetComponent<CharacterController>();
			uncrouchedHeight = controller.height;

			remainedSprint = sprinting.duration;
		}

		private void Update() 
		{
			// Read in Update, so FixedUpdate uses the value from the latest rendered frame.
			isGrounded = controller.isGrounded;

			if (!previouslyGrounded && isGrounded)
			{
				isJumping = false;
				OnLand();
				// Halving speed on landing makes the player regain ground speed gradually through
				// MoveTowards.
				currentSpeed /= 2f;
			}

			previouslyGrounded = isGrounded;
		}

		private void FixedUpdate()
		{
			HandleUserInput();
			currentVelocity = controller.velocity;

			// Computed before the ground update overwrites it through the ref, so in the air the
			// speed and direction from the last grounded tick carry on.
			Vector3 horizontalVelocity = (currentDirection * currentSpeed);
			if (isGrounded)
				UpdateOnGroundMovement(ref horizontalVelocity);
			// Crouch runs before jump, so a jump in the same tick forces the crouch off afterward.
			UpdateCrouch();
			UpdateJump();
			UpdateInAirMovement ();

			Vector3 velocity = horizontalVelocity + yVelocity + slidingVelocity + airControlVelocity;
			// The summed velocity times the fixed step gives this tick's displacement.
			controller.Move(velocity * Time.fixedDeltaTime);
		}

		private void OnControllerColliderHit(ControllerColliderHit hitInfo)
		{
			// Pushes any rigidbody the controller runs into along the move direction at the
			// contact point, scaled by pushForce.
			if(hitInfo.rigidbody)
				hitInfo.rigidbody.AddForceAtPosition (hitInfo.moveDirection * physics.pushForce * Time.deltaTime, hitInfo.point);
		}

		private void UpdateOnGroundMovement(ref Vector3 velocity)
		{
			//----------------Movement Calculations----------------
			float targetAcceleration = movementInput.sqrMagnitude > 0 ? movement.acceleration : movement.acceleration;
			// Speed moves toward targetSpeed by at most acceleration times the step, so with
			// acceleration 10 and a 0.02 s step it changes by 0.2 per tick.
			currentSpeed = Mathf.MoveTowards (currentSpeed, targetSpeed, Time.fixedDeltaTime * targetAcceleration);
			// Direction blends by the step divided by inertiaFactor each tick, so a larger
			// inertiaFactor turns more slowly; projecting on groundNormal keeps it along the
			// surface.
			currentDirection = Vector3.Lerp (currentDirection, targetDirection, (1f / movement.inertiaFactor) * Time.fixedDeltaTime); 
			currentDirection = Vector3.ProjectOnPlane (currentDirection, groundNormal);
			velocity = currentDirection * currentSpeed;

			// A constant downward velocity while grounded keeps the controller touching the ground
			// so its isGrounded stays true.
			yVelocity = other.stickToGroundRate * Vector3.down;
		}
		private void UpdateInAirMovement()
		{
			if (!isGrounded)
			{
				// Gravity is added only while the fall speed is under maxFallSpeed, so it
				// overshoots that cap by at most one step.
				if (yVelocity.y > -falling.maxFallSpeed) 
					yVelocity.y -= falling.gravity * Time.fixedDeltaTime;

				if (previouslyGrounded)
				{//Stick to ground
					yVelocity.y = 0f;
				}

				//Control movement in air
				airControlVelocity = movementInput.sqrMagnitude > 0 ? targetDirection * falling.airControl : Vector3.zero;
			}
			else
			{
				airControlVelocity = Vector3.zero;
			}
		}

		private void UpdateJump()
		{
			if (isGrounded && tryJump)
			{
				if (isCrouched)
				{//Check if we can uncrouch 
					// While crouched, the jump is refused if anything lies above within reach of
					// the upward cast.
					if (SphereCast (CastDirection.Above, uncrouchedHeight / 2f).collider)
						return;
				}
					
				isJumping = true;
				OnJump();
				// Launch speed follows v = sqrt(2gh): with gravity 20 and jumpHeight 1 it is
				// sqrt(40), about 6.3 units per second.
				yVelocity = Mathf.Sqrt(2f * falling.gravity * jumping.jumpHeight) * Vector3.up;
				// forceCrouch skips the canCrouch check, so a jump always stands the player up.
				ToggleCrouch(false, true);
			}
		}

		private void UpdateCrouch()
		{
			// tryCrouch toggles: crouch when standing, stand only when the upward cast finds no
			// ceiling.
			if (tryCrouch)
			{
				if (!isCrouched)
					ToggleCrouch(true, false);
				else
				{
					if(!SphereCast(CastDirection.Above, uncrouchedHeight / 2f).collider)
						ToggleCrouch(false, false);
				}
			}
		}

		private void HandleUserInput()
		{
			// Clamping keeps diagonal input from exceeding length 1.
			movementInput = Vector3.ClampMagnitude(movementInput, 1f);

			//Target horizontal direction in world space that player should move
			targetDirection = movementInput.sqrMagnitude > 0 ? thisTransform.TransformDirection(movementInput) : currentVelocity.normalized;

			// Reset every tick and set again below only when grounded with squared input above
			// 0.1.
			isWalking = false;
			HandleSprintInput();

			// canCrouch is true only on the first tick of a press, since previouslyTriedCrouching
			// is updated at the end, so holding the button toggles once.
			if (tryCrouch)
				canCrouch = !previouslyTriedCrouching;

			//Calculate what is the target speed
			targetSpeed = movement.forwardSpeed;
			// Later checks override earlier ones, so backward input with any strafe uses
			// backSpeed.
			if (Mathf.Abs(movementInput.x) > 0)
				targetSpeed = movement.strafeSpeed;
			if (movementInput.z < 0)
				targetSpeed = movement.backSpeed;

			//---------Calculate sprinting------------
			if (trySprint && movementInput.z > 0)
			{
				//Reduce remained sprint and multiply speed if there's is any remained sprint
				remainedSprint = Mathf.Clamp(remainedSprint - Time.deltaTime, 0f, sprinting.duration);
				// The multiplier applies even on the tick stamina runs out; isSprinting then turns
				// false and recovery waits recoverDelay.
				targetSpeed *= sprinting.moveSpeedMultiplier;

				//Check if player finished sprinting
				if (remainedSprint == 0)
				{
					nextTimeSprintRecovers = Time.time + sprinting.recoverDelay;
					isSprinting = false;
				}
				else
					isSprinting = true;
			}
			else
			{
				isSprinting = false;
				if(isGrounded)
				{
					//Check if we are walking
					if(movementInput.sqrMagnitude > 0.1f)
						isWalking = true;
				}
			}
			//----------------------------------------

			if (isCrouched)
				targetSpeed *= crouching.moveSpeedMultiplier;

			//Not moving, we need to stop
			if(movementInput.sqrMagnitude == 0)
				targetSpeed = 0f;

			//Update previous input
			previouslyTriedCrouching = tryCrouch;
		}

		/// <summary>
		/// Clears trySprint when stamina is empty, airborne, crouched or without input, then
		/// refills stamina once the recover delay has passed while not sprinting or jumping.
		/// </summary>
		private void HandleSprintInput()
		{
			//Check if sprint is possible
			if (remainedSprint <= 0 || !isGrounded || isCrouched || movementInput.sqrMagnitude == 0)
				trySprint = false;

			//Recover the remained sprint
			if (Time.time > nextTimeSprintRecovers && remainedSprint != sprinting.duration && !trySprint && !isJumping)
			{
				// Each second adds duration divided by the recover value, so a full refill takes
				// standRecoverSpeed seconds when idle or walkRecoverSpeed when moving.
				float targetSpeed = (Time.deltaTime * sprinting.duration / 
									(movementInput.sqrMagnitude == 0 ? sprinting.standRecoverSpeed : sprinting.walkRecoverSpeed));
				remainedSprint = Mathf.Clamp(remainedSprint + targetSpeed, 0f, sprinting.duration);
			}
		}

		private void ToggleCrouch(bool crouch, bool forceCrouch)
		{
			if (!canCrouch && !forceCrouch)
				return;

			isCrouched = crouch;

			//Since this method is flexible, it is usually called multiple times,
			//so we should cancel the previously called ScaleCapsule() and call another one
			StopAllCoroutines();
			StartCoroutine(ScaleCapsule(isCrouched ? crouching.crouchedHeight : uncrouchedHeight));
		}

		private IEnumerator ScaleCapsule(float targetHeight)
		{
			float crouchSpeed = crouching.crouchSpeed;

			// MoveTowards lands exactly on the target, so the equality test ends the loop; keeping
			// the centre at half the height holds the capsule's bottom at the transform's origin.
			while (controller.height != targetHeight)
			{
				controller.height = Mathf.MoveTowards(controller.height, targetHeight, Time.deltaTime * crouchSpeed);
				controller.center = Vector3.up * (controller.height / 2f);

				yield return null;
			}
		}

		/// <summary>
		/// Angle in degrees between up and the surface below, or 0 when the cast hits nothing.
		/// </summary>
		private float GetGroundSlope()
		{
			float slope = 0;
			RaycastHit hit = SphereCast(CastDirection.Below, uncrouchedHeight / 2f);

			if (hit.collider)
				slope = Vector3.Angle(Vector3.up, hit.normal);

			return slope;
		}

		private RaycastHit SphereCast(CastDirection castDir, float maxDistance)
		{
			RaycastHit hitInfo;
			// Starts at the capsule's middle, so a reach of half the height plus maxDistance
			// extends maxDistance past its top or bottom, with the capsule radius as the sphere
			// radius.
			Ray ray = new Ray(thisTransform.position + Vector3.up * (controller.height / 2f),
								Vector3.up * (castDir == CastDirection.Above ? 1 : -1));
			// With no hit the returned RaycastHit has a null collider, which callers test.
			Physics.SphereCast(ray, controller.radius, out hitInfo, (controller.height / 2f) + maxDistance, other.groundLayers, QueryTriggerInteraction.Ignore);
			
			return hitInfo;
		}
	}
}

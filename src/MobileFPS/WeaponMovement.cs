using UnityEngine;

namespace MobileFPS
{
    /// <summary>
    /// Sways and animates the weapon model from player movement and look input while the parent
    /// weapon is visible.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class WeaponMovement : MonoBehaviour
    {
        [Tooltip("This component contains the movement input (Normally is attached on the Player object).")]
        [SerializeField]
        [Header("External References")]
        private MovementInputOutput movementIO;

        [Tooltip("This component contains rotation input (look around), normally is attached on the Player object.")]
        [SerializeField]
        private LookAround lookAround;

        [Tooltip("The weapon model that we will apply the sway and animations to.")]
        [SerializeField]
        private Transform weaponModel;

        [Tooltip("How much the weapon will \"roll\" when strafing.")]
        [SerializeField]
        [Header("Strafe Sway")]
        private float strafeSway = -5f;

        [Tooltip("How fast is the rolling movement.")]
        [SerializeField]
        private float strafeSwaySpeed = 6f;


        [Tooltip("How much the weapon will rotate when looking around.")]
        [Header("Look around Sway")]
        [SerializeField]
        private Vector2 lookAroundSway = new Vector2(1, -0.5f);

        [Tooltip("How fast the weapon will rotate when looking around.")]
        [SerializeField]
        private float lookAroundSwaySpeed = 6f;

        // Cached components
        private Animator thisAnimator;
        private Weapon targetWeapon;

        // Cach the initial rotation of the weapon model
        private Quaternion initialRotation;
        // Cach the initial position of the weapon model
        private Vector3 initialPosition;

        // The hashes/id's for walking and sprinting.
        private int walkHash;
        private int sprintHash;

        // Cached boolean that is true only when the weapon is visible, so
        // we can disable movement animation when the weapon is not visible.
        private bool shouldUpdate;

        void Awake()
        {
            // Cache the components
            thisAnimator = GetComponent<Animator>();
            // The weapon's show and hide events drive shouldUpdate, so this component must sit
            // under a Weapon.
            targetWeapon = GetComponentInParent<Weapon>();

            // If we are running on a mobile device then reduce the look around
            // sway speed to minimize lags.
            if (Application.isMobilePlatform)
                lookAroundSwaySpeed *= 0.25f;
            
            // Cache the hashes of walk and sprint
            walkHash = Animator.StringToHash("Walk");
            // Hashes are cached once so Update avoids hashing strings every frame.
            sprintHash = Animator.StringToHash("Sprint");

            initialRotation = weaponModel.localRotation;
            // Captured before any sway is applied, so the model must be in its rest pose on Awake.
            initialPosition = weaponModel.localPosition;

            // Stop updating when targetWeapon is hidden
            targetWeapon.OnWasHidden += () => shouldUpdate = false;

            // Resume updating when targetWeapon is shown
            targetWeapon.OnWasShown += () => shouldUpdate = true;

            // Subscribe the function that will
            // trigger the weapon's landing animation
            // when player lands
            movementIO.onLand += () => {
                // If player has over 2 m/s velocity when landing
                if(movementIO.currentVelocity.magnitude > 2f) {
                    // Trigger the animation
                    thisAnimator.SetTrigger("Land");
                }
            };

            // Subscribe the function that will
            // trigger the jump animation
            // when the player jumps
            movementIO.onJump += () => {
                // Subscriptions are made before the null checks below, so an unassigned movementIO
                // throws here before the error message is logged.
                thisAnimator.SetTrigger("Jump");
            };

            // Error if the movementIO script is not attached.
            if (!movementIO)
            {
                Debug.LogError("WeaponMovement error: Please assign a MovementIO script in the inspector!");
                // Disabling stops Update but leaves the event subscriptions made above in place.
                this.enabled = false;
            }
            // Error if the lookAround script is not attached.
            else if (!lookAround)
            {
                Debug.LogError("WeaponMovement error: Please assign a LookAround script in the inspector!");
                this.enabled = false;
            }
            // Error if the weapon model's transform is not assigned.
            else if (!weaponModel)
            {
                Debug.LogError("WeaponMovement error: Please assign the weapon model's transform in the inspector!");
                this.enabled = false;
            }
        }

        /// <summary>
        /// Walk needs speed above about 0.55 m/s and sprint above about 1.73 m/s, since
        /// sqrMagnitude is compared with 0.3 and 3.
        /// </summary>
        void Update()
        {
            // Don't update if the weapon is invisible.
            if (!shouldUpdate)
                return;

            // Set the bool parameters of the animator. The input will be recieved from the movementIO script,
            // and it is true only when the player is actually walking/sprinting and he's velocity is over 0.3 meter per second

            // Pass in the value of walk
            thisAnimator.SetBool(walkHash, movementIO.isWalking && movementIO.currentVelocity.sqrMagnitude > 0.3f);

            // Pass in the value of sprint
            thisAnimator.SetBool(sprintHash, movementIO.isSprinting && movementIO.currentVelocity.sqrMagnitude > 3f);


            // Obtain movement input
            var translatInput = movementIO.movementInput;

            // Obtain look around input
            var lookInput = lookAround.input;

            // Find a quaternion based off of movement input,
            // model will rotate using the strafeSway max amount.
            var deltaRotation1 = Quaternion.Euler(0f, 0f, strafeSway * translatInput.x);

            // Find a quaternion based off of look around input,
            // model will be rotated using the lookAroundSway.x and lookAroundSway.y,
            // which are the max amounts.
            var deltaRotation2 = Quaternion.Euler(
                lookAroundSway.x * lookInput.y,
                lookAroundSway.y * lookInput.x,
                0f
                );

            // Find a final quaternion using the above quaternions
            var finalRotation = Quaternion.Lerp(
                      Quaternion.Inverse(initialRotation) * weaponModel.localRotation,
                      deltaRotation1 * deltaRotation2,
                      Time.deltaTime * strafeSwaySpeed);

            // Lerp starts from the current sway without initialRotation, so sway is smoothed
            // toward the target frame by frame rather than set directly.
            weaponModel.localRotation = initialRotation * finalRotation;
        }
    }

}

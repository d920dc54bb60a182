using UnityEngine;

namespace MobileFPS
{
    // Holds the movement input (written by the on-screen controls)
    // and the movement state (written by the movement script, e.g. PlayerMovement),
    // so other scripts can read them without knowing the movement script.
    public class MovementInputOutput : MonoBehaviour
    {
        // Invoked when the player jumps
        public event System.Action onJump;
        // Invoked when the player lands
        public event System.Action onLand;

        //----------------Input----------------
        // x is strafe (left/right), z is forward/back.
        public Vector3 movementInput;
        public bool tryJump;
        public bool tryCrouch;
        public bool trySprint;

        //----------------State----------------
        public bool isGrounded;
        public bool previouslyGrounded;
        public bool isWalking;
        public bool isSprinting;
        public bool isCrouched;
        public bool isJumping;
        public bool canCrouch;
        public bool previouslyTriedCrouching;
        public Vector3 currentVelocity;

        // Invokes onJump event
        protected void OnJump()
        {
            // If the event is not null (meaning there are subscribers)
            if (onJump != null)
                onJump();
        }

        // Invokes onLand event
        protected void OnLand()
        {
            // If the event is not null (meaning there are subscribers)
            if (onLand != null)
                onLand();
        }
    }
}

using UnityEngine;

namespace MobileFPS
{
    /// <summary>
    /// Turns the player left/right and its camera up/down from the look input written by the
    /// on-screen controls. Disabling it (e.g. while the weapon wheel is open) stops looking.
    /// </summary>
    public class LookAround : MonoBehaviour
    {
        // The look input: x turns left/right, y looks up/down.
        public Vector2 input;

        [Tooltip("The camera that looks up and down, normally a child of the player.")]
        [SerializeField]
        private Transform cameraTransform;

        [Tooltip("How many degrees per second a full input turns.")]
        [SerializeField]
        private float sensitivity = 120f;

        [Tooltip("How far the camera can look up or down, in degrees.")]
        [SerializeField]
        private float maxPitch = 80f;

        // Our transform
        private Transform thisTransform;
        // The camera's rotation at the start, pitch is applied on top of it.
        private Quaternion initialCameraRotation;
        // How far the camera looks up(negative) or down(positive).
        private float pitch;

        private void Start()
        {
            thisTransform = transform;

            if (cameraTransform)
                initialCameraRotation = cameraTransform.localRotation;
        }

        private void Update()
        {
            // Turn the player left/right about the world up.
            float yaw = input.x * sensitivity * Time.deltaTime;
            thisTransform.rotation = Quaternion.AngleAxis(yaw, Vector3.up) * thisTransform.rotation;

            if (!cameraTransform)
                return;

            // Look up/down about the camera's local X, a positive input looks up.
            pitch = Mathf.Clamp(pitch - input.y * sensitivity * Time.deltaTime, -maxPitch, maxPitch);
            cameraTransform.localRotation = initialCameraRotation * Quaternion.Euler(pitch, 0f, 0f);
        }
    }
}

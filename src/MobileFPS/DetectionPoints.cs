using UnityEngine;

namespace MobileFPS
{
    /// <summary>
    /// Used for moving the detection point on the player. This ensures
    /// the enemies will always take the correct aiming point/s.
    /// </summary>
    public class DetectionPoints : MonoBehaviour
    {
        [SerializeField][Tooltip("CharacterController component attached to the player.")]
        CharacterController controller;
        /* Points like shoulders, neck and head should be in here */
        [SerializeField][Tooltip("Points like shoulders, neck and head should be in here.")]
        Transform[] upperPoints;
        /* Points like stomach and hips should be in here */
        [SerializeField][Tooltip("Points like stomach and hips should be in here")]
        Transform[] middlePoints;

        float lastControllerHeight;

        void Start()
        {
            lastControllerHeight = controller.height;
        }

        /// <summary>
        /// Moves the aiming points by the change in controller height, so crouching from 2 to 1.2
        /// lowers each point by 0.8.
        /// </summary>
        void Update()
        {
            if (lastControllerHeight != controller.height)
            {
                TranslatePoints(upperPoints, Vector3.up * (controller.height - lastControllerHeight));
                TranslatePoints(middlePoints, Vector3.up * (controller.height - lastControllerHeight));
            }

            // Stored every frame so each height change is applied once, not added again on later
            // frames.
            lastControllerHeight = controller.height;
        }

        void TranslatePoints(Transform[] points, Vector3 translation)
        {
            for (int i = 0; i < points.Length; i++)
            {
                points[i].position += translation;
            }
        }
    }
}

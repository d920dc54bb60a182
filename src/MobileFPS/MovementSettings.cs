using System;
using UnityEngine;

namespace MobileFPS
{
    /// <summary>
    /// Plain serializable groups of tuning values, so they show as nested sections in the
    /// Inspector.
    /// </summary>
    [Serializable]
    public class MovementSettings
    {
        /// <summary>
        /// This class contains a set of settings for this FPS "engine".
        /// These are used in 'PlayerMovement.cs'.
        /// </summary>

        //Movement speed on the direction the player is looking towards.
        public float forwardSpeed = 3.5f;
        //Speed on the x axis.
        public float strafeSpeed = 3f;
        //Speed on the back direction (relative to the direction the player is looking at).
        public float backSpeed = 3f;

        //How fast can the player reach the maximum speed.
        public float acceleration = 8f;
        //How fast will the player decelerate when touching a surface.
        public float deceleration = 8f;

        //When this is 0, player sliding from platform edges is not using inertia (looks artificial)
        //When it's 1, it has full inertia.
        public float inertiaFactor = 0.15f;
    }

    [Serializable]
    public class SprintSettings
    {
        //Auto-explanatory.
        public float duration = 12f;

        //How fast will the player run when sprinting.
        public float moveSpeedMultiplier = 1.7f;

        //Delay before recovering sprint.
        public float recoverDelay = 2f;
        //When the player is standing still.
        public float standRecoverSpeed = 4f;
        //When walking/running.
        public float walkRecoverSpeed = 2f;
    }

    [Serializable]
    public class CrouchSettings
    {
        //How fast will the player walk/run when crouching.
        public float moveSpeedMultiplier = 0.6f;

        //How far from the ground will the camera be when crouching.
        public float crouchedHeight = 1f;

        //Used just for the animation between standing and crouching.
        public float crouchSpeed = 6f;
    }

    [Serializable]
    public class JumpSettings
    {
        //How high will the player jump before getting pushed back by gravity.
        public float jumpHeight = 1f;

        //When jumping, an extra force equal to player velocity * extraHeight will be added.
        public float extraHeight = 0.25f;
    }

    [Serializable]
    public class FallSettings
    {
        //How fast will the player fall.
        public float gravity = 20f;

        //Controls how will the player movement will behave in the air.
        public float airControl = 0.5f;

        //The player can only fall as fast as this value.
        public float maxFallSpeed = 100f;
    }

    [Serializable]
    public class SlidingSettings
    {
        //On what angle will the player start sliding down.
        public float minSlideAngle = 30f;
        //Lower value means faster sliding, high value means slower sliding.
        public float slideRate = 10f;
        //Determines how fast will the player stop when on a slope.
        public float stopRate = 3f;
    }

    [Serializable]
    public class PhysicsSettings
    {
        //Determines how heavy will other dynamic objects get pushed.
        public float pushForce = 1000f;
    }

    [Serializable]
    public class OtherSettings
    {
        //Masks for what is ground.
        public LayerMask groundLayers;

        //Used when player is walking DOWN, not UP.
        //If this is 0, when the player goes down a ramp it will get off the ground (because the CharacterController moves at constant speed),
        //then when it touches the ground it will regain speed quickly, making it look unrealistic. If this value is high, the player will stick to the ground.
        public float stickToGroundRate = 1f;
    }

    [Serializable]
    public class AimSettings
    {
        //How fast the player moves when aiming.
        public float moveSpeedMultiplier = 0.4f;
    }
}

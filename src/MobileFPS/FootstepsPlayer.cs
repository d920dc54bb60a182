using UnityEngine;

namespace MobileFPS
{
    /// <summary>
    /// This script plays the footstep sounds and landing sounds based on player velocity.
    /// </summary>

    public class FootstepsPlayer : MonoBehaviour
    {
        /// <summary>
        /// Choose what is the order of footstep sounds that will be played.
        /// </summary>
        [SerializeField, Tooltip("What method to use when selecting the audio clips, for example the clips will be selected randomly if the \"Random\" method is selected.")]
        FootstepsPlayMethod playMethod;

        [SerializeField, Header("Clips"), Tooltip("This is a list will all the footstep audio clips.")]
        AudioClip[] footstepClips;

        [SerializeField, Tooltip("The audio clip played when jumping.")]
        AudioClip jumpClip;
        [SerializeField, Tooltip("The audio clip played when landing.")]
        AudioClip landClip;


        [SerializeField, Header("External References"), Tooltip("This component contains the current player velocity, used for calculating when to play the footstep clips.")]
        MovementInputOutput movementIO;



        [SerializeField, Tooltip("An audio source that should be placed where the left foot would be.")]
        AudioSource leftFootAudio;
        [SerializeField, Tooltip("An audio source that should be placed where the right foot would be.")]
        AudioSource rightFootAudio;

        //Either left of right foot.
        Foot lastGroundedFoot;

        float distanceAccumulated;

        //Useful for landing sounds.
        float lastLandingTime;

        //Index of the last played footstep clip.
        int lastPlayedClip;



        //How far the player should walk before playing one footstep.
        [SerializeField, Header("Distance Between Steps"), Tooltip("The distance between steps when crouching.")]
        float crouchStepDistance = 1f;
        [SerializeField, Tooltip("The distance between steps when walking.")]
        float walkStepDistance = 1.8f;
        [SerializeField, Tooltip("The distance between steps when sprinting.")]
        float sprintStepDistance = 1.7f;



        //Volume settings based on player movement state.
        [SerializeField, Header("Volume"), Tooltip("Footstep volume when crouching.")]
        float crouchPlayVolume = 0.2f;
        [SerializeField, Tooltip("Footstep volume when walking.")]
        float walkPlayVolume = 0.35f;
        [SerializeField, Tooltip("Footstep volume when sprinting.")]
        float sprintPlayVolume = 0.7f;

        [SerializeField, Tooltip("Jump clip volume.")]
        float jumpVolume = 0.7f;
        [SerializeField, Tooltip("Land clip volume.")]
        float landVolume = 0.7f;



        [SerializeField, Header("Other"), Tooltip("Threeshold for landing speed, useful for playing the landing clip only when landing hard.")]
        float minLandSpeed = 1f;
        [SerializeField, Tooltip("Useful for avoiding playing multiple clips at once.")]
        float minTimeBetweenLandings = 1f;

        void Start()
        {
            // Jump and land sounds always use the left foot source.
            movementIO.onJump += () => { leftFootAudio.PlayOneShot(jumpClip, jumpVolume); };

            movementIO.onLand += () =>
                {
                    // Landing is heard only above minLandSpeed and at most once per
                    // minTimeBetweenLandings; resetting the distance stops a footstep from playing
                    // right after the landing.
                    if (movementIO.currentVelocity.magnitude > minLandSpeed && Time.time > lastLandingTime + minTimeBetweenLandings)
                    {
                        leftFootAudio.PlayOneShot(landClip, landVolume);
                        lastLandingTime = Time.time;
                        distanceAccumulated = 0f;
                    }
                };
        }

        void FixedUpdate()
        {
            // No distance accumulates in the air, so a jump never triggers steps.
            if (!movementIO.isGrounded)
            {
                return;
            }

            distanceAccumulated += movementIO.currentVelocity.magnitude * Time.fixedDeltaTime;

            float stepDist = GetCurrentStepDistance();

            // Distance moved during physics steps decides when a step plays. At walk speed 3.5 and
            // walkStepDistance 1.8, that is about one step every 0.5 s.
            if (distanceAccumulated > stepDist)
            {
                PlayFootstep();

                distanceAccumulated = 0f;
            }
        }

        void PlayFootstep()
        {
            //Get the index.
            if (playMethod == FootstepsPlayMethod.Random)
            {
                //Generates a random index.
                lastPlayedClip = Random.Range(0, footstepClips.Length);
            }
            else if (playMethod == FootstepsPlayMethod.RandomExcludeLast)
            {
                //I'm filtering the last clip because random might select the same clip.
                //I don't want to play the same clip twice.

                //Put the last played clip at the start of the array.
                AudioClip aux = footstepClips[0];
                // Swaps the previous clip into slot 0; the Range(1, Length) below then cannot pick
                // it. This needs at least two clips.
                footstepClips[0] = footstepClips[lastPlayedClip];
                footstepClips[lastPlayedClip] = aux;

                //Now pick a new clip without filtering the last played one.
                lastPlayedClip = Random.Range(1, footstepClips.Length);
            }
            else if (playMethod == FootstepsPlayMethod.Sequential)
            {
                // Wraps to the start: with 4 clips, index 3 is followed by 0.
                lastPlayedClip = (int)Mathf.Repeat(lastPlayedClip + 1, footstepClips.Length);
            }

            AudioSource footSound = null;

            //Alternate left and right foot.
            if (lastGroundedFoot == Foot.Right)
            {
                footSound = rightFootAudio;
            }
            else
            {
                footSound = leftFootAudio;
            }

            // Toggles the foot after choosing the source, so sounds alternate between the two
            // feet.
            lastGroundedFoot = lastGroundedFoot == Foot.Right ? Foot.Left : Foot.Right;

            float volumeToPlay = GetCurrentTargetVolume();

            footSound.PlayOneShot(footstepClips[lastPlayedClip], volumeToPlay);
        }

        //Returns step distance based on player movement state.
        float GetCurrentStepDistance()
        {
            // Crouch is checked before sprint, so crouching wins when both flags are set.
            float dist = walkStepDistance;

            if (movementIO.isCrouched)
            {
                dist = crouchStepDistance;
            }
            else if (movementIO.isSprinting)
            {
                dist = sprintStepDistance;
            }

            return dist;
        }

        //Returns volume based on player movement state.
        float GetCurrentTargetVolume()
        {
            // Same priority as the step distance: crouch first, then sprint, then walk.
            float volume = walkPlayVolume;

            if (movementIO.isCrouched)
            {
                volume = crouchPlayVolume;
            }
            else if (movementIO.isSprinting)
            {
                volume = sprintPlayVolume;
            }

            return volume;
        }
    }
}

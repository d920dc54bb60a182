/*
 * Keeps the player's health between 0 and 100 and routes every change through one clamping method,
 * which reports the change as an event, fires the death event at zero and plays a sound for large
 * losses. Outside damage, restores, per-frame regeneration, respawn and hard landings all pass a
 * change type that picks the death message and the sound. Start subscribes to the movement
 * component's land event and to the player events, so landings only deal damage after it has run.
 */
using UnityEngine;

namespace MobileFPS
{
    public class PlayerHealth : PlayerEventsReceiver, IDamageable
    {
        [SerializeField, Tooltip("When landing does damage, this is the AudioClip that will be played.")]
        AudioClip hardLandClip;

        [SerializeField, Tooltip("When this entity gets hit, a random AudioClip from this list will be played.")]
        AudioClip[] painClips;

        [SerializeField, Tooltip("This is the AudioClip played when this entity dies."), Header("Death")]
        AudioClip deathClip;

        [SerializeField, Tooltip("You should probably drag 'PlayerMovement' script in here."), Header("External References")]
        MovementInputOutput movementIO;

        [SerializeField, Tooltip("How much health does this entity have? (At the start).")]
        float _health = 100f;
        /// <summary>
        /// Read-only outside the class; after the first change the clamp holds it within 0 to 100,
        /// whatever the inspector's starting value.
        /// </summary>
        public float health { get { return _health; } }

        [SerializeField, Tooltip("What is the surface type of this entity? Human skin, metal, wood?.")]
        SurfaceType _surfaceType = SurfaceType.HumanSkin;
        public SurfaceType surfaceType { get { return _surfaceType; } }

        [SerializeField, Tooltip("If this is enabled, the message below will be displayed on the screen.")]
        bool displayMessages = true;

        [SerializeField, Tooltip("This message is displayed on the screen when killed by someone.")]
        string regularDeathMessage = "Rest in peace!";

        [Tooltip("This message is displayed on the screen when killed by fall damage."), SerializeField]
        string fallToDeathMessage = "I believe I can fly... I ... ouch..";

        [SerializeField, Tooltip("If the speed when landing is less than this value, there will be no damage."), Header("Fall Damage")]
        float minDamageSpeed = 10f;

        [Tooltip("If the speed when landing is greater than this value, there will be no greater damage than 'maxFallDamage'."), SerializeField]
        float maxDamageSpeed = 60f;

        [Tooltip("Maximum damage from a fall."), SerializeField]
        float maxFallDamage = 100f;

        [SerializeField, Tooltip("Should the health of this entity regenerate?."), Header("Health Regeneration")]
        bool regenerateHealth = true;

        [Tooltip("How much in one second the health will regenerate."), SerializeField]
        float healthRegenRate = 1f;

        void Start()
        {
            movementIO.onLand += HandleOnLand;

            playerEvents.OnDeath += () => { AudioSource.PlayClipAtPoint(deathClip, transform.position); };

            // Adding 100 fills health from any level, e.g. 0 + 100 = 100.
            playerEvents.OnRespawn += () => { AddjustHealth(100f, HealthChangeType.DirectRestore); };
        }

        void Update()
        {
            if (regenerateHealth)
            {
                // At rate 1 and 60 frames per second this adds about 0.017 per frame; at full
                // health the clamp makes the reported delta 0, but the change event still fires
                // each frame.
                AddjustHealth(healthRegenRate * Time.deltaTime, HealthChangeType.Regeneration);
            }
        }

        public void ReceiveDamage(float damage)
        {
            // The sign of the input is ignored: 20 and -20 both subtract 20.
            AddjustHealth(-Mathf.Abs(damage), HealthChangeType.DirectDamage);
        }

        public void RestoreHealth(float amount)
        {
            // The amount is passed as given, so its sign decides the direction.
            AddjustHealth(amount, HealthChangeType.DirectRestore);
        }

        void AddjustHealth(float amount, HealthChangeType changeType)
        {
            float curHealth = _health;
            // Example: health 30 with amount -50 clamps to 0, so the reported delta is -20, not
            // -50.
            _health = Mathf.Clamp(_health + amount, 0f, 100f);

            playerEvents.TriggerHealthChange(_health - curHealth, _health, changeType);

            if (_health == 0f)
            {
                // The death event fires every time health ends at 0, even when it already was 0;
                // the message below only shows on the step from above 0.
                playerEvents.TriggerOnDeath();

                if (displayMessages && curHealth > 0f)
                {
                    if (changeType == HealthChangeType.FallDamage)
                    {
                        MessageStack.instance.DisplayMessage(fallToDeathMessage);
                    }
                    else if (changeType == HealthChangeType.DirectDamage) //For regeneration, we would not be here anyway.
                    {
                        MessageStack.instance.DisplayMessage(regularDeathMessage);
                    }
                }
            }

            //If the change is big, play sound.
            //No regen will pass this condition because amount is too small (frame-based).
            if (amount < -10f)
            {
                // This checks the requested amount, not the clamped delta, so 50 damage at 5
                // health still plays a sound.
                if (changeType == HealthChangeType.FallDamage)
                {
                    AudioSource.PlayClipAtPoint(hardLandClip, transform.position);
                }
                else
                {
                    // The length check keeps Random.Range(0, 0) from indexing an empty array.
                    if (painClips.Length > 0)
                        AudioSource.PlayClipAtPoint(painClips[Random.Range(0, painClips.Length)], transform.position);
                }
            }
        }

        void HandleOnLand()
        {
            // Only vertical speed counts, so horizontal speed at landing never adds damage.
            float currentSpeed = Mathf.Abs(movementIO.currentVelocity.y);

            // Speed equal to the threshold deals nothing; just above the default 10 the damage
            // starts near 10 / 60 × 100 ≈ 16.7, not at 0.
            if (currentSpeed > minDamageSpeed)
            {
                // Damage scales linearly with speed over maxDamageSpeed, up to maxFallDamage. At 30
                // with the defaults (60, 100) that is 0.5 × 100 = 50 damage; the health clamp
                // keeps health from going below 0.
                float fallDamagePercent = Mathf.Min(currentSpeed / maxDamageSpeed, 1f);
                float finalDamage = fallDamagePercent * maxFallDamage;

                // With the defaults every fall that deals damage loses more than 10, so the
                // hard-landing clip plays instead of a pain clip.
                AddjustHealth(-finalDamage, HealthChangeType.FallDamage);
            }
        }
    }
}

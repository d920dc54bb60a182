/*
 * Holds a monster's health and routes every change through AddjustHealth. That method clamps
 * health between 0 and the starting value, reports the applied change through monsterEvents,
 * raises death at 0 and plays a reaction for large hits. Damage and restore come from outside
 * through ReceiveDamage and RestoreHealth, while Update adds regeneration each frame. Start must
 * run first: it records the maximum, subscribes HandleDeath to OnDeath and finds, by name, the HUD
 * objects that HandleDeath uses to show the kill.
 */
using UnityEngine;

namespace MobileFPS
{
    public class MonsterHealth : MonsterEventsReceiver, IDamageable
    {
        // Common
        public float health { get { return _health; } }
        public SurfaceType surfaceType { get { return _surfaceType; } }
        [ Tooltip( "How much health does this entity have? (At the start)." ) ]
        [ SerializeField ] private float _health = 100;
        [ Tooltip( "What is the surface type of this entity? Human skin, metal, wood?." ) ]
        [ SerializeField ] private SurfaceType _surfaceType = SurfaceType.SpiderSkin;

        // Health Regeneration
        [ Tooltip( "Should the health of this entity regenerate?." ) ]
        [ SerializeField ] [ Header( "Health Regeneration" ) ] private bool regenerateHealth = true;
        [ Tooltip( "How much in one second the health will regenerate." ) ]
        [ SerializeField ] private float healthRegenRate = 1.0f;

        // Death
        [ SerializeField ] [ Tooltip( "When this entity dies, a random audio clip from this list will be played." ) ] [ Header( "Death" ) ] private AudioClip[] deathClips;
        [ SerializeField ] [ Tooltip( "When this entity gets hit, a random audio clip from this list will be played." ) ] private AudioClip[] getHitClips;
        
        // External references
        [ SerializeField ] [ Tooltip( "The Animator component attached to this entity." ) ] [ Header( "External References" ) ] private Animator monsterAnimator;
        [ SerializeField ] [ Tooltip( "The AudioSource component used for all this entity's sounds, like dying and attacking.") ] private AudioSource monsterAudio;

        private bl_HUDText m_HudText;
        private Transform hudPoint;
        /// <summary>
        /// The starting _health, used as the cap.
        /// </summary>
        private float maxHealth;

        // Common
        private void Start ()
        {
            monsterEvents.OnDeath += HandleDeath;
            maxHealth = _health;
            // Both objects are looked up once by scene name; HandleDeath needs them.
            m_HudText = UnityEngine.GameObject.Find ("HUDText").GetComponent < bl_HUDText>();
            hudPoint = UnityEngine.GameObject.Find ("HudTextPoint").transform;
        }

        // Regeneration
        private void Update ()
        {
            if( regenerateHealth == true )
            {
                // Runs even at full health; the clamp holds health at the cap and the event then
                // reports a change of 0.
                AddjustHealth ( healthRegenRate * Time.deltaTime, HealthChangeType.Regeneration );
            }
        }

        // Actions
        public void ReceiveDamage ( float damage )
        {
            // Abs makes input of either sign count as damage: 10 and -10 both subtract 10.
            AddjustHealth ( -Mathf.Abs ( damage ), HealthChangeType.DirectDamage );
        }

        public void RestoreHealth ( float amount )
        {
            // Passed through unchanged, so a negative amount lowers health like damage.
            AddjustHealth ( amount, HealthChangeType.DirectRestore );
        }

        // Core
        private void AddjustHealth ( float amount, HealthChangeType changeType )
        {
            float oldHealth = _health;
            
            // Health is capped at the starting _health, and reaching 0 raises OnDeath.
            _health = Mathf.Clamp ( _health + amount, 0, maxHealth );

            // Reports the applied change, not the requested one: at 95 of 100, a restore of 10
            // reports 5.
            monsterEvents.TriggerHealthChange ( _health - oldHealth, _health, changeType );

            // TriggerOnDeath raises OnDeath only once until a respawn, however often this
            // reaches 0.
            if( _health == 0 )
            {
                monsterEvents.TriggerOnDeath ();
            }

            else if( amount < -15 )
            {
                // Only hits above 15 damage play the reaction, e.g. 20 damage gives -20;
                // regeneration and small hits never do.
                monsterAnimator.SetTrigger ( "GetHit" );

                if( getHitClips.Length > 0 )
                {
                    monsterAudio.PlayOneShot ( getHitClips [ UnityEngine.Random.Range ( 0, getHitClips.Length ) ] );
                }
            }
        }
        
        private void HandleDeath ()
        {
            if( deathClips.Length > 0 )
            {
                monsterAudio.PlayOneShot ( deathClips [ UnityEngine.Random.Range ( 0, deathClips.Length ) ] );
            }

            // Shows "+1" at the HUD point, then updates the global kill and remaining counts.
            m_HudText.NewText ("+1", hudPoint, Color.red, 80, bl_Guidance.Up );
            GamePlayUI.EnemysKill++;
            LevelCreator.zombieCount--;

            monsterAnimator.SetTrigger ( "Die" );
        }
    }
}

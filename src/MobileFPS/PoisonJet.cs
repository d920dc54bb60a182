/*
 * Aims and fires a spider's poison particle jet. StartJet records the target and turns the jet on
 * after startDelay. From then on Update keeps the transform pointed just above the target every
 * frame. Each colliding particle damages any IDamageable it hits, unless that object is a Target
 * of this spider's own group, and StopJet turns the particles and sound off.
 */
using UnityEngine;

namespace MobileFPS
{
    public class PoisonJet : MonoBehaviour
    {
        [ Tooltip( "'ParticleSystem' component of the jet." ) ]
        [ SerializeField ] private ParticleSystem jetParticles;
        [ Tooltip( "This is the looping AudioSource that will be used for the jet sound." ) ]
        [ SerializeField ] private AudioSource jetAudio;
        [ Tooltip( "The 'Target' script attached to the Spider." ) ]
        [ SerializeField ] private Target thisTarget;

        [ Tooltip( "Time between attack triggering and jet start." )]
        [ SerializeField ] private float startDelay = 0.5f;
        [ Tooltip( "Vertical offset when aiming the jet." ) ]
        [ SerializeField ] private float aimHeight = 1.0f;
        [ Tooltip( "When a jet particle collides, it will do this damage." ) ]
        [ SerializeField ] private float damagePerParticle = 5f;

        private Transform thisTransform;
        /// <summary>
        /// Set by StartJet; while it is non-null, Update aims at it.
        /// </summary>
        private Transform currentTarget;
        private bool active;

        private void Start ()
        {
            thisTransform = transform;
        }

        private void Update ()
        {
            if( currentTarget == null )
            {
                return;
            }

            // Aims aimHeight above the target's position, e.g. 1.0 unit up by default.
            thisTransform.LookAt ( currentTarget.position + Vector3.up * aimHeight );
        }

        private void OnParticleCollision ( GameObject other )
        {
            // Unity calls this for objects hit by the jet particles when the system sends
            // collision messages.
            IDamageable damageProviderScript = other.GetComponent< IDamageable >();

            if( damageProviderScript != null )
            {
                Target targetScript = other.GetComponent< Target >();
                
                // && binds before ||, so damage applies to damageables without a Target and to
                // Targets of another group, sparing this spider's own group.
                if( targetScript != null && targetScript.group != thisTarget.group || targetScript == null )
                {
                    damageProviderScript.ReceiveDamage ( damagePerParticle );
                }
            }
        }

        // Actions
        public void StartJet ( Transform target )
        {
            // Only the effects are delayed; the target is set at once, so aiming starts
            // immediately.
            StartCoroutine ( StartJetWithDelay () );
            currentTarget = target;
        }

        /// <summary>
        /// Stopping also cancels a pending start coroutine, so a jet stopped within startDelay
        /// of starting stays off.
        /// </summary>
        public void StopJet ()
        {
            StopAllCoroutines ();
            jetParticles.Stop ();

            if( jetAudio != null )
            {
                jetAudio.Stop ();
            }
        }
        
        private System.Collections.IEnumerator StartJetWithDelay ()
        {
            yield return new WaitForSeconds ( startDelay );
            
            // jetAudio is optional; the particle system is not.
            jetParticles.Play ();

            if( jetAudio != null )
            {
                jetAudio.Play ();
            }
        }
    }
}

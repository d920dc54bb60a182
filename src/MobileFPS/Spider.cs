/*
 * Drives a spider from GeneralAI perception through two delegate layers, run by a coroutine every
 * 1/updateRate seconds. Each tick drops a dead target, runs DetectTargets, then calls the combat
 * layer; the movement layer runs only when the combat layer returns false. Combat moves from
 * WaitForTargets to UpdateChasing to UpdateAttack and back by reassigning combatLayer, and
 * movement alternates UpdateIdle and UpdatePatrol the same way. Both layers share currentState, so
 * each handler runs its entry step whenever the state it owns differs from the current one. Death
 * stops the coroutine.
 */
using UnityEngine;
using System.Collections;

namespace MobileFPS
{
    [ RequireComponent( typeof( Animator ) ) ]
    [ RequireComponent( typeof( UnityEngine.NavMeshAgent ) ) ]
	public class Spider : GeneralAI
	{
        [ Tooltip( "Maximum movement speed of the spider.") ] [ Header( "Movement Speed" ) ] 
        [ SerializeField ] private float movementSpeed = 1.5f;

        [ Tooltip( "Speed factor of the walking animation." ) ] [ Header( "Animator Clips" ) ]
		[ SerializeField ] private float walkAnimSpeed = 1.2f;
        [Tooltip ("Speed factor of the attack animation.")]
        [ SerializeField ] private float attackAnimSpeed = 1.0f;
        [ SerializeField ] [ Tooltip( "When the spider attacks, a random AudioClip from this list is played." ) ] private AudioClip[] attackClips;

        [ Tooltip( "The minimum distance at which the spider attacks.")  ] [ Header( "Ranged Combat" ) ]
		[ SerializeField ] private float attackDistance = 4.0f;
        [Tooltip ("How long the spider will stay in the attack state.")]
        [ SerializeField ] private float attackDuration = 2.0f;
        [ Tooltip( "PoisonJet script that handles the poison jet and damage (usually is attached around the head)." ) ]
        [ SerializeField ] private PoisonJet poisonJet;

        private Animator thisAnimator;
        /// <summary>
        /// Patrol handler, either UpdateIdle or UpdatePatrol.
        /// </summary>
        private System.Action movementLayer;
        private delegate bool BoolDelegate();

        /// <summary>
        /// Returns true when it handled the tick, which skips movement.
        /// </summary>
        private BoolDelegate combatLayer;
        /// <summary>
        /// Time.time at which the current attack cycle ends and range is checked again.
        /// </summary>
        private float nextAttackFinishTime;

        // Common
		protected override void Start ()
		{
			base.Start ();

			thisAnimator = GetComponent< Animator >();
			movementLayer = UpdateIdle;
            combatLayer = WaitForTargets;

            // HandleDeath stops UpdateAI, ending all decisions on death.
            monsterEvents.OnDeath += HandleDeath;

            // Starts after base.Start, which builds the lists and the cached wait this loop uses.
            StartCoroutine ( UpdateAI () );
		}

        // Core
		private IEnumerator UpdateAI ()
		{
            while( true )
            {
                yield return yield_timeBetweenUpdates;

                // Dead targets can stay in the trigger, so they are removed here and the jet is
                // stopped.
                if( currentTarget != null && currentTarget.isAlive == false )
                {
                    combatLayer = WaitForTargets;

                    targetsInTrigger.Remove ( currentTarget );
                    currentTarget = null;
                    
                    detectionMeter = 0;
                    poisonJet.StopJet ();
                }

                DetectTargets ();

                // A null combat layer also lets movement run.
                if( ( combatLayer == null || combatLayer () == false ) && movementLayer != null )
                {
                    movementLayer ();
                }
            }

        }

        private void UpdateIdle ()
        {
            if( currentState != EnemyState.Idle )
            {
                // The pause is drawn once on entering Idle, 3 to 5 s with the defaults.
                nextPatrolTime = Time.time + Random.Range ( patrolPauseLength.x, patrolPauseLength.y );
                currentState = EnemyState.Idle;
                thisAnimator.SetTrigger ( "Idle" );
            }

            if( Time.time > nextPatrolTime )
            {
                movementLayer = UpdatePatrol;
            }
        }
        
        private void UpdatePatrol ()
        {
            if( currentState != EnemyState.Patrol )
            {
                thisAnimator.SetTrigger ( "Walk" );

                currentState = EnemyState.Patrol;
                thisAgent.Resume ();
                // Waypoints are searched again around the spawn position each time a patrol
                // starts.
                FindCloseWaypoints ();
                // Any nearby waypoint may be picked, not only the nearest.
                nextWaypoint = waypoints [ Random.Range ( 0, waypoints.Length ) ].position;
                thisAgent.speed = movementSpeed;
                // Zero makes the agent walk onto the waypoint; the 0.1 check below then ends the
                // leg.
                thisAgent.stoppingDistance = 0;
                thisAgent.SetDestination ( nextWaypoint );

            }

            else
            {
                if( thisAgent.remainingDistance < 0.1f )
                {
                    movementLayer = UpdateIdle;
                }
            }
        }

        // Combat Layer
        private bool UpdateChasing ()
        {
            if( currentTarget == null )
            {
                combatLayer = WaitForTargets;

                return false;
            }

            if( currentState != EnemyState.Chasing )
            {
                currentState = EnemyState.Chasing;
                thisAgent.Resume();
                thisAgent.stoppingDistance = 1.0f;// 攻撃の場合は1.0fで追跡
                thisAgent.SetDestination ( currentTarget.attackPoint );
                thisAnimator.SetTrigger ( "Walk" );
            }

            // An empty trigger means every target has left, so chasing ends.
            if( targetsInTrigger.Count == 0 )
            {
                combatLayer = WaitForTargets;

                return false;
            }
            
            // Within attackDistance of attackPoint, the attack entry step runs on the next tick.
            if( Vector3.Distance ( thisTransform.position, currentTarget.attackPoint ) < attackDistance )
            {
                combatLayer = UpdateAttack;

                return true;
            }
            
            if( ( currentTarget != null ))
            {
                // The destination is refreshed each tick as the target moves.
                thisAgent.SetDestination ( currentTarget.attackPoint );

                if( targetInSight == false )
                {
                    // Adds one tick's length while out of sight: at updateRate 10 and
                    // loseTargetTime 3, about 30 blind ticks drop the target.
                    lostTargetMeter = Mathf.Clamp ( lostTargetMeter + ( 1.0f / updateRate ), 0, loseTargetTime );
                }
                
                // Within 0.1 of the limit counts as full, which allows for rounding in the float
                // sums.
                if( System.Math.Abs ( lostTargetMeter - loseTargetTime ) < 0.1f )
                {
                    // Movement runs this tick; on the next tick the null check switches back to
                    // WaitForTargets.
                    currentTarget = null;
                    
                    return false;
                }
                
                return true;
            }
            
            combatLayer = WaitForTargets;

            return false;
        }
        
        private bool UpdateAttack ()
        {
            if( currentState != EnemyState.Attack )
            {
                // The agent stops here and is resumed when chasing or patrol starts again.
                thisAgent.Stop ();
                currentState = EnemyState.Attack;
                thisAnimator.SetTrigger ( "Attack" );
                
                nextAttackFinishTime = Time.time + attackDuration;

                rotateTowardsTarget = true;
                // The jet aims at the target's transform.
                poisonJet.StartJet ( currentTarget.transform );

                PlayAttackClip ();
            }
            
            if( currentTarget == null )
            {
                combatLayer = WaitForTargets;

                return false;
            }
            
            // Every attackDuration seconds range is checked again: out of range returns to chasing
            // and stops the jet, while in range starts another attack cycle.
            if( Time.time > nextAttackFinishTime )
            {
                if( Vector3.Distance ( thisTransform.position, currentTarget.attackPoint ) > attackDistance )
                {
                    combatLayer = UpdateChasing;

                    rotateTowardsTarget = false;
                    poisonJet.StopJet ();
                }
				
                else
                {
                    // An attack isn't finalized yet, we should attack again
                    thisAnimator.SetTrigger ( "Attack" );
                    nextAttackFinishTime = Time.time + attackDuration;
                }
                
            }

            // Attacking always claims the tick, so the spider does not patrol mid-attack.
            return true;
        }

        // Not in combat
        private bool WaitForTargets ()
        {
            // UpdateChasing first runs on the next tick, but returning true still blocks movement
            // now.
            if( currentTarget != null )
            {
                combatLayer = UpdateChasing;

                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Plays a random clip other than the last one played: indices 1..Length-1 are drawn, and
        /// the played clip is swapped into slot 0. With [A, B, C], drawing 2 plays C and leaves [C,
        /// B, A], so C cannot repeat next time. A single clip always plays, and an empty list plays
        /// nothing.
        /// </summary>
        private void PlayAttackClip ()
        {
            AudioClip randomClip = null;
            int currentPlayingClipInedx = 0;
            
            if( attackClips.Length > 1 )
            {
                currentPlayingClipInedx = Random.Range ( 1, attackClips.Length );
                randomClip = attackClips [ currentPlayingClipInedx ];
            }
            
            else if( attackClips.Length == 1 )
            {
                randomClip = attackClips [ 0 ];
            }
            
            if( randomClip != null )
            {
                // Played as a one-shot at the spider's position, not through monsterAudio.
                AudioSource.PlayClipAtPoint ( randomClip, transform.position );
                
                AudioClip firstClip = attackClips [ 0 ];
                attackClips [ 0 ] = randomClip;
                attackClips [ currentPlayingClipInedx ] = firstClip;
            }
        }
        
        private void HandleDeath ()
        {
            // Stops UpdateAI and every other coroutine on this component.
            StopAllCoroutines ();
        }

    }
}

/*
 * Base perception for navmesh monsters. A sphere trigger sized to the visual range collects living
 * Targets of other groups. DetectTargets, called by subclasses once per update tick, turns line of
 * sight on the nearest of them into a detection meter that, once full, sets currentTarget. Sight
 * is tested by GetPointsInSightFromTarget, which checks range, the field-of-view cone and a
 * raycast to each detection point of the target. Start must run before any of this, since it
 * creates the lists, sizes the trigger, caches the tick wait and gathers waypoints around the
 * spawn position; FixedUpdate turns the body toward currentTarget while rotateTowardsTarget is
 * set.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace MobileFPS
{
    [ RequireComponent( typeof( UnityEngine.NavMeshAgent ) ) ]
	public class GeneralAI : MonsterEventsReceiver 
	{
		#region Variables
		/// <summary>
		/// Set here when a target is smelled or fully detected, and cleared when that target leaves
		/// the trigger; subclasses also clear it.
		/// </summary>
		public Target currentTarget { get; protected set; }

        [Tooltip( "How many times per second this AI will update, 10 times per second will be good in most cases." )]
        [Range( 1,30 )]
        [Header ("General")]
		[ SerializeField ] protected int updateRate = 10;

        [ Tooltip( "The AI will turn towards the target when attacking it, this is how fast." ) ]
        [ SerializeField ] protected float rotateTowardsSpeed = 8;

        // Patrol
        [ Header( "Patrol" ) ]
        [ Tooltip( "The AI will find near waypoints to patrol, this is the tag that waypoint objects should have." ) ]
        [ SerializeField ] protected string waypointTag = "Waypoint";
        [ Tooltip( "How far the AI will search for waypoints." ) ]
        [ SerializeField ] protected float waypointSearchRadius = 20.0f;
        [ Tooltip( "When it reaches a waypoint, how long it will stay there before going to other waypoint." ) ]
        [ SerializeField ] protected Vector2 patrolPauseLength = new Vector2( 3.0f, 5.0f );
        
		// Detection
		[ Header( "Detection" ) ]
        [Tooltip ("How far can this AI see.")]
		[ SerializeField ] protected float visualRange = 8.0f;
        [ Tooltip( "<150 is a good value for human characters, if this is 360, the AI will see in all directions." ) ]
        [ SerializeField ] protected float fieldOfView = 180.0f;
        [ Tooltip ("How fast a target will be detected at different distances, when it's far away, a target should be detected slower.") ]
        [ SerializeField ] protected AnimationCurve detectionCurve;
        [ Tooltip( "If a target comes closer than this distance, it will be automatically detected." ) ]
		[ SerializeField ] protected float smellRange = 2.0f;
        [ Tooltip( "How long it will take before a target is detected, it's going to take even longer if the target is further away." ) ]
        [ SerializeField ] protected float detectionTime = 0.5f;
        [ Tooltip( "When a target gets out of sight, how much time to pass before the AI stops chasing it." ) ]
        [ SerializeField ] protected float loseTargetTime = 3f;

		// External references
		[ Header( "External References" ) ]
		[ Tooltip( "The detection trigger(Sphere), used as a visual range and also to detect when a target is close." ) ]
		[ SerializeField ] protected SphereCollider detectionTrigger;
        [ Tooltip( "Visual detection is based on where the eyes are oriented, make sure the eyes are in the right spot." ) ]
        [ SerializeField ] protected Transform eyes;
        [ Tooltip( "AudioSource component of this monster, used for all it's audio, like attacking and dying." ) ]
		[ SerializeField ] protected AudioSource monsterAudio;
        [ Tooltip( "'Target' component/script attached to this character." ) ]
		[ SerializeField ] protected Target thisTarget;
        
		/// <summary>
		/// Transforms within waypointSearchRadius of initialPosition, nearest first; empty when
		/// none are found.
		/// </summary>
		protected Transform[] waypoints;
        protected Transform thisTransform;
        protected UnityEngine.NavMeshAgent thisAgent;
        protected Vector3 nextWaypoint;
        /// <summary>
        /// Fixed in Start, so the patrol area stays centred on the spawn point even after chasing.
        /// </summary>
        protected Vector3 initialPosition;
        protected float nextPatrolTime;
        
        /// <summary>
        /// Set by subclasses while attacking and read each physics step in FixedUpdate.
        /// </summary>
        protected bool rotateTowardsTarget;
        
		protected List< GeneralAI >  alliesInTrigger;
		/// <summary>
		/// Living Targets of another group inside the trigger; DetectTargets re-sorts it nearest
		/// first on every call.
		/// </summary>
		protected List<Target> targetsInTrigger;

		protected Target possibleTarget;
        /// <summary>
        /// The candidate examined on the previous tick; the meter only grows while the same
        /// candidate stays nearest.
        /// </summary>
        protected Target lastPossibleTarget;
		/// <summary>
		/// Runs from 0 to detectionTime; a smell hit sets it to 1.
		/// </summary>
		protected float detectionMeter;
		/// <summary>
		/// Reset to 0 whenever the current target is in sight; subclasses raise it while it is not.
		/// </summary>
		protected float lostTargetMeter;
		protected bool targetInSight;

		protected EnemyState currentState;

        /// <summary>
        /// Cached so the update coroutine does not allocate a new wait every tick.
        /// </summary>
        protected WaitForSeconds yield_timeBetweenUpdates;

		#endregion

		#region Common
		protected virtual void Start ()
		{
            thisTransform = transform;
			thisAgent = GetComponent< UnityEngine.NavMeshAgent >();
			// The trigger doubles as the visual range, so targets are only considered once inside
			// it.
			detectionTrigger.radius = visualRange;
			alliesInTrigger = new List< GeneralAI >();
			targetsInTrigger = new List< Target >();
            initialPosition = thisTransform.position;
            
            // 1 / updateRate seconds, e.g. 0.1 s for 10; updateRate must be non-zero.
            yield_timeBetweenUpdates = new WaitForSeconds( 1.0f / updateRate );

            // Needs initialPosition, which is set just above.
            FindCloseWaypoints();
		}

        protected virtual void FixedUpdate ()
        {
            if ( rotateTowardsTarget && ( currentTarget != null ) )
            {
                // Aims at attackPoint rather than the target's transform position.
                Quaternion newRotation = Quaternion. LookRotation (currentTarget.attackPoint - thisTransform.position );
                // Moves a fraction of the remaining rotation each physics step: at Unity's default
                // 0.02 s step and speed 8 that is 16%, so the turn slows as it closes.
                thisTransform.rotation = Quaternion.Lerp (thisTransform.rotation, newRotation, Time.fixedDeltaTime * rotateTowardsSpeed );
            }
        }

        // Actions
        protected virtual void OnTriggerEnter ( Collider other )
		{
            Target target = other.GetComponent< Target >();
		
            if ( target != null )
            {
                // Dead targets are skipped on entry and are not re-checked while they stay inside.
                if ( target.isAlive == true )
                {
                    // Other groups become candidates; the same group counts as an ally only if it
                    // carries a GeneralAI.
                    if ( target.group != thisTarget.group )
                    {
                        targetsInTrigger.Add( target );
                    }

                    else
                    {
                        GeneralAI zombie = target.GetComponent< GeneralAI >();
						
                        if( zombie != null )
                        {
							alliesInTrigger.Add( zombie );
                        }
                    }
                }
            }
		}

        protected virtual void OnTriggerExit ( Collider other )
		{
            Target target = other.GetComponent< Target >();
            
            // Contains(null) is false, so colliders without a Target fall to the ally branch,
            // where the null check skips them.
            if( targetsInTrigger.Contains( target ))
            {
                // Losing the current target also clears sight, so subclasses see it gone at once.
                if( target == currentTarget )
                {
                    currentTarget = null;
                    targetInSight = false;
                }
                
                targetsInTrigger.Remove( target );
            }

            else if( target != null )
            {
                // Allies are looked up as GeneralAI, as OnTriggerEnter adds them.
                GeneralAI zombie = target.GetComponent< GeneralAI >();
				
                if( zombie != null && alliesInTrigger.Contains( zombie ) )
                {
					alliesInTrigger.Remove( zombie );
                }
            }
		}

        protected virtual void FindCloseWaypoints ()
        {
            // Keeps waypoints strictly inside the radius around the spawn point, ordered nearest
            // first.
            waypoints = UnityEngine.GameObject.FindGameObjectsWithTag( waypointTag ).
                                                               Where ( go => Vector3.Distance ( go.transform.position, initialPosition ) < waypointSearchRadius ).
                                                               OrderBy ( go => Vector3.Distance ( go.transform.position, initialPosition ) ).
                                                               Select ( go => go.transform ).ToArray();
            
            // Only warns; the array is left empty.
            if( waypoints.Length == 0 )
            {
                Debug.LogWarning ( "Haven't found any near waypoints! please set up some. (" + gameObject.name + ")" );
            }
        }

        protected virtual void DetectTargets ()
        {
            if( targetsInTrigger.Count > 0 )
            {
                // Sight of the current target is refreshed first, so lostTargetMeter is reset
                // while it is visible.
                if( currentTarget != null)
                {
                    if( GetPointsInSightFromTarget( currentTarget ) == 0 )
                    {
                        targetInSight = false;
                    }

                    else
                    {
                        targetInSight = true;
                        lostTargetMeter = 0.0f;
                    }
                }

                // Squared distance gives the same order as distance without a square root.
                targetsInTrigger = targetsInTrigger.OrderBy ( target => ( thisTransform.position - target.attackPoint ).sqrMagnitude ).ToList();
                
                // The loop ends after its first pass, so each call examines only the nearest
                // candidate.
                for( int i = 0; i < targetsInTrigger.Count; i++ )
                {
                    possibleTarget = targetsInTrigger[ i ];
                    
                    Vector3 direction = possibleTarget.attackPoint - eyes.position;
                    float distance = direction.magnitude;
                    
                    // Close targets are acquired at once, with no sight test or meter.
                    if( distance < smellRange )
                    {
                        currentTarget = possibleTarget;
                        detectionMeter = 1;
                    }
                    
                    else if( Mathf.Abs ( detectionMeter - detectionTime ) < 0.03f )
                    {
                        // The meter counts as full within 0.03 of detectionTime; this reads the
                        // meter from the previous tick, before this tick's gain below.
                        targetInSight = true;
                        currentTarget = possibleTarget;
                    }
                    
                    int pointsInSight = GetPointsInSightFromTarget ( possibleTarget );
                                        
                    if( pointsInSight > 0 )
                    {
                        // A new nearest candidate restarts the meter at 0 instead of inheriting
                        // another target's progress.
                        if( lastPossibleTarget == possibleTarget )
                        {
                            // Gain per tick is tick length × visible share × curve value: at
                            // updateRate 10, 2 of 4 points visible and a curve value of 1 give 0.1
                            // × 0.5 × 1 = 0.05, so a 0.5 s detectionTime fills in 10 ticks.
                            float detectionRate = ( ( 1.0f / updateRate ) );
                            detectionRate *= (float)pointsInSight / possibleTarget.detectionPoints.Length;
                            detectionRate *= detectionCurve.Evaluate ( distance / visualRange );
                            detectionMeter = Mathf.Clamp ( detectionMeter + detectionRate, 0.0f, detectionTime );
                        }
                        
                        else
                        {
                            detectionMeter = 0;
                        }
                        
                    }
                    
                    else
                    {
                        // Out of sight the meter drains by detectionTime / updateRate per tick,
                        // e.g. 0.05 for 0.5 and 10, emptying in updateRate ticks.
                        detectionMeter = Mathf.Clamp ( detectionMeter - ( ( detectionTime / updateRate ) ), 0.0f, detectionTime );
                    }
                    
                    lastPossibleTarget = possibleTarget;
                    
                    break;
                }
            }
        }

        /// <summary>
        /// Returns how many of the target's detection points have a clear line from the eyes: 0
        /// when beyond visualRange or outside the view cone, otherwise up to
        /// detectionPoints.Length.
        /// </summary>
        protected virtual int GetPointsInSightFromTarget ( Target target )
        {
            int pointssInSight = 0;
            
            Vector3 direction = target.attackPoint - eyes.position;
            float distance = direction.magnitude;
            float angle = Vector3.Angle ( direction, eyes.forward );

            // Range is measured to attackPoint, not to each detection point.
            if( distance > visualRange )
            {
                return 0;
            }
            
            if( angle < fieldOfView / 2 )
            {
                for( int i = 0; i < target.detectionPoints.Length; i++ )
                {
                    Vector3 pointDirection = target.detectionPoints [ i ].position - eyes.position;
                    // Every ray uses the eyes-to-attackPoint distance as its length, whichever
                    // point it aims at.
                    RaycastHit[] hit = Physics.RaycastAll ( eyes.position, pointDirection, distance );
                    
                    bool hasObstacleInTheWay = false;
                    
                    for( int j = 0; j < hit.Length; j++ )
                    {
                        // Colliders of the target or of this monster do not block; any other hit
                        // does.
                        if( target.ContainsCollider ( hit [ j ].collider ) == false && 
                            thisTarget.ContainsCollider ( hit [ j ].collider ) == false )
                        {
                            hasObstacleInTheWay = true;
                        }
                    }
                    
                    if( hasObstacleInTheWay == false )
                    {
                        pointssInSight++;
                    }
                }
            }
            
            return pointssInSight;
        }
        #endregion
    }
}

using UnityEngine;
using System.Collections;

namespace MobileFPS
{
    /// <summary>
    /// This AI derives from GeneralAI.cs, but uses different logic for States.
    /// This is useful for multiple AIs who have the same behaviour.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class Zombie : GeneralAI
    {
        //Damagers are used to deal damage to the player when this entity attacks.
        [SerializeField, Tooltip("These are the components attached to the hands, that will do damage.")]
        Damager[] handsDamagers;

        [Header("Audio")]
        //When attacking, a random clip will be played from this list.
        [SerializeField, Tooltip("When attacking, a random AudioClip will be played from this list.")]
        AudioClip[] attackClips;

        //When choosing a target, the zombie might scream.
        [SerializeField, Tooltip("When detecting a target for the first time, the zombie might scream, this is the AudioClip used.")]
        AudioClip screamClip;

        //Moan clips.
        [SerializeField, Tooltip("Zombie will moan randomly while patrolling.")]
        AudioClip[] moanClips;

        //References.
        Animator thisAnimator;

        //Function to use based on the entity state.
        System.Action movementLayer;
        delegate bool BoolDelegate();
        BoolDelegate combatLayer;

        //Attack finish time, used for changing the Attack animation speed.
        //If the player stays close, sequential attack will be triggered based on the animation playing speed.
        float nextAttackFinishTime;

        //When screamed, the zombie will stay in its current state for 'screamDuration' seconds. It will freeze.
        float screamEndTime;

        //For the moan sounds.
        float nextMoanTime;

        //Rotation weighting for looking at the target.
        float lookWeight;
        float bodyLookWeight;
        float headLookWeight;

        public float minDamage = 15f;
        public float maxDamage = 35f;

        //How fast will it move when walking and running.
        [SerializeField, Header("Movement Speed"), Tooltip("Movement speed when walking/patrolling.")]
        float walkSpeed = 0.4f;
        [SerializeField, Tooltip("Movement speed when running/chasing.")]
        float runSpeed = 2.6f;

        [SerializeField, Header("Close Range Combat"), Tooltip("How long the Zombie will stay in the Attack state.")]
        float attackDuration = 1.2f;

        [SerializeField, Tooltip("The minimum distance at which the Zombie attacks.")]
        float attackDistance = 2.3f;

        [SerializeField, Tooltip("When attacking, a random damage will be selected from this range.")]
        Vector2 damageRange = new Vector2(15f, 35f);

        [SerializeField, Tooltip("When moaning, a random time for the next moan will be selected base on this range.")]
        Vector2 timeBetweenMoans = new Vector2(3f, 25f);

        [Tooltip("The attack parameter that will be triggered when attacking."), SerializeField, Header("Animator Parameters")]
        string attackParam = "Attack";
        [Tooltip("The move speed parameter that will be set when moving, to determine what animation to play(walking/running, etc)."), SerializeField]
        string moveSpeedParam = "MoveSpeed";
        [Tooltip("The parameter that will determine how fast the movement animations will be played."), SerializeField]
        string moveAnimSpeedParam = "MoveAnimSpeed";
        [Tooltip("The parameter that will determine how fast the attack animation will be played."), SerializeField]
        string attackAnimSpeedParam = "AttackAnimSpeed";

        [SerializeField, Header("Animator Clips"), Tooltip("Walking and Running animation speed will be multiplied by this value.")]
        float attackAnimSpeed = 1f;
        [Tooltip("Attack animation speed will be multiplied by this value."), SerializeField]
        float moveAnimSpeed = 1.2f;

        [Tooltip("Should this zombie scream when founds a target?."), SerializeField, Header("Scream")]
        bool screamWhenFoundTarget = true;
        [Tooltip("How much the zombie will stay in the scream state."), SerializeField]
        float screamDuration = 2f;
        [SerializeField, Tooltip("If this is 1, the zombie will always scream when finds a target."), Range(1, 10)]
        int screamOdds = 2;

        //Monster audio is played when walking, attacking, dying, idling etc.

        void PlayMoan()
        {
            monsterAudio.clip = moanClips[Random.Range(0, moanClips.Length)];
            monsterAudio.Play();
        }

        /// <summary>
        /// Order matters: base.Start runs first, and damageRange is rebuilt from the public
        /// minDamage/maxDamage before it is handed to the damagers below.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // The int overload of Random.Range excludes its upper bound, so moans repeat every 3
            // to 7 whole seconds, fixed for this zombie's lifetime.
            int moanPlayFrequency = (int)Random.Range(3, 8);
            InvokeRepeating("PlayMoan", moanPlayFrequency, moanPlayFrequency);

            // The public min/max fields replace the serialized damageRange, so the Inspector
            // Vector2 value never reaches the damagers.
            damageRange = new Vector2(minDamage, maxDamage);

            // The AI runs on two delegate layers: combat decides first, and movement runs only
            // when combat returns false.
            movementLayer = UpdateIdle;
            combatLayer = WaitForTargets;

            thisAnimator = GetComponent<Animator>();

            moveAnimSpeed = Random.Range(100, 200) / 100f;

            //Setting initial animation speed.
            thisAnimator.SetFloat(moveAnimSpeedParam, moveAnimSpeed);
            thisAnimator.SetFloat(attackAnimSpeedParam, attackAnimSpeed);


            //Subscribing to this entity's events.
            monsterEvents.OnDeath += HandleDeath;
            monsterEvents.OnHealthChanged += HandleHealthChange;
            // Being attacked while it has no target sends the zombie to patrol toward the
            // attacker's attack point.
            thisTarget.OnWasAttacked += HandleAttackFromTarget;

            //Hands damagers colliders ignore this entity's colliders.
            Collider[] allColliders = GetComponentsInChildren<Collider>();
            // Every collider is paired with every damager, so hands never hit their own body; each
            // damager gets SetDamageRange once per collider, always with the same value.
            foreach (Collider c in allColliders)
            {
                foreach (Damager d in handsDamagers)
                {
                    Physics.IgnoreCollision(c, d.GetDamageTrigger());
                    d.SetDamageRange(damageRange);
                }
            }

            StartCoroutine(UpdateAI());
        }

        /// <summary>
        /// Runs once per yield_timeBetweenUpdates rather than every frame; per-tick meters below
        /// therefore count in ticks, not frames.
        /// </summary>
        IEnumerator UpdateAI()
        {
            while (true)
            {
                yield return yield_timeBetweenUpdates;

                // A dead target is dropped from the trigger list so DetectTargets cannot reselect
                // it, and combat falls back to waiting.
                if (currentTarget != null && !currentTarget.isAlive)
                {
                    combatLayer = WaitForTargets;

                    targetsInTrigger.Remove(currentTarget);
                    currentTarget = null;

                    //Make the entity aware of other targets immediately.
                    detectionMeter = 0f;
                }

                DetectTargets();

                // While combat is active (returns true), movement is skipped, so patrol and idle
                // never fight the chase for the agent.
                if (combatLayer()) { continue; }

                if (movementLayer != null)
                {
                    movementLayer();
                }
            }
        }

        void Update()
        {
            float currentSpeed = thisAgent.velocity.magnitude;

            //Used for animator transition parameters.
            thisAnimator.SetFloat("MoveSpeed", currentSpeed);
        }

        /// <summary>
        /// The look weights only ease in or out while a target exists; without one they are zeroed
        /// at once.
        /// </summary>
        void OnAnimatorIK()
        {
            //If is patrolling (no target) or has previous target, don't face it.
            if (!currentTarget)
            {
                thisAnimator.SetLookAtWeight(0f, 0f, 0f);
                return;
            }

            float newLookWeight = 0f;
            float newBodyWeight = 0f;
            float newHeadWeight = 0f;

            if (targetInSight)
            {
                //Look at target.
                newLookWeight = 1f;

                //Face it if attacking.
                if (currentState == EnemyState.Attack)
                {
                    newBodyWeight = 1f;
                    newHeadWeight = 1f;
                }
                else
                {
                    //Just look at it with its head if not attacking.
                    newBodyWeight = 0f;
                    newHeadWeight = 1f;
                }
            }

            // The lerp factor is 7 per second of frame time, so at 60 fps each weight moves about
            // 12% of the remaining gap per frame.
            lookWeight = Mathf.Lerp(lookWeight, newLookWeight, Time.deltaTime * 7f);
            bodyLookWeight = Mathf.Lerp(bodyLookWeight, newBodyWeight, Time.deltaTime * 7f);
            headLookWeight = Mathf.Lerp(headLookWeight, newHeadWeight, Time.deltaTime * 7f);

            thisAnimator.SetLookAtWeight(lookWeight, bodyLookWeight, headLookWeight);
            // Only the position is set here; the weights above decide how much the body and head
            // actually turn toward it.
            thisAnimator.SetLookAtPosition(currentTarget.attackPoint);
        }

        //================ UPDATE METHODS

        //Use this method if idle.
        void UpdateIdle()
        {
            // The state check makes the setup run only once on entering Idle; later ticks only
            // wait for nextPatrolTime.
            if (currentState != EnemyState.Idle)
            {
                nextPatrolTime = Time.time + Random.Range(patrolPauseLength.x, patrolPauseLength.y);

                currentState = EnemyState.Idle;

                thisAnimator.SetFloat("Idle", Random.Range(100, 200) / 100f);

                thisAnimator.SetTrigger("Idle");
            }

            if (Time.time > nextPatrolTime)
            {
                movementLayer = UpdatePatrol;
            }
        }

        //Use this method if patrolling.
        void UpdatePatrol()
        {
            // On entry the zombie picks a waypoint and walks at walkSpeed with no stopping
            // distance, so remainingDistance can fall below 0.1 and end the patrol.
            if (currentState != EnemyState.Patrol)
            {
                // State None comes from HandleAttackFromTarget, which set nextWaypoint to the
                // attacker's point.
                bool towardsAttacker = currentState == EnemyState.None;
                currentState = EnemyState.Patrol;

                FindCloseWaypoints();

                if (!towardsAttacker)
                    nextWaypoint = waypoints[Random.Range(0, waypoints.Length)].position;

                thisAgent.Resume();
                thisAgent.speed = walkSpeed;
                thisAgent.stoppingDistance = 0f;
                thisAgent.SetDestination(nextWaypoint);

                nextMoanTime = Time.time + Random.Range(timeBetweenMoans.x, timeBetweenMoans.y);
            }
            else if (thisAgent.remainingDistance < 0.1f)
            {
                movementLayer = UpdateIdle;
            }
            else if (Time.time > nextMoanTime)
            {
                monsterAudio.clip = moanClips[Random.Range(0, moanClips.Length)];
                monsterAudio.Play();

                nextMoanTime = Time.time + Random.Range(timeBetweenMoans.x, timeBetweenMoans.y);
            }
        }

        //This functions returns true while the zombie is screaming.
        bool UpdateScream()
        {
            // Entering the scream stops the agent and zeroes its velocity so the zombie stands
            // still for screamDuration seconds.
            if (currentState != EnemyState.Scream)
            {
                monsterAudio.clip = screamClip;
                monsterAudio.Play();

                currentState = EnemyState.Scream;

                thisAgent.Stop();
                thisAgent.velocity = Vector3.zero;

                thisAnimator.SetTrigger("Scream");

                screamEndTime = Time.time + screamDuration;

                rotateTowardsTarget = true;
            }

            // When the scream ends it returns false on this tick, so movement also runs once
            // before chasing starts on the next tick.
            if (Time.time > screamEndTime)
            {
                //Go to Chasing state after screaming.
                combatLayer = UpdateChasing;

                rotateTowardsTarget = false;
                return false;
            }

            return true;
        }

        //Called repeatedly when chasing the target.
        bool UpdateChasing()
        {
            if (!currentTarget)
            {
                //Return to not combat state.
                combatLayer = WaitForTargets;

                return false;
            }

            // Setup happens only on entering Chasing: the agent resumes at runSpeed and stops 1
            // unit short of the target.
            if (currentState != EnemyState.Chasing)
            {
                currentState = EnemyState.Chasing;

                thisAgent.Resume();
                thisAgent.stoppingDistance = 1f;
                thisAgent.speed = runSpeed;
                thisAgent.SetDestination(currentTarget.attackPoint);
            }

            // With no targets left in the trigger, the chase ends even if currentTarget is still
            // set.
            if (targetsInTrigger.Count == 0)
            {
                combatLayer = WaitForTargets;

                return false;
            }

            if (Vector3.Distance(thisTransform.position, currentTarget.attackPoint) < attackDistance)
            {
                // Returns true so movement stays skipped; the attack starts on the next tick.
                combatLayer = UpdateAttack;

                return true;
            }

            if (currentTarget)
            {
                thisAgent.SetDestination(currentTarget.attackPoint);

                //If loses target, too bad.
                if (!targetInSight)
                {
                    // The meter grows by 1/updateRate per tick while the target is out of sight
                    // and is clamped to loseTargetTime, so it can only reach, never pass, that
                    // value.
                    lostTargetMeter = Mathf.Clamp(lostTargetMeter + 1f / updateRate, 0f, loseTargetTime);
                }

                // A tolerance is used instead of == because the meter is a float sum; within 0.1
                // of the limit the target is dropped.
                if (Mathf.Abs(lostTargetMeter - loseTargetTime) < 0.1f)
                {
                    currentTarget = null;
                    return false;
                }

                return true;
            }
            else
            {
                combatLayer = WaitForTargets;

                return false;
            }
        }

        //Updates if zombie can attack.
        bool UpdateAttack()
        {
            // First entry stops the agent and triggers one attack lasting attackDuration seconds.
            if (currentState != EnemyState.Attack)
            {
                thisAgent.Stop();

                currentState = EnemyState.Attack;

                thisAnimator.SetTrigger("Attack");

                nextAttackFinishTime = Time.time + attackDuration;

                rotateTowardsTarget = true;
            }

            //Fast attack if player stays close!
            if (Time.time > nextAttackFinishTime)
            {
                if (Vector3.Distance(thisTransform.position, currentTarget.attackPoint) > attackDistance)
                {
                    combatLayer = UpdateChasing;

                    rotateTowardsTarget = false;
                }
                else
                {
                    thisAnimator.SetTrigger("Attack");
                    nextAttackFinishTime = Time.time + attackDuration;
                }
            }

            return true;
        }

        //Waiting for a target to be detected.
        bool WaitForTargets()
        {
            if (currentTarget)
            {
                // The chance is about 1 in screamOdds: the roll is 0..screamOdds-1 and must hit
                // screamOdds/2. With 2 it hits 1 half the time; with 1 the roll is always 0, so it
                // always screams.
                bool doScream = screamWhenFoundTarget && Random.Range(0, screamOdds) == (screamOdds / 2);

                if (doScream)
                {
                    combatLayer = UpdateScream;
                }
                else
                {
                    combatLayer = UpdateChasing;
                }

                // True is returned even on the tick a target is found, so movement does not run on
                // that tick.
                return true;
            }

            return false;
        }

        //Use this method to detect targets. This is called repeatedly every X seconds, but there's also a detection meter that helps out an entity see them faster.
        protected override void DetectTargets()
        {
            base.DetectTargets();

            // With no target of its own, any ally that has one sends this zombie straight into the
            // chase, with detection maxed.
            if (!currentTarget)
            {
                for(int i = 0;i<alliesInTrigger.Count;i++)
                {
                    if (alliesInTrigger[i].currentTarget)
                    {
                        combatLayer = UpdateChasing;

                        //Zombies know where their allies are...
                        detectionMeter = detectionTime;
                        break;
                    }
                }
            }
        }

        //Called in the "Attack" animation.
        public void PlayAttackAudio()
        {
            AudioClip currentClip = null;

            // Index 0 always holds the last played clip, so picks from 1..Length-1 never repeat
            // it. With 3 clips, only index 1 or 2 can play.
            int lastPlayedIndex = 0;

            //If only one clip is provided, just play that one.
            if (attackClips.Length > 1)
            {
                //This way a random non-played clip is chosen.
                lastPlayedIndex = Random.Range(1, attackClips.Length);
                currentClip = attackClips[lastPlayedIndex];
            }
            else if (attackClips.Length == 1)
            {
                currentClip = attackClips[0];
            }

            if (currentClip)
            {
                AudioSource.PlayClipAtPoint(currentClip, transform.position);

                //Swap the played clip with the first one, so it won't be picked the next time.
                AudioClip nullClip = attackClips[0];
                attackClips[0] = currentClip;
                attackClips[lastPlayedIndex] = nullClip;
            }
        }

        void HandleTargetOutOfSight()
        {
            targetInSight = false;
        }

        void HandleHealthChange(float healthDelta, float currentHealth, HealthChangeType changeType)
        {
            if (changeType == HealthChangeType.DirectDamage && healthDelta < 15f)
            {
            }
        }

        void HandleDeath()
        {
            StopAllCoroutines();
        }

        void HandleAttackFromTarget(Target target)
        {
            if (!currentTarget)
            {
                // Reacts only to the current possible target, and only if it isn't already heading
                // to that point; state None makes UpdatePatrol run its entry setup toward it.
                if (nextWaypoint != target.attackPoint && target == possibleTarget)
                {
                    currentState = EnemyState.None;
                    movementLayer = UpdatePatrol;
                    nextWaypoint = target.attackPoint;
                }
            }
        }
    }
}

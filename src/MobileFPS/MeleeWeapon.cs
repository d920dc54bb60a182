/*
 * Controls a close-range weapon that hits with a short raycast after a wind-up delay. TryAttack
 * enforces the attackDuration cooldown, plays a random swing sound, triggers the animation and
 * starts WaitAndRaycast. After raycastDelay, that coroutine casts maxAttackDistance along the
 * weapon's forward axis. A hit deals random damage from damageRange if the object has IDamageable,
 * picks particles and a cut decal by surface, pushes any rigidbody, notifies the hit Target and
 * plays the impact sound there. On respawn only the animator speeds are restored, since this
 * weapon keeps no ammo.
 */
using UnityEngine;
using System.Collections;

namespace MobileFPS
{
    /// <summary>
    /// This component is used for controlling a melee weapon.
    /// like a knife, axe, etc.
    /// </summary>
    public class MeleeWeapon : Weapon
    {
        #region Melee Specific

        /// <summary>
        /// Cooldown in seconds, added to Time.time on each accepted attack; the raycast delay falls
        /// inside it rather than extending it.
        /// </summary>
        [Tooltip("Used for determining when player can attack again.")]
        [SerializeField]
        [Header("Melee Specific")]
        float attackDuration = 1;
        [SerializeField]
        [Tooltip("x = minimum damage, y = maximum damage.")]
        Vector2 damageRange;
        [SerializeField]
        [Tooltip("When attacking, a random clip will be selected from here.")]
        AudioClip[] attackClips;
        [SerializeField]
        [Tooltip("Max distance at which the knife will hit objects.")]
        float maxAttackDistance = 0.5f;
        [Tooltip("How much rigidbodies will be pushed at impact.")]
        [SerializeField]
        float hitImpulse = 10f;
        /// <summary>
        /// Cached once in Start into a WaitForSeconds, so runtime changes do not alter later
        /// swings.
        /// </summary>
        [Tooltip("Time between pushing the attack button, and the actual raycast.")]
        [SerializeField]
        float raycastDelay = 0.4f;

        #endregion

        #region Impact

        [Header("Impact")]
        [SerializeField][Tooltip("AudioClip that will be played when knife hits something.")]
        AudioClip impactClip;

        [SerializeField]
        [Tooltip("Generic impact particles.")]
        protected GameObject genericImpactFX;
        [Tooltip("Generic cut.")]
        [SerializeField]
        protected GameObject genericCut;
        [Tooltip("Blood impact particles.")]
        [SerializeField]
        protected GameObject humanImpactFX;
        [Tooltip("Cut decal for the knife penetrating human flesh.")]
        [SerializeField]
        protected GameObject humanCut;
        [Tooltip("Spider blood impact particles")]
        [SerializeField]
        protected GameObject spiderImpactFX;
        [Tooltip("Cut decal for the knife penetrating spider flesh.")]
        [SerializeField]
        protected GameObject spiderCut;

        #endregion

        WaitForSeconds yield_raycastDelay;

        protected override void Start()
        {
            base.Start();

            yield_raycastDelay = new WaitForSeconds(raycastDelay);
            playerEvents.OnRespawn += HandleRespawn;
        }

        public override bool TryAttack(bool shootContinuous)
        {
            if (Time.time < nextTimeCanAttack)
                return false;

            // The int Random.Range excludes its upper bound, so every clip index can be picked.
            // Without an AudioSource the swing is silent but the attack still proceeds.
            if (weaponAudio)
                weaponAudio.PlayOneShot(attackClips[Random.Range(0, attackClips.Length)]);

            weaponAnimator.SetTrigger("Attack");

            StartCoroutine(WaitAndRaycast());

            // Set right after starting the coroutine, so the cooldown counts from the button
            // press, not from the hit.
            nextTimeCanAttack = Time.time + attackDuration;

            return true;
        }

        #region Sample coroutines

        IEnumerator WaitAndRaycast()
        {
            yield return yield_raycastDelay;

            // The ray starts at this weapon's transform, not the camera, so the model's placement
            // decides what is reached.
            Ray ray = new Ray(transform.position, transform.forward);
            Debug.DrawRay(transform.position, transform.forward * maxAttackDistance, Color.red, 1);

            RaycastHit hitInfo;
            // With no QueryTriggerInteraction argument, whether trigger colliders are hit follows
            // the project's physics setting.
            if (Physics.Raycast(ray, out hitInfo, maxAttackDistance, mask))
            {
                IDamageable damageableObj = hitInfo.collider.GetComponent<IDamageable>();

                GameObject impactFXPrefab = null, cutDecalPrefab = null;
                if (damageableObj != null)
                {
                    damageableObj.ReceiveDamage(Random.Range(damageRange.x, damageRange.y));

                    // Uses the same mapping as the gun: a cut only on generic surfaces, and blood
                    // without a cut on human and spider skin.
                    if (damageableObj.surfaceType == SurfaceType.Generic)
                    {
                        impactFXPrefab = genericImpactFX;
                        cutDecalPrefab = genericCut;
                    }
                    else if (damageableObj.surfaceType == SurfaceType.HumanSkin)
                    {
                        impactFXPrefab = humanImpactFX;
                        cutDecalPrefab = null;
                    }
                    else if (damageableObj.surfaceType == SurfaceType.SpiderSkin)
                    {
                        impactFXPrefab = spiderImpactFX;
                        cutDecalPrefab = null;
                    }
                }
                else
                {
                    impactFXPrefab = genericImpactFX;
                    cutDecalPrefab = genericCut;
                }

                if (impactFXPrefab)
                {
                    GameObject impactFX = Instantiate(impactFXPrefab,
                        hitInfo.point, Quaternion.LookRotation(hitInfo.normal)) as GameObject;
                }
                if (cutDecalPrefab)
                {
                    // Create decal and randomize its rotation along the normal
                    Quaternion decalRotation = Quaternion.LookRotation(hitInfo.normal) *
                                               Quaternion.AngleAxis(Random.Range(-60f, 60f), hitInfo.normal);

                    // The cut sits 0.01 m off the surface and is parented to the hit object, so it
                    // moves with it.
                    GameObject cutDecal = Instantiate(cutDecalPrefab,
                        hitInfo.point + hitInfo.normal * 0.01f, decalRotation) as GameObject;

                    cutDecal.transform.SetParent(hitInfo.transform);
                }

                if (hitInfo.rigidbody)
                {
                    // Pushes with a fixed impulse of hitImpulse along the ray, regardless of the
                    // damage dealt.
                    hitInfo.rigidbody.AddForceAtPosition(ray.direction * hitImpulse,
                        hitInfo.point, ForceMode.Impulse);
                }

                Target target = hitInfo.collider.GetComponent<Target>();
                if (target)
                {
                    target.TriggerOnWasAttacked(thisTarget);
                }

                // The impact sound plays at the hit point for any hit, damageable or not; a miss
                // plays nothing.
                AudioSource.PlayClipAtPoint(impactClip, hitInfo.point);
            }
        }

        #endregion

        protected void HandleRespawn()
        {
            weaponAnimator.SetFloat("ShowSpeed", showAnimSpeed);
            weaponAnimator.SetFloat("AttackSpeed", attackAnimSpeed);
        }
    }
}

/*
 * Applies melee damage when another collider enters this object's trigger, but only while the
 * parent's animator is inside a configured damage window of a listed clip. OnTriggerEnter reads
 * the layer-0 clip and its normalized time, matches the clip against clipsThatDoDamage and, inside
 * the window, deals a random amount from the range last passed to SetDamageRange. Until that call
 * the range is zero to zero.
 */
using UnityEngine;

namespace MobileFPS
{
    /// <summary>
    /// Deals damage to all 'Target' components that enter the 'damageTrigger' collider.
    /// Note that the 'Target' should own an IDamageable component for damage to be dealt.
    /// Actual use: punch attack or melee attack
    /// </summary>
    public class Damager : MonoBehaviour
    {
        [SerializeField][Tooltip("The trigger used for collision detection.")]
        Collider damageTrigger;
        [SerializeField][Tooltip("The 'Animator' component attached to the parent character.")]
        Animator targetAnimator;
        [SerializeField][Tooltip("The 'Target' component attached to the parent character.")]
        Target thisTarget;
        [SerializeField][Tooltip("Animation clips that have to do damage(eg. punch clips).")]
        ClipDamageRange[] clipsThatDoDamage;

        /// <summary>
        /// Min (x) and max (y) damage for one hit, both inclusive in the float Random.Range call;
        /// only SetDamageRange writes it.
        /// </summary>
        Vector2 damageRange;

        private void OnTriggerEnter(Collider other)
        {
            IDamageable damageableObj = other.GetComponent<IDamageable>();
            Target target = other.GetComponent<Target>();

            if (damageableObj == null)
                return;

            // A Target in the same group as this character is never damaged. Colliders with no
            // Target are still hit.
            if (target && target.group == thisTarget.group)
                return;

            bool isInTransition = targetAnimator.IsInTransition(0);

            AnimatorStateInfo animatorStateInfo;
            AnimatorClipInfo animatorClipInfo;
            // During a transition the destination state is read, so a punch is already live while
            // the animator blends into it.
            if (isInTransition)
            {
                animatorStateInfo = targetAnimator.GetNextAnimatorStateInfo(0);
                animatorClipInfo = targetAnimator.GetNextAnimatorClipInfo(0)[0];
            }
            else
            {
                animatorStateInfo = targetAnimator.GetCurrentAnimatorStateInfo(0);
                animatorClipInfo = targetAnimator.GetCurrentAnimatorClipInfo(0)[0];
            }

            for (int i = 0; i < clipsThatDoDamage.Length; i++)
            {
                if (clipsThatDoDamage[i].targetClip == animatorClipInfo.clip)
                {
                    ClipDamageRange.DamageRange clipDamageRange = clipsThatDoDamage[i].damageRange;
                    if (animatorStateInfo.normalizedTime >= clipDamageRange.min &&
                        animatorStateInfo.normalizedTime < clipDamageRange.max)
                    {
                        // Example: with a window of 0.3 to 0.6, a normalizedTime of 0.45 deals
                        // damage and 0.6 does not, because max is exclusive. Each matching entry
                        // deals its own hit.
                        damageableObj.ReceiveDamage(Random.Range(damageRange.x, damageRange.y));
                    }
                }
            }
        }

        public void SetDamageRange(Vector2 damageRange)
        {
            this.damageRange = damageRange;
        }

        public Collider GetDamageTrigger()
        {
            return damageTrigger;
        }
    }
}

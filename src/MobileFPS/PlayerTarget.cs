/*
 * Marks the player as a member of a target group and exposes the points other characters aim at
 * and attack, plus a lookup of every collider belonging to the player. Awake caches the
 * IDamageable and the collider set that ContainsCollider then queries.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MobileFPS
{
    /// <summary>
    /// Added on player, holds a group and the points that define its position.
    /// Used for allowing enemies to know where this character is and to attack it.
    /// </summary>
    [RequireComponent(typeof(IDamageable))]
    public class PlayerTarget : MonoBehaviour
    {
        /// <summary>
        /// Raised by TriggerOnWasAttacked with the attacker; stays null until something subscribes.
        /// </summary>
        public System.Action<Target> OnWasAttacked;

        [SerializeField]
        TargetGroup _group;
        [SerializeField]
        Transform[] _detectionPoints;
        [SerializeField]
        Transform _attackPoint;

        Target _lastAttacker;
        IDamageable iDamageable;
        HashSet<Collider> allColliders;

        public TargetGroup group { get { return _group; } }
        public Transform[] detectionPoints { get { return _detectionPoints; } }
        public Vector3 attackPoint { get { return _attackPoint.position; } }

        public bool isAlive { get { return true; } }

        void Awake()
        {
            iDamageable = GetComponent<IDamageable>();
            Debug.Log("player iDamageable : " + iDamageable);

            // GetComponentsInChildren includes this object's own colliders. The set is built once,
            // so colliders added later are not found.
            allColliders = new HashSet<Collider>(GetComponentsInChildren<Collider>());
            Debug.Log("player allColliders : " + allColliders);
        }

        public bool ContainsCollider(Collider col)
        {
            Debug.Log("player ContainsCollider : " + allColliders.Contains(col));

            return allColliders.Contains(col);
        }

        public void TriggerOnWasAttacked(Target target)
        {
            if (OnWasAttacked != null)
                OnWasAttacked(target);
        }
    }
}

using UnityEngine;
using System.Collections.Generic;

namespace MobileFPS
{
    // This component is used for various "targets" such as players, monsters, etc
    [RequireComponent(typeof(IDamageable))]
    public class Target : MonoBehaviour
    {
        // Invoked every time this target is hit.
        public System.Action<Target> OnWasAttacked;

        // The group this target belongs to
        [SerializeField]private TargetGroup _group;

        // This transforms are used to detect the entity
        // (for example VisionAimAssist will use these points to figure
        // out what's the best target to aim assist to, and the monster AI uses the
        // for detecting the player).
        [SerializeField] private Transform[] _detectionPoints;

        // Point where we should aim when trying to attack this target.
        [SerializeField] private Transform _attackPoint;

        /// <summary>
        /// Assigned nowhere in this class.
        /// </summary>
        private Target _lastAttacker;

        private IDamageable iDamageable;
        // This is used for determining where we actually hit the player.
        private HashSet<Collider> allColliders;

        public TargetGroup group{ get { return _group; } }
        public Transform[] detectionPoints{ get { return _detectionPoints; } }
        public Vector3 attackPoint { get { return _attackPoint.position; } }
        /// <summary>
        /// A target counts as dead once health reaches zero or below.
        /// </summary>
        public bool isAlive { get { return iDamageable.health > 0;  } }

        void Awake()
        {
            iDamageable = GetComponent<IDamageable>();
            // Collected once in Awake, so colliders added to children later are not recognised by
            // ContainsCollider.
            allColliders = new HashSet<Collider>(GetComponentsInChildren<Collider>());
        }

        // Returns true if this target contains the supplied collider.
        public bool ContainsCollider(Collider col)
        {
            // HashSet keeps the hit-to-target lookup constant time however many child colliders
            // there are.
            return allColliders.Contains(col);
        }

        // Invoke OnWasAttacked (if it is not null)
        public void TriggerOnWasAttacked(Target target)
        {
            if(OnWasAttacked != null)
                OnWasAttacked(target);
        }
    }
}

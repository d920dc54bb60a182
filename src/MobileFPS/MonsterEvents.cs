using UnityEngine;

namespace MobileFPS
{
    // This class is similar to PlayerEvents.cs found in the player folder.
    // It holds the basic events of the alive entites(like the monsters).
    public class MonsterEvents : EntityEvents
    {
        /// <summary>
        /// On death this listed content is disabled, an optional ragdoll takes over, and the object
        /// is destroyed after destroyAfter seconds.
        /// </summary>
        [Header("Death")]
        [Tooltip("These colliders will be disabled on death.")]
        [SerializeField]
        private Collider[] collidersToDisable;

        [Tooltip("These components will be disabled on death.")]
        [SerializeField]
        private Behaviour[] componentsToDisable;

        [Tooltip("These game objects will be disabled on death.")]
        [SerializeField]
        private GameObject[] objectsToDisable;

        [Tooltip("Should this monster use a ragdoll when dies?")]
        [Header("Ragdoll")]
        [SerializeField]
        private bool hasRagdoll;

        [Tooltip("The root of the ragdoll, this will be activated when the monster dies.")]
        [SerializeField]
        private GameObject ragdollRoot;

        [Tooltip("The pelvis/hips bone of the ragdoll armature.")]
        [SerializeField]
        private Transform ragdollPelvis;

        [Tooltip("The parent of all the ragdoll's bones.")]
        [SerializeField]
        private Transform ragdollArmature;


        [Tooltip("The pelvis/hips bone of the animated armature.")]
        [SerializeField]
        private Transform animatedPelvis;

        [Tooltip("The parent of all the animated bones.")]
        [SerializeField]
        private Transform animatedArmature;

        // Our transform
        private Transform thisTransform;

        [Tooltip("After how much time this monster should be destroyed")]
        [SerializeField]
        private float destroyAfter = 5f;

        void Start()
        {
            // HandleDeath is subscribed in Start, so a death triggered before Start does not run
            // it.
            thisTransform = transform;

            // Subscribe the HandleDeath method to the OnDeath event,
            // so we can execute it when the monster is dead.
            OnDeath += HandleDeath;

        }

        // This runs when the monster is dead.
        private void HandleDeath()
        {
            // Collider and component shutdown happens before the ragdoll starts, so the disabled
            // colliders do not collide with the new ragdoll bones.
            DisableObjects();

            // Destroy after X seconds
            Destroy(gameObject, destroyAfter);
        }

        // Disables colliders, objects and so on...
        private void DisableObjects()
        {
            foreach (var component in componentsToDisable)
                component.enabled = false;

            foreach (var col in collidersToDisable)
                col.enabled = false;

            // The ragdoll is matched before objectsToDisable are turned off, so the animated
            // armature must still be readable at that point.
            if (hasRagdoll)
                ActivateRagdoll();

            foreach (var object_ in objectsToDisable)
                object_.SetActive(false);
        }

        // Activates the ragdoll, and matches all the bones of the
        // ragdoll skeleton with the skeleton of the animated object
        // (spine, head, pelvis, etc.).
        private void ActivateRagdoll()
        {
            // Enable the ragdoll root.
            ragdollRoot.SetActive(true);

            // The root is activated first so the bones are active before being posed to match the
            // animated skeleton.
            MatchRagdollWithAnimatedArmature();
        }

        /// <summary>
        /// Every ragdoll bone needs a same-named bone under animatedArmature, or FindDeepChild
        /// finds no match.
        /// </summary>
        private void MatchRagdollWithAnimatedArmature()
        {
            // Obtain all bones from the ragdoll
            var ragdollBones = ragdollPelvis.GetComponentsInChildren<Transform>();

            // Iterate through all ragdoll bones to match their positions and rotations.
            foreach (Transform ragdollBone in ragdollBones)
            {
                // Match the rotation.
                ragdollBone.transform.rotation = animatedArmature.FindDeepChild(ragdollBone.name).rotation;

                // If the name of the ragdoll bone is the same as the pelvis
                // then match the position as well.
                // This is because every other rotation should be relative to the pelvis's position.
                if (ragdollBone.name == ragdollPelvis.name)
                    ragdollBone.transform.position = animatedArmature.FindDeepChild(ragdollBone.name).position;
            }
        }
    }
}

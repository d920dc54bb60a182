using System.Collections;
using UnityEngine;
using System.Linq;

namespace MobileFPS
{
    /// <summary>
    /// Base for all weapons: owns the show and hide cycle, renderer visibility and the attack
    /// event; subclasses supply attack and reload.
    /// </summary>
    public class Weapon : PlayerEventsReceiver
    {
        [SerializeField]
        [Header("General Settings")]
        [Tooltip("ID of the weapon, used for identifying the weapon, playing a specific movement animation, and so on.")]
        protected int _weaponID;

        [SerializeField]
        [Tooltip("Name of the weapon, used for UI and other stuff.")]
        protected string _weaponName = "Name";

        [SerializeField]
        [Tooltip("FirstPersonCamera will have this field of view when this weapon is equipped.")]
        protected float _fieldOfView = 70f;

        [SerializeField]
        [Tooltip("'Target' component attached to the player.")]
        protected Target thisTarget;
    
        [SerializeField]
        [Tooltip("How much time to wait before player will be able to use this weapon(When equipping).")]
        protected float attackDelayWhenShowing = 0.6f;

        [Tooltip("This mask will determine which layers are affected by this weapon's attack(bullet, projectile, etc).")]
        [SerializeField] protected LayerMask mask;

        [SerializeField]
        [Tooltip("How much time to pass before we hide the weapon, when we try to hide it (useful when waiting for an animation to finish).")]
        protected float hideRenderersDelay = 0.3f;

        [Tooltip("This is the AudioSource that will be used for all the gun sounds, like shooting and reloading.")]
        [SerializeField] protected AudioSource weaponAudio;

        [Tooltip("If this is enabled, messages for reloading, shooting, and so on, will be printed in the console.")]
        [SerializeField] protected bool logInfo;
        [Tooltip("Scale factor of the crosshair, when this weapon is equipped.")]
        [SerializeField]
        protected float _crosshairSize = 1f;

        [Header("Crosshair")]
        [SerializeField]
        [Tooltip("This crosshair is used for determining where to shoot.")]
        protected DynamicCrosshair targetCrosshair;

        [SerializeField]
        [Tooltip("This is the animator of the weapon model, that preferably should contain standing, shoot and reload animations.")]
        [Header("Animation")]
        protected Animator weaponAnimator;

        [Tooltip("How fast the show animation will be played.")]
        [SerializeField] protected float showAnimSpeed = 1f;

        [Tooltip("How fast the attack animation will be played")]
        [SerializeField] protected float attackAnimSpeed = 1f;

        protected float nextTimeCanAttack;

        // All renderers of child visual game objects(objects that are composed of some kind of renderers(MeshRenderer, SkinnedMeshRenderer, etc)
        protected Renderer[] childRenderers;

        // The initial states of all the renderers on this weapon
        protected bool[] childRenderersInitialStates;

        // Invoked when this weapon shoots.
        public event WeaponDelegate OnAttack;
        // Invoked when this weapon is hidden from view.
        public event System.Action OnWasHidden;
        // Invoked when this weapon was shown.
        public event System.Action OnWasShown;

        /// <summary>
        /// Exposed as float although the stored ID is an int.
        /// </summary>
        public float weaponID { get { return _weaponID; } }
        public string weaponName { get { return _weaponName; } }
        public float fieldOfView { get { return _fieldOfView; } }
        public float crosshairSize { get { return _crosshairSize; } }

        // Cache all the renderers of the visual game objects (on this weapon),
        // and store their initial states
        protected virtual void Start()
        {
            // Get all the renderers.
            childRenderers = GetComponentsInChildren<Renderer>();

            // Get the initial state of all the renderers.
            childRenderersInitialStates = childRenderers.Select(childRend => childRend.enabled).ToArray();

            // Set the speed of all the animations, based off of the specified ones
            weaponAnimator.SetFloat("ShowSpeed", showAnimSpeed);
            // Animator parameters are set once in Start, so changing the speed fields at runtime
            // has no effect until restarted.
            weaponAnimator.SetFloat("AttackSpeed", attackAnimSpeed);

            // Hide the weapon by default
            Hide(0f);
        }

        public delegate void WeaponDelegate(Weapon weapon);

        // Hide this weapon, waiting the specified amount of seconds
        // before actually hiding it.
        public virtual void Hide(float delay)
        {
            // Disabling the animator freezes the weapon's pose while hidden; Show turns it back
            // on.
            weaponAnimator.enabled = false;
            // Stops every coroutine on this weapon, including a reload or delayed sound started
            // before the switch.
            StopAllCoroutines();
            StartCoroutine(ToggleRenderers(false, delay));
            // OnWasHidden fires here and again when ToggleRenderers finishes, so subscribers must
            // tolerate being called twice.
            TriggerOnHide();
        }

        // Show this weapon, waiting the specified amount of seconds
        // before actually showing it.
        public virtual void Show(float delay)
        {
            // Like Hide, Show stops running coroutines, so a pending delayed hide is cancelled.
            weaponAnimator.enabled = true;
            StopAllCoroutines();
            // Start the ToggleRenderers coroutine.
            StartCoroutine(ToggleRenderers(true, delay));
            // Trigger the "Show" animation.
            weaponAnimator.SetTrigger("Show");
            // OnWasShown fires now and again after the delay inside ToggleRenderers.
            TriggerOnShow();

            // Ofcourse, when we equip a weapon, we are not able to use it until
            // the "Show" animation is finished, therefor nextTimeCanAttack is increased
            // by the amount of the "Show" animation's length.
            nextTimeCanAttack = Time.time + attackDelayWhenShowing;
        }

        // Loop through all renderers, and whether we are just showing or hiding this weapon,
        // restore their initial state, or disable them.
        protected virtual IEnumerator ToggleRenderers(bool active, float delay)
        {
            // Wait for the specified amount of time
            // (when hiding this gun, we pass a delay so we can wait
            // for - the hide animations maybe that is playing - to finish)
            yield return new WaitForSeconds(delay);

            // Go through all the renderers, and enable/disable them
            // and restore their cached enabled state
            for (int i = 0; i < childRenderers.Length; i++)
            {
                // Showing restores each renderer's cached state rather than enabling all, so
                // renderers off at start stay off.
                if (active)
                    childRenderers[i].enabled = childRenderersInitialStates[i];
                else
                    childRenderers[i].enabled = active;
            }

            // Trigger callbacks.
            if (active)
                TriggerOnShow();
            else
                TriggerOnHide();
        }

        // These functions are for tring to attack and reload, and are overriden
        // in the actual weapon classes, like HitscanWeapon and MeleeWeapon.
        public virtual bool TryAttack(bool shootContinuous)
        {
            // The base weapon never attacks; subclasses override this to report whether a shot
            // happened.
            return false;
        }

        public virtual void TryReload()
        {

        }

        protected void TriggerOnAttack()
        {
            if(OnAttack != null)
                OnAttack(this);
        }

        protected void TriggerOnHide()
        {
            if(OnWasHidden != null)
                OnWasHidden();
        }

        protected void TriggerOnShow()
        {
            if(OnWasShown != null)
                OnWasShown();
        }
    }
}

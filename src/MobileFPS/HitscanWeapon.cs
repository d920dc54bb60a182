/*
 * Drives a raycast gun: ammo counts, fire-rate gating, delayed shot resolution, impact effects,
 * reloads and the respawn reset. TryAttack checks CanShoot, then starts separate coroutines for
 * the bullet, sound, muzzle flash and shell, each waiting its own delay, while the clip count and
 * next-shot time change at once. TryReload starts the Reload coroutine, which waits reloadDuration
 * before moving rounds from stock to clip and raising the ammo-changed event. Start creates the
 * cached WaitForSeconds objects the coroutines use and subscribes to respawn. HandleRespawn
 * empties both counts, so later ammo arrives through AddAmmo.
 */
using UnityEngine;
using System.Collections;

namespace MobileFPS
{
    /// <summary>
    /// Per-gun firing parameters edited in the Inspector; as a plain serializable class it is
    /// stored inside the HitscanWeapon that holds it.
    /// </summary>
    [System.Serializable]
    public class ShootingSettings
    {
        [Tooltip("Shooting type / Gun type - Semi, Burst, Auto, etc.")]
        public ShootingType shootingType;
        /// <summary>
        /// Read once in Start into a cached WaitForSeconds, so changing it at runtime does not
        /// affect later shots or flashes.
        /// </summary>
        [Tooltip("Interval in time between pressing the button and actual shooting (Useful for simulating trigger pulling).")]
        public float shootDelay = 0.1f;
        /// <summary>
        /// Seconds between accepted shots. TryAttack adds it to Time.time, and CanShoot uses the
        /// same gap to space out the empty-click sound.
        /// </summary>
        [Tooltip("...")]
        public float timeBetweenShots = 0.3f;
        /// <summary>
        /// Length of the hit raycast in SendBullet; anything farther away is not hit.
        /// </summary>
        [Tooltip("Max distance the projectile can travel (in meters).")]
        public float maxDistance = 100;
        /// <summary>
        /// Does not time the hit, which resolves instantly once shootDelay has passed. Together
        /// with the weight it only sets the push on a hit rigidbody.
        /// </summary>
        [Tooltip("Projectile speed (in meters / second).")]
        public float projectileSpeed = 270;
        [Tooltip("Projectile weight (in KGs).")]
        public float projectileWeight = 0.008f;
        [Tooltip("Damage that a projectile impact will do.")]
        public float projectileDamage = 20;
    }

    /// <summary>
    /// This component handles shooting process, reloading and all that
    /// relates to hitscan weapons (raycast shooting with a visible model).
    /// </summary>
    public class HitscanWeapon : Weapon, IAmmoHandler
    {
        #region Impact effects

        [Header("Impact")]
        [SerializeField]
        [Tooltip("Generic impact particles.")]
        protected GameObject genericImpactFX;
        [Tooltip("Generic bullet hole")]
        [SerializeField]
        protected GameObject genericBulletHole;
        [Tooltip("Blood impact particles.")]
        [SerializeField]
        protected GameObject humanImpactFX;
        [SerializeField]
        [Tooltip("Hole decal for a bullet that penetrates human flesh.")]
        protected GameObject humanBulletHole;
        [Tooltip("Spider blood impact particles")]
        [SerializeField]
        protected GameObject spiderImpactFX;
        [SerializeField]
        [Tooltip("Hole decal for a bullet that penetrates spider flesh.")]
        protected GameObject spiderBulletHole;

        #endregion

        #region Muzzle flash

        [Tooltip("Muzzle flash object, should be attached on the weapon, it will be activated and deactivated when shooting.")]
        [SerializeField][Header("Muzzle Flash")]
        protected MeshRenderer muzzleFlash;
        [SerializeField]
        [Tooltip("How many frames should the muzzle flash stay enabled when we shoot.")]
        protected int flashFrameCount = 2;
        [SerializeField][Tooltip("The same as muzzle flash, this Light object will be enabled and disabled when shooting.")]
        protected Light muzzleFlashLight;

        #endregion

        #region Bullet tracer

        [Tooltip("Has this weapon a tracer effect?.")]
        [SerializeField][Header("Bullet Trace")]
        protected bool hasTracer;
        [Tooltip("The tracer object that will be created when shooting.")]
        [SerializeField]
        protected Transform tracerPrefab;
        [Tooltip("If this is 1, the chance to spawn a tracer will be 100%.")]
        [SerializeField]
        protected int tracerSpawnOdds = 1;
        [Tooltip("The position at which the tracer will be spawned.")]
        [SerializeField]
        protected Transform tracerSpawnPoint;

        #endregion

        #region Shell

        [Header("Shell")]
        [SerializeField]
        [Tooltip("The shell object that will be ejected by the gun.")]
        protected Rigidbody shellPrefab;
        [Tooltip("The speed at which the shell is ejected.")]
        [SerializeField]
        protected float shellSpeed = 2;
        [Tooltip("The time between shooting and ejecting the shell.")]
        [SerializeField]
        protected float shellSpawnDelay = 0.1f;
        [Tooltip("Where the shell object should be created, and in what orientation.")]
        [SerializeField]
        protected Transform shellSpawnPoint;

        #endregion

        #region Shooting

        [SerializeField]
        [Tooltip("In here are informations about the projectile speed, gun type (auto, semi, burst, etc), and so on.")]
        [Header("Shooting")]
        protected ShootingSettings shooting;
        [Tooltip("The AudioClip played when shooting.")]
        [SerializeField]
        protected AudioClip shootClip;

        #endregion

        #region Reload

        [Tooltip("How many rounds('bullets') are in a clip.")]
        [SerializeField]
        protected int _clipSize = 12;
        [Tooltip("How many rounds can be held for this gun, excepting the current clip ammo.")]
        [SerializeField]
        protected int _stockSize = 60;
        [SerializeField]
        [Header("Reload")]
        [Tooltip("This is used to determine the next time we can shoot, or do other actions.")]
        protected float reloadDuration = 3;
        [SerializeField]
        [Tooltip("How fast the reload animation will be played.")]
        protected float reloadAnimSpeed = 1;
        [Tooltip("This clip will be played when player tries to shoot this gun " +
            "while it has no ammo.")]
        [SerializeField]
        protected AudioClip emptyClip;
        [SerializeField]
        [Tooltip("The reload clips and when to play them.")]
        protected ReloadSound[] reloadSounds;
        [SerializeField]
        [Tooltip("If this is enabled, the gun will be reloaded automatically "
            + "if player tries to shoot while it has no ammo.")]
        protected bool reloadAutomatically = true;
        #endregion

        #region Interface properties

        /// <summary>
        /// Returns this same component, so ammo listeners can reach the weapon that the counts
        /// belong to.
        /// </summary>
        public Weapon targetWeapon { get { return this; } }
        public int currentAmmoInClip { get { return _currentAmmoInClip; } }
        public int currentAmmoInStock { get { return _currentAmmoInStock; } }
        public int clipSize { get { return _clipSize; } }
        public int stockSize { get { return _stockSize; } }

        #endregion

        /// <summary>
        /// Time.time before which TryReload refuses to start; set to now plus reloadDuration when a
        /// reload begins.
        /// </summary>
        protected float nextTimeCanReload;
        /// <summary>
        /// First IAmmoHandler found on this GameObject in Start; it is the object handed to every
        /// ammo-changed event.
        /// </summary>
        protected IAmmoHandler ammoHandler;

        protected int _currentAmmoInClip, _currentAmmoInStock;
        /// <summary>
        /// True from the start of the Reload coroutine until ammo has been moved; it blocks
        /// shooting and a second reload.
        /// </summary>
        protected bool _isReloading;

        #region Yield delays

        WaitForSeconds yield_shootDelay, yield_projectileHitDelay, yield_shellSpawnDelay;

        #endregion

        protected override void Start()
        {
            base.Start();

            // Applies the reload animation speed once here; HandleRespawn reapplies it together
            // with the other animator speeds.
            weaponAnimator.SetFloat("ReloadSpeed", reloadAnimSpeed);

            ammoHandler = GetComponent<IAmmoHandler>();
            // A fresh weapon starts with a full clip, while the stock keeps its default of zero.
            _currentAmmoInClip = _clipSize;

            playerEvents.OnRespawn += HandleRespawn;

            yield_shootDelay = new WaitForSeconds(shooting.shootDelay);
            yield_projectileHitDelay = new WaitForSeconds(0.1f);
            yield_shellSpawnDelay = new WaitForSeconds(shellSpawnDelay);
        }

        /// <summary>
        /// Adds to the stock only, clamped to 0..stockSize, and reports how much was really added.
        /// Example: stock 55, stockSize 60 and amount 10 give a stock of 60 and addedAmmo 5. A
        /// negative amount lowers the stock but never below zero, which yields a negative
        /// addedAmmo.
        /// </summary>
        public void AddAmmo(int amount, out int addedAmmo)
        {
            int prevAmmo = _currentAmmoInStock;

            _currentAmmoInStock = Mathf.Clamp(_currentAmmoInStock + amount, 0, _stockSize);
            playerEvents.TriggerOnWeaponAmmoChanged(ammoHandler);

            addedAmmo = _currentAmmoInStock - prevAmmo;
        }

        /// <summary>
        /// Called from 'Weapon' class by the 'AttackMonitor' component.
        /// Returns false if shot was unsuccessful, true if bullet was
        /// spawned.
        /// </summary>
        public override bool TryAttack(bool shootContinuous)
        {
            if (!CanShoot(shootContinuous))
                return false;

            weaponAnimator.SetTrigger("Attack");

            // Bullet, sound, flash and shell run as independent coroutines, each after its own
            // delay, so their timings are tuned separately.
            StartCoroutine(SendBullet(1));
            StartCoroutine(PlayClipWithDelay(shootClip, 0.1f));
            StartCoroutine(DoMuzzleFlash());
            StartCoroutine(EjectShell());

            // The clip is decremented now, before the bullet resolves; the ammo-changed event for
            // this shot is raised later inside SendBullet.
            _currentAmmoInClip--;
            nextTimeCanAttack = Time.time + shooting.timeBetweenShots;
            return true;
        }

        /// <summary>
        /// Called from 'Weapon' class by the 'AttackMonitor' component.
        /// Reloads the gun.
        /// </summary>
        public override void TryReload()
        {
            if (_isReloading)
                return;

            // A reload needs some stock, a clip that is not already full, and the previous
            // reload's cooldown to have passed.
            bool canReload = _currentAmmoInStock > 0 &&
                _currentAmmoInClip != _clipSize &&
                Time.time > nextTimeCanReload;

            if (canReload)
            {
                weaponAnimator.SetTrigger("Reload");
                nextTimeCanReload = Time.time + reloadDuration;
                StartCoroutine(Reload());
            }
        }

        /// <summary>
        /// Waits the full reloadDuration first, so the counts change only at the end. Example with
        /// clip size 12 and 5 rounds left: 7 are needed. A stock of 60 becomes 53 and the clip 12,
        /// while a stock of 4 moves all 4, giving a clip of 9 and an empty stock.
        /// </summary>
        protected virtual IEnumerator Reload()
        {
            _isReloading = true;

            // These sounds run alongside the wait below and are timed from the start of the
            // reload.
            StartCoroutine(PlayReloadSounds());

            yield return new WaitForSeconds(reloadDuration);

            int neededAmmo = _clipSize - _currentAmmoInClip;

            if (_currentAmmoInStock >= neededAmmo)
            {
                _currentAmmoInStock -= neededAmmo;
                _currentAmmoInClip = _clipSize;
            }
            else
            {
                _currentAmmoInClip += _currentAmmoInStock;
                _currentAmmoInStock = 0;
            }

            playerEvents.TriggerOnWeaponAmmoChanged(ammoHandler);
            _isReloading = false;

            if (logInfo)
                Debug.Log(weaponName.ToUpper() + " reloaded!");
        }

        /// <summary>
        /// Delays add up, each counted from the previous sound. Delays of 0.5 and 1.0 play clips at
        /// 0.5 s and 1.5 s after the reload starts.
        /// </summary>
        protected IEnumerator PlayReloadSounds()
        {
            foreach (ReloadSound reloadSound in reloadSounds)
            {
                yield return new WaitForSeconds(reloadSound.delay);
                weaponAudio.PlayOneShot(reloadSound.clip);
            }
        }

        /// <summary>
        /// Gate for TryAttack, checked in this order: cooldown, a single-shot gun refusing a held
        /// trigger, an empty clip, then an active reload.
        /// </summary>
        protected bool CanShoot(bool shootContinuous)
        {
            if (Time.time < nextTimeCanAttack)
                return false;

            if (shooting.shootingType == ShootingType.Single && shootContinuous)
                return false;

            // An empty clip never fires. It can start an automatic reload, and it plays the empty
            // sound at most once per timeBetweenShots by pushing nextTimeCanAttack forward.
            if (_currentAmmoInClip == 0)
            {
                if (reloadAutomatically)
                    TryReload();

                if (Time.time > nextTimeCanAttack)
                {
                    weaponAudio.PlayOneShot(emptyClip);
                    nextTimeCanAttack = Time.time + shooting.timeBetweenShots;
                }

                return false;
            }

            // Checked after the empty-clip branch, so a clip that still holds rounds cannot fire
            // mid-reload.
            if (_isReloading)
                return false;

            return true;
        }

        /// <summary>
        /// Spawns the tracer facing the shot direction. A missing prefab or spawn point logs an
        /// error and skips only this tracer. With tracerSpawnOdds 4 the roll is 0 to 3, and only a
        /// roll of 2 spawns one.
        /// </summary>
        protected void TrySpawnTracer(Vector3 position, Vector3 direction)
        {
            if (!tracerPrefab)
            {
                Debug.LogError("Tracer prefab was not assigned on this weapon! Bullet tracing effect is disabled!, WEAPON NAME: " + weaponName);
                return;
            }

            if (!tracerSpawnPoint)
            {
                Debug.LogError("Tracer spawn point was not assigned on this weapon! Bullet tracing effect is disabled!, WEAPON NAME: " + weaponName);
                return;
            }

            // Spawns when the roll equals the middle value: one shot in tracerSpawnOdds, every shot
            // with odds 1.
            if (Random.Range(0, tracerSpawnOdds) == tracerSpawnOdds / 2)
                Instantiate(tracerPrefab, position, Quaternion.LookRotation(direction));
        }

        /// <summary>
        /// TryAttack calls this with a fixed 0.1 s delay for the shot sound, independent of
        /// shootDelay.
        /// </summary>
        protected IEnumerator PlayClipWithDelay(AudioClip clip, float delay)
        {
            yield return new WaitForSeconds(delay);
            weaponAudio.PlayOneShot(clip);
        }

        #region Sample coroutines

        /// <summary>
        /// Resolves a shot after shootDelay. It raises the attack and ammo events, then for each
        /// bullet builds an aim ray, may spawn a tracer, and raycasts against mask while ignoring
        /// triggers, to apply damage, effects, a push and the attacked notification. TryAttack
        /// passes a count of 1.
        /// </summary>
        protected IEnumerator SendBullet(int bulletCount)
        {
            yield return yield_shootDelay;

            TriggerOnAttack();
            playerEvents.TriggerOnWeaponAttack(this);
            playerEvents.TriggerOnWeaponAmmoChanged(ammoHandler);

            for (int i = 0; i < bulletCount; i++)
            {
                Ray ray;

                if (targetCrosshair)
                    ray = targetCrosshair.GetRandomRay();
                else
                {
                    Debug.LogWarning("Please assign a crosshair to the " + weaponName + " weapon!");

                    // Fallback aim is the screen center plus an integer offset of -10 to 9 pixels
                    // on each axis, because the int Random.Range excludes its upper bound.
                    Vector2 randomScreenPoint = new Vector2(Screen.width * 0.5f + Random.Range(-10, 10),
                        Screen.height * 0.5f + Random.Range(-10, 10));
                    ray = Camera.main.ScreenPointToRay(randomScreenPoint);
                }

                if (hasTracer)
                    TrySpawnTracer(tracerSpawnPoint ? tracerSpawnPoint.position : Vector3.zero, ray.direction);

                RaycastHit hitInfo;
                if (Physics.Raycast(ray, out hitInfo, shooting.maxDistance, mask, QueryTriggerInteraction.Ignore))
                {
                    IDamageable damageableObj = hitInfo.collider.GetComponent<IDamageable>();

                    GameObject impactFXPrefab = null,
                        bulletHolePrefab = null;
                    if (damageableObj != null)
                    {
                        damageableObj.ReceiveDamage(shooting.projectileDamage);

                        // The surface picks the effects. Generic hits get particles and a hole;
                        // human and spider skin get their own particles and no hole. A surface
                        // type not matched here spawns nothing.
                        if (damageableObj.surfaceType == SurfaceType.Generic)
                        {
                            impactFXPrefab = genericImpactFX;
                            bulletHolePrefab = genericBulletHole;
                        }
                        else if (damageableObj.surfaceType == SurfaceType.HumanSkin)
                        {
                            impactFXPrefab = humanImpactFX;
                            bulletHolePrefab = null;
                        }
                        else if (damageableObj.surfaceType == SurfaceType.SpiderSkin)
                        {
                            impactFXPrefab = spiderImpactFX;
                            bulletHolePrefab = null;
                        }
                    }
                    else
                    {
                        // Objects without IDamageable take no damage but still show generic
                        // particles and a hole.
                        impactFXPrefab = genericImpactFX;
                        bulletHolePrefab = genericBulletHole;
                    }

                    if (impactFXPrefab)
                    {
                        GameObject impactFX = Instantiate(impactFXPrefab,
                            hitInfo.point, Quaternion.LookRotation(hitInfo.normal)) as GameObject;
                    }
                    if (bulletHolePrefab)
                    {
                        // The hole sits 0.001 m off the surface along the normal and is parented
                        // to the hit transform, so it follows the object when it moves.
                        GameObject bulletHole = Instantiate(bulletHolePrefab,
                            hitInfo.point + hitInfo.normal * 0.001f,
                            Quaternion.LookRotation(hitInfo.normal)) as GameObject;

                        bulletHole.transform.SetParent(hitInfo.transform);
                    }

                    if (hitInfo.rigidbody)
                    {
                        // The impulse is speed times weight along the ray; the defaults give 270 ×
                        // 0.008 = 2.16.
                        hitInfo.rigidbody.AddForceAtPosition(ray.direction * (shooting.projectileSpeed * shooting.projectileWeight),
                            hitInfo.point, ForceMode.Impulse);
                    }

                    Target target = hitInfo.collider.GetComponent<Target>();
                    // Tells the hit Target who attacked it. This happens even when nothing was
                    // damaged because the collider lacks IDamageable.
                    if (target)
                    {
                        target.TriggerOnWasAttacked(thisTarget);
                    }
                }
            }
        }

        /// <summary>
        /// Waits the same cached shootDelay as SendBullet, so the flash appears in the frame the
        /// shot resolves.
        /// </summary>
        protected IEnumerator DoMuzzleFlash()
        {
            yield return yield_shootDelay;

            if (!muzzleFlash)
            {
                Debug.LogError("Please assign a muzzle flash object to the " + weaponName + " weapon!");
                yield break;
            }

            muzzleFlash.enabled = true;
            // The flash light is optional.
            if (muzzleFlashLight)
                muzzleFlashLight.enabled = true;

            for (int i = 0; i < flashFrameCount; i++)
                yield return null;

            muzzleFlash.enabled = false;
            if (muzzleFlashLight)
                muzzleFlashLight.enabled = false;
        }

        /// <summary>
        /// The shell spawns with a random orientation and moves along the spawn point's forward
        /// axis at shellSpeed.
        /// </summary>
        protected IEnumerator EjectShell()
        {
            yield return yield_shellSpawnDelay;

            Rigidbody shell = Instantiate(shellPrefab, shellSpawnPoint.position, Random.rotation) as Rigidbody;
            shell.velocity = shellSpawnPoint.forward * shellSpeed;
        }

        /// <summary>
        /// On respawn, reapplies the three animator speeds and empties both the clip and the stock.
        /// </summary>
        protected void HandleRespawn()
        {
            weaponAnimator.SetFloat("ShowSpeed", showAnimSpeed);
            weaponAnimator.SetFloat("AttackSpeed", attackAnimSpeed);
            weaponAnimator.SetFloat("ReloadSpeed", reloadAnimSpeed);
            _currentAmmoInClip = 0;
            _currentAmmoInStock = 0;
        }

        #endregion
    }
}

using UnityEngine;
using System.Collections;

namespace MobileFPS
{
    /// <summary>
    /// Hitscan weapon that fires several pellets per shot and reloads one shell at a time instead
    /// of a whole clip.
    /// </summary>
    public class ShotgunWeapon : HitscanWeapon
    {
        [Tooltip("This shotgun is a pump-action one?.")]
        [Header("Pump")]
        [SerializeField] private bool hasPump;

        [SerializeField]
        [Tooltip("AudioClip that will be played when handgrip is pumped back.")]
        private AudioClip pumpClip;

        [SerializeField]
        [Tooltip("AudioClip that will be played when a shell is inserted.")]
        private AudioClip shellInsertClip;

        [Tooltip("Time between shooting and pump.")]
        [SerializeField] private float pumpDelay = 0.8f;

        [Header("Shotgun Specific")]
        [SerializeField]
        [Tooltip("How many pellets this shotgun fires.")]
        private int projectileCount = 6;

        [SerializeField]
        [Tooltip("This is used to determine when to play the shellInsertClip")]
        private float timeBetweenShellInserts = 0.8f;

        public override bool TryAttack(bool shootContinuous)
        {
            if (!CanShoot(shootContinuous))
                return false;

            // Play the "Attack" animation
            weaponAnimator.SetTrigger("Attack");

            // Start coroutines to send the bullet, play the shoot clip with a delay and do muzzle flash.
            StartCoroutine(SendBullet(projectileCount));
            StartCoroutine(PlayClipWithDelay(shootClip, 0.1f));
            StartCoroutine(DoMuzzleFlash());
            StartCoroutine(EjectShell());

            // If this shotgun has a pump, play the clip
            if (hasPump)
                StartCoroutine(PlayPumpClip());

            // One shell is spent per shot however many pellets projectileCount sends.
            _currentAmmoInClip--;
            nextTimeCanAttack = Time.time + shooting.timeBetweenShots;
            // Reload is locked out until the pump clip has played, e.g. 0.8 pumpDelay + shootDelay
            // + 0.75 after the shot, so a reload cannot cut into the pump.
            nextTimeCanReload = Time.time + pumpDelay + shooting.shootDelay + 0.75f;

            return true;
        }

        public override void TryReload()
        {
            if (_isReloading)
                return;

            if (Time.time < nextTimeCanReload)
                return;

            // A reload starts only with shells in stock and a clip that is not full; otherwise
            // nothing changes and _isReloading stays false.
            if (_currentAmmoInStock > 0 && _currentAmmoInClip != _clipSize)
            {
                _isReloading = true;
                // This window covers only the start; the coroutine itself clears _isReloading once
                // the clip is full or stock runs out.
                nextTimeCanReload = Time.time + reloadDuration;
                StartCoroutine(Reload());
            }
        }

        protected override IEnumerator Reload()
        {
            while (true)
            {
                // Checked before each insert, so a reload started with a full clip or empty stock
                // inserts nothing and only waits the final half second.
                if (_currentAmmoInClip == _clipSize || _currentAmmoInStock == 0)
                    break;

                weaponAnimator.SetTrigger("Reload");
                weaponAudio.PlayOneShot(shellInsertClip);
                _currentAmmoInStock--;
                _currentAmmoInClip++;

                playerEvents.TriggerOnWeaponAmmoChanged(ammoHandler);

                // Wait the appropriate amount of time before we are allowed to insert another shell.
                yield return new WaitForSeconds(timeBetweenShellInserts);
            }

            // Make sure there are some delay between when we insert the last shell
            // and when we are allowed to continue shooting
            yield return new WaitForSeconds(0.5f);

            // Cleared only after the loop and the final wait, so TryReload cannot start a second
            // overlapping reload coroutine.
            _isReloading = false;

            if (logInfo)
                Debug.Log(weaponName.ToUpper() + " reloaded!");
        }

        IEnumerator PlayPumpClip()
        {
            // Runs as a coroutine so the pump sound comes pumpDelay seconds after the shot without
            // blocking TryAttack.
            yield return new WaitForSeconds(pumpDelay);
            weaponAudio.PlayOneShot(pumpClip);
        }
    }
}

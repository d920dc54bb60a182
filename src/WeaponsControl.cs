/*
 * Runs the player's current weapon. CurrentWeaponActive enables one entry of the weapons array and
 * caches its WeaponComponents, AudioSource and Animation; Update then waits out the weapon's ready
 * time before reacting to the static Shooting flag. Fire plays the fire animation and sound, and
 * casts one or several spread rays along the main camera's forward. Rays that hit "flesh"
 * colliders send damage; Fire then spends one bullet and starts the cooldown. Chainsaw and flamer
 * fade their sound in and out, and the minigun must spin its barrels to full before firing. At
 * zero bullets or game over the weapon plays its hide animation and is switched off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class WeaponsControl : MonoBehaviour
{

    // Weapon slot
    public GameObject[] weapons;

    /// <summary>
    /// Static input flag polled by Update. While it is true and bullets remain, the active weapon
    /// fires according to its mode.
    /// </summary>
    public static bool Shooting;
    public GameObject bloodParticle;

    // get quarterturn saved for using in next weapon
    private float rotateBarrels;

    // current
    public static int CurrentBullets = 6;
    private int currnetweapon;
    private WeaponComponents myWeapon;
    private AudioSource myWeaponSound;
    private Animation myWeaponAnim;

    /// <summary>
    /// Fire proceeds only when this is exactly zero, which MoveTowards in Update reaches. Fire then
    /// sets it to the weapon's fireTime.
    /// </summary>
    private float fireTimer;
    private float TheDammage = 100.0f;
    private bool noWeapon;
    /// <summary>
    /// Reset from the weapon's readyTime on each activation. Until it counts down to zero, Update
    /// skips all firing logic.
    /// </summary>
    private float readyWeaponTime = 1.0f;
    private Vector3 forwardDir;
    
    // Active weapon
    public void CurrentWeaponActive( int index )
    {
        // deactive all
        foreach (GameObject h in weapons)
        {
            // All slots are switched off first. The second loop turns on only the entry equal to
            // weapons[index] and caches its components.
            h.SetActive(false);
        }

        foreach (GameObject h in weapons)
        {
            // active wanted weapon from list
            if (h == weapons[index])
            {
                noWeapon = false;
                myWeapon = h.GetComponent<WeaponComponents>();
                myWeaponSound = h.GetComponent<AudioSource>();
                myWeaponAnim = h.GetComponent<Animation>();
                // Full volume and the ready clip are restored on activation, undoing any fade left
                // from an earlier use of this weapon.
                myWeaponSound.volume = 1.0f;

                myWeapon.GetComponent<AudioSource>().clip = myWeapon.components.sounds.ready;

                // flamethrower mode
                if (myWeapon.gunMode == GunMode.Flamer)
                {
                    // Flames start with no emission; Update raises it only while firing.
                    myWeapon.components.flamerParticle.emissionRate = 0f;
                }

                // dispose miniGun barrels
                if (myWeapon.components.miniGunbarrels)
                {
                    // Barrel hum starts silent; the MiniGun branch in Update then sets it from
                    // rotateBarrels.
                    myWeapon.components.miniGunbarrels.GetComponent<AudioSource>().volume = 0f;
                }

                h.SetActive(true);

                // get readytime for fire from select weapon and save
                readyWeaponTime = myWeapon.readyTime;
            }
            else
            { // pasive
                h.SetActive(false);
            }
        }
    }

    // Hide current weapon
    public IEnumerator HideWeapon()
    {
        myWeapon.GetComponent<Animation>().CrossFade(myWeapon.components.animations.hide.name);
        // The check runs after the half-second hide animation. The weapon is switched off only if
        // bullets are still zero or the game is over, so a refill during the wait keeps it.
        yield return new WaitForSeconds(0.5f);
        if (CurrentBullets == 0 || PlayerControl.GameOver)
        {
            noWeapon = true;
            myWeapon.gameObject.SetActive(false);
        }
    }

    //Display Muzzle
    public IEnumerator ShowMuzzle()
    {
        myWeapon.components.muzzle.gameObject.SetActive(true);
        // The muzzle flash stays visible for 0.02 seconds.
        yield return new WaitForSeconds(0.02f);
        myWeapon.components.muzzle.gameObject.SetActive(false);
    }

    // Generate / eject shell
    IEnumerator EjectShell()
    {
        yield return new WaitForSeconds(0.05f);
        // The shell spawns 0.05 s after the shot at shellPoint. It is parented to this object,
        // kicked and spun along its own axes, and destroyed half a second later.
        GameObject shellInstance = Instantiate(myWeapon.components.shellPrefab, myWeapon.components.shellPoint.position, myWeapon.components.shellPoint.rotation) as GameObject;

        // Add random force and torque
        shellInstance.transform.parent = this.transform;
        shellInstance.GetComponent<Rigidbody>().AddRelativeForce(60f, 100f, 0f);
        shellInstance.GetComponent<Rigidbody>().AddRelativeTorque(500f, 20f, 800f);

        Destroy(shellInstance, 0.5f);

    }

    // Fire a wanted weapon
    public void Fire()
    {
        // weapon is ready
        if (fireTimer == 0.0f)
        {
            // play animation "fire" and fire speed, play sound 
            myWeaponAnim[myWeapon.components.animations.fire.name].speed = myWeapon.fireSpeed;
            // Animation speed comes from fireSpeed, so 2 plays the fire clip twice as fast.
            myWeaponAnim.Play(myWeapon.components.animations.fire.name);

            // Display Muzzle
            if (myWeapon.components.muzzle)
            {
                StartCoroutine(ShowMuzzle());
            }

            // Eject Shell
            if (myWeapon.components.shellPrefab)
            {
                StartCoroutine(EjectShell());
            }

            //Play sound
            myWeaponSound.clip = myWeapon.components.sounds.fire;
            myWeaponSound.Play();

            // Damage zombie
            RaycastHit Hit;

            // for weapons that can shot multi bullets like shotgun
            for (var f = 0; f < myWeapon.maxBulletsShot; f++)
            {
                // if only shot 1 bullet
                if (myWeapon.maxBulletsShot == 1)
                {
                    // A single-bullet weapon aims exactly along the camera's forward.
                    forwardDir = Camera.main.transform.TransformDirection(Vector3.forward);
                }
                else // if multi bullet doing disorder shoot
                {
                    // Each pellet tilts up to 0.2 sideways and vertically per unit forward,
                    // roughly 11 degrees at most. A weapon with maxBulletsShot 8 casts 8
                    // independent rays.
                    var C = new Vector3(UnityEngine.Random.Range(-0.2f, 0.2f), UnityEngine.Random.Range(-0.2f, 0.2f), 1.0f);
                    forwardDir = Camera.main.transform.TransformDirection(C);
                }


                // attack to enemy. Damage to them
                if (Physics.Raycast(transform.position, forwardDir, out Hit, myWeapon.fireDistance))
                {
                    if (Hit.collider.CompareTag("flesh"))
                    {
                        // ZombieController.Damage takes this float and subtracts it from the
                        // zombie's health.
                        Hit.collider.SendMessage("Damage", myWeapon.firePower );

                        GameObject _bloodParticle = Instantiate(bloodParticle, Hit.point, Quaternion.LookRotation(Hit.normal)) as GameObject;
                        // Blood effects are removed after 2 seconds.
                        Destroy(_bloodParticle, 2f);
                    }
                }
            }

            // bullet --
            CurrentBullets -= 1;

            // arrow bow hide after success
            if (myWeapon.components.arrow)
            {
                // The bow's arrow hides after a shot; Update shows it again once fireTimer drops
                // below 0.5.
                myWeapon.components.arrow.gameObject.SetActive(false);
            }

            // if limit hide it
            if (CurrentBullets == 0)
            {
                StartCoroutine("HideWeapon");
            }

            // restore "weapon is ready" timer for next shoot.
            fireTimer = myWeapon.fireTime;
        }
    }

    // Init
    void Awake()
    {
        if (MainMenuUI.ammoBoostActive)
        {
            // Starting ammo uses the same ranges as a pickup: 15..30 with the ammo boost,
            // otherwise 10..15.
            CurrentBullets = UnityEngine.Random.Range(15, 31);
        }
        else
            CurrentBullets = UnityEngine.Random.Range(10, 16);
    }

    // Control
    void Update()
    {
        // don't any apply all sub-function from update, exit from function, if weapon not active
        if( myWeapon == null || CurrentBullets == 0) { return;}

        //Game Over state
        if (PlayerControl.GameOver)
        {
            // Returning here stops all firing logic once the game is over.
            StartCoroutine("HideWeapon");
            return;
        }

        // When readytime is 0 execute fire function other someting
        if (readyWeaponTime == 0f)
        {
            // fire timer work
            if (fireTimer != 0)
            {
                fireTimer = Mathf.MoveTowards(fireTimer, 0.0f, Time.deltaTime);

                // animation for bow
                if (myWeapon.components.arrow && fireTimer < 0.5f)
                {
                    myWeapon.components.arrow.gameObject.SetActive(true);
                }
            }
            else // if timer 0 do it.
            {
                // While the cooldown is zero and no shot happens, chainsaw and flamer fade their
                // sound at 3 per second, from full to silent in a third of a second, and fall back
                // to idle.
                switch (myWeapon.gunMode)
                {
                    case GunMode.Chainsaw:
                        // fade off sound and animation
                        myWeaponSound.volume = Mathf.MoveTowards(myWeaponSound.volume, 0f, Time.deltaTime * 3f);
                        myWeaponAnim.CrossFade(myWeapon.components.animations.idle.name);
                        break;
                    case GunMode.Flamer:
                        // fade off sound and animation
                        myWeaponSound.volume = Mathf.MoveTowards(myWeaponSound.volume, 0f, Time.deltaTime * 3f);
                        // Idle emission follows the fading volume (0..1), compared with up to 10
                        // while firing.
                        myWeapon.components.flamerParticle.emissionRate = myWeaponSound.volume;
                        myWeaponAnim.CrossFade(myWeapon.components.animations.idle.name);
                        break;

                }
            }

            // miniGun barrels rotate
            if (myWeapon.gunMode == GunMode.MiniGun)
            {
                // Hum volume and spin follow rotateBarrels; at 1 the barrels turn 5 degrees per
                // frame.
                myWeapon.components.miniGunbarrels.GetComponent<AudioSource>().volume = rotateBarrels;
                myWeapon.components.miniGunbarrels.Rotate(0f, 0f, rotateBarrels * -5f);
            }

            // Holding Fire Button
            if (WeaponsControl.Shooting && CurrentBullets > 0)
            {
                switch (myWeapon.gunMode)
                {
                    case GunMode.Gun:
                        // Fire is called every frame while held, and its own cooldown check limits
                        // the fire rate.
                        Fire();
                        break;

					case GunMode.Chainsaw:
						myWeaponSound.volume = Mathf.MoveTowards(myWeaponSound.volume, 1.0f, Time.deltaTime * 3f);
						Fire();
                        break;

					case GunMode.MiniGun:
						// Spin-up rises 1 per second, so from rest the minigun first fires after a
						// full second of holding. Releasing the trigger lowers it at the same
						// rate.
						rotateBarrels = Mathf.MoveTowards(rotateBarrels, 1.0f, Time.deltaTime);
						myWeapon.components.miniGunbarrels.GetComponent<AudioSource>().volume = rotateBarrels;
                        if (rotateBarrels == 1.0f)
                        {
							Fire();
                        }
                        break;

					case GunMode.Flamer:
						myWeaponSound.volume = Mathf.MoveTowards(myWeaponSound.volume, 1.0f, Time.deltaTime * 3f);
						// Flame emission scales with the rising volume, up to 10 at full.
						myWeapon.components.flamerParticle.emissionRate = myWeaponSound.volume * 10.0f;
						Fire();
                        break;
                }
            }
            else
            {
                // With the trigger released, the barrels spin down.
                rotateBarrels = Mathf.MoveTowards(rotateBarrels, 0f, Time.deltaTime);
            }

        }
        else // ready weapon timer
        {
            // Counts the activation delay down in real seconds.
            readyWeaponTime = Mathf.MoveTowards(readyWeaponTime, 0.0f, Time.deltaTime);
        }
    }
}

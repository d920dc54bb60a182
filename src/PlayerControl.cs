/*
 * Moves a first-person runner each frame. The player always walks forward, steers from a shared
 * horizontal value, falls under gravity and can jump, while health regenerates, footsteps play and
 * the camera sways. Health, Vest, GameOver and HorizontalValue are static, so other scripts read
 * and write them without a reference. Touching "flesh" colliders drains the vest first and then
 * health. Walls, enemies and jumpers set pushDir, a short knock that decays over frames and feeds
 * both movement and camera tilt. Ammo triggers pass a weapon index to WeaponsControl.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class PlayerControl : MonoBehaviour { 

    /// <summary>
    /// Static, so it is shared and readable anywhere. Update regenerates it toward 100 at 5 per
    /// second, so from 50 it is full again after 10 seconds.
    /// </summary>
    public static float Health = 100f;

    /// <summary>
    /// Hits can push it below zero between frames. Update clamps it back into 0..100 on the next
    /// frame, which is what lets the exact zero tests switch damage over to health.
    /// </summary>
    public static float Vest = 100f;

    // Girişler
    public static bool GameOver;
    public static bool isVestArea;
    public static float HorizontalValue;
    /// <summary>
    /// Local-space knock set on collisions. Update lerps it toward zero at rate 5, adds it (times
    /// pushPower) to walking input and uses its x and y to tilt the camera.
    /// </summary>
    private Vector3 pushDir;
    public Camera mainCamera;
    public WeaponsControl WControlScript;
    public GamePlayUI gamePlayUIScript;
    public Animator myAnimator;
    public AudioSource hitAudioSource;
    public AudioSource stepsAudioSource;
    public AudioClip[] stepAudioClips;
    [HideInInspector] public bool skyFogActive;

    // Private
    private CharacterController controller;
    public float speed = 6f;// Player speed
    public float jumpSpeed = 8f;
    public float gravity = 20f;
    public float cameraLerpAngle =1f;
    private float pushPower = 2f;
    private Vector3 moveDirection = Vector3.zero;
    /// <summary>
    /// Starting at 1 delays the first footstep by one second; after that it is reset to 0.3 after
    /// each step.
    /// </summary>
    private float stepTimer = 1.0f;

    // Camera motion function
    float CameraMotion(float speed, float angle) {
        // Triangle wave centred on zero: PingPong sweeps 0..angle and half the angle is
        // subtracted. CameraMotion(8, 2) therefore swings between -1 and 1 degree, crossing that
        // range in a quarter second.
        return Mathf.PingPong(Time.time * speed, angle) - angle / 2;
    }

    // Init
    void Start () {

        controller = GetComponent<CharacterController>();

	}
    
    // Control
    void Update()
    {
        // Clamp
        Vest = Mathf.Clamp(Vest, 0f, 100f );

        // Game Over
        if (GameOver)
        {
            // Returning here stops movement, regeneration, footsteps and camera sway while the
            // game is over.
            transform.GetComponent<AudioSource>().mute = true;
            myAnimator.enabled = true;
            return;
        }

        // Step Sounds
        if (stepTimer == 0f)
        {
            // MoveTowards lands exactly on zero, so the equality test fires once per interval,
            // playing a random step clip every 0.3 seconds.
            stepTimer = 0.3f;
            stepsAudioSource.clip = stepAudioClips[UnityEngine.Random.Range(0, stepAudioClips.Length)];
            stepsAudioSource.Play();
        }
        else
        {
            stepTimer = Mathf.MoveTowards(stepTimer, 0.0f, Time.deltaTime);
        }

        // Regen
        Health = Mathf.MoveTowards(Health, 100, Time.deltaTime * 5.0f );

        // Bounce Anim.
        pushDir = Vector3.Lerp(pushDir,Vector2.zero , Time.deltaTime * 5f );

        // Mobile UI or Gyroscope Controls
        if (PlayerPrefs.GetInt("ControlMode") == 0)
        {
            // Tilt steering applies only in control mode 0; an acceleration x of 0.5 gives 2.
            // Otherwise the value keeps whatever was last assigned.
            HorizontalValue = Input.acceleration.x * 4f;
        }

        // Player Walk
        if (controller.isGrounded)
        {
            // Forward is always 1 in local z. With HorizontalValue 2, sideways is 0.8, and a side
            // knock of 0.5 adds 1 more; speed 6 then scales this into grounded velocity.
            moveDirection = new Vector3(HorizontalValue / 2.5f , 0f, 1f) + (pushDir * pushPower) ;
            moveDirection = transform.TransformDirection(moveDirection);
            moveDirection *= speed;
            if (Input.GetButton("Jump"))
                moveDirection.y = jumpSpeed;
        }
        // Gravity is subtracted every frame. On the ground the vector is rebuilt first, so y only
        // builds up while airborne or after a jump.
        moveDirection.y -= gravity * Time.deltaTime;
        controller.Move(moveDirection * Time.deltaTime);

        // Lerp Camera
            mainCamera.transform.localRotation = Quaternion.Lerp(
            mainCamera.transform.localRotation, 
            Quaternion.Euler(
                CameraMotion(8f, 2f ) + (pushDir.y * -10) , 
                (pushDir.x * -50) , 
                CameraMotion(4f, 2f ) + ( controller.velocity.x * cameraLerpAngle ) ), 
            Time.deltaTime * 10.0f);
    }
    // Trigger for Ammo, Fog ,...
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("ammo"))
        {
            if (MainMenuUI.ammoBoostActive)
            {
                // Integer Range excludes its top, so a pickup sets 15..30 bullets with the boost
                // and 10..15 without.
                WeaponsControl.CurrentBullets = UnityEngine.Random.Range(15,31);
            }else
                WeaponsControl.CurrentBullets = UnityEngine.Random.Range(10,16);

            WControlScript.CurrentWeaponActive(other.GetComponent<RandomAmmo>().randomWeapon);
        }

        if (other.CompareTag("StartFog"))
        {
            skyFogActive = true;
        }

        if (other.CompareTag("FinishFog"))
        {
            skyFogActive = false;
        }


    }
    //Touch the Enemys
    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        Vector3 Dir = transform.TransformDirection(Vector3.left);
        Vector3 Dir2 = hit.transform.position - transform.position;

        // Enemy contact deals no damage while paused, but the knock below still applies.
        if (hit.collider.CompareTag("flesh") && GamePlayUI.gameStatus != GameStatus.Paused)
        {
            // Vest
            if (Vest == 0f)
            {
                // Health is only hit once Vest is exactly zero, which the clamp in Update
                // guarantees after the vest runs out.
                Health -= UnityEngine.Random.Range(25f, 50f);
            }
            else
            {
                Vest -= UnityEngine.Random.Range(10f, 20f);
            }

            // Game Over Check
            if (Health <= 0f && gamePlayUIScript.ContinueGameActive) 
            {
                // Health at or below zero ends the game only when ContinueGameActive is true on
                // the UI script.
                GameOver = true;
                GamePlayUI.gameStatus = GameStatus.Finished; 
            }

            // Vibrate
            if (PlayerPrefs.GetInt("VibrationActive") == 0 && !hitAudioSource.isPlaying)
            {
                // Requiring the hit sound to be idle keeps repeated contacts during one sound from
                // retriggering vibration and audio.
                Handheld.Vibrate();
                hitAudioSource.Play();
            }

        }

        #region Bouncy

        // Right push 
        if (hit.transform.CompareTag("wall") || hit.transform.CompareTag("flesh"))
        {
            // The dot of the player's world left with the direction to the object is negative when
            // the object lies to the right, so the knock goes left, and vice versa.
            if (Vector3.Dot(Dir ,Dir2) < 0f )
            {
                pushDir = new Vector3(-0.5f, 0f, 0f);    
            }
            else
            {
                pushDir = new Vector3(0.5f, 0f, 0f);
            }
        }

        // jumper
        if (hit.transform.CompareTag("jumper"))
        {
            // Upward knock: while grounded, pushDir.y times pushPower times speed adds 12 to
            // vertical velocity, and the same value tilts the camera.
            pushDir = new Vector3(0f, 1f, 0f);
        }

        #endregion
    }

    // Vest left
    public float GetVest()
    {
        return Vest;
    }

    // Health damage
    public void Damage(float damage)
    {
        Health -= damage;
    }

    // Vest damage
    public void VestDamage(float damage)
    {
        Vest -= damage;
    }
}

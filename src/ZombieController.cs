/*
 * Drives one zombie along a spline. Start finds the game UI and the Player, then draws a random
 * speed, random variant numbers and a random groan. Update picks an animator trigger and spline
 * speed from the distance to the player. Within 2 units the zombie attacks, draining the player's
 * vest or health every frame; farther bands shamble, walk and run, and beyond 30 it idles. Damage
 * subtracts from health, and on the hit that reaches zero it counts a kill and makes the collider
 * a trigger. Update then plays death and schedules removal.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// zombi sounds and ai
public class ZombieController : MonoBehaviour
{

    // Inspector
    [HideInInspector] public Animator myAnimator;
    public AudioClip[] zombiSounds;

    // Scripts
    [HideInInspector] public PlayerControl pscript;
    private GamePlayUI gscript;
    private SWS.splineMove smscript;

    // Fields
    private Transform player;
    public float health = 100f;
    public float speed = 1f;
    [HideInInspector] public Vector3 moveDirection = Vector3.zero;
    private int ZombieType;
    private float Distance;

    //
    private int attackRnd = 1;
    private int hitRnd = 1;
    private int dieRnd = 1;

    // Init
    void Start()
    {
        gscript = GameObject.Find("CanvasGame").GetComponent<GamePlayUI>();
        player = GameObject.Find("Player").transform;
        pscript = player.GetComponent<PlayerControl>();

        smscript = GetComponent<SWS.splineMove>();

        myAnimator = transform.GetComponent<Animator>();

        // Zombie speed
        if (MainMenuUI.slowZombieActive)
        {
            // Integer Range excludes its top, giving 90..179 with slow zombies and 100..199
            // otherwise. Movement below sets the spline's own speed instead.
            speed = UnityEngine.Random.Range(90, 180);
        }
        else
            speed = UnityEngine.Random.Range(100, 200);

        // random type
        ZombieType = UnityEngine.Random.Range(0, 3);
        switch (ZombieType)
        {
            case 0:
                break;
            case 1:
                break;
            case 2:
                break;
            default:
                break;
        }
        //random anim
        attackRnd = UnityEngine.Random.Range(1, 3);
        // Each variant is 1 or 2, since the upper bound 3 is excluded.
        hitRnd = UnityEngine.Random.Range(1, 3);
        dieRnd = UnityEngine.Random.Range(1, 3);

        // random sound
        transform.GetComponent<AudioSource>().clip = zombiSounds[UnityEngine.Random.Range(0, zombiSounds.Length)];
    }

    // Control
    void Update()
    {
        Distance = Vector3.Distance(transform.position, player.position);


        // Play zombi sounds
        if (!transform.GetComponent<AudioSource>().isPlaying && !transform.GetComponent<AudioSource>().mute)
        {
            // A new random groan is chosen each time the previous one ends, unless death or a
            // headshot has muted the source.
            transform.GetComponent<AudioSource>().clip = zombiSounds[UnityEngine.Random.Range(0, zombiSounds.Length)];
            transform.GetComponent<AudioSource>().Play();
        }

        // gameOver state
        if (gscript.GameOver)
        {
            // While the UI reports game over, every zombie switches to eating and skips the
            // distance logic.
            myAnimator.SetTrigger("Eat_IN");
            return;
        }

        // health control
        if (health <= 0f)
        {
            Debug.Log("Death");
            smscript.speed = 0f;
            myAnimator.SetTrigger("Death_IN");
            // Health is checked before distance, so a dead zombie never attacks. RemoveZombie
            // destroys it five seconds after death is first seen here.
            Invoke("RemoveZombie", 5f);     
        }

        // distance control and set anim params
        else if (Distance < 2f)
        {
            Debug.Log("Attack");
            myAnimator.SetTrigger("Attack_IN");
            // The spline stops while attacking, so the zombie holds position in range.
            smscript.speed = 0f;
            // stop
            if (pscript.GetVest() == 0.0f)
            {
                // Damage is applied over time in range and grows with gscript.mytime; for
                // example at mytime 600 it is 60 a second to health, or 30 to the vest.
                pscript.Damage(0.1f * gscript.mytime * Time.deltaTime);
            }
            else
                pscript.VestDamage(0.05f * gscript.mytime * Time.deltaTime);
        }
        else if (Distance < 5f)
        {
                // Speeds rise with distance: 0.1 here, 0.2 walking under 15, and 0.5 running under
                // 30. A zombie 20 units away closes fastest and slows as it nears.
                Debug.Log("Shamble");
                myAnimator.SetTrigger("Shamble_IN");
                smscript.speed = 0.1f;
        }
        else if (Distance < 15f)
        {
            Debug.Log("Walk");
                myAnimator.SetTrigger("Walk_IN");
                smscript.speed = 0.2f;
        }
        else if (Distance < 30f)
        {
            Debug.Log("Run");
                myAnimator.SetTrigger("Run_IN");
                smscript.speed = 0.5f;
        }
        else
        {
            Debug.Log("Idle");
                myAnimator.SetTrigger("Idle_IN");
                // Beyond 30 units the zombie stands still.
                smscript.speed = 0f;
        }
    }

    // Headshot
    public void Headshot()
    {
        Debug.Log("Head");
        transform.GetComponent<bl_TestMouseEvent>().ShowHUDText("Headshot", Color.red); 
        transform.GetComponent<AudioSource>().mute = true;
        GamePlayUI.EnemysKill += 1;
        // A trigger collider no longer blocks the player's CharacterController.
        transform.GetComponent<Collider>().isTrigger = true;
    }

    // Auto kill
    public void RemoveZombie()
    {
        transform.GetComponent<bl_TestMouseEvent>().ShowHUDText("Dead", Color.red);
        Destroy(this.gameObject);
    }

    // Attack
    public void Damage(float damage)
    {
        // A zombie already at or below zero health is dead, so it is counted once.
        if (health <= 0f)
            return;
        // Example: at 100 health and firePower 50, the second hit brings health to 0 and enters
        // the block below.
        health -= damage;

        // death anim + audio disable
        if (health <= 0f)
        {
            transform.GetComponent<bl_TestMouseEvent>().ShowHUDText("1", Color.red);
            transform.GetComponent<AudioSource>().mute = true;
            GamePlayUI.EnemysKill += 1;
            // A trigger collider no longer blocks the player's CharacterController.
            transform.GetComponent<Collider>().isTrigger = true;
        }
    }





}

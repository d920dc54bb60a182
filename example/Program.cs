/*
 * Sets up a runner level by hand: a player with one inactive gun, an ammo pickup at z=5, a zombie
 * at z=40, and steady input of level tilt with fire held. It then steps fixed frames through
 * EngineHost for up to LevelSeconds. All objects, components and fields are wired before the first
 * EngineHost.Step, and the input is fixed once and not changed during the run. Every 60th frame
 * Report prints a status line. After the loop, the shown state is turned into a one-line outcome,
 * the HUD texts are listed and an exit code is returned.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part for one level of the runner game: builds the scene from the game's own
/// scripts, feeds a player's input (device held level, fire held) and steps frames, printing what
/// happened once a game second.
/// </summary>
public static class Program
{
    /// <summary>
    /// Sixty frames of this length make one game second, which is why the loop reports when frame %
    /// 60 is 0.
    /// </summary>
    const float FrameTime = 1f / 60f;
    /// <summary>
    /// With FrameTime this gives RoundToInt(12 / (1/60)) = 720 frames at most.
    /// </summary>
    const float LevelSeconds = 12f;

    public static int Main()
    {
        // The level runs on its own settings file unless PLAYERPREFS_FILE names one.
        if (Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") == null)
            Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), "example-playerprefs.txt"));

        // What the main menu leaves: the first weapon bought, tilt control.
        PlayerPrefs.SetInt("BoughtWeapon0", 1);
        PlayerPrefs.SetInt("ControlMode", 0);

        // The scripts log every frame; their lines go to a file beside the prefs.
        string logFile = Path.Combine(Path.GetTempPath(), "example-log.txt");
        // The writer stays open for the whole run, because the scripts log through EngineHost.Log
        // on every frame; it is disposed only after the final report.
        StreamWriter log = new StreamWriter(logFile);
        EngineHost.Log = log;

        GameObject canvas = new GameObject("CanvasGame");
        GamePlayUI gamePlayUI = canvas.AddComponent<GamePlayUI>();
        new GameObject("HUDText", typeof(bl_HUDText));

        // Player: controller, camera, step and hit sounds, animator, and one gun.
        GameObject player = new GameObject("Player");
        player.tag = "Player";
        player.transform.position = new Vector3(0f, 1f, 0f);
        player.AddComponent<CharacterController>();
        player.AddComponent<AudioSource>();
        GameObject cameraObject = new GameObject("Main Camera", typeof(Camera));
        cameraObject.tag = "MainCamera";
        cameraObject.transform.SetParent(player.transform, false);
        cameraObject.transform.localPosition = new Vector3(0f, 0.6f, 0f);

        GameObject gun = new GameObject("Gun", typeof(Animation), typeof(AudioSource));
        gun.transform.SetParent(player.transform, false);
        GameObject muzzle = new GameObject("Muzzle");
        muzzle.transform.SetParent(gun.transform, false);
        muzzle.SetActive(false);
        WeaponComponents weapon = gun.AddComponent<WeaponComponents>();
        weapon.gunMode = GunMode.Gun;
        weapon.components.animations.idle = new AnimationClip { name = "idle" };
        weapon.components.animations.fire = new AnimationClip { name = "fire" };
        weapon.components.animations.hide = new AnimationClip { name = "hide" };
        weapon.components.sounds.ready = new AudioClip { name = "ready", length = 0.5f };
        weapon.components.sounds.fire = new AudioClip { name = "shot", length = 0.3f };
        weapon.components.muzzle = muzzle.transform;
        gun.SetActive(false);

        WeaponsControl weaponsControl = player.AddComponent<WeaponsControl>();
        weaponsControl.weapons = new GameObject[] { gun };
        weaponsControl.bloodParticle = EngineHost.Prefab("Blood");

        PlayerControl control = player.AddComponent<PlayerControl>();
        control.mainCamera = cameraObject.GetComponent<Camera>();
        control.WControlScript = weaponsControl;
        control.gamePlayUIScript = gamePlayUI;
        control.myAnimator = player.AddComponent<Animator>();
        control.hitAudioSource = player.AddComponent<AudioSource>();
        control.hitAudioSource.clip = new AudioClip { name = "hit", length = 0.5f };
        control.stepsAudioSource = player.AddComponent<AudioSource>();
        control.stepAudioClips = new AudioClip[] { new AudioClip { name = "step1", length = 0.2f }, new AudioClip { name = "step2", length = 0.2f } };

        // Ammo pickup on the track, showing the bought gun's model.
        GameObject pickup = new GameObject("Ammo", typeof(SphereCollider));
        pickup.tag = "ammo";
        pickup.transform.position = new Vector3(0f, 1f, 5f);
        pickup.GetComponent<SphereCollider>().isTrigger = true;
        pickup.GetComponent<SphereCollider>().radius = 1f;
        GameObject gunModel = new GameObject("GunModel");
        gunModel.transform.SetParent(pickup.transform, false);
        gunModel.SetActive(false);
        pickup.AddComponent<RandomAmmo>().weapons = new GameObject[] { gunModel };

        // A zombie further ahead.
        GameObject zombie = new GameObject("Zombie", typeof(SWS.splineMove), typeof(Animator), typeof(AudioSource), typeof(bl_TestMouseEvent), typeof(SphereCollider));
        zombie.tag = "flesh";
        zombie.transform.position = new Vector3(0f, 1f, 40f);
        zombie.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        ZombieController zombieControl = zombie.AddComponent<ZombieController>();
        zombieControl.zombiSounds = new AudioClip[] { new AudioClip { name = "groan", length = 2f } };

        // The player's input: the device held level, the fire button held.
        EngineHost.SetTilt(Vector3.zero);
        // This static flag is set once and is not cleared anywhere here, so fire counts as held on
        // every stepped frame.
        WeaponsControl.Shooting = true;

        Console.WriteLine("Runner level: the player runs at a zombie 40 m ahead, picks up ammo at 5 m and holds fire.");
        int frames = Mathf.RoundToInt(LevelSeconds / FrameTime);
        // The loop stops after frame 720 or as soon as PlayerControl.GameOver reads true,
        // whichever comes first; GameOver is checked before each step.
        for (int frame = 1; frame <= frames && !PlayerControl.GameOver; frame++)
        {
            EngineHost.Step(FrameTime);
            // Status lines are printed at frames 60, 120, ..., 720, so a full run gives twelve
            // lines, one per game second.
            if (frame % 60 != 0)
                continue;
            Report(player, zombie, zombieControl);
            // The zombie is checked only right after a report, so the loop can run up to 59 more
            // frames after the zombie is removed before it stops.
            if (zombie == null)
                break;
        }

        string outcome;
        // The checks run in this order, so a removed zombie wins over every other result. A zombie
        // at 0 health wins over GameOver, which means a kill on the same frame the player died is
        // reported as a kill. The last branch covers a run that hit the frame limit with both
        // sides alive.
        if (zombie == null)
            outcome = "the zombie was shot dead and removed";
        else if (zombieControl.health <= 0f)
            outcome = "the zombie was shot dead";
        else if (PlayerControl.GameOver)
            outcome = "the zombie ate the player";
        else
            outcome = "the zombie reached the player and hurt it";
        Console.WriteLine("Outcome: " + outcome + "; kills " + GamePlayUI.EnemysKill + ", player health " + PlayerControl.Health.ToString("0") + ", vest " + PlayerControl.Vest.ToString("0") + ".");
        // The list holds every text that NewText recorded during the run, oldest first;
        // GameObject.Find relies on the object named "HUDText" that was created at the start.
        foreach (bl_HUDText.Entry text in GameObject.Find("HUDText").GetComponent<bl_HUDText>().texts)
            Console.WriteLine("HUD text: " + text.text);
        Console.WriteLine("Script log: " + logFile);
        log.Dispose();
        // Exit code 1 means at least one exception was collected in EngineHost.Exceptions during
        // the run; 0 means none.
        return EngineHost.Exceptions.Count == 0 ? 0 : 1;
    }

    static void Report(GameObject player, GameObject zombie, ZombieController zombieControl)
    {
        Vector3 p = player.transform.position;
        // When the zombie is gone, its components are not touched and "removed" is printed
        // instead. Otherwise its health is shown without decimals, followed by the Animator's last
        // trigger.
        string zombieState = zombie == null ? "removed" : zombieControl.health.ToString("0") + " health, " + zombie.GetComponent<Animator>().lastTrigger;
        // {0,4:0.0} pads the time to four characters, so 1 second prints as "t= 1.0s" and 10
        // seconds as "t=10.0s".
        Console.WriteLine(string.Format("t={0,4:0.0}s  player ({1:0.0}, {2:0.0}, {3:0.0}) health {4:0} vest {5:0} bullets {6}  zombie {7}  kills {8}",
            Time.time, p.x, p.y, p.z, PlayerControl.Health, PlayerControl.Vest, WeaponsControl.CurrentBullets, zombieState, GamePlayUI.EnemysKill));
    }
}

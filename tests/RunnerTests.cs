using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class RunnerTests : SceneTest
{
    const float F = 1f / 60f;
    GamePlayUI ui;
    PlayerControl pc;
    WeaponsControl wc;
    bl_HUDText hud;

    // Camera, "CanvasGame", "HUDText" and the "Player" at (0, 1, 0) with one weapon per mode (all hidden).
    GameObject[] Scene(params GunMode[] modes)
    {
        GameObject cam = Make("Main Camera", typeof(Camera));
        cam.tag = "MainCamera";
        ui = Make("CanvasGame", typeof(GamePlayUI)).GetComponent<GamePlayUI>();
        hud = Make("HUDText", typeof(bl_HUDText)).GetComponent<bl_HUDText>();
        GameObject player = Make("Player", typeof(CharacterController), typeof(AudioSource), typeof(Animator));
        player.tag = "Player";
        player.transform.position = Vector3.up;
        cam.transform.SetParent(player.transform, false);
        GameObject[] weapons = (modes.Length == 0 ? new[] { GunMode.Gun } : modes).Select(m =>
        {
            GameObject g = Make("Weapon" + m, typeof(Animation), typeof(AudioSource), typeof(WeaponComponents));
            WeaponComponents w = g.GetComponent<WeaponComponents>();
            w.gunMode = m;
            w.components.animations.idle = new AnimationClip { name = "idle" };
            w.components.animations.fire = new AnimationClip { name = "fire" };
            w.components.animations.hide = new AnimationClip { name = "hide" };
            w.components.sounds.fire = Clip("bang");
            if (m == GunMode.Flamer)
                w.components.flamerParticle = Make("Flame", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            if (m == GunMode.MiniGun)
                w.components.miniGunbarrels = Make("Barrels", typeof(AudioSource)).transform;
            g.transform.SetParent(player.transform, false);
            g.SetActive(false);
            return g;
        }).ToArray();
        pc = player.AddComponent<PlayerControl>();
        pc.mainCamera = cam.GetComponent<Camera>();
        pc.gamePlayUIScript = ui;
        pc.myAnimator = player.GetComponent<Animator>();
        pc.hitAudioSource = Make("Hit", typeof(AudioSource)).GetComponent<AudioSource>();
        pc.hitAudioSource.clip = Clip("hit");
        pc.stepsAudioSource = Make("Steps", typeof(AudioSource)).GetComponent<AudioSource>();
        pc.stepAudioClips = new[] { Clip("step", 0.2f) };
        wc = player.AddComponent<WeaponsControl>();
        wc.weapons = weapons;
        wc.bloodParticle = EngineHost.Prefab("Blood");
        pc.WControlScript = wc;
        return weapons;
    }

    static GameObject Sphere(string tag, Vector3 at, float radius, bool trigger = false)
    {
        GameObject g = Make(tag, typeof(SphereCollider));
        g.tag = tag;
        g.transform.position = at;
        g.GetComponent<SphereCollider>().radius = radius;
        g.GetComponent<SphereCollider>().isTrigger = trigger;
        return g;
    }

    static ZombieController Zombie(Vector3 at)
    {
        GameObject g = Sphere("flesh", at, 0.5f);
        g.AddComponent<SWS.splineMove>().speed = 9f;
        g.AddComponent<Animator>();
        g.AddComponent<AudioSource>();
        g.AddComponent<bl_TestMouseEvent>();
        ZombieController z = g.AddComponent<ZombieController>();
        z.zombiSounds = new[] { Clip("growl", 3f) };
        return z;
    }

    static Vector3 PlayerAt => GameObject.Find("Player").transform.position;

    [Fact]
    public void Job08_PlayerRunsAndFleshTakesVestThenHealthToGameOver()
    {
        Scene();
        Sphere("flesh", new Vector3(0f, 1f, 10f), 3f);
        float vestWhenHealthFell = -1f;
        for (int i = 0; i < 120 && !PlayerControl.GameOver; i++)
        {
            EngineHost.Step(F);
            if (PlayerControl.Health < 100f && vestWhenHealthFell < 0f)
                vestWhenHealthFell = PlayerControl.Vest;
        }
        Assert.True(PlayerControl.GameOver);
        Assert.Equal(GameStatus.Finished, GamePlayUI.gameStatus);
        Assert.Equal(0f, vestWhenHealthFell);
        Assert.True(PlayerControl.Health <= 0f);
        Assert.True(PlayerAt.z > 1f);
        Assert.NotEmpty(pc.stepsAudioSource.played);
        Assert.Equal(1, EngineHost.Vibrations);
        Vector3 end = PlayerAt;
        pc.myAnimator.enabled = false;
        EngineHost.Step(10, F);
        Assert.Equal(end, PlayerAt);
        Assert.True(pc.GetComponent<AudioSource>().mute);
        Assert.True(pc.myAnimator.enabled);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Theory]
    [InlineData(false, false, 0)]
    [InlineData(true, false, 1)]
    [InlineData(true, true, 0)]
    public void Job08_FleshHitGameOverOnlyWhileContinueActiveVibrationWhenOn(bool continueActive, bool paused, int vibrationPref)
    {
        Scene();
        ui.ContinueGameActive = continueActive;
        GamePlayUI.gameStatus = paused ? GameStatus.Paused : GameStatus.Playing;
        PlayerPrefs.SetInt("VibrationActive", vibrationPref);
        PlayerControl.Vest = 0f;
        PlayerControl.Health = 10f;
        Sphere("flesh", new Vector3(0f, 1f, 0.8f), 0.5f);
        EngineHost.Step(F);
        Assert.Equal(!paused, PlayerControl.Health < 0f);
        Assert.Equal(continueActive && !paused, PlayerControl.GameOver);
        Assert.Equal(!paused && vibrationPref == 0 ? 1 : 0, EngineHost.Vibrations);
    }

    [Theory]
    [InlineData("wall", -0.8f, 1)]
    [InlineData("flesh", 0.8f, -1)]
    [InlineData("jumper", 0f, 0)]
    public void Job08_BouncesAwayFromWallAndFleshUpOffJumper(string tag, float x, int side)
    {
        Scene();
        Sphere(tag, new Vector3(x, 1f, 0.5f), 0.5f);
        EngineHost.Step(10, F);
        Assert.Equal(side, Math.Sign(PlayerAt.x));
        Assert.Equal(tag == "jumper", PlayerAt.y > 1.5f);
        Assert.Equal(tag == "flesh", PlayerControl.Vest < 100f);
    }

    [Theory]
    [InlineData(false, 10, 15)]
    [InlineData(true, 15, 30)]
    public void Job08_AmmoPickupRefillsAndShowsItsWeaponFogTriggers(bool boost, int min, int max)
    {
        GameObject[] weapons = Scene(GunMode.Gun, GunMode.Flamer);
        MainMenuUI.ammoBoostActive = boost;
        PlayerPrefs.SetInt("BoughtWeapon1", 1);
        for (int z = 2; z < 5; z++)
        {
            RandomAmmo ammo = Sphere("ammo", new Vector3(0f, 1f, z), 0.3f, true).AddComponent<RandomAmmo>();
            ammo.weapons = new[] { Make("Model0"), Make("Model1") };
        }
        Sphere("StartFog", new Vector3(0f, 1f, 6f), 0.3f, true);
        Sphere("FinishFog", new Vector3(0f, 1f, 9f), 0.3f, true);
        for (int z = 2; z < 5; z++)
        {
            // three pickups, so a boost ignored shows with a 1 - (1/6)^3 chance
            WeaponsControl.CurrentBullets = 0;
            while (PlayerAt.z < z + 0.1f)
                EngineHost.Step(F);
            Assert.InRange(WeaponsControl.CurrentBullets, min, max);
        }
        while (PlayerAt.z < 7f)
            EngineHost.Step(F);
        Assert.False(weapons[0].activeSelf);
        Assert.True(weapons[1].activeSelf);
        Assert.True(pc.skyFogActive);
        while (PlayerAt.z < 10f)
            EngineHost.Step(F);
        Assert.False(pc.skyFogActive);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Theory]
    [InlineData(0, 2f)]
    [InlineData(1, -2f)]
    public void Job08_TiltSteersOnlyInControlMode0JumpsAndHealthRegenerates(int mode, float horizontal)
    {
        Scene();
        PlayerControl.Health = 50f;
        PlayerPrefs.SetInt("ControlMode", mode);
        PlayerControl.HorizontalValue = -2f;
        EngineHost.SetTilt(new Vector3(0.5f, 0f, 0f));
        EngineHost.Step(10, F);
        Assert.Equal(horizontal, PlayerControl.HorizontalValue);
        Assert.Equal(Math.Sign(horizontal), Math.Sign(PlayerAt.x));
        Assert.Equal(50f + 10 * F * 5f, PlayerControl.Health, 3);
        EngineHost.SetButton("Jump", true);
        EngineHost.Step(5, F);
        Assert.True(PlayerAt.y > 1.3f);
    }

    [Fact]
    public void Job13_ShotKillsZombieAndEnemysKillCountsIt()
    {
        GameObject weapon = Scene()[0];
        wc.CurrentWeaponActive(0);
        ZombieController z = Zombie(new Vector3(0f, 1f, 40f));
        z.GetComponent<SphereCollider>().radius = 1f;
        int bullets = WeaponsControl.CurrentBullets;
        WeaponsControl.Shooting = true;
        EngineHost.Step(150, F);
        Assert.Equal(bullets - 2, WeaponsControl.CurrentBullets);
        Assert.Equal(0f, z.health);
        Assert.Equal(1, GamePlayUI.EnemysKill);
        Assert.Equal("1", hud.texts.Single().text);
        Assert.NotNull(GameObject.Find("Blood(Clone)"));
        Assert.Equal("fire", weapon.GetComponent<Animation>().lastPlayed);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Theory]
    [InlineData(GunMode.Gun, 1f, 1f, 1)]
    [InlineData(GunMode.Chainsaw, 0f, 0.5f, 1)]
    [InlineData(GunMode.MiniGun, 1f, 1f, 0)]
    [InlineData(GunMode.Flamer, 0f, 0.5f, 1)]
    public void Job13_GunModes(GunMode mode, float idleVolume, float firingVolume, int shotsAfter10Frames)
    {
        WeaponComponents w = Scene(mode)[0].GetComponent<WeaponComponents>();
        wc.CurrentWeaponActive(0);
        AudioSource sound = w.GetComponent<AudioSource>();
        int bullets = WeaponsControl.CurrentBullets;
        EngineHost.Step(90, F);
        Assert.Equal(idleVolume, sound.volume, 3);
        if (mode == GunMode.Flamer)
            Assert.Equal(0f, w.components.flamerParticle.emissionRate, 3);
        WeaponsControl.Shooting = true;
        EngineHost.Step(10, F);
        Assert.Equal(bullets - shotsAfter10Frames, WeaponsControl.CurrentBullets);
        Assert.Equal(firingVolume, sound.volume, 3);
        if (mode == GunMode.Flamer)
        {
            Assert.Equal(5f, w.components.flamerParticle.emissionRate, 3);
            WeaponsControl.Shooting = false;
            EngineHost.Step(55, F);
            Assert.InRange(sound.volume, 0.1f, 0.45f);
            Assert.Equal(sound.volume, w.components.flamerParticle.emissionRate);
        }
        if (mode == GunMode.MiniGun)
        {
            Assert.Equal(10 * F, w.components.miniGunbarrels.GetComponent<AudioSource>().volume, 3);
            EngineHost.Step(49, F);
            Assert.Equal(bullets, WeaponsControl.CurrentBullets);
            EngineHost.Step(2, F);
            Assert.Equal(bullets - 1, WeaponsControl.CurrentBullets);
        }
    }

    [Fact]
    public void Job13_WeaponHidesAtZeroBulletsAndOnGameOver()
    {
        GameObject weapon = Scene()[0];
        weapon.GetComponent<WeaponComponents>().readyTime = 0.5f;
        wc.CurrentWeaponActive(0);
        WeaponsControl.CurrentBullets = 1;
        WeaponsControl.Shooting = true;
        EngineHost.Step(35, F);
        Assert.Equal(0, WeaponsControl.CurrentBullets);
        Assert.Equal("hide", weapon.GetComponent<Animation>().lastCrossFaded);
        Assert.True(weapon.activeSelf);
        EngineHost.Step(30, F);
        Assert.False(weapon.activeSelf);

        wc.CurrentWeaponActive(0);
        WeaponsControl.CurrentBullets = 5;
        PlayerControl.GameOver = true;
        EngineHost.Step(40, F);
        Assert.False(weapon.activeSelf);
        Assert.Equal(5, WeaponsControl.CurrentBullets);
    }

    [Fact]
    public void Job14_ZombieAttacksVestThenHealthGrowingWithTimeThenEats()
    {
        Scene();
        pc.speed = 0f;
        ZombieController z = Zombie(new Vector3(1.5f, 1f, 0f));
        ui.mytime = 600f;
        EngineHost.Step(F);
        Assert.Equal("Attack_IN", z.myAnimator.lastTrigger);
        Assert.Equal(0f, z.GetComponent<SWS.splineMove>().speed);
        Assert.Equal(99.5f, PlayerControl.Vest, 2);
        Assert.Equal(100f, PlayerControl.Health);
        ui.mytime = 1200f;
        EngineHost.Step(F);
        Assert.Equal(98.5f, PlayerControl.Vest, 2);
        // The damage is by time: a frame twice as long does twice as much.
        EngineHost.Step(2 * F);
        Assert.Equal(96.5f, PlayerControl.Vest, 2);
        EngineHost.Step(105, F);
        Assert.Equal(0f, PlayerControl.Vest);
        Assert.InRange(PlayerControl.Health, 1f, 99f);

        z.transform.position = new Vector3(0.8f, 1f, 0f);
        for (int i = 0; i < 10 && !PlayerControl.GameOver; i++)
            EngineHost.Step(F);
        Assert.True(PlayerControl.GameOver);
        Assert.Equal("Eat_IN", z.myAnimator.lastTrigger);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Theory]
    [InlineData(2f, "Shamble_IN", 0.1f)]
    [InlineData(5f, "Walk_IN", 0.2f)]
    [InlineData(15f, "Run_IN", 0.5f)]
    [InlineData(30f, "Idle_IN", 0f)]
    public void Job14_DistanceBandsSetTriggerAndSplineSpeed(float distance, string trigger, float speed)
    {
        Scene();
        pc.speed = 0f;
        ZombieController z = Zombie(new Vector3(distance, 1f, 0f));
        EngineHost.Step(F);
        Assert.Equal(trigger, z.myAnimator.lastTrigger);
        Assert.Equal(speed, z.GetComponent<SWS.splineMove>().speed);
        Assert.Equal(100f, PlayerControl.Vest);
    }

    [Fact]
    public void Job14_KillCountsHeadshotAndDeathRemovesAfter5s()
    {
        Scene();
        pc.speed = 0f;
        ZombieController z = Zombie(new Vector3(20f, 1f, 0f));
        ZombieController z2 = Zombie(new Vector3(0f, 1f, 40f));
        EngineHost.Step(F);
        z.Damage(60f);
        Assert.Equal(0, GamePlayUI.EnemysKill);
        Assert.Empty(hud.texts);
        z.Damage(40f);
        z.Damage(10f); // a hit on the dead zombie counts no second kill
        Assert.Equal(1, GamePlayUI.EnemysKill);
        Assert.Equal("1", hud.texts.Single().text);
        Assert.True(z.GetComponent<AudioSource>().mute);
        Assert.True(z.GetComponent<Collider>().isTrigger);
        z2.Headshot();
        Assert.Equal(2, GamePlayUI.EnemysKill);
        Assert.Equal("Headshot", hud.texts.Last().text);
        Assert.True(z2.GetComponent<Collider>().isTrigger);
        EngineHost.Step(F);
        Assert.Equal("Death_IN", z.myAnimator.lastTrigger);
        Assert.Equal(0f, z.GetComponent<SWS.splineMove>().speed);
        EngineHost.Step(295, F);
        Assert.True(z != null);
        EngineHost.Step(10, F);
        Assert.True(z == null);
        Assert.True(z2 != null);
        Assert.Equal(1, hud.texts.Count(t => t.text == "Dead"));
    }
}

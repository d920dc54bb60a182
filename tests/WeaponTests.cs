/*
 * Exercises the player's weapons manager, guns, shotgun, knife, crosshair and weapon wheel inside
 * a simulated scene. Each test first builds a player rig with Rig, then adds weapons through Gun,
 * Shotgun or BuildWheel, advances time with EngineHost.Step, and checks ammo counts, target
 * health, crosshair size and colour, and wheel state. The fields hold the rig from the latest Rig
 * call, so Rig has to run before the helpers that read wm, cross, move or player. Set and Get name
 * component members by string, so those strings have to match the members' names.
 */
using System;
using System.Linq;
using MobileFPS;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 20-25: the player's weapons manager, guns, knife, crosshair and weapon wheel.</summary>
public class WeaponTests : SceneTest
{
    Transform player;
    PlayerEvents events;
    MovementInputOutput move;
    WeaponsManager wm;
    Camera cam;
    DynamicCrosshair cross;
    /// <summary>
    /// Filled in the order left, right, bottom, top, matching the names array in Rig.
    /// </summary>
    Image[] parts = new Image[4];
    RectTransform area;
    WeaponWheel wheel;
    /// <summary>
    /// Three slots, while BuildWheel is given at most two weapons, so the last slot stays empty and
    /// can be selected to unequip.
    /// </summary>
    WeaponSlot[] slots = new WeaponSlot[3];
    Image openIcon;
    /// <summary>
    /// Indexed by a weapon's position in BuildWheel's argument list, which is why BuildWheel takes
    /// at most two weapons.
    /// </summary>
    Sprite[] icons = { new Sprite(), new Sprite() };
    /// <summary>
    /// The sprite the open button is expected to show when no weapon is equipped.
    /// </summary>
    Sprite emptyIcon = new Sprite();

    static GameObject Child(string name, Transform parent, Vector3 pos, bool rect = false)
    {
        // UI pieces are created with a RectTransform so that tests can read their anchoredPosition
        // and sizeDelta; passing false to SetParent keeps pos as a local offset from the parent.
        GameObject g = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        g.transform.SetParent(parent, false);
        g.transform.localPosition = pos;
        return g;
    }

    // The kit's player: events on the root, movement state, camera, manager, crosshair.
    void Rig()
    {
        GameObject root = Make("Player", typeof(PlayerEvents), typeof(MovementInputOutput));
        player = root.transform;
        events = root.GetComponent<PlayerEvents>();
        move = root.GetComponent<MovementInputOutput>();
        // Grounded is the baseline state: the spread tests expect 20 px grounded and standing
        // still, and 36 px once this is false.
        move.isGrounded = true;
        // The camera sits 1.6 above the root, and every barrel is placed at height 1.6, so targets
        // lie straight along the camera's forward ray.
        GameObject camGo = Child("Camera", player, new Vector3(0, 1.6f, 0));
        camGo.tag = "MainCamera";
        cam = camGo.AddComponent<Camera>();
        // The manager hangs under the camera, and Gun parents each weapon under the manager.
        wm = Child("Weapons", camGo.transform, Vector3.zero).AddComponent<WeaponsManager>();
        Set(wm, "movementIO", move);
        Set(wm, "firstPersonCamera", cam);

        GameObject ch = Child("Crosshair", player, Vector3.zero);
        cross = ch.AddComponent<DynamicCrosshair>();
        string[] names = { "leftPart", "rightPart", "bottomPart", "topPart" };
        // Each part starts 10 px from the centre, half of the 20 px resting spread area.
        Vector2[] at = { new Vector2(-10, 0), new Vector2(10, 0), new Vector2(0, -10), new Vector2(0, 10) };
        for (int i = 0; i < 4; i++)
        {
            GameObject p = Child(names[i], ch.transform, at[i], true);
            parts[i] = p.AddComponent<Image>();
            Set(cross, names[i], p.transform);
        }
        // The y of 540 is half the 1080 px screen height that the random-ray bound below relies
        // on.
        area = (RectTransform)Child("Spread", ch.transform, new Vector3(960, 540, 0), true).transform;
        area.sizeDelta = new Vector2(20, 20);
        Set(cross, "spreadArea", area);
        Set(cross, "enemyGroups", new[] { TargetGroup.Monsters });
        Set(cross, "friendlyGroups", new[] { TargetGroup.Player });
        // A mask of -1 sets every bit, so rays consider all layers.
        Set(cross, "targetMask", (LayerMask)(-1));
        Set(cross, "movementIO", move);
        // The manager doubles as the crosshair's combat source, which lets tests widen the spread
        // through wm.tryAttackContinuous even with no weapon equipped.
        Set(cross, "combatIO", wm);
        Set(cross, "targetCamera", cam);
    }

    T Gun<T>(string name) where T : Weapon
    {
        GameObject g = Child(name, wm.transform, Vector3.zero);
        Animator anim = g.AddComponent<Animator>();
        AudioSource audio = g.AddComponent<AudioSource>();
        T w = g.AddComponent<T>();
        Set(w, "_weaponName", name);
        Set(w, "weaponAnimator", anim);
        Set(w, "weaponAudio", audio);
        Set(w, "mask", (LayerMask)(-1));
        Set(w, "targetCrosshair", cross);
        // With a 0.1 s delay after showing, tests wait ten 0.02 s steps after AddWeapon before
        // firing.
        Set(w, "attackDelayWhenShowing", 0.1f);
        foreach (string fx in new[] { "generic", "human", "spider" })
            Set(w, fx + "ImpactFX", EngineHost.Prefab(fx + "FX"));
        // Muzzle flash, shells, bullet holes and the empty click are set only when the weapon is a
        // HitscanWeapon.
        if (w is HitscanWeapon)
        {
            GameObject flash = Child("Flash", g.transform, Vector3.zero);
            Set(w, "muzzleFlash", flash.AddComponent<MeshRenderer>());
            Set(w, "muzzleFlashLight", flash.AddComponent<Light>());
            Set(w, "shellPrefab", EngineHost.Prefab("Shell").AddComponent<Rigidbody>());
            Set(w, "shellSpawnPoint", g.transform);
            Set(w, "genericBulletHole", EngineHost.Prefab("Hole"));
            // Played counts this "Empty" clip to check the dry-fire click.
            Set(w, "emptyClip", Clip("Empty"));
        }
        return w;
    }

    static ExplosiveBarrel Barrel(Vector3 pos, SurfaceType surface = SurfaceType.Generic, float radius = 1f)
    {
        // The collider radius defaults to 1 m; the knife test shrinks it to 0.5 so the near
        // surface sits 0.7 m from the camera.
        GameObject g = Make("Barrel", typeof(SphereCollider));
        g.transform.position = pos;
        g.GetComponent<SphereCollider>().radius = radius;
        ExplosiveBarrel b = g.AddComponent<ExplosiveBarrel>();
        Set(b, "_surfaceType", surface);
        // Monsters is the crosshair's enemy group, so a barrel turns the crosshair red unless a
        // test switches it to Player.
        Set(g.AddComponent<Target>(), "_group", TargetGroup.Monsters);
        return b;
    }

    static int Played(Weapon w, string clip)
    {
        // Counts every play of the named clip on the weapon's own AudioSource, so repeats show up
        // as a count above one.
        return w.GetComponent<AudioSource>().played.Count(c => c.name == clip);
    }

    [Fact]
    public void Job20_AddWeaponEquipsFirstAndForwardsAttack()
    {
        Rig();
        HitscanWeapon gun = Gun<HitscanWeapon>("Pistol");
        ShotgunWeapon sg = Gun<ShotgunWeapon>("Shotgun");
        Set(gun, "_fieldOfView", 55f);
        ExplosiveBarrel barrel = Barrel(new Vector3(0, 1.6f, 10));
        // One step lets the new components run before AddWeapon is called.
        EngineHost.Step(0.02f);
        wm.AddWeapon("Pistol");
        wm.AddWeapon("Shotgun");
        Assert.True(wm.HasWeapon("Shotgun"));
        // The pistol's 55 shows the first weapon added stays equipped after the shotgun is added.
        Assert.Equal(55f, cam.fieldOfView);
        EngineHost.Step(10, 0.02f);
        wm.tryAttackOnce = true;
        EngineHost.Step(10, 0.02f);
        Assert.Equal(11, gun.currentAmmoInClip);
        Assert.Equal(12, sg.currentAmmoInClip);
        // Only the pistol spent a round, 12 to 11, and the barrel fell from 100 to 80, so one
        // pistol hit deals 20.
        Assert.Equal(80f, barrel.health);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Job20_NoAttackWhileSprintingOrWheelOpen_AmmoClamps_SelectAndRespawn()
    {
        Rig();
        HitscanWeapon gun = Gun<HitscanWeapon>("Pistol");
        MeshRenderer model = Child("Model", gun.transform, Vector3.zero).AddComponent<MeshRenderer>();
        ShotgunWeapon sg = Gun<ShotgunWeapon>("Shotgun");
        Set(sg, "_fieldOfView", 80f);
        EngineHost.Step(0.02f);
        wm.AddWeapon("Pistol");
        wm.AddWeapon("Shotgun");
        EngineHost.Step(10, 0.02f);
        wm.tryAttackOnce = true;
        move.isSprinting = true;
        // tryAttackOnce stays true through sprinting and the open wheel; the shot comes only in
        // the first step after the wheel closes.
        EngineHost.Step(5, 0.02f);
        move.isSprinting = false;
        events.TriggerOnWeaponWheelOpened();
        EngineHost.Step(5, 0.02f);
        Assert.Equal(12, gun.currentAmmoInClip);
        events.TriggerOnWeaponWheelClosed();
        EngineHost.Step(0.02f);
        Assert.Equal(11, gun.currentAmmoInClip);
        wm.tryAttackOnce = false;

        Assert.True(wm.AddAmmo("Pistol", 50));
        Assert.True(wm.AddAmmoClips("Pistol", 1));
        // Stock starts at 0; 50 rounds plus one 12-round clip would be 62, so the expected 60
        // means stock is capped, and the next single round is refused.
        Assert.Equal(60, gun.currentAmmoInStock);
        Assert.False(wm.AddAmmo("Pistol", 1));
        Assert.False(wm.AddAmmo("Rifle", 5));

        wm.SelectWeapon(sg);
        Assert.Equal(80f, cam.fieldOfView);
        wm.SelectWeapon(null);
        Assert.False(wm.hasWeaponEquipped);
        wm.SelectWeapon(gun);
        // Shown again before a delayed hide ends, it stays visible.
        gun.Hide(0.5f);
        gun.Show(0f);
        EngineHost.Step(30, 0.02f);
        Assert.True(model.enabled);
        events.TriggerOnRespawn();
        // Respawn both unequips and forgets owned weapons.
        Assert.False(wm.hasWeaponEquipped);
        Assert.False(wm.HasWeapon("Pistol"));
    }

    [Fact]
    public void Job21_ShotAfterDelayDamagesTargetWithHoleImpulseAndEvent()
    {
        Rig();
        HitscanWeapon gun = Gun<HitscanWeapon>("Pistol");
        ExplosiveBarrel barrel = Barrel(new Vector3(0, 1.6f, 10));
        Rigidbody body = barrel.gameObject.AddComponent<Rigidbody>();
        // With gravity off, any z velocity comes from the shot's impulse alone.
        body.useGravity = false;
        bool attacked = false;
        barrel.GetComponent<Target>().OnWasAttacked += t => attacked = true;
        // A tracer with no spawn point is skipped, and the shot still lands.
        Set(gun, "hasTracer", true);
        Set(gun, "tracerPrefab", EngineHost.Prefab("Tracer").transform);
        EngineHost.Step(0.02f);
        wm.AddWeapon("Pistol");
        EngineHost.Step(10, 0.02f);

        // Ammo drops as soon as TryAttack returns, while damage lands later: still 100 after 0.05
        // s, 80 by 0.15 s.
        Assert.True(gun.TryAttack(false));
        Assert.Equal(11, gun.currentAmmoInClip);
        EngineHost.Step(0.05f);
        Assert.Equal(100f, barrel.health);
        EngineHost.Step(2, 0.05f);
        Assert.Equal(80f, barrel.health);
        Assert.True(attacked);
        Assert.True(body.velocity.z > 0f);
        // The bullet hole is parented to the object it hit.
        Assert.Same(barrel.transform, GameObject.Find("Hole(Clone)").transform.parent);
        Assert.True(gun.GetComponent<Animator>().WasTriggered("Attack"));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Theory]
    [InlineData(SurfaceType.Generic, "genericFX", true)]
    [InlineData(SurfaceType.HumanSkin, "humanFX", false)]
    [InlineData(SurfaceType.SpiderSkin, "spiderFX", false)]
    public void Job21_ImpactEffectsBySurface(SurfaceType surface, string fx, bool hole)
    {
        Rig();
        HitscanWeapon gun = Gun<HitscanWeapon>("Pistol");
        Barrel(new Vector3(0, 1.6f, 10), surface);
        EngineHost.Step(0.02f);
        wm.AddWeapon("Pistol");
        EngineHost.Step(10, 0.02f);
        gun.TryAttack(false);
        EngineHost.Step(3, 0.05f);
        // Exactly one of the three effect prefabs is expected per surface; only the generic
        // surface also gets a bullet hole.
        string[] shown = new[] { "genericFX", "humanFX", "spiderFX" }.Where(n => GameObject.Find(n + "(Clone)") != null).ToArray();
        Assert.Equal(new[] { fx }, shown);
        Assert.Equal(hole, GameObject.Find("Hole(Clone)") != null);
    }

    [Fact]
    public void Job21_SingleVsAuto_ReloadFromStock_AutoReloadAndEmptyClick()
    {
        Rig();
        HitscanWeapon gun = Gun<HitscanWeapon>("Pistol");
        Set(gun, "reloadDuration", 1f);
        EngineHost.Step(0.02f);
        wm.AddWeapon("Pistol");
        EngineHost.Step(10, 0.02f);
        Action<int> fire = n =>
        {
            for (int i = 0; i < n; i++)
            {
                EngineHost.Step(0.31f);
                // The 0.31 s wait before each call is long enough for every shot to be accepted.
                Assert.True(gun.TryAttack(true));
            }
        };

        // In the default shooting mode a held attack (true) is refused; switching to Auto makes it
        // fire.
        Assert.False(gun.TryAttack(true));
        Get<ShootingSettings>(gun, "shooting").shootingType = ShootingType.Auto;
        // Nine shots leave 3 of 12 rounds in the clip.
        fire(9);
        int added;
        gun.AddAmmo(5, out added);
        Assert.Equal(5, added);
        gun.TryReload();
        EngineHost.Step(0.5f);
        // Halfway through the 1 s reload the gun refuses to fire; after 1.1 s the clip holds 3 + 5
        // = 8 and stock is empty.
        Assert.False(gun.TryAttack(true));
        EngineHost.Step(0.6f);
        Assert.Equal(8, gun.currentAmmoInClip);
        Assert.Equal(0, gun.currentAmmoInStock);

        fire(8);
        EngineHost.Step(0.31f);
        Assert.False(gun.TryAttack(true));
        Assert.False(gun.TryAttack(true));
        // Two refused attacks on an empty clip play the empty click only once.
        Assert.Equal(1, Played(gun, "Empty"));
        gun.AddAmmo(2, out added);
        EngineHost.Step(0.31f);
        // Adding stock to an empty gun starts a reload without TryReload, so the attack is refused
        // and 1.1 s later both rounds are in the clip.
        Assert.False(gun.TryAttack(true));
        EngineHost.Step(1.1f);
        Assert.Equal(2, gun.currentAmmoInClip);
        Assert.Equal(0, gun.currentAmmoInStock);
    }

    ShotgunWeapon Shotgun()
    {
        ShotgunWeapon sg = Gun<ShotgunWeapon>("Shotgun");
        // A 5-shell clip and 10 damage per pellet keep the pellet and reload arithmetic small.
        Set(sg, "_clipSize", 5);
        Set(sg, "hasPump", true);
        Set(sg, "pumpClip", Clip("Pump"));
        Get<ShootingSettings>(sg, "shooting").projectileDamage = 10;
        EngineHost.Step(0.02f);
        wm.AddWeapon("Shotgun");
        EngineHost.Step(10, 0.02f);
        return sg;
    }

    [Fact]
    public void Job22_ShotgunFiresPelletsSpendsOneShellAndPumps()
    {
        Rig();
        ExplosiveBarrel barrel = Barrel(new Vector3(0, 1.6f, 5));
        ShotgunWeapon sg = Shotgun();
        Assert.True(sg.TryAttack(false));
        EngineHost.Step(5, 0.05f);
        // 100 down to 40 at 10 damage per pellet means six pellets land, yet only one shell leaves
        // the clip.
        Assert.Equal(40f, barrel.health);
        Assert.Equal(4, sg.currentAmmoInClip);
        Assert.Equal(0, Played(sg, "Pump"));
        EngineHost.Step(0.6f);
        // The pump sound follows the shot with a delay: none after 0.25 s, one after 0.85 s.
        Assert.Equal(1, Played(sg, "Pump"));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Job22_ReloadWaitsForPumpThenInsertsShellByShell()
    {
        Rig();
        ShotgunWeapon sg = Shotgun();
        for (int i = 0; i < 3; i++)
        {
            EngineHost.Step(0.31f);
            Assert.True(sg.TryAttack(false));
        }
        int added;
        sg.AddAmmo(3, out added);
        sg.TryReload();
        // The first reload request, made right after the third shot, leaves the clip at 2.
        Assert.Equal(2, sg.currentAmmoInClip);

        EngineHost.Step(1.7f);
        sg.TryReload();
        // Once accepted, the first shell goes in at once and one more follows every 0.85 s until
        // the 3 stocked shells are used.
        Assert.Equal(3, sg.currentAmmoInClip);
        EngineHost.Step(0.85f);
        Assert.Equal(4, sg.currentAmmoInClip);
        EngineHost.Step(0.85f);
        Assert.Equal(5, sg.currentAmmoInClip);
        Assert.Equal(0, sg.currentAmmoInStock);
        EngineHost.Step(2, 0.4f);
        // Firing is refused 0.8 s after the last shell and accepted at 1.6 s.
        Assert.False(sg.TryAttack(false));
        EngineHost.Step(2, 0.4f);
        Assert.True(sg.TryAttack(false));
        // Three Reload triggers, one for each inserted shell.
        Assert.Equal(3, sg.GetComponent<Animator>().TriggerCount("Reload"));
    }

    [Fact]
    public void Job23_MeleeHitsInRangeAfterDelay_CooldownAndOutOfRange()
    {
        Rig();
        MeleeWeapon knife = Gun<MeleeWeapon>("Knife");
        Set(knife, "damageRange", new Vector2(30, 40));
        Set(knife, "maxAttackDistance", 1.5f);
        Set(knife, "attackClips", new[] { Clip("Swing") });
        Set(knife, "impactClip", Clip("Hit"));
        Set(knife, "genericCut", EngineHost.Prefab("Cut"));
        // The barrel's centre is 1.2 m ahead with a 0.5 m radius, putting its surface 0.7 m away,
        // inside the 1.5 m reach.
        ExplosiveBarrel barrel = Barrel(new Vector3(0, 1.6f, 1.2f), SurfaceType.Generic, 0.5f);
        EngineHost.Step(0.02f);
        wm.AddWeapon("Knife");
        EngineHost.Step(10, 0.02f);

        wm.tryAttackOnce = true;
        EngineHost.Step(0.02f);
        wm.tryAttackOnce = false;
        EngineHost.Step(0.3f);
        Assert.Equal(100f, barrel.health);
        EngineHost.Step(0.2f);
        // The hit lands between 0.32 and 0.52 s after the swing, and 100 minus a 30 to 40 roll
        // gives 60 to 70.
        Assert.InRange(barrel.health, 60f, 70f);
        Assert.Same(barrel.transform, GameObject.Find("Cut(Clone)").transform.parent);
        // Only the impact clip goes through the static played-at-point list, so Single expects one
        // entry.
        Assert.Equal("Hit", AudioSource.clipsPlayedAtPoint.Single().name);

        float health = barrel.health;
        barrel.transform.position = new Vector3(0, 1.6f, 3f);
        // Refused by the cooldown rather than by range; after 0.6 s more the swing is accepted but
        // the surface, now 2.5 m away, is out of reach.
        Assert.False(knife.TryAttack(false));
        EngineHost.Step(0.6f);
        Assert.True(knife.TryAttack(false));
        EngineHost.Step(2, 0.3f);
        Assert.Equal(health, barrel.health);
        Assert.Empty(EngineHost.Exceptions);
    }

    const float Frame = 1f / 16f; // with scaleLerpFactor 16 the spread reaches its target in one frame

    [Fact]
    public void Job24_CrosshairWidensWhileShootingAndTurnsRedOnEnemy()
    {
        Rig();
        Barrel(new Vector3(0, 1.6f, 10));
        EngineHost.Step(Frame);
        Assert.Equal(20f, area.sizeDelta.x, 3);
        // Checking the top part alone; the barrel straight ahead is an enemy, so it reads red.
        Assert.Equal(Color.red, parts[3].color);
        wm.tryAttackContinuous = true;
        EngineHost.Step(Frame);
        Assert.Equal(50f, area.sizeDelta.x, 3);
        // The left part moves to half the 50 px spread, -25.
        Assert.Equal(-25f, parts[0].GetComponent<RectTransform>().anchoredPosition.x, 3);
        wm.tryAttackContinuous = false;
        EngineHost.Step(Frame);
        // One frame after release the spread still reads 50, and two frames later it is back to
        // the resting 20.
        Assert.Equal(50f, area.sizeDelta.x, 3);
        EngineHost.Step(2, Frame);
        Assert.Equal(20f, area.sizeDelta.x, 3);
    }

    [Theory]
    [InlineData(true, 2f, false, false, false, 24f)]
    [InlineData(true, 1f, false, false, false, 20f)]
    [InlineData(true, 2f, true, false, true, 30f)]
    [InlineData(true, 0f, false, true, false, 16f)]
    [InlineData(false, 0f, false, false, false, 36f)]
    public void Job24_SpreadByMovementState(bool grounded, float speed, bool sprint, bool crouch, bool attack, float size)
    {
        Rig();
        move.isGrounded = grounded;
        move.currentVelocity = new Vector3(speed, 0, 0);
        move.isSprinting = sprint;
        move.isCrouched = crouch;
        wm.tryAttackContinuous = attack;
        EngineHost.Step(Frame);
        Assert.Equal(size, area.sizeDelta.x, 3);
    }

    [Fact]
    public void Job24_FriendlyGreen_NoTargetNormal_WeaponScalesSpread()
    {
        Rig();
        ExplosiveBarrel barrel = Barrel(new Vector3(0, 1.6f, 10));
        // Regrouping the barrel as Player makes it friendly, so the crosshair turns green.
        Set(barrel.GetComponent<Target>(), "_group", TargetGroup.Player);
        HitscanWeapon gun = Gun<HitscanWeapon>("Pistol");
        Set(gun, "_crosshairSize", 2f);
        EngineHost.Step(Frame);
        Assert.Equal(Color.green, parts[0].color);
        // Moved 5 m aside, the barrel is off the centre ray and the colour returns to white.
        barrel.transform.position = new Vector3(5, 1.6f, 10);
        wm.AddWeapon("Pistol");
        EngineHost.Step(Frame);
        Assert.Equal(Color.white, parts[0].color);
        // The equipped pistol's crosshair size of 2 scales the 20 px resting spread to 40 within
        // one frame of AddWeapon.
        Assert.Equal(40f, area.sizeDelta.x, 3);
    }

    [Fact]
    public void Job24_RandomRaysStayInsideSpreadArea()
    {
        Rig();
        area.sizeDelta = new Vector2(200, 200);
        // Half the area's 200 px over half the 1080 px height, times tan(30) of the 60 degree view.
        float bound = (float)(100.0 / 540.0 * Math.Tan(Math.PI / 6));
        // Two hundred samples: every ray must stay within the bound on both axes, and some must
        // reach beyond half of it on +x and on -y, so rays are not bunched at the centre.
        Vector3[] dirs = Enumerable.Range(0, 200).Select(i => cross.GetRandomRay().direction).ToArray();
        Assert.All(dirs, d => Assert.InRange(Math.Abs(d.x / d.z), 0f, bound + 1e-4f));
        Assert.All(dirs, d => Assert.InRange(Math.Abs(d.y / d.z), 0f, bound + 1e-4f));
        Assert.True(dirs.Max(d => d.x / d.z) > bound / 2 && dirs.Min(d => d.y / d.z) < -bound / 2);
        Assert.Equal(cam.transform.position, cross.GetRandomRay().origin);
    }

    void BuildWheel(params Weapon[] weapons)
    {
        GameObject w = Child("Wheel", player, Vector3.zero);
        GameObject slotsRoot = Child("Slots", w.transform, Vector3.zero);
        for (int i = 0; i < slots.Length; i++)
        {
            GameObject s = Child("Slot" + i, slotsRoot.transform, Vector3.zero, true);
            // Each slot's "Root" child receives the icon instance, which the add test checks by
            // child count.
            Child("Root", s.transform, Vector3.zero, true);
            slots[i] = s.AddComponent<WeaponSlot>();
        }
        // Slots start hidden; the death test expects them hidden again after the wheel is forced
        // closed.
        slotsRoot.SetActive(false);
        GameObject icon = EngineHost.Prefab("Icon");
        icon.AddComponent<RectTransform>();
        icon.AddComponent<Image>();
        wheel = w.AddComponent<WeaponWheel>();
        // Pairs weapon i with icons[i].
        Set(wheel, "weaponList", weapons.Select((x, i) => new WeaponUI { targetWeapon = x, weaponIcon = icons[i] }).ToArray());
        Set(wheel, "wpnManager", wm);
        Set(wheel, "weaponIconPrefab", icon);
        Set(wheel, "blurPanel", Child("Blur", w.transform, Vector3.zero));
        Set(wheel, "slotsRoot", slotsRoot);
        // LookAround is added here to be disabled while the wheel is open.
        Set(wheel, "lookAroundScript", player.gameObject.AddComponent<LookAround>());
        // The crosshair's CanvasGroup is expected to drop to alpha 0 while the wheel is open.
        Set(wheel, "crosshairsRoot", cross.gameObject.AddComponent<CanvasGroup>());
        Set(wheel, "addButton", Child("Add", w.transform, Vector3.zero));
        Set(wheel, "selectButton", Child("Select", w.transform, Vector3.zero));
        openIcon = Child("Open", w.transform, Vector3.zero).AddComponent<Image>();
        Set(wheel, "openButtonIcon", openIcon);
        Set(wheel, "emptyIcon", emptyIcon);
    }

    [Fact]
    public void Job25_WheelAddsWeaponThatIsEquippedAndAmmoShows12Over0()
    {
        Rig();
        HitscanWeapon gun = Gun<HitscanWeapon>("Pistol");
        BuildWheel(gun);
        Text ammo = Child("AmmoText", player, Vector3.zero).AddComponent<Text>();
        Set(Child("Ammo", player, Vector3.zero).AddComponent<AmmoInfo>(), "ammoText", ammo);
        EngineHost.Step(0.02f);

        Assert.True(wheel.OpenToAdd("Pistol"));
        // Opening slows time to 0.1 and scales the fixed step to match: 0.02 × 0.1 = 0.002.
        Assert.Equal(0.1f, Time.timeScale);
        Assert.Equal(0.002f, Time.fixedDeltaTime);
        Assert.False(player.GetComponent<LookAround>().enabled);
        Assert.Equal(0f, cross.GetComponent<CanvasGroup>().alpha);
        Assert.Same(gun, slots[0].currentWeapon.targetWeapon);
        Assert.Equal(1, slots[0].transform.Find("Root").childCount);

        wheel.AddAndClose();
        Assert.True(wm.hasWeaponEquipped);
        // Ammo reads clip over stock, 12 over an empty stock of 0.
        Assert.Equal("12 / 0", ammo.text);
        Assert.Same(icons[0], openIcon.sprite);
        Assert.Equal(1f, Time.timeScale);
        // Closing restores normal time and the 0.02 s fixed step.
        Assert.Equal(0.02f, Time.fixedDeltaTime);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Job25_NextFreeSlot_NoFireWhileOpen_SelectOrEmpty_DeathEmpties()
    {
        Rig();
        HitscanWeapon gun = Gun<HitscanWeapon>("Pistol");
        ShotgunWeapon sg = Gun<ShotgunWeapon>("Shotgun");
        Set(sg, "_fieldOfView", 80f);
        BuildWheel(gun, sg);
        EngineHost.Step(0.02f);
        // Opening to add a weapon the wheel does not list returns false.
        Assert.False(wheel.OpenToAdd("Rifle"));
        wheel.OpenToAdd("Pistol");
        wheel.AddAndClose();
        EngineHost.Step(10, 0.02f);

        wheel.OpenToAdd("Shotgun");
        // The second weapon goes into the next free slot, 1.
        Assert.Same(sg, slots[1].currentWeapon.targetWeapon);
        wm.tryAttackOnce = true;
        EngineHost.Step(30, 0.02f);
        wm.tryAttackOnce = false;
        // Thirty frames of tryAttackOnce with the wheel open leave the pistol at 12.
        Assert.Equal(12, gun.currentAmmoInClip);
        wheel.AddAndClose();
        Assert.True(wm.HasWeapon("Shotgun"));
        // Adding the shotgun keeps the pistol equipped, so the open button still shows the
        // pistol's icon.
        Assert.Same(icons[0], openIcon.sprite);

        wheel.OpenToSelect();
        Assert.True(slots.All(s => s.interactable));
        slots[1].Select();
        wheel.SelectAndClose();
        Assert.Equal(80f, cam.fieldOfView);
        Assert.Same(icons[1], openIcon.sprite);
        wheel.OpenToSelect();
        slots[2].Select();
        wheel.SelectAndClose();
        // Selecting the empty third slot unequips and shows emptyIcon.
        Assert.False(wm.hasWeaponEquipped);
        Assert.Same(emptyIcon, openIcon.sprite);

        wheel.OpenToSelect();
        events.TriggerOnDeath();
        // Death while the wheel is open empties every slot, restores time scale and hides the
        // slots.
        Assert.True(slots.All(s => s.currentWeapon == null));
        Assert.Equal(1f, Time.timeScale);
        Assert.False(wheel.transform.Find("Slots").gameObject.activeSelf);
    }
}

/*
 * Builds monsters, players, spawners, barrels, crates and pools from bare scene objects, fills
 * their private serialized fields by name with Set, then steps the host clock and asserts on
 * targets, health, animator triggers, played clips and object lifetimes. Player gives a
 * Player-group Target with head and chest detection points at 1.6 and 1.2 m and an aim point at 1
 * m. Monster<T> gives a Monsters-group Target with eyes at 1.6 m. MakeZombie adds a hand Damager
 * that hurts only while the Punch clip is between 0.3 and 0.6 of its length.
 */
using System.Linq;
using MobileFPS;
using UnityEngine;
using Xunit;

// Jobs 26-33: the monster AI, monster health, spawner, barrels and crates, pools, targets.
public class MonsterTests : SceneTest
{
    /// <summary>
    /// Rest place of the zombie's hand in the zombie's space; the punch test moves the hand onto
    /// the player and back here between swings.
    /// </summary>
    static readonly Vector3 HandAt = new Vector3(0.4f, 1f, 0.5f);
    /// <summary>
    /// The only clip given a damage window on the hand Damager; the punch test makes it the
    /// animator's current clip to stand for an attack.
    /// </summary>
    readonly AnimationClip punch = new AnimationClip { name = "Punch" };

    /// <summary>
    /// Reparenting with worldPositionStays false keeps the new object's identity local rotation and
    /// unit local scale, so the child turns with its parent; the position is then set in the
    /// parent's space.
    /// </summary>
    static Transform Child(GameObject parent, string name, Vector3 local)
    {
        Transform t = new GameObject(name).transform;
        t.SetParent(parent.transform, false);
        t.localPosition = local;
        return t;
    }

    static GameObject Tagged(string tag, Vector3 at)
    {
        // Names the object after its tag, since the tests use tags such as Waypoint and SpawnPoint
        // for places the scripts look up.
        GameObject g = Make(tag);
        g.tag = tag;
        g.transform.position = at;
        return g;
    }

    // The scene's HUD that MonsterHealth looks up by name.
    static bl_HUDText Hud()
    {
        // The kill text is expected at this point's position, (0, 2, 0), as Job28 checks.
        Make("HudTextPoint").transform.position = new Vector3(0, 2, 0);
        return Make("HUDText", typeof(bl_HUDText)).GetComponent<bl_HUDText>();
    }

    static PlayerHealth Player(Vector3 at)
    {
        GameObject p = Make("Player", typeof(PlayerEvents), typeof(MovementInputOutput), typeof(CharacterController), typeof(PlayerHealth), typeof(Target));
        p.transform.position = at;
        p.GetComponent<CharacterController>().center = Vector3.up;
        PlayerHealth h = p.GetComponent<PlayerHealth>();
        Set(h, "movementIO", p.GetComponent<MovementInputOutput>());
        Set(h, "painClips", new[] { Clip("pain") });
        // Regeneration and messages are off so the player's health changes only by the damage the
        // tests deal.
        Set(h, "regenerateHealth", false);
        Set(h, "displayMessages", false);
        Target t = p.GetComponent<Target>();
        Set(t, "_group", TargetGroup.Player);
        // Job32 moves these head and chest points with the controller's height.
        Set(t, "_detectionPoints", new[] { Child(p, "Head", Vector3.up * 1.6f), Child(p, "Chest", Vector3.up * 1.2f) });
        Set(t, "_attackPoint", Child(p, "Aim", Vector3.up));
        return h;
    }

    // A monster as the kit's prefabs are: events on the root, health, target, agent, animator, audio,
    // the detection trigger and the eyes.
    static T Monster<T>(Vector3 at, float yaw) where T : GeneralAI
    {
        // Each monster is named after its AI type and carries a trigger sphere that serves as the
        // AI's detection trigger.
        GameObject m = Make(typeof(T).Name, typeof(MonsterEvents), typeof(SphereCollider), typeof(MonsterHealth), typeof(Target),
            typeof(NavMeshAgent), typeof(Animator), typeof(AudioSource), typeof(T));
        m.transform.position = at;
        m.transform.rotation = Quaternion.Euler(0, yaw, 0);
        m.GetComponent<SphereCollider>().isTrigger = true;
        Animator anim = m.GetComponent<Animator>();
        // Starting on an Idle clip means the hand Damager's Punch window cannot match until a test
        // swaps in the punch clip.
        anim.currentClip = new AnimationClip { name = "Idle" };
        Target t = m.GetComponent<Target>();
        Set(t, "_group", TargetGroup.Monsters);
        Set(t, "_detectionPoints", new[] { m.transform });
        Set(t, "_attackPoint", Child(m, "Chest", Vector3.up));
        Set(m.GetComponent<MonsterHealth>(), "monsterAnimator", anim);
        Set(m.GetComponent<MonsterHealth>(), "monsterAudio", m.GetComponent<AudioSource>());
        T ai = m.GetComponent<T>();
        Set(ai, "detectionTrigger", m.GetComponent<SphereCollider>());
        Set(ai, "eyes", Child(m, "Eyes", Vector3.up * 1.6f));
        Set(ai, "monsterAudio", m.GetComponent<AudioSource>());
        Set(ai, "thisTarget", t);
        // A flat curve of 1 from 0 to 1; Job29 replaces it with one falling to 0.4.
        Set(ai, "detectionCurve", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1)));
        // A 100 s patrol pause keeps monsters in place unless a test shortens it to see them walk.
        Set(ai, "patrolPauseLength", new Vector2(100, 100));
        return ai;
    }

    Zombie MakeZombie(Vector3 at, float yaw)
    {
        Zombie z = Monster<Zombie>(at, yaw);
        GameObject hand = Child(z.gameObject, "Hand", HandAt).gameObject;
        SphereCollider c = hand.AddComponent<SphereCollider>();
        c.isTrigger = true;
        c.radius = 0.3f;
        Damager d = hand.AddComponent<Damager>();
        Set(d, "damageTrigger", c);
        Set(d, "targetAnimator", z.GetComponent<Animator>());
        Set(d, "thisTarget", z.GetComponent<Target>());
        // Damage is dealt only while the Punch clip's normalized time is between 0.3 and 0.6; the
        // punch test swings at 0.1 and at 0.45.
        Set(d, "clipsThatDoDamage", new[] { new ClipDamageRange { targetClip = punch, damageRange = new ClipDamageRange.DamageRange { min = 0.3f, max = 0.6f } } });
        Set(z, "handsDamagers", new[] { d });
        Set(z, "moanClips", new[] { Clip("moan") });
        Set(z, "screamClip", Clip("scream"));
        Set(z, "screamOdds", 1);
        return z;
    }

    [Fact]
    public void Job26_ZombieSpotsScreamsChasesAndHitsInClipWindow()
    {
        Hud();
        PlayerHealth p = Player(new Vector3(0, 0, 5));
        Zombie z = MakeZombie(Vector3.zero, 0);
        Animator anim = z.GetComponent<Animator>();
        // 0.4 s is too soon for the player 5 m ahead to be taken as target; by 5.4 s in all the
        // zombie has it, has screamed, has triggered Attack and chases at 2.6, against the patrol
        // speed of 0.4 in the next test.
        EngineHost.Step(20, 0.02f);
        Assert.Null(z.currentTarget);
        EngineHost.Step(250, 0.02f);
        Assert.Same(p.GetComponent<Target>(), z.currentTarget);
        Assert.Contains(z.GetComponent<AudioSource>().played, c => c.name == "scream");
        Assert.True(anim.WasTriggered("Scream") && anim.WasTriggered("Attack"));
        Assert.Equal(2.6f, z.GetComponent<NavMeshAgent>().speed);
        // It halts short of the player's aim point at (0, 1, 5), between 1 and 2.3 m from it.
        Assert.InRange(Vector3.Distance(z.transform.position, new Vector3(0, 1, 5)), 1f, 2.3f);
        // The host plays the punch: a swing outside the clip's damage window does nothing.
        Transform hand = z.transform.Find("Hand");
        // 0.1 lies below the window's 0.3 start, so the touch leaves health at 100.
        anim.currentClip = punch;
        anim.normalizedTime = 0.1f;
        hand.position = new Vector3(0, 1, 5);
        EngineHost.Step(0.02f);
        Assert.Equal(100f, p.health);
        // Putting the hand back for a frame separates this touch from the next one.
        hand.localPosition = HandAt;
        EngineHost.Step(0.02f);
        anim.normalizedTime = 0.45f;
        hand.position = new Vector3(0, 1, 5);
        EngineHost.Step(0.02f);
        // At 0.45, inside the window, one hit takes between 15 and 35 of the player's 100.
        Assert.InRange(p.health, 65f, 85f);
        // Its target dead, it patrols again.
        Tagged("Waypoint", new Vector3(3, 0, 0));
        Set(z, "patrolPauseLength", new Vector2(0.1f, 0.1f));
        // 200 is more than the player's 100, so this kills it; the waypoint at x = 3 and a 0.1 s
        // pause then draw the zombie toward +x within 2 s.
        p.ReceiveDamage(200f);
        float x = z.transform.position.x;
        EngineHost.Step(100, 0.02f);
        Assert.True(z.transform.position.x > x + 0.1f);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Job26_IdlePausesThenPatrolsToNearWaypointAndIdlesAgain()
    {
        Hud();
        Tagged("Waypoint", new Vector3(0, 0, 1));
        Tagged("Waypoint", new Vector3(0, 0, 30));
        Zombie z = MakeZombie(Vector3.zero, 0);
        // With a 1 s pause it still stands at the origin after 1.2 s; 3 s later it stands on the
        // waypoint 1 m ahead rather than the one 30 m away, walking at 0.4, and has triggered Idle
        // twice, before and after the walk.
        Set(z, "patrolPauseLength", new Vector2(1, 1));
        EngineHost.Step(60, 0.02f);
        Assert.Equal(Vector3.zero, z.transform.position);
        EngineHost.Step(150, 0.02f);
        Assert.True(Vector3.Distance(z.transform.position, new Vector3(0, 0, 1)) < 0.01f);
        Assert.Equal(0.4f, z.GetComponent<NavMeshAgent>().speed);
        Assert.Equal(2, z.GetComponent<Animator>().TriggerCount("Idle"));
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>
    /// Yaw 180 puts the player behind the zombie: at 1.5 m it is still detected, at 5 m not. Yaw 0
    /// faces it, and the wall sphere of radius 1 at (0, 1.3, 2.5) lies on the sight lines from the
    /// eyes at 1.6 m to the head (1.6) and chest (1.2) 5 m ahead, so it is not detected.
    /// </summary>
    [Theory]
    [InlineData(180f, 1.5f, false, true)]
    [InlineData(180f, 5f, false, false)]
    [InlineData(0f, 5f, true, false)]
    public void Job26_DetectionBySmellFieldOfViewAndCover(float yaw, float distance, bool wall, bool detected)
    {
        Hud();
        PlayerHealth p = Player(new Vector3(0, 0, distance));
        if (wall)
        {
            GameObject w = Make("Wall", typeof(SphereCollider));
            w.transform.position = new Vector3(0, 1.3f, 2.5f);
            w.GetComponent<SphereCollider>().radius = 1f;
        }
        Zombie z = MakeZombie(Vector3.zero, yaw);
        EngineHost.Step(75, 0.02f);
        Assert.Equal(detected, z.currentTarget == p.GetComponent<Target>());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Job26_AlliesShareTargetUntilItLeavesTheTrigger()
    {
        Hud();
        PlayerHealth p = Player(new Vector3(0, 0, 5));
        Zombie a = MakeZombie(Vector3.zero, 0);
        // B stands 5.8 m from the player and faces away, a case the detection theory shows goes
        // unseen on its own, so its target must come from A.
        Zombie b = MakeZombie(new Vector3(3, 0, 0), 180);
        EngineHost.Step(60, 0.02f);
        Assert.Same(p.GetComponent<Target>(), a.currentTarget);
        Assert.Same(p.GetComponent<Target>(), b.currentTarget);
        // Moved 40 m off, the player is dropped by both within five frames.
        p.transform.position = new Vector3(0, 0, 40);
        EngineHost.Step(5, 0.02f);
        Assert.Null(a.currentTarget);
        Assert.Null(b.currentTarget);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Job26_ShotByUnseenPossibleTargetSendsItPatrolling()
    {
        Hud();
        Tagged("Waypoint", new Vector3(0, 0, 3));
        PlayerHealth p = Player(new Vector3(0, 0, -5));
        Zombie z = MakeZombie(Vector3.zero, 0);
        Target stranger = MakeZombie(new Vector3(0, 0, 30), 0).GetComponent<Target>();
        // A hit reported as from another monster 30 m off leaves the zombie idle. The same report
        // from the player behind it gives no target but sends it patrolling toward negative z, the
        // player's side, not to the waypoint at z = 3.
        EngineHost.Step(25, 0.02f);
        z.GetComponent<Target>().TriggerOnWasAttacked(stranger);
        EngineHost.Step(25, 0.02f);
        Assert.Equal(EnemyState.Idle, Get<EnemyState>(z, "currentState"));
        z.GetComponent<Target>().TriggerOnWasAttacked(p.GetComponent<Target>());
        EngineHost.Step(25, 0.02f);
        Assert.Null(z.currentTarget);
        Assert.Equal(EnemyState.Patrol, Get<EnemyState>(z, "currentState"));
        Assert.True(z.transform.position.z < -0.1f);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Job27_SpiderJetsAimedPoisonThatHurtsOnlyOtherGroups()
    {
        Hud();
        PlayerHealth p = Player(new Vector3(0, 0, 6));
        Spider s = Monster<Spider>(Vector3.zero, 0);
        Tagged("Waypoint", new Vector3(3, 0, 0));
        // The nozzle sits half a metre up and ahead of the spider; after 3 s it must point at the
        // player's aim point (0, 1, 6).
        GameObject jet = Child(s.gameObject, "Jet", new Vector3(0, 0.5f, 0.5f)).gameObject;
        ParticleSystem ps = jet.AddComponent<ParticleSystem>();
        PoisonJet pj = jet.AddComponent<PoisonJet>();
        Set(pj, "jetParticles", ps);
        Set(pj, "thisTarget", s.GetComponent<Target>());
        Set(s, "poisonJet", pj);
        Set(s, "attackClips", new[] { Clip("spit") });
        // Within 3 s the spider attacks: the Attack trigger, the spit clip played at a point and
        // one Play of the jet's particles.
        EngineHost.Step(150, 0.02f);
        Assert.True(s.GetComponent<Animator>().WasTriggered("Attack"));
        Assert.Contains(AudioSource.clipsPlayedAtPoint, c => c.name == "spit");
        Assert.Equal(1, ps.playCount);
        Assert.True(Vector3.Angle(jet.transform.forward, new Vector3(0, 1, 6) - jet.transform.position) < 1f);
        // The host reports jet particles hitting the player, the spider itself and a barrel.
        ExplosiveBarrel barrel = Make("Barrel", typeof(ExplosiveBarrel)).GetComponent<ExplosiveBarrel>();
        foreach (GameObject hit in new[] { p.gameObject, s.gameObject, barrel.gameObject })
            jet.SendMessage("OnParticleCollision", hit);
        Assert.Equal(95f, p.health);
        Assert.Equal(100f, s.GetComponent<MonsterHealth>().health);
        Assert.Equal(95f, barrel.health);
        // A dead target is dropped, the jet stops and it patrols again.
        Set(s, "patrolPauseLength", new Vector2(0.1f, 0.1f));
        p.ReceiveDamage(200f);
        EngineHost.Step(10, 0.02f);
        // Ten frames after the kill the target is cleared and the jet is off; with a 0.1 s pause
        // the spider then moves toward the waypoint at x = 3.
        Assert.Null(s.currentTarget);
        Assert.False(ps.isPlaying);
        float x = s.transform.position.x;
        EngineHost.Step(30, 0.02f);
        Assert.True(s.transform.position.x > x + 0.1f);
        // A jet stopped before its start delay stays off.
        pj.StartJet(p.transform);
        pj.StopJet();
        EngineHost.Step(50, 0.02f);
        Assert.False(ps.isPlaying);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Job28_ZombieHitRegeneratesThenDiesIntoMatchedRagdollAndIsCounted()
    {
        bl_HUDText hud = Hud();
        // zombieCount starts at 3 so the death can be seen to take it to 2.
        LevelCreator.zombieCount = 3;
        Zombie z = MakeZombie(Vector3.zero, 0);
        GameObject m = z.gameObject;
        Transform arm = Child(m, "Armature", Vector3.zero);
        // The animated hips and spine get poses unlike the ragdoll's, so matching after death
        // shows the pose was copied across.
        Transform hips = Child(arm.gameObject, "Hips", new Vector3(0.3f, 0.9f, 0.1f));
        Transform spine = Child(hips.gameObject, "Spine", Vector3.up * 0.3f);
        hips.rotation = Quaternion.Euler(0, 90, 0);
        spine.rotation = Quaternion.Euler(30, 90, 0);
        GameObject rag = Child(m, "Ragdoll", Vector3.zero).gameObject;
        Transform rHips = Child(rag, "Hips", Vector3.up);
        Transform rSpine = Child(rHips.gameObject, "Spine", Vector3.up * 0.3f);
        // The ragdoll starts hidden and is shown only on death.
        rag.SetActive(false);
        MonsterEvents ev = m.GetComponent<MonsterEvents>();
        Set(ev, "hasRagdoll", true);
        Set(ev, "ragdollRoot", rag);
        Set(ev, "ragdollPelvis", rHips);
        Set(ev, "animatedArmature", arm);
        Set(ev, "collidersToDisable", new Collider[] { m.GetComponent<SphereCollider>() });
        Set(ev, "componentsToDisable", new Behaviour[] { z, m.GetComponent<NavMeshAgent>() });
        Set(ev, "objectsToDisable", new[] { arm.gameObject });
        // 1.9 s after death the object remains, and 2.1 s after it is gone.
        Set(ev, "destroyAfter", 2f);
        MonsterHealth h = m.GetComponent<MonsterHealth>();
        Set(h, "deathClips", new[] { Clip("die") });
        Set(h, "getHitClips", new[] { Clip("hit") });
        Animator anim = m.GetComponent<Animator>();
        AudioSource audio = m.GetComponent<AudioSource>();
        // One frame lets the components start before the first hit.
        EngineHost.Step(0.02f);
        // 40 damage leaves 60 with a GetHit reaction and the hit clip; over the next 1 s
        // regeneration adds about 1 point.
        h.ReceiveDamage(40f);
        Assert.Equal(60f, h.health);
        Assert.True(anim.WasTriggered("GetHit"));
        Assert.Equal("hit", audio.played.Last().name);
        EngineHost.Step(50, 0.02f);
        Assert.InRange(h.health, 60.9f, 61.1f);
        // 100 more kills it: the die clip, a last Die trigger, a single +1 text at the HUD point,
        // one counted kill and zombieCount down by one.
        h.ReceiveDamage(100f);
        Assert.Equal("die", audio.played.Last().name);
        Assert.Equal("Die", anim.lastTrigger);
        bl_HUDText.Entry text = Assert.Single(hud.texts);
        Assert.Equal("+1", text.text);
        Assert.Equal(new Vector3(0, 2, 0), text.position);
        Assert.Equal(1, GamePlayUI.EnemysKill);
        Assert.Equal(2, LevelCreator.zombieCount);
        // Death disables the listed collider and components, hides the armature and shows the
        // ragdoll, whose hips and spine then match the animated ones' world pose.
        Assert.False(m.GetComponent<SphereCollider>().enabled || z.enabled || m.GetComponent<NavMeshAgent>().enabled);
        Assert.False(arm.gameObject.activeSelf);
        Assert.True(rag.activeSelf);
        Assert.True(Vector3.Distance(hips.position, rHips.position) < 1e-4f);
        Assert.True(Quaternion.Angle(spine.rotation, rSpine.rotation) < 0.01f);
        EngineHost.Step(95, 0.02f);
        Assert.True(m != null);
        EngineHost.Step(10, 0.02f);
        Assert.True(m == null);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Job28_SmallHitsGetNoReactionHealthCapsAtStartAndAKillCountsOncePerLife()
    {
        Hud();
        MonsterHealth h = MakeZombie(Vector3.zero, 0).GetComponent<MonsterHealth>();
        // Set before the first frame, the start health of 150 becomes the cap that RestoreHealth
        // does not pass.
        Set(h, "_health", 150f);
        Animator anim = h.GetComponent<Animator>();
        EngineHost.Step(0.02f);
        // A negative amount still takes 10 off, and a 10-point hit gets no GetHit reaction.
        h.ReceiveDamage(-10f);
        Assert.Equal(140f, h.health);
        h.RestoreHealth(50f);
        Assert.Equal(150f, h.health);
        Assert.False(anim.WasTriggered("GetHit"));
        // The killing hit and one after it count one kill and one Die trigger.
        h.ReceiveDamage(150f);
        h.ReceiveDamage(20f);
        Assert.Equal(1, GamePlayUI.EnemysKill);
        Assert.Equal(1, anim.TriggerCount("Die"));
        // Respawned, though nothing listens for it, it can die again.
        h.GetComponent<MonsterEvents>().TriggerOnRespawn();
        // The respawn does not refill health, since 20 more damage counts a second kill.
        h.ReceiveDamage(20f);
        Assert.Equal(2, GamePlayUI.EnemysKill);
    }

    static MobSpawner Spawner(MonsterSpawnMethod method, GameObject mob)
    {
        // One spawn point at (5, 0, 0); start wait and gap between waves are both 1 s. Once spawns
        // the three listed mobs, Wave spawns two, 0.5 s apart, then one.
        Tagged("SpawnPoint", new Vector3(5, 0, 0));
        MobSpawner s = Make("Spawner", typeof(MobSpawner)).GetComponent<MobSpawner>();
        Set(s, "spawnMethod", method);
        Set(s, "initialWaitTime", 1f);
        Set(s, "timeBetweenWaves", new Vector2(1, 1));
        Set(s, "spawnOnceMobs", new[] { new MobSpawnInfo { prefab = mob, count = 3 } });
        Set(s, "mobWaves", new[]
        {
            new MobWave { mobList = new[] { new MobSpawnInfo { prefab = mob, count = 2 } }, timeBetweenSpawns = 0.5f },
            new MobWave { mobList = new[] { new MobSpawnInfo { prefab = mob, count = 1 } } }
        });
        return s;
    }

    [Fact]
    public void Job29_WavesSpawnAtPointsAndNextWaveWaitsForTheDead()
    {
        Transform t = Spawner(MonsterSpawnMethod.Wave, EngineHost.Prefab("Mob")).transform;
        // At 0.9 s nothing has spawned; at 1.1 s one mob stands at the spawn point as a child of
        // the spawner.
        EngineHost.Step(45, 0.02f);
        Assert.Equal(0, t.childCount);
        EngineHost.Step(10, 0.02f);
        Assert.Equal(1, t.childCount);
        Assert.Equal(new Vector3(5, 0, 0), t.GetChild(0).position);
        // After 6.1 s in all the first wave's two mobs are there and no third, since the next wave
        // waits while they live; once they are destroyed, 4 s more bring the one-mob wave.
        EngineHost.Step(250, 0.02f);
        Assert.Equal(2, t.childCount);
        foreach (Transform mob in t.Cast<Transform>().ToList())
            Object.Destroy(mob.gameObject);
        EngineHost.Step(200, 0.02f);
        Assert.Equal(1, t.childCount);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Job29_OnceSpawnsEveryMobAtStartAndNoMoreAndTheyHunt()
    {
        Hud();
        PlayerHealth p = Player(new Vector3(5, 0, 5));
        Zombie z = MakeZombie(Vector3.zero, 0);
        Set(z, "detectionCurve", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0.4f)));
        GameObject mob = EngineHost.Prefab("Mob");
        // Nesting the zombie inside the Mob prefab makes each spawned mob carry one.
        z.transform.SetParent(mob.transform);
        Transform t = Spawner(MonsterSpawnMethod.Once, mob).transform;
        EngineHost.Step(0.02f);
        // All three mobs appear on the first frame, and 6 s later there are still only three.
        Assert.Equal(3, t.childCount);
        EngineHost.Step(300, 0.02f);
        Assert.Equal(3, t.childCount);
        Zombie spawned = t.GetChild(0).GetComponentInChildren<Zombie>();
        // A spawned zombie at (5, 0, 0) finds the player 5 m along +z and has moved more than 2 m
        // toward it.
        Assert.Same(p.GetComponent<Target>(), spawned.currentTarget);
        Assert.True(spawned.transform.position.z > 2f);
        Assert.Empty(EngineHost.Exceptions);
    }

    static ExplosiveBarrel Barrel(Vector3 at, float radius, GameObject parts, GameObject fx)
    {
        GameObject b = Make("Barrel", typeof(SphereCollider), typeof(ExplosiveBarrel));
        b.transform.position = at;
        ExplosiveBarrel e = b.GetComponent<ExplosiveBarrel>();
        // A mask of -1 has every bit set, so the blast considers all layers.
        Set(e, "mask", (LayerMask)(-1));
        Set(e, "destroyedParts", parts);
        Set(e, "explosion", fx);
        Set(e, "explosionRadius", radius);
        return e;
    }

    [Fact]
    public void Job30_BarrelExplodesPushesDamagesByDistanceAndChains()
    {
        GameObject parts = EngineHost.Prefab("Parts");
        parts.tag = "Parts";
        GameObject fx = EngineHost.Prefab("Explosion");
        fx.tag = "Fx";
        ExplosiveBarrel a = Barrel(Vector3.zero, 10, parts, fx);
        ExplosiveBarrel near = Barrel(new Vector3(-1, 0, 0), 2, parts, fx);
        ExplosiveBarrel far = Barrel(new Vector3(5, 0, 0), 10, parts, fx);
        far.gameObject.AddComponent<SphereCollider>(); // two colliders, damaged once
        Rigidbody box = Make("Box", typeof(SphereCollider), typeof(Rigidbody)).GetComponent<Rigidbody>();
        box.transform.position = new Vector3(0, 0, 3);
        // One 60-point hit leaves the barrel whole with no explosion; the second, 120 in all, sets
        // it off.
        a.ReceiveDamage(60f);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Fx"));
        a.ReceiveDamage(60f);
        // The blast pushes the box at (0, 0, 3) along +z, empties the near barrel 1 m away, which
        // explodes in turn, and takes 60 once from the far barrel 5 m away despite its two
        // colliders.
        Assert.True(box.velocity.z > 0f);
        Assert.Equal(0f, near.health);
        Assert.Equal(40f, far.health, 3);
        GameObject[] blasts = GameObject.FindGameObjectsWithTag("Fx");
        // The two blasts and two sets of parts come from A and the near barrel; the near blast
        // reaches only 2 m, so the far barrel, 6 m from it, is hurt by A alone.
        Assert.Equal(2, blasts.Length);
        Assert.Contains(blasts, g => g.transform.position == new Vector3(-1, 0, 0));
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("Parts").Length);
        // The exploded barrels are gone a frame later and the far one stays.
        EngineHost.Step(0.02f);
        Assert.True(a == null && near == null && far != null);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Job30_CrateBreaksIntoPushedPartsAndDropsOneLoot()
    {
        GameObject ammo = EngineHost.Prefab("Ammo");
        GameObject medkit = EngineHost.Prefab("Medkit");
        ammo.tag = medkit.tag = "Loot";
        GameObject crate = Make("Crate");
        crate.transform.position = Vector3.up;
        GameObject broken = Child(crate, "Broken", Vector3.zero).gameObject;
        Rigidbody left = Child(broken, "L", Vector3.left * 0.3f).gameObject.AddComponent<Rigidbody>();
        Rigidbody right = Child(broken, "R", Vector3.right * 0.3f).gameObject.AddComponent<Rigidbody>();
        broken.SetActive(false);
        LootCrate lc = crate.AddComponent<LootCrate>();
        Set(lc, "lootList", new[] { ammo, medkit });
        Set(lc, "destroyedCrate", broken);
        EngineHost.Step(0.02f);
        // One 60-point hit leaves the crate whole; after three it has broken.
        lc.ReceiveDamage(60f);
        Assert.False(broken.activeSelf);
        lc.ReceiveDamage(60f);
        lc.ReceiveDamage(60f);
        GameObject loot = Assert.Single(GameObject.FindGameObjectsWithTag("Loot"));
        // The single loot, one of the two prefabs, lands at (0, 0.52, 0), below the crate's centre
        // at height 1, and the broken pieces are shown and unparented.
        Assert.Equal(new Vector3(0, 0.52f, 0), loot.transform.position);
        Assert.True(broken.activeSelf && broken.transform.parent == null);
        // Pushed outwards along the crate's right axis.
        Assert.Equal(-3f, left.velocity.x, 3);
        Assert.Equal(3f, right.velocity.x, 3);
        // The crate itself is destroyed a frame later.
        EngineHost.Step(0.02f);
        Assert.True(crate == null);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Job31_PoolsReuseRoundRobinResetOnUseAndHide()
    {
        GameObject spark = EngineHost.Prefab("Spark");
        ParticleSystem ps = spark.AddComponent<ParticleSystem>();
        ImpactFX fx = spark.AddComponent<ImpactFX>();
        Set(fx, "particles", new[] { ps });
        Set(fx, "hideAfter", 1f);
        PoolManager pm = Make("Pools", typeof(PoolManager)).GetComponent<PoolManager>();
        // This second PoolManager is destroyed within 0.8 s, leaving the first.
        GameObject second = Make("Pools2", typeof(PoolManager));
        GameObject decal = Make("Decal", typeof(DestroyByTime));
        pm.CreatePoolForObject(spark, 2);
        // The second request for the same prefab does not grow the pool: the third Get returns the
        // first instance again, so the pool holds two used in turn.
        pm.CreatePoolForObject(spark, 5);
        Vector3 at = new Vector3(1, 2, 3);
        GameObject a = pm.GetInstanceFromPool(spark, at, Quaternion.identity);
        GameObject b = pm.GetInstanceFromPool(spark, Vector3.zero, Quaternion.identity);
        Assert.NotSame(a, b);
        Assert.Same(a, pm.GetInstanceFromPool(spark, at, Quaternion.identity));
        Assert.True(a.activeSelf);
        Assert.Equal(at, a.transform.position);
        // Each use clears and plays the instance's particles, so two uses give counts of 2.
        Assert.Equal(2, a.GetComponent<ParticleSystem>().clearCount);
        Assert.Equal(2, a.GetComponent<ParticleSystem>().playCount);
        // A prefab with no pool gives null.
        Assert.Null(pm.GetInstanceFromPool(EngineHost.Prefab("Other"), at, Quaternion.identity));
        // Used last at time 0 with hideAfter 1 s, the instances are still shown at 0.8 s and
        // hidden by 1.2 s; the decal's DestroyByTime removes it in the same span.
        EngineHost.Step(40, 0.02f);
        Assert.True(second == null);
        Assert.True(a.activeSelf && decal != null);
        EngineHost.Step(20, 0.02f);
        Assert.False(a.activeSelf || b.activeSelf);
        Assert.True(decal == null);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Job32_TargetsTrackHealthCollidersAttacksAndCrouchHeight()
    {
        Hud();
        Target zt = MakeZombie(Vector3.zero, 0).GetComponent<Target>();
        PlayerHealth p = Player(new Vector3(0, 0, 20));
        CharacterController cc = p.GetComponent<CharacterController>();
        PlayerTarget pt = p.gameObject.AddComponent<PlayerTarget>();
        // DetectionPoints gets the head and chest points to move with the controller's height.
        DetectionPoints dp = p.gameObject.AddComponent<DetectionPoints>();
        Transform head = p.transform.Find("Head");
        Transform chest = p.transform.Find("Chest");
        Set(dp, "controller", cc);
        Set(dp, "upperPoints", new[] { head });
        Set(dp, "middlePoints", new[] { chest });
        EngineHost.Step(0.02f);
        Target attacker = null;
        Target playerAttacker = null;
        zt.OnWasAttacked += t => attacker = t;
        pt.OnWasAttacked += t => playerAttacker = t;
        // Each Target passes the attacker to handlers of OnWasAttacked.
        zt.TriggerOnWasAttacked(p.GetComponent<Target>());
        pt.TriggerOnWasAttacked(zt);
        Assert.Same(p.GetComponent<Target>(), attacker);
        Assert.Same(zt, playerAttacker);
        // A target owns its own collider and not another object's.
        Assert.True(zt.ContainsCollider(zt.GetComponent<SphereCollider>()) && pt.ContainsCollider(cc));
        Assert.False(zt.ContainsCollider(cc));
        Assert.True(zt.isAlive);
        // 200 damage kills both, so their Targets stop reporting alive.
        zt.GetComponent<MonsterHealth>().ReceiveDamage(200f);
        p.ReceiveDamage(200f);
        Assert.False(zt.isAlive || p.GetComponent<Target>().isAlive);
        Assert.True(pt.isAlive);
        // At controller height 1.2 the head goes to 0.8 m and the chest to 0.4 m, and at height 2
        // the head returns to 1.6 m, keeping 0.4 and 0.8 below the top.
        cc.height = 1.2f;
        EngineHost.Step(2, 0.02f);
        Assert.Equal(0.8f, head.position.y, 4);
        Assert.Equal(0.4f, chest.position.y, 4);
        cc.height = 2f;
        EngineHost.Step(0.02f);
        Assert.Equal(1.6f, head.position.y, 4);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Job33_FindDeepChildPrefersDirectChildrenThenSearchesAnyDepth()
    {
        GameObject root = Make("Root");
        Transform a = Child(root, "A", Vector3.zero);
        Transform deepB = Child(a.gameObject, "B", Vector3.zero);
        Transform c = Child(deepB.gameObject, "C", Vector3.zero);
        Transform d = Child(c.gameObject, "D", Vector3.zero);
        // Added after A, the direct B comes later in the root's child list than the subtree
        // holding the deep B, so finding it shows direct children are checked before any depth.
        Transform directB = Child(root, "B", Vector3.zero);
        Assert.Same(d, root.transform.FindDeepChild("D"));
        Assert.Same(directB, root.transform.FindDeepChild("B"));
        Assert.Null(root.transform.FindDeepChild("E"));
    }
}

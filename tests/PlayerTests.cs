/*
 * Scene tests that build a player from components, run the engine in fixed 0.02 s steps, and check
 * movement, sprint stamina, crouch and jump, footstep sounds, weapon animation, health and fall
 * damage, the HUD and the message stack. Each test builds its objects through the helpers near the
 * top, sets input flags such as movementInput or trySprint, and advances time with
 * EngineHost.Step. It then reads back controller velocity, component state, played clips or UI
 * text. Several tests also assert that EngineHost recorded no exceptions during the run.
 */
using System;
using System.Linq;
using MobileFPS;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerTests : SceneTest
{
    /// <summary>
    /// One physics step of 20 ms, so 50 frames is one second and 100 frames is two seconds.
    /// </summary>
    const float Dt = 0.02f;

    // The player as the kit builds it: PlayerEvents on the root, a capsule standing on its feet,
    // PlayerMovement (sprint lasts 1 s here); build adds more parts while the object is inactive.
    static PlayerMovement Player(Action<GameObject, PlayerMovement> build = null, float y = 0f)
    {
        GameObject go = Make("Player");
        go.tag = "Player";
        go.transform.position = new Vector3(0f, y, 0f);
        // Components added to an inactive object get their Awake only when SetActive(true) runs,
        // so every field set here and in build is in place before they first run.
        go.SetActive(false);
        go.AddComponent<PlayerEvents>();
        // With the controller's default height of 2, a centre at (0,1,0) puts the capsule's bottom
        // at the transform.
        go.AddComponent<CharacterController>().center = Vector3.up;
        PlayerMovement move = go.AddComponent<PlayerMovement>();
        // A layer mask of -1 has every bit set, so ground checks accept colliders on any layer.
        Get<OtherSettings>(move, "other").groundLayers = -1;
        Get<SprintSettings>(move, "sprinting").duration = 1f;
        if (build != null)
            build(go, move);
        go.SetActive(true);
        return move;
    }

    /// <summary>
    /// Adds a named child under parent carrying a new T, for parts such as foot audio, weapons or
    /// HUD elements.
    /// </summary>
    static T Part<T>(GameObject parent, string name) where T : Component
    {
        GameObject g = Make(name);
        g.transform.SetParent(parent.transform);
        return g.AddComponent<T>();
    }

    /// <summary>
    /// Adds PlayerHealth to the player root and wires it to the movement component and to the pain,
    /// death and hard-landing clips that the health tests later find in Played().
    /// </summary>
    static PlayerHealth Health(GameObject go, PlayerMovement m)
    {
        PlayerHealth h = go.AddComponent<PlayerHealth>();
        Set(h, "movementIO", m);
        Set(h, "painClips", new[] { Clip("pain") });
        Set(h, "deathClip", Clip("death"));
        Set(h, "hardLandClip", Clip("hardLand"));
        return h;
    }

    /// <summary>
    /// Builds a message prefab holding a RectTransform and a Text, then a MessageStack that uses
    /// it; Message reads the Text of each child the stack creates.
    /// </summary>
    static MessageStack Stack()
    {
        GameObject prefab = EngineHost.Prefab("Message");
        prefab.AddComponent<RectTransform>();
        prefab.AddComponent<Text>();
        MessageStack s = Make("Messages", typeof(RectTransform), typeof(MessageStack)).GetComponent<MessageStack>();
        Set(s, "messageUI", (RectTransform)prefab.transform);
        return s;
    }

    static void Near(float expected, float actual)
    {
        // Tolerance is ±0.05 either way, so Near(3.5f, v) accepts 3.45 to 3.55.
        Assert.InRange(actual, expected - 0.05f, expected + 0.05f);
    }

    static string[] Played()
    {
        // Names of clips played at a world point, in play order.
        return AudioSource.clipsPlayedAtPoint.Select(c => c.name).ToArray();
    }

    static string Message(MessageStack s, int i)
    {
        // Child 0 holds the newest message, as the message test checks.
        return s.transform.GetChild(i).GetComponent<Text>().text;
    }

    // The on-screen control held for one frame, then 20 frames more.
    static void Press(Action<bool> button)
    {
        button(true);
        EngineHost.Step(Dt);
        button(false);
        EngineHost.Step(20, Dt);
    }

    [Fact]
    public void Job16_WalkAtWalkSpeedThenSprintRunsOutAndRecovers()
    {
        PlayerMovement p = Player();
        CharacterController cc = p.GetComponent<CharacterController>();
        GameObject ball = Make("Ball", typeof(SphereCollider), typeof(Rigidbody));
        // A free ball two metres ahead with gravity off; its forward velocity later shows that the
        // walking controller pushes rigidbodies in its path.
        ball.transform.position = new Vector3(0f, 0.5f, 2f);
        ball.GetComponent<Rigidbody>().useGravity = false;
        p.movementInput = Vector3.forward;
        EngineHost.Step(10, Dt);
        // After 10 frames the speed is still between 0.3 and 2, so movement accelerates toward
        // walk speed; by 50 frames it settles near 3.5.
        Assert.InRange(cc.velocity.z, 0.3f, 2f);
        EngineHost.Step(40, Dt);
        Near(3.5f, cc.velocity.z);
        Assert.True(p.isWalking);
        Assert.True(ball.GetComponent<Rigidbody>().velocity.z > 0f);

        p.trySprint = true;
        EngineHost.Step(25, Dt);
        Assert.True(p.isSprinting);
        // Sprint multiplies walk speed by 1.7: 3.5 × 1.7 = 5.95.
        Near(3.5f * 1.7f, cc.velocity.z);
        // 25 + 30 frames is 1.1 s of sprinting, past the 1 s duration set in Player, so the sprint
        // ends on its own.
        EngineHost.Step(30, Dt);
        Assert.False(p.isSprinting);
        EngineHost.Step(25, Dt);
        Near(3.5f, cc.velocity.z);
        // Stamina comes back only after recoverDelay (2 s), then 0.5 a second while walking.
        p.trySprint = true;
        EngineHost.Step(Dt);
        Assert.False(p.isSprinting);
        EngineHost.Step(100, Dt);
        p.trySprint = true;
        EngineHost.Step(Dt);
        Assert.True(p.isSprinting);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>
    /// Diagonal input takes the lower speed: (-1,1) moves at strafe speed 3 rather than forward 4,
    /// (1,-1) at back speed 2 rather than strafe 3, and crouching gives 4 × 0.6 = 2.4.
    /// </summary>
    [Theory]
    [InlineData(0f, 1f, false, 4f)]
    [InlineData(-1f, 1f, false, 3f)]
    [InlineData(1f, -1f, false, 2f)]
    [InlineData(0f, 1f, true, 2.4f)]
    public void Job16_SpeedByDirectionStrafeOverForwardBackOverStrafeCrouchSlower(float x, float z, bool crouch, float speed)
    {
        PlayerMovement p = Player((go, m) =>
        {
            MovementSettings s = Get<MovementSettings>(m, "movement");
            s.forwardSpeed = 4f;
            s.strafeSpeed = 3f;
            s.backSpeed = 2f;
        });
        // Crouch is held for one frame and then released, yet the speed measured 60 frames later
        // is the crouched one.
        p.tryCrouch = crouch;
        EngineHost.Step(Dt);
        p.tryCrouch = false;
        p.movementInput = new Vector3(x, 0f, z);
        EngineHost.Step(60, Dt);
        Vector3 v = p.GetComponent<CharacterController>().velocity;
        // Only the horizontal part is compared, so vertical velocity from gravity does not count.
        Near(speed, new Vector3(v.x, 0f, v.z).magnitude);
    }

    [Fact]
    public void Job16_CrouchStaysUnderCeiling_JumpIsSqrt2gh_ThenLands()
    {
        PlayerMovement p = Player();
        CharacterController cc = p.GetComponent<CharacterController>();
        int jumps = 0, lands = 0;
        p.onJump += () => jumps++;
        p.onLand += () => lands++;
        EngineHost.Step(Dt);
        // One press halves the capsule: height 2 becomes 1 and the centre drops from 1 to 0.5,
        // keeping the bottom at the feet.
        Press(b => p.tryCrouch = b);
        Assert.True(p.isCrouched);
        Assert.Equal(1f, cc.height);
        Assert.Equal(0.5f, cc.center.y);

        GameObject ceiling = Make("Ceiling", typeof(SphereCollider));
        // A default sphere collider has radius 0.5, so its bottom at 1.3 m is below the 2 m
        // standing height; with it there, another crouch press and a jump press leave the player
        // crouched and count no jump.
        ceiling.transform.position = new Vector3(0f, 1.8f, 0f);
        Press(b => p.tryCrouch = b);
        Press(b => p.tryJump = b);
        Assert.True(p.isCrouched);
        Assert.Equal(1f, cc.height);
        Assert.Equal(0, jumps);

        UnityEngine.Object.Destroy(ceiling);
        EngineHost.Step(Dt);
        p.tryJump = true;
        EngineHost.Step(Dt);
        p.tryJump = false;
        Assert.Equal(1, jumps);
        // Jumping from a crouch stands the player up and gives a vertical speed of sqrt(2 · 20 ·
        // 1) ≈ 6.32, checked to three decimals.
        Assert.Equal(Mathf.Sqrt(2f * 20f * 1f), cc.velocity.y, 3);
        Assert.False(p.isCrouched);
        EngineHost.Step(40, Dt);
        Assert.Equal(2f, cc.height);
        // By the end the land counter reads 2, and isJumping has cleared once the player is
        // grounded.
        Assert.Equal(2, lands);
        Assert.False(p.isJumping);
    }

    [Fact]
    public void Job17_WalkStepsAlternateFeet_JumpAndLandSoundAndAnimate()
    {
        AudioSource left = null, right = null;
        Weapon weapon = null;
        Animator anim = null;
        PlayerMovement p = Player((go, m) =>
        {
            left = Part<AudioSource>(go, "LeftFoot");
            right = Part<AudioSource>(go, "RightFoot");
            FootstepsPlayer feet = go.AddComponent<FootstepsPlayer>();
            Set(feet, "footstepClips", new[] { Clip("s1"), Clip("s2") });
            Set(feet, "jumpClip", Clip("jump"));
            Set(feet, "landClip", Clip("land"));
            Set(feet, "movementIO", m);
            Set(feet, "leftFootAudio", left);
            Set(feet, "rightFootAudio", right);
            // The weapon has its own Animator and a child model whose Animator the test reads;
            // WeaponMovement on the model gets the movement and look components and the model
            // transform, which starts turned 90 degrees.
            weapon = Part<Weapon>(go, "Weapon");
            Set(weapon, "weaponAnimator", weapon.gameObject.AddComponent<Animator>());
            anim = Part<Animator>(weapon.gameObject, "Model");
            anim.transform.localRotation = Quaternion.Euler(0, 90, 0);
            WeaponMovement wm = anim.gameObject.AddComponent<WeaponMovement>();
            Set(wm, "movementIO", m);
            Set(wm, "lookAround", go.AddComponent<LookAround>());
            Set(wm, "weaponModel", anim.transform);
        });
        EngineHost.Step(Dt);
        // The weapon is shown at once before walking starts; the hide at the end checks that its
        // parameters stop changing.
        weapon.Show(0f);
        p.movementInput = Vector3.forward;
        EngineHost.Step(100, Dt);
        // About 6 m walked at 1.8 m a step: left, right, left.
        Assert.Equal(2, left.played.Count);
        Assert.Single(right.played);
        // Walking footsteps play at volume 0.35 on both feet.
        Assert.All(left.playedVolumes.Concat(right.playedVolumes), v => Assert.Equal(0.35f, v));
        Assert.True(anim.GetBool("Walk"));
        Assert.False(anim.GetBool("Sprint"));
        // With no sway input the model stays at its rest rotation.
        Assert.True(Quaternion.Angle(anim.transform.localRotation, Quaternion.Euler(0, 90, 0)) < 0.1f);
        p.trySprint = true;
        EngineHost.Step(20, Dt);
        Assert.True(anim.GetBool("Sprint"));

        int sounds = left.played.Count + right.played.Count;
        p.tryJump = true;
        EngineHost.Step(Dt);
        p.tryJump = false;
        Assert.Equal("jump", left.played.Last().name);
        // The jump clip plays on the left foot at volume 0.7.
        Assert.Equal(0.7f, left.playedVolumes.Last());
        Assert.True(anim.WasTriggered("Jump"));
        Assert.False(anim.WasTriggered("Land"));
        EngineHost.Step(40, Dt);
        Assert.Equal("land", left.played.Last().name);
        // Only two sounds are added while airborne, jump and land, with no footsteps in between.
        Assert.Equal(sounds + 2, left.played.Count + right.played.Count);
        Assert.True(anim.WasTriggered("Land"));
        // A hidden weapon's parameters stay as they were.
        weapon.Hide(0f);
        p.movementInput = Vector3.zero;
        EngineHost.Step(30, Dt);
        Assert.True(anim.GetBool("Walk"));
        Assert.Empty(EngineHost.Exceptions);
    }

    // A FootstepsPlayer over a bare MovementInputOutput on the ground, clips a, b, c.
    static MovementInputOutput Feet(FootstepsPlayMethod method, out AudioSource left, out AudioSource right)
    {
        GameObject go = Make("Feet");
        // There is no PlayerMovement here: grounded is set directly, and the tests drive the
        // footsteps by writing currentVelocity and the state flags.
        MovementInputOutput io = go.AddComponent<MovementInputOutput>();
        io.isGrounded = true;
        left = Part<AudioSource>(go, "L");
        right = Part<AudioSource>(go, "R");
        FootstepsPlayer f = go.AddComponent<FootstepsPlayer>();
        Set(f, "playMethod", method);
        Set(f, "footstepClips", new[] { Clip("a"), Clip("b"), Clip("c") });
        Set(f, "movementIO", io);
        Set(f, "leftFootAudio", left);
        Set(f, "rightFootAudio", right);
        return io;
    }

    // n steps at 2 m a physics step (one footstep each), in the order played, left foot first.
    static string Steps(FootstepsPlayMethod method, int n)
    {
        AudioSource left, right;
        // At 100 m/s × 0.02 s = 2 m a frame, every frame passes the step distance, so n frames
        // give n steps, n/2 of them on the right foot.
        Feet(method, out left, out right).currentVelocity = new Vector3(0f, 0f, 100f);
        EngineHost.Step(n, Dt);
        Assert.Equal(n / 2, right.played.Count);
        // Interleaves the two feet: step i is clip i/2 on the left foot for even i and on the
        // right foot for odd i.
        return string.Concat(Enumerable.Range(0, n).Select(i => (i % 2 == 0 ? left : right).played[i / 2].name));
    }

    [Fact]
    public void Job17_FootstepPlayMethods()
    {
        // Sequential starts from the second clip and wraps around: b, c, a, b, c, a.
        Assert.Equal("bcabca", Steps(FootstepsPlayMethod.Sequential, 6));
        string r = Steps(FootstepsPlayMethod.RandomExcludeLast, 60);
        Assert.All("abc", c => Assert.Contains(c, r));
        // Over 60 steps, RandomExcludeLast never repeats the previous clip, while Random repeats
        // it at least once; both play all three clips.
        Assert.DoesNotContain(Enumerable.Range(1, 59), i => r[i] == r[i - 1]);
        r = Steps(FootstepsPlayMethod.Random, 60);
        Assert.All("abc", c => Assert.Contains(c, r));
        Assert.Contains(Enumerable.Range(1, 59), i => r[i] == r[i - 1]);
    }

    /// <summary>
    /// At 5.5 m/s a frame covers 0.11 m, so walking steps come between 1.76 and 1.87 m at volume
    /// 0.35, sprinting steps between 1.65 and 1.76 m at 0.7, and crouched steps between 0.99 and
    /// 1.1 m at 0.2. With both flags set, the crouch values win.
    /// </summary>
    [Theory]
    [InlineData(false, false, 17, 0.35f)]
    [InlineData(false, true, 16, 0.7f)]
    [InlineData(true, true, 10, 0.2f)]
    public void Job17_StepDistanceAndVolumeByState_CrouchBeforeSprint(bool crouched, bool sprinting, int frames, float volume)
    {
        AudioSource left, right;
        MovementInputOutput io = Feet(FootstepsPlayMethod.Random, out left, out right);
        io.isCrouched = crouched;
        io.isSprinting = sprinting;
        io.currentVelocity = new Vector3(5.5f, 0f, 0f);
        EngineHost.Step(frames - 1, Dt);
        // One frame early nothing has played; on the given frame exactly one step plays, on the
        // left foot.
        Assert.Empty(left.played);
        EngineHost.Step(Dt);
        Assert.Equal(new[] { volume }, left.playedVolumes);
    }

    [Fact]
    public void Job18_DamageRegenDeathMessageSoundAndRespawn()
    {
        MessageStack stack = Stack();
        PlayerHealth health = null;
        Player((go, m) => health = Health(go, m));
        PlayerEvents events = health.GetComponent<PlayerEvents>();
        int deaths = 0;
        events.OnDeath += () => deaths++;
        EngineHost.Step(Dt);
        // A 5-point hit plays no pain clip. The −25 call then leaves 70, so 5 + 25 = 30 points
        // came off and the sign made no difference; it plays one pain clip.
        health.ReceiveDamage(5f);
        Assert.Empty(Played());
        health.ReceiveDamage(-25f);
        Assert.Equal(70f, health.health);
        Assert.Equal(new[] { "pain" }, Played());
        EngineHost.Step(50, Dt);
        // After 50 frames, one second, regeneration has raised health from 70 to 71.
        Assert.Equal(71f, health.health, 2);

        // A hit larger than health clamps it at 0, raises OnDeath once, plays the death clip and
        // posts one message.
        health.ReceiveDamage(200f);
        Assert.Equal(0f, health.health);
        Assert.Equal(1, deaths);
        Assert.Contains("death", Played());
        Assert.Equal(1, stack.transform.childCount);
        Assert.Equal("Rest in peace!", Message(stack, 0));
        events.TriggerOnRespawn();
        Assert.Equal(100f, health.health);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Job18_FallDamageFromLandingSpeed()
    {
        MessageStack stack = Stack();
        PlayerHealth health = null;
        PlayerMovement p = Player((go, m) =>
        {
            health = Health(go, m);
            // Regeneration is off, so health after the fall reflects only fall damage.
            Set(health, "regenerateHealth", false);
        }, 20f);
        // 20 m at a gravity of 20: lands at about 28 m/s, 28/60 of 100 damage.
        EngineHost.Step(100, Dt);
        // The landing speed is sqrt(2 · 20 · 20) ≈ 28.3 m/s, and 28.3 / 60 × 100 ≈ 47 damage
        // leaves about 53.
        Assert.InRange(health.health, 50f, 56f);
        Assert.Equal(new[] { "hardLand" }, Played());
        float left = health.health;
        // A normal jump lands at about 6.3 m/s and takes no health.
        Press(b => p.tryJump = b);
        EngineHost.Step(20, Dt);
        Assert.Equal(left, health.health);

        // 100 m: over 60 m/s, the whole bar (maxFallDamage).
        p.transform.position = new Vector3(0f, 100f, 0f);
        // The landing speed is sqrt(2 · 20 · 100) ≈ 63 m/s; the fall-death message is read from
        // child 0 as the newest.
        EngineHost.Step(200, Dt);
        Assert.Equal(0f, health.health);
        Assert.Equal("I believe I can fly... I ... ouch..", Message(stack, 0));
    }

    [Fact]
    public void Job19_HudHealthAmmoBloodFlashDeathOverlayRespawn()
    {
        Stack();
        PlayerHealth health = null;
        Text healthText = null, ammoText = null;
        Image blood = null;
        HitscanWeapon gun = null, other = null;
        Player((go, m) =>
        {
            health = Health(go, m);
            GameObject hud = Make("HUD");
            hud.transform.SetParent(go.transform);
            healthText = Part<Text>(hud, "HealthText");
            ammoText = Part<Text>(hud, "AmmoText");
            blood = Part<Image>(hud, "Blood");
            blood.gameObject.SetActive(false);
            Set(hud.AddComponent<PlayerStatsUI>(), "healthText", healthText);
            Set(hud.AddComponent<AmmoInfo>(), "ammoText", ammoText);
            Set(hud.AddComponent<BloodScreen>(), "bloodImage", blood);
            gun = Part<HitscanWeapon>(go, "Gun");
            Set(gun, "weaponAnimator", gun.gameObject.AddComponent<Animator>());
            other = Part<HitscanWeapon>(go, "Other");
            Set(other, "weaponAnimator", other.gameObject.AddComponent<Animator>());
        });
        PlayerEvents events = health.GetComponent<PlayerEvents>();
        EngineHost.Step(Dt);
        events.TriggerOnWeaponEquip(gun);
        // The equipped gun shows magazine and reserve as "12 / 0". Ammo added to it updates the
        // text, while ammo added to the other weapon does not.
        Assert.Equal("12 / 0", ammoText.text);
        int added;
        gun.AddAmmo(30, out added);
        Assert.Equal("12 / 30", ammoText.text);
        other.AddAmmo(5, out added);
        Assert.Equal("12 / 30", ammoText.text);

        health.ReceiveDamage(10f);
        Assert.Equal("90", healthText.text);
        // A 10-point hit updates the health text but shows no blood. A 25-point hit shows the
        // overlay on the next frame at partial alpha, and 100 frames later it is hidden again.
        Assert.False(blood.gameObject.activeSelf);
        health.ReceiveDamage(25f);
        Assert.Equal("65", healthText.text);
        EngineHost.Step(Dt);
        Assert.True(blood.gameObject.activeSelf);
        Assert.InRange(blood.color.a, 0.05f, 0.3f);
        EngineHost.Step(100, Dt);
        Assert.False(blood.gameObject.activeSelf);

        // Death while a flash is fading: the overlay stays.
        health.ReceiveDamage(100f);
        EngineHost.Step(60, Dt);
        // After death the overlay holds at alpha 0.7 and the ammo text is empty; respawn resets
        // the health text and hides the overlay.
        Assert.True(blood.gameObject.activeSelf);
        Assert.Equal(0.7f, blood.color.a, 3);
        Assert.Equal("", ammoText.text);
        events.TriggerOnRespawn();
        Assert.Equal("100", healthText.text);
        Assert.False(blood.gameObject.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Job19_MessagesNewestFirstThenFadeAndGo()
    {
        MessageStack stack = Stack();
        MessageStack second = Stack();
        stack.DisplayMessage("one");
        stack.DisplayMessage("two");
        EngineHost.Step(70, Dt);
        // Only the first MessageStack is kept: the second one compares equal to null once 70
        // frames have run.
        Assert.True(second == null);
        // Newest first; at 1.4 s a message is still fully opaque, at 2.4 s it is fading, and by
        // 8.4 s every message is gone.
        Assert.Equal("two", Message(stack, 0));
        Assert.Equal("one", Message(stack, 1));
        Text t = stack.transform.GetChild(0).GetComponent<Text>();
        Assert.Equal(1f, t.color.a);
        EngineHost.Step(50, Dt);
        Assert.InRange(t.color.a, 0.05f, 0.95f);
        EngineHost.Step(300, Dt);
        Assert.Equal(0, stack.transform.childCount);
    }
}

/*
 * Checks the effect helper scripts by building objects in a scene, stepping the host's clock in
 * fixed-size frames and asserting on particle-system counters, enabled flags and whether objects
 * still exist. The timings below are sums of those steps, and every test that checks
 * EngineHost.Exceptions also expects no script to have thrown.
 */
using UnityEngine;
using Xunit;

public class EffectsTests : SceneTest
{
    /// <summary>
    /// Passes when the two points lie less than 0.001 apart as a distance, and prints both vectors
    /// on failure.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + " got " + actual);
    }

    [Fact]
    public void Job1_LoopedEffectStopsAfterDurationAndStopsTranslate()
    {
        GameObject go = Make("fx", typeof(ParticleSystem), typeof(CFX3_AutoStopLoopedEffect), typeof(CFX3_Demo_Translate));
        ParticleSystem ps = go.GetComponent<ParticleSystem>();
        // 24 frames of 0.1 s (2.4 s) leave the effect playing and the mover enabled, while 2 more
        // (2.6 s) show both stopped, so the automatic stop lands between those times.
        EngineHost.Step(24, 0.1f);
        Assert.True(ps.isPlaying);
        Assert.True(go.GetComponent<CFX3_Demo_Translate>().enabled);
        EngineHost.Step(2, 0.1f);
        Assert.False(ps.isPlaying);
        Assert.False(go.GetComponent<CFX3_Demo_Translate>().enabled);
        // Three further seconds keep stopCount at 1: the stop is made once, not on every frame
        // after the duration.
        EngineHost.Step(30, 0.1f);
        Assert.Equal(1, ps.stopCount);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Theory]
    [InlineData(0f)]
    [InlineData(-1f)]
    public void Job1_NonPositiveDurationNeverStops_ReenableRestarts(float duration)
    {
        GameObject go = Make("fx");
        // The object is inactive while the components are added and the duration is set, so
        // activating it starts the effect with the duration under test.
        go.SetActive(false);
        ParticleSystem ps = go.AddComponent<ParticleSystem>();
        CFX3_AutoStopLoopedEffect fx = go.AddComponent<CFX3_AutoStopLoopedEffect>();
        fx.effectDuration = duration;
        go.SetActive(true);
        EngineHost.Step(50, 0.1f);
        // With a zero or negative duration, five seconds pass without any stop.
        Assert.Equal(0, ps.stopCount);
        fx.effectDuration = 1f;
        go.SetActive(false);
        go.SetActive(true);
        // With the duration now 1 s and the object toggled off and on, 0.9 s gives no stop and 1.1
        // s gives one, so reactivation restarts the countdown from zero.
        EngineHost.Step(9, 0.1f);
        Assert.Equal(0, ps.stopCount);
        EngineHost.Step(2, 0.1f);
        Assert.Equal(1, ps.stopCount);
    }

    [Fact]
    public void Job2_TranslateRandomizesOnlyMaskedAngleAndMovesAlongAxis()
    {
        CFX3_Demo_Translate t = Make("fx", typeof(CFX3_Demo_Translate)).GetComponent<CFX3_Demo_Translate>();
        t.speed = 2f;
        t.axis = Vector3.right;
        // At speed 2 for ten frames of 0.1 s the object travels 2 units along its own right axis,
        // read back as right * 2 from the origin.
        EngineHost.Step(10, 0.1f);
        // The default rotation mask (forward) turns only about Z, so forward stays forward.
        Near(Vector3.forward, t.transform.forward);
        Near(t.transform.right * 2f, t.transform.position);
    }

    [Fact]
    public void Job3_ShurikenDestroyedAtFirstPollAfterDeath()
    {
        GameObject go = Make("fx", typeof(ParticleSystem), typeof(CFX_AutoDestructShuriken));
        // 0.75 s of playing keeps the object; after Stop it survives one frame and is gone after
        // the next.
        EngineHost.Step(6, 0.125f);
        Assert.True(go != null);
        go.GetComponent<ParticleSystem>().Stop();
        EngineHost.Step(0.125f);
        Assert.True(go != null);
        EngineHost.Step(0.125f);
        Assert.True(go == null);
    }

    [Fact]
    public void Job3_ChildSystemKeepsItAlive_OnlyDeactivateHides()
    {
        GameObject go = Make("fx", typeof(ParticleSystem));
        GameObject child = Make("child", typeof(ParticleSystem));
        child.transform.SetParent(go.transform);
        go.AddComponent<CFX_AutoDestructShuriken>().OnlyDeactivate = true;
        // Stop(false) halts only the root system, so the still-playing child keeps the object
        // shown.
        go.GetComponent<ParticleSystem>().Stop(false);
        EngineHost.Step(10, 0.1f);
        Assert.True(go.activeSelf);
        child.GetComponent<ParticleSystem>().Stop();
        // Once the child stops too, OnlyDeactivate makes the object hidden rather than destroyed.
        EngineHost.Step(6, 0.1f);
        Assert.True(go != null);
        Assert.False(go.activeSelf);
    }

    [Fact]
    public void Job4_DestroyedOnceLastChildGoes()
    {
        GameObject go = Make("fx");
        GameObject a = Make("a"), b = Make("b");
        a.transform.SetParent(go.transform);
        b.transform.SetParent(go.transform);
        go.AddComponent<CFX_AutodestructWhenNoChildren>();
        Object.Destroy(a);
        // With one of two children destroyed the parent stays through three frames; when the last
        // child goes it is destroyed within two.
        EngineHost.Step(3, 0.1f);
        Assert.True(go != null);
        Object.Destroy(b);
        EngineHost.Step(2, 0.1f);
        Assert.True(go == null);
    }

    [Fact]
    public void Job5_CameraTurnsAroundCenterWhileRotating()
    {
        Transform center = Make("center").transform;
        center.position = new Vector3(5f, 0f, 0f);
        CFX_Demo_RotateCamera cam = Make("cam", typeof(CFX_Demo_RotateCamera)).GetComponent<CFX_Demo_RotateCamera>();
        cam.rotationCenter = center;
        // The camera starts 10 units from the centre along +x and 2 up; after 3 s it is 10 units
        // along -z, a 90 degree turn about the vertical axis through the centre that keeps its
        // height.
        cam.transform.position = new Vector3(15f, 2f, 0f);
        EngineHost.Step(30, 0.1f);
        Near(new Vector3(5f, 2f, -10f), cam.transform.position);
        // Clearing the static rotating flag freezes the camera where it is.
        CFX_Demo_RotateCamera.rotating = false;
        EngineHost.Step(10, 0.1f);
        Near(new Vector3(5f, 2f, -10f), cam.transform.position);
    }

    [Fact]
    public void Job6_EmissionOffForOneFrameThenChildrenPlay()
    {
        GameObject go = Make("fx", typeof(ParticleSystem));
        GameObject child = Make("child", typeof(ParticleSystem));
        child.transform.SetParent(go.transform);
        ParticleSystem ps = go.GetComponent<ParticleSystem>(), cps = child.GetComponent<ParticleSystem>();
        ps.Stop();
        // Adding the fix turns emission off on the root and its child at once, before any frame
        // runs; one frame later both emit and play, with Play counted once on the root.
        go.AddComponent<CFX_ShurikenThreadFix>();
        Assert.False(ps.enableEmission || cps.enableEmission);
        EngineHost.Step(0.1f);
        Assert.True(ps.enableEmission && cps.enableEmission);
        Assert.True(ps.isPlaying && cps.isPlaying);
        Assert.Equal(1, ps.playCount);
    }
}

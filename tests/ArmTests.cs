using System.Linq;

using UnityEngine;

using Xunit;

public class ArmTests : StandInTest
{
    private const float Step = 0.02f;
    private readonly Mech m;
    private readonly MechArm left, right;

    public ArmTests()
    {
        SetStatic(typeof(IBindCluster), "<CurrentBound>k__BackingField", null);
        m = Mech.Build();
        left = m.LeftArm;
        right = m.RightArm;
        Engine.Frame();
        m.Arms.BindAll();
    }

    private static float Curl(float charged, int finger)
    {
        return Mathf.Clamp01(charged + Mathf.Sin(charged * Mathf.PI) * (0.2f + 0.1f * finger));
    }

    private void Punch()
    {
        right.Stick.Perform(new Vector2(0f, 1f));
        for (int i = 0; i < 30 && right.Distance < 1f; i++)
        {
            Engine.Frame();
        }
    }

    [Fact]
    public void ArmsStationWindsPunchesAndRetracts()
    {
        Assert.Same(m.Arms, IBindCluster.CurrentBound);
        Assert.False(m.MainCamera.activeSelf);
        Assert.True(m.ArmsCamera.activeSelf);

        right.Stick.Perform(new Vector2(0.6f, -0.8f));
        left.Stick.Perform(new Vector2(0f, -0.25f));
        Engine.Run(1f);
        Assert.Equal(0.594f, right.Axis.x, 3);
        Assert.Equal(-0.99f, right.Axis.y, 3);
        Assert.Equal(-0.2475f, left.Axis.y, 4);
        Mech.Near(Quaternion.Euler(Mech.WoundUpper * 0.99f, 0, 0), right.Upper.localRotation);
        Mech.Near(Quaternion.Euler(Mech.WoundLower * 0.99f, 0, 0), right.Lower.localRotation);
        Mech.Near(Quaternion.Euler(0, 180f + Mech.MaxAngle * 0.594f, 0), right.Arm.transform.localRotation);
        Mech.Near(Quaternion.identity, left.Arm.transform.localRotation);
        foreach ((MechArm arm, float charged) in new[] { (right, 1.98f), (left, 0.495f) })
        {
            for (int i = 0; i < 4; i++)
            {
                Mech.Near(Quaternion.Euler(0, 0, 30f * Curl(charged, i)), arm.FingerBases[i].localRotation);
                Mech.Near(Quaternion.Euler(0, 0, 90f * Curl(charged, i)), arm.FingerTips[i].localRotation);
            }
            Mech.Near(Quaternion.Euler(90f * Curl(charged, 4), 0, 0), arm.Thumb.localRotation);
        }

        // Pushed forward the wound arm punches, easing out to 1, where the punch ends and the arm wobbles.
        right.Stick.Perform(new Vector2(0f, 1f));
        Engine.Frame();
        Assert.True(right.Arm.IsPunching);
        float first = right.Distance;
        Punch();
        Assert.True(first > 0f && first < 0.2f);
        Assert.Equal(1f, right.Distance);
        Assert.False(right.Arm.IsPunching);
        Mech.Near(Quaternion.Euler(-2f * Mech.WoundUpper, 0, 0), right.Upper.localRotation);
        Mech.Near(Quaternion.identity, right.Lower.localRotation);
        Engine.Run(0.1f);
        Assert.Equal(1f, right.Distance);
        Assert.True(Quaternion.Angle(Quaternion.identity, right.Shoulder.localRotation) > 1f);
        Assert.Equal(Quaternion.identity, left.Shoulder.localRotation);

        // Let go: it retracts, draining the charge, and rests once pushed gently up.
        right.Stick.Cancel();
        Engine.Run(1.1f);
        Assert.Equal(0f, right.Distance);
        Assert.InRange(right.Axis.y, -0.12f, -0.05f);
        right.Stick.Perform(new Vector2(0f, 0.3f));
        Engine.Run(0.5f);
        Assert.False(right.Arm.IsPunching);
        Assert.True(right.Axis.y > 0f);
        Mech.Near(Quaternion.Euler(Mech.LimpUpper * right.Axis.y, 0, 0), right.Upper.localRotation);
        Mech.Near(Quaternion.identity, right.Lower.localRotation);
    }

    [Fact]
    public void ArmSoundsFollowTheWindupThePunchTheLockAndTheRelease()
    {
        right.Stick.Perform(new Vector2(0f, -1f));
        Engine.Run(1f);
        Assert.Single(AudioSource.OneShots, m.Charged);
        Assert.True(right.WindupParticles.isPlaying);
        Assert.Equal(1f, right.Windup.volume);
        Assert.Equal(1f - right.Axis.y, right.Windup.pitch, 4);

        right.Stick.Perform(new Vector2(0f, 1f));
        Engine.Frame();
        Assert.Same(m.Motor, right.Punch.clip);
        Assert.True(right.Punch.isPlaying);
        Assert.Single(AudioSource.OneShots, m.Wind);
        Punch();
        Assert.Same(m.Lock, right.Punch.clip);
        Assert.True(right.Punch.isPlaying);
        Assert.Single(AudioSource.OneShots, m.Resonate);
        Assert.Equal(-right.Axis.y / 0.5f - 1f, right.Windup.volume, 4);

        right.Stick.Cancel();
        Engine.Run(0.5f);
        Assert.Single(AudioSource.OneShots, m.Release);
        Assert.Single(AudioSource.OneShots, m.Charged);
        Engine.Run(2f);
        Assert.False(right.Windup.enabled);
    }

    [Theory]
    [InlineData(0f, -1f, -1f)]
    [InlineData(1f, 0f, -1f)]
    [InlineData(0.866f, 0.5f, 0f)]
    [InlineData(0f, -0.5f, -0.5f)]
    [InlineData(0.5f, 0.5f, 0.2929f)]
    public void PullingTheStickWindsTheAxisTowardMagnitudeTimesTheCurveOfItsAngleFromUp(float x, float y, float curve)
    {
        right.Stick.Perform(new Vector2(x, y));
        Engine.Frame();
        float k = 1f - Mathf.Pow(0.01f, Step);
        Assert.Equal(x * k, right.Axis.x, 3);
        Assert.Equal(curve * k / (curve > 0f ? Mathf.Pow(2f, Step) : 1f), right.Axis.y, 3);
    }

    [Theory]
    [InlineData(0f, 1f, -0.6f, true)]
    [InlineData(0f, 1f, -0.4f, false)]
    [InlineData(0f, 0f, -0.6f, false)]
    [InlineData(0.5f, 1f, -0.6f, false)]
    public void APunchStartsOnlyFullyRetractedPushedForwardAndWoundPastTheMinimum(float distance, float stick, float axis, bool starts)
    {
        right.Distance = distance;
        right.Axis = new Vector2(0f, axis);
        right.Stick.Perform(new Vector2(0f, stick));
        Engine.Frame();
        Assert.Equal(starts, right.Arm.IsPunching);
    }

    [Theory]
    [InlineData(0.5f, 1f)]
    [InlineData(0.5f, 0.5f)]
    [InlineData(0.97f, 1f)]
    public void APunchEasesOutWithTheStickUntilItReachesOneAndEnds(float distance, float stick)
    {
        right.Distance = distance;
        Engine.Get<Unity.Netcode.NetworkVariable<bool>>(right.Arm, "_isPunching").Value = true;
        right.Stick.Perform(new Vector2(0f, stick));
        Engine.Frame();
        float eased = Mathf.Lerp(distance, 1.5f, 1f - Mathf.Pow(0.01f * stick, Step));
        Assert.Equal(Mathf.Min(eased, 1f), right.Distance, 4);
        Assert.Equal(eased < 1f, right.Arm.IsPunching);
    }

    [Theory]
    [InlineData(0f, 0.5f)]
    [InlineData(-1f, 0.5f)]
    [InlineData(0.6f, 0.2f)]
    [InlineData(1f, 0f)]
    public void RetractingDrainsDistanceAndChargeLessTheFurtherTheStickIsForward(float stick, float cap)
    {
        right.Distance = 1f;
        right.Axis = new Vector2(0f, -0.8f);
        right.Stick.Perform(new Vector2(0f, stick));
        Engine.Frame();
        Assert.Equal(1f - cap * Step / 0.5f, right.Distance, 4);
        Assert.Equal(-0.8f * Mathf.Pow(0.01f, Step * cap), right.Axis.y, 4);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ActiveRepairTasksFilterTheArmAxis(bool active)
    {
        if (active)
        {
            m.Pressure.ActivateTaskRPC();
        }
        right.Stick.Perform(new Vector2(0f, -1f));
        Engine.Frame();
        Assert.Equal(active ? 0f : Mathf.Pow(0.01f, Step) - 1f, right.Axis.y, 4);
    }
}

using UnityEngine;

using Xunit;

public class LegTests : StandInTest
{
    private readonly Mech m;

    public LegTests()
    {
        SetStatic(typeof(IBindCluster), "<CurrentBound>k__BackingField", null);
        m = Mech.Build();
        Engine.Frame();
    }

    [Fact]
    public void LegsStationBindsStepsWalksAndReturns()
    {
        m.Legs.BindAll();
        Assert.Same(m.Legs, IBindCluster.CurrentBound);
        Assert.False(m.MainCamera.activeSelf);
        Assert.True(m.LegsCamera.activeSelf);

        m.Left.Step.Perform(0.5f);
        Engine.Run(1f);
        Assert.InRange(m.Left.Angle, -28.5f, -26.5f);
        Assert.Equal(0f, m.Right.Angle);

        // The right leg pushes back, moving the mech forward, until the left lands and mirrors it.
        m.Right.Step.Perform(-0.5f);
        Engine.Run(0.5f);
        Vector3 body = m.Legs.transform.position;
        Assert.True(m.Right.Angle > Mech.Threshold);
        Assert.Equal(-m.Right.Angle * Mech.Ratio, m.Left.Angle, 3);
        Assert.True(body.z > 0.2f);
        Assert.Equal(Mech.LegLength * (Mathf.Cos(m.Right.Angle * Mathf.Deg2Rad) - 1), body.y, 4);

        m.Left.Step.Cancel();
        m.Right.Step.Cancel();
        Engine.Run(1f);
        Assert.InRange(m.Left.Angle, -1f, 1f);
        Assert.InRange(m.Right.Angle, -1f, 1f);
        Assert.Equal(body.z, m.Legs.transform.position.z, 4);
    }

    [Fact]
    public void LegFeedbackFollowsTheSwingTheKneeAndTheKick()
    {
        MechLeg leg = m.Left;
        ParticleSystem kickParticles = leg.Kick.GetComponent<ParticleSystem>();
        m.Legs.BindAll();
        leg.Step.Perform(1f);
        Engine.Run(0.2f);
        Assert.True(leg.Motor.enabled);
        Assert.InRange(leg.Motor.volume, 0.9f, 1f);
        Assert.InRange(leg.Motor.pitch, 1.9f, 2f);

        // A hard stop at -55 restarts the thigh's damped wobble.
        Engine.Run(0.1f);
        Assert.Equal(-55f, leg.Angle);
        float t = Engine.Get<float>(leg.Oscillator, "_oscillationTime");
        Assert.InRange(t, 0.01f, 0.1f);
        Mech.Near(Quaternion.Euler(-55f + Mech.Magnitude * Mathf.Sin(t * 20f) / (t * 10f + 1f), 0, 0), leg.Thigh.localRotation);

        // Still: the motor goes quiet and off, the calf stands upright and the foot level.
        Engine.Run(1.5f);
        Assert.False(leg.Motor.enabled);
        Assert.InRange(leg.Motor.pitch, 0.5f, 0.52f);
        Mech.Near(Quaternion.Euler(55f, 0, 0), leg.Calf.localRotation, 1f);
        Mech.Near(Quaternion.identity, leg.Thigh.localRotation * leg.Calf.localRotation * leg.Foot.localRotation, 1f);

        // A bent knee swung back charges the kick; the shine follows the pull-back.
        leg.Step.Cancel();
        Engine.Run(1f);
        leg.Knee.Perform();
        leg.Step.Perform(-0.5f);
        Engine.Run(1f);
        Mech.Near(Quaternion.Euler(120f, 0, 0), leg.Calf.localRotation, 2f);
        Assert.False(leg.Shine.isPlaying);
        leg.Knee.Cancel();
        Engine.Frame();
        float pullback = leg.Angle / 45f;
        Assert.True(leg.ChargeParticles.isPlaying && leg.ChargeSound.isPlaying && leg.Shine.isPlaying && leg.ShineSound.isPlaying);
        Assert.Equal(pullback, leg.ShineSound.volume, 4);
        Assert.Equal(1f + pullback, leg.ShineSound.pitch, 4);
        Assert.Equal(2f * pullback, leg.Shine.main.startSizeY.constantMax, 4);

        // Swung forward it straightens, uncharges and kicks, breaking as it goes, until the stop.
        leg.Step.Perform(1f);
        for (int i = 0; i < 20 && !leg.Physics.IsKicking; i++)
        {
            Engine.Frame();
        }
        Assert.True(leg.Physics.IsKicking);
        Assert.True(kickParticles.isPlaying);
        m.AddTask("leg problem");
        TreeObstacle tree = ObstacleTests.Obstacle<TreeObstacle>("Tree", leg.Foot.position, o => Engine.Set(o, "_possibleLegProblems", ObstacleTests.Problems(("leg problem", 1f))));
        Engine.Frame();
        Assert.True(tree == null);
        Assert.Equal("leg problem", m.ActiveTask);
        Assert.False(leg.Shine.isPlaying || leg.ShineSound.isPlaying);
        Assert.Equal(0f, leg.ShineSound.volume);
        Assert.Equal(1f, leg.ShineSound.pitch);
        Engine.Run(0.3f);
        Assert.False(leg.Physics.IsKicking || kickParticles.isPlaying);
    }

    [Theory]
    [InlineData(0f, false, false)]
    [InlineData(-20f, false, true)]
    [InlineData(0f, true, true)]
    public void ALegPassesBackThroughTheThresholdOnlyWithTheOtherForwardOrItsKneeBent(float other, bool bent, bool passes)
    {
        m.Left.Pose(9f, 100f, bent);
        m.Right.Pose(other);
        Engine.Frame();
        Assert.Equal(passes ? 11.6f : Mech.Threshold, m.Left.Angle, 3);
        Assert.Equal(!passes, m.Left.Wobbling);
    }

    [Theory]
    [InlineData(0f, false, false)]
    [InlineData(-20f, false, true)]
    [InlineData(20f, true, true)]
    public void ALegForwardPastTheThresholdIsHeldThereWhenTheOtherIsFurtherForwardOrBent(float other, bool otherBent, bool held)
    {
        m.Left.Pose(-9f, -100f);
        m.Right.Pose(other, 0f, otherBent);
        Engine.Frame();
        Assert.Equal(held ? -Mech.Threshold : -11.6f, m.Left.Angle, 3);
    }

    [Theory]
    [InlineData(14f, true)]
    [InlineData(12f, false)]
    [InlineData(0f, false)]
    public void AForwardLegLandsWithinTheRatioOfTheOtherAndThenMirrorsIt(float other, bool lands)
    {
        m.Left.Pose(-26f);
        m.Right.Pose(other);
        Engine.Frame();
        Assert.Equal(lands ? -other * Mech.Ratio : -26f, m.Left.Angle, 3);

        m.Right.Pose(other, -100f);
        Engine.Frame();
        Assert.Equal(lands ? -m.Right.Angle * Mech.Ratio : -26f, m.Left.Angle, 3);
    }

    [Theory]
    [InlineData(false, 100f, 16.6f)]
    [InlineData(false, -100f, 14f)]
    [InlineData(true, 100f, 14f)]
    [InlineData(true, -100f, 11.4f)]
    public void APlantedLegOnlyPushesBackWhileTheOtherIsUpAndOnlyReturnsWhileItIsDown(bool otherLanded, float velocity, float expected)
    {
        m.Left.Pose(-30f);
        Engine.Set(m.Left.Physics, "_isLanded", otherLanded);
        m.Right.Pose(14f, velocity);
        Engine.Frame();
        Assert.Equal(expected, m.Right.Angle, 3);
    }

    [Theory]
    [InlineData(true, false, 14.6f)]
    [InlineData(false, false, 14.6f)]
    [InlineData(true, true, 10f)]
    [InlineData(false, true, 10f)]
    public void AStraightLegSwingingBackMovesTheMechAndTheBodyDropsByTheLeadingLeg(bool backIsLeft, bool bent, float leading)
    {
        MechLeg back = backIsLeft ? m.Left : m.Right, front = backIsLeft ? m.Right : m.Left;
        front.Pose(-30f);
        back.Pose(12f, 100f, bent);
        Engine.Frame();
        Vector3 body = m.Legs.transform.position;
        Assert.Equal(bent ? 0f : Mech.LegLength * (Mathf.Sin(14.6f * Mathf.Deg2Rad) - Mathf.Sin(12f * Mathf.Deg2Rad)), body.z, 4);
        Assert.Equal(Mech.LegLength * (Mathf.Cos(leading * Mathf.Deg2Rad) - 1), body.y, 4);
    }

    [Theory]
    [InlineData(0f, false, 0f, false, true)]
    [InlineData(-20f, true, 0f, false, false)]
    [InlineData(12f, false, 0f, false, false)]
    [InlineData(0f, false, 0f, true, false)]
    [InlineData(0f, false, -20f, false, false)]
    public void TheKneeBendsOnlyOffTheGroundWithTheOtherLegStraightAndNotForward(float angle, bool landed, float other, bool otherBent, bool bends)
    {
        m.Legs.BindAll();
        m.Left.Pose(angle);
        Engine.Set(m.Left.Physics, "_isLanded", landed);
        m.Right.Pose(other, 0f, otherBent);
        m.Left.Knee.Perform();
        Engine.Frame();
        Assert.Equal(bends, m.Left.Physics.KneeBent);

        m.Left.Knee.Cancel();
        Engine.Frame();
        Assert.False(m.Left.Physics.KneeBent);
    }

    [Theory]
    [InlineData(0.5f, true)]
    [InlineData(0.01f, false)]
    public void AStoredKickFiresWhenTheStraightLegSwingsForwardPastTheThreshold(float stored, bool kicks)
    {
        m.Left.Pose(20f, 0f, true);
        Engine.Frame();
        Assert.Equal(20f * 0.02f, Engine.Get<float>(m.Left.Physics, "_kickTime"), 4);

        m.Left.Pose(-9f, -100f);
        Engine.Set(m.Left.Physics, "_kickTime", stored);
        Engine.Frame();
        Assert.Equal(kicks, m.Left.Physics.IsKicking);
    }

    [Theory]
    [InlineData(-54f, -200f, 0f, -55f)]
    [InlineData(44f, 200f, -30f, 45f)]
    public void AnglesStopHardAtTheirLimitsAndAKickEndsThere(float angle, float velocity, float other, float limit)
    {
        m.Right.Pose(other);
        m.Left.Pose(angle, velocity);
        Engine.Set(m.Left.Physics, "_kickTime", 1f);
        Engine.Frame();
        Assert.Equal(limit, m.Left.Angle);
        Assert.Equal(0f, m.Left.Velocity);
        Assert.True(m.Left.Wobbling);
        Assert.False(m.Left.Physics.IsKicking);
    }

    [Theory]
    [InlineData(false, -2.6f)]
    [InlineData(true, -0.6f)]
    public void ActiveRepairTasksFilterTheLegAngle(bool active, float expected)
    {
        if (active)
        {
            m.Pressure.ActivateTaskRPC();
        }
        m.Left.Pose(0f, -100f);
        Engine.Frame();
        Assert.Equal(expected, m.Left.Angle, 3);
    }
}

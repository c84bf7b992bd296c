using UnityEngine;

using Xunit;

using static UnityEngine.Engine;
using static Xunit.Assert;

public class LegTests : MechTest
{
    [Fact]
    public void LegsStationBindsStepsWalksAndReturns()
    {
        Same(Legs.GetComponentInChildren<Camera>(), Camera.main);
        Left.Step.Perform(0.5f);
        Run(1);
        InRange(Left.Angle, -28.5f, -26.5f);
        Right.Step.Perform(-0.5f);
        Run(0.5f);
        Vector3 body = Legs.transform.position;
        True(body.z > 0.2f);
        Equal(2 * (Mathf.Cos(Right.Angle * Mathf.Deg2Rad) - 1), body.y, 4);
        Left.Step.Cancel();
        Right.Step.Cancel();
        Run(1);
        True(Mathf.Abs(Left.Angle) < 1f && Mathf.Abs(Right.Angle) < 1f && Legs.transform.position.z == body.z);
    }

    [Fact]
    public void LegFeedbackFollowsTheSwingTheKneeAndTheKick()
    {
        Left.Step.Perform(1f);
        Run(0.2f);
        True(Left.Motor.enabled && Left.Motor.volume > 0.9f && Left.Motor.pitch > 1.9f);
        Run(0.1f);
        InRange(Quaternion.Angle(Quaternion.Euler(-55, 0, 0), Left.Thigh.localRotation), 1f, 5f);
        Run(1.5f);
        False(Left.Motor.enabled);
        Left.Knee.Perform();
        Left.Step.Perform(-0.5f);
        Run(1);
        Near(Quaternion.Euler(120, 0, 0), Left.Calf);
        Left.Knee.Cancel();
        Frame();
        True(Left.Shine.isPlaying && Left.Shine.GetComponent<ParticleSystem>().isPlaying);
        Equal(1 + Left.Angle / 45, Left.Shine.pitch, 4);
        Equal(Left.Angle / 45, Left.Shine.GetComponent<ParticleSystem>().main.startSizeY.constantMax, 4);
        Left.Step.Perform(1f);
        Run(0.2f);
        RockObstacle rock = Obstacle<RockObstacle>(Left.Foot.position);
        Frame();
        True(rock == null && rock.TaskAvoided && Left.Foot.GetComponent<ParticleSystem>().isPlaying && !Left.Shine.isPlaying);
        Near(Quaternion.Euler(-Left.Angle, 0, 0), Left.Foot);
    }

    [Theory]
    [InlineData(9, 100, 0, "", 10)]
    [InlineData(9, 100, -20, "", 11.6f)]
    [InlineData(9, 100, 0, "bent", 11.6f)]
    [InlineData(-9, -100, 0, "", -11.6f)]
    [InlineData(-9, -100, -20, "", -10)]
    [InlineData(-9, -100, 20, "other bent", -10)]
    [InlineData(-26, 0, 14, "", -28)]
    [InlineData(-26, 0, 12, "", -26)]
    [InlineData(14, 100, -30, "", 16.6f)]
    [InlineData(14, -100, -30, "", 14)]
    [InlineData(14, 100, -30, "other landed", 14)]
    [InlineData(14, -100, -30, "other landed", 11.4f)]
    [InlineData(-9, -100, 0, "kick stored", -11.6f)]
    [InlineData(-54, -200, 0, "kick stored", -55)]
    [InlineData(44, 200, -30, "", 45)]
    public void ALegPassesItsThresholdsLandsKicksAndStopsAsTheOtherLegAndTheKneesAllow(float angle, float velocity, float other, string state, float expected)
    {
        Left.Pose(angle, velocity, state == "bent");
        Right.Pose(other, 0, state == "other bent");
        Set(Right.Physics, "_isLanded", state == "other landed");
        Set(Left.Physics, "_kickTime", state == "kick stored" ? 0.5f : 0f);
        Frame();
        Equal(expected, Left.Angle, 3);
        Equal(state == "kick stored" && expected > -55f, Left.Physics.IsKicking);
    }

    [Theory]
    [InlineData(0, 0, "", true)]
    [InlineData(-20, 0, "landed", false)]
    [InlineData(12, 0, "", false)]
    [InlineData(0, 0, "other bent", false)]
    [InlineData(0, -20, "", false)]
    public void TheKneeBendsOnlyOffTheGroundWithTheOtherLegStraightAndNotForward(float angle, float other, string state, bool bends)
    {
        Left.Pose(angle);
        Set(Left.Physics, "_isLanded", state == "landed");
        Right.Pose(other, 0, state == "other bent");
        Left.Knee.Perform();
        Frame();
        Equal(bends, Left.Physics.KneeBent);
    }

    [Fact]
    public void ActiveRepairTasksFilterTheLegAngleAndTheArmAxis()
    {
        Tasks.Problems[0].ActivateTaskRPC();
        Arms.BindAll();
        RightArm.Stick.Perform(new Vector2(0, -1));
        Left.Pose(0, -100);
        Frame();
        Equal(-0.6f, Left.Angle, 3);
        Equal(-0.8f, RightArm.Arm.PunchAxis.y, 3);
    }
}

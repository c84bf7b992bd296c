/*
 * Tests of the mech arm controls: each test feeds stick input to the arms, advances simulated time
 * with Frame or Run, and checks the resulting joint rotations, punch state and sounds. The
 * MechTest base provides the arms, and the constructor binds them before each test. The pose test
 * sets a starting state with Pose and then checks one frame of stick input against a table of
 * expected distance, punching flag and axis.
 */
using UnityEngine;

using Xunit;

using static UnityEngine.Engine;
using static Xunit.Assert;

public class ArmTests : MechTest
{
    private readonly MechArm right;

    /// <summary>
    /// xUnit builds a new instance for every test, so the arms are bound again each time and no
    /// stick input carries over between tests.
    /// </summary>
    public ArmTests()
    {
        right = RightArm;
        Arms.BindAll();
    }

    [Fact]
    public void ArmsStationWindsPunchesAndRetracts()
    {
        Same(Arms.GetComponentInChildren<Camera>(), Camera.main);
        right.Stick.Perform(new Vector2(0.6f, -0.8f));
        LeftArm.Stick.Perform(new Vector2(0, -0.25f));
        Run(1);
        Near(Quaternion.Euler(60, 0, 0), right.Upper);
        // A stick x of 0.6 turns the arm by 30 * 0.6 = 18 degrees past 180, so the expected yaw is
        // 198 degrees.
        Near(Quaternion.Euler(0, 180 + 30 * 0.6f, 0), right.Arm.transform);
        // The left stick's small pull should curl this finger joint to 90 * 0.8 = 72 degrees about
        // z.
        Near(Quaternion.Euler(0, 0, 90 * (0.5f + 0.3f)), LeftArm.Fist.GetChild(1).GetChild(0));
        right.Stick.Perform(new Vector2(0, 1));
        Run(0.5f);
        Near(Quaternion.Euler(-120, 0, 0), right.Upper);
        True(Quaternion.Angle(Quaternion.identity, right.Shoulder.localRotation) > 1f);
        right.Stick.Perform(new Vector2(0, 0.3f));
        Run(2.5f);
        // After the stick is eased to 0.3 and the arm settles, the expected upper-arm pitch is 20
        // * 0.3 / 2^0.02, about 5.96 degrees.
        Near(Quaternion.Euler(20 * 0.3f / Mathf.Pow(2, 0.02f), 0, 0), right.Upper);
    }

    [Fact]
    public void ArmSoundsFollowTheWindupThePunchTheLockAndTheRelease()
    {
        right.Stick.Perform(new Vector2(0, -0.6f));
        Frame();
        True(right.Windup.GetComponent<ParticleSystem>().isPlaying && right.Windup.volume == 1f);
        Equal(1.6f, right.Windup.pitch, 3);
        right.Stick.Perform(new Vector2(0, 1));
        Frame();
        Equal("motor", right.Punch.clip.name);
        Run(0.5f);
        True(right.Punch.isPlaying && right.Punch.clip.name == "lock");
        Equal(0.2f, right.Windup.volume, 3);
        right.Stick.Cancel();
        Run(0.5f);
        // OneShots collects the clips played once, in play order, so this checks the order of the
        // sounds as well as which ones played.
        Equal(new[] { "charged", "wind", "resonate", "release" }, AudioSource.OneShots.ConvertAll(c => c.name));
    }

    /// <summary>
    /// Columns: starting distance, punching and axis as set by Pose; stick x and y; then the
    /// expected distance, punching flag and axis y after one frame. Example: stick (0,1) from a
    /// wound axis of -0.6 starts a punch at distance 0.132.
    /// </summary>
    [Theory]
    [InlineData(0, false, 1, 0, 0, 0, false, -1)]
    [InlineData(0, false, 0.866f, 0.5f, 0, 0, false, 0)]
    [InlineData(0, false, 0.5f, 0.5f, 0, 0, false, 0.289f)]
    [InlineData(0, false, 0, 1, -0.6f, 0.132f, true, -0.6f)]
    [InlineData(0, false, 0, 1, -0.4f, 0, false, 0.986f)]
    [InlineData(0.5f, false, 0, 1, -0.6f, 0.5f, false, -0.6f)]
    [InlineData(0.97f, true, 0, 1, -0.6f, 1, false, -0.6f)]
    [InlineData(1, false, 0, 0, -0.8f, 0.98f, false, -0.764f)]
    [InlineData(1, false, 0, 0.6f, -0.8f, 0.992f, false, -0.785f)]
    public void TheAxisWindsAlongTheCurveAndAPunchStartsWoundEasesOutAndRetracts(float distance, bool punching, float x, float y,
        float axis, float expectedDistance, bool expectedPunching, float expectedAxis)
    {
        right.Pose(distance, axis, punching);
        right.Stick.Perform(new Vector2(x, y));
        Frame();
        Equal(expectedDistance, right.Arm.PunchDistance, 3);
        Equal(expectedPunching, right.Arm.IsPunching);
        Equal(expectedAxis, right.Arm.PunchAxis.y, 3);
    }
}

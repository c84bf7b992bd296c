using System.Linq;

using UnityEngine;

using Xunit;

public class BodyTests : StandInTest
{
    private static readonly string[] Shins = { "_lowerLeftLeg", "_lowerRightLeg" };

    /// <summary>A point's (forward, up) in the pelvis's space, as the legs plan in it.</summary>
    private static Vector2 Planar(PlayerRig rig, Vector3 point)
    {
        Vector3 local = rig.Root.transform.InverseTransformPoint(point);
        return new Vector2(local.z, local.y);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WalkingLegsSettleHoldTheirSpotAndStepOnTheGround(bool soundMaterial)
    {
        World.Floor(0f, g =>
        {
            if (soundMaterial)
            {
                Engine.Set(g.AddComponent<SoundMaterial>(), "MaterialClips", new[] { World.MaterialClip });
            }
        });
        PlayerRig rig = PlayerBuilder.SpawnLocal(new Vector3(0, 1.5f, 0), World.Legs);
        World.Steps(50); // standing: both feet settle on the stand point
        foreach (string shin in Shins)
        {
            Assert.True(Vector2.Distance(new Vector2(0, -0.95f), Planar(rig, World.Foot(World.Leg(rig, shin)))) < 0.01f);
        }

        AudioSource.OneShots.Clear();
        rig.Move.Perform(new Vector2(0, 1));
        Assert.True(World.RunUntil(() => AudioSource.OneShots.Count > 0, 1f));
        Vector3 spot = rig.Root.GetComponentInChildren<StepSound>().transform.position;
        Assert.Equal(0f, spot.y, 3); // on the floor the rays hit
        Assert.Equal(new[] { World.StepClip, soundMaterial ? World.MaterialClip : World.DefaultClip }, AudioSource.OneShots);

        AudioSource.OneShots.Clear();
        Engine.Frame();
        Transform planted = Shins.Select(s => World.Leg(rig, s)).OrderBy(s => Vector3.Distance(World.Foot(s), spot)).First();
        float reach = 0f;
        for (int i = 0; i < 50 && AudioSource.OneShots.Count == 0; i++)
        {
            Assert.True(Vector3.Distance(World.Foot(planted), spot) < 0.01f); // holds its spot
            reach = Planar(rig, spot).magnitude;
            Engine.Frame();
        }
        Assert.Equal(2, AudioSource.OneShots.Count); // the next step, once the spot left the reach of 1.15
        Assert.True(reach < 1.15f && Planar(rig, spot).magnitude >= 1.15f);
    }

    [Fact]
    public void SwingingLegsFoldInTheAirTakeTheGroundPoseAndSizeTheColliders()
    {
        World.Floor();
        PlayerRig rig = PlayerBuilder.SpawnLocal(new Vector3(0, 8, 0), World.Legs);
        CharacterController walk = rig.Root.GetComponent<CharacterController>();
        Transform thigh = World.Leg(rig, "_upperLeftLeg");
        float legs = 1.2f * Mathf.Cos(30 * Mathf.Deg2Rad); // the reach with the bends of 30 and -60

        rig.Switch.Perform(); // in the air: bracing and swinging
        World.Steps(40);
        Assert.True(Quaternion.Angle(Quaternion.Euler(-85, 0, 0), thigh.localRotation) < 20f); // folding
        Assert.True(walk.height < 1f + legs - 0.2f);
        Assert.Equal(1f, walk.center.y + walk.height / 2, 3); // the top stays, the bottom follows the legs

        Assert.True(World.RunUntil(() => !rig.Movement.IsSwinging, 2f)); // lands braced
        rig.Switch.Cancel();
        World.Steps(50);
        Assert.Equal(1f + legs, walk.height, 3);
        Assert.Equal(0.5f - legs / 2, walk.center.y, 3);
        Assert.Equal(0.25f - legs, rig.Root.GetComponent<SphereCollider>().center.y, 3);

        Quaternion grounded = Quaternion.Euler(30, 0, 0);
        float standing = Quaternion.Angle(grounded, thigh.localRotation);
        rig.Switch.Perform(); // on the ground: swinging, the legs turn to the grounded bends
        World.Steps(8);
        Assert.True(Quaternion.Angle(grounded, thigh.localRotation) < standing * 0.8f);
    }

    [Fact]
    public void PelvisTurnsWithinItsLimitOfTheUpperHalfAndRealigns()
    {
        World.Floor();
        PlayerRig rig = PlayerBuilder.SpawnLocal(new Vector3(0, 1.5f, 0), World.Legs);
        PelvisControl pelvis = rig.Root.GetComponent<PelvisControl>();
        World.Steps(20);
        rig.LookDelta.Perform(new Vector2(1000, 0)); // the upper half turns to 100
        Engine.Frame();
        Assert.Equal(45f, rig.Root.transform.eulerAngles.y, 1); // to 60 behind, then one realign step of 5
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 100, 0), rig.UpperHalf.rotation) < 0.1f); // the look is kept
        Assert.True(pelvis.Realigning);

        World.Steps(20);
        Assert.False(pelvis.Realigning);
        Assert.Equal(100f, rig.Root.transform.eulerAngles.y, 1);
        Assert.True(Quaternion.Angle(Quaternion.identity, rig.UpperHalf.localRotation) < 0.1f);
    }

    [Fact]
    public void StretchyArmLaysItsSegmentsOnTheCurveAndWidensWhenTheEndsAreClose()
    {
        Transform hand = new GameObject("Hand").transform;
        hand.SetPositionAndRotation(new Vector3(4, 0, 4), Quaternion.Euler(0, 90, 0));
        Transform[] segments = Enumerable.Range(0, 3).Select(i => new GameObject("Segment " + i).transform).ToArray();
        Engine.Build("Hook", g => World.Set(g.AddComponent<StretchyArm>(),
            ("_armEnd", hand), ("_armSegments", segments), ("_curviness", 1f), ("_maxLength", 3f), ("_maxWidth", 2f)));

        foreach (Vector3 end in new[] { new Vector3(4, 0, 4), new Vector3(1, 0, 1) })
        {
            hand.position = end;
            Engine.Frame();
            Vector3 previous = Vector3.zero;
            foreach (Transform segment in segments) // in order along the curve from the hook, facing +z, to the hand, facing +x
            {
                Vector3 p = segment.position;
                Assert.True(p.x > previous.x && p.z > previous.z && p.x < end.x && p.z < end.z && Mathf.Abs(p.y) < 1e-4f, p.ToString());
                previous = p;
            }
            Assert.True(Vector3.Angle(segments[1].position - segments[0].position, segments[0].forward) < 0.1f);
            Assert.Equal(end.x > 3f, segments[1].localScale == Vector3.one); // 5.66 apart, past 3: not widened
        }
        Assert.Equal(Vector3.one, segments[0].localScale);
        Assert.True(segments[1].localScale.x > 1.4f && segments[1].localScale.z == 1f); // 1.41 apart of 3: wider
    }
}

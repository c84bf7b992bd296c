using System.Linq;

using UnityEngine;

using Xunit;

using static World;
using static Xunit.Assert;

public class BodyTests : StandInTest
{
    /// <summary>
    /// Both shins are checked together wherever the stand pose or a planted foot is asserted.
    /// </summary>
    private static readonly string[] Shins = { "_lowerLeftLeg", "_lowerRightLeg" };

    // (forward, up) in the pelvis's space, where the legs plan
    private static Vector2 Planar(PlayerRig rig, Vector3 point)
    {
        // Working in the root's local space keeps the checks independent of where the rig stands
        // and how far it has turned; sideways x is dropped.
        Vector3 local = rig.Root.transform.InverseTransformPoint(point);
        return new Vector2(local.z, local.y);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PelvisTurnsWithinItsLimitAndWalkingLegsSettleHoldTheirSpotAndStepOnTheGround(bool soundMaterial)
    {
        // With a SoundMaterial on the floor its clip is the second one-shot of a step; without one
        // the default clip is expected instead.
        Floor(0f, g => { if (soundMaterial) Engine.Set(g.AddComponent<SoundMaterial>(), "MaterialClips", new[] { MaterialClip }); });
        PlayerRig rig = PlayerBuilder.SpawnLocal(new Vector3(0, 1.5f, 0), Legs);
        PelvisControl pelvis = rig.Root.GetComponent<PelvisControl>();
        // Lets the rig drop from 1.5 and settle before the look turns.
        Steps(20);
        rig.LookDelta.Perform(new Vector2(1000, 0)); // the upper half turns to 100
        Engine.Frame();
        Equal(45f, rig.Root.transform.eulerAngles.y, 1); // to 60 behind, then a realign step of 5
        True(Quaternion.Angle(Quaternion.Euler(0, 100, 0), rig.UpperHalf.rotation) < 0.1f); // the look is kept
        True(pelvis.Realigning);
        // Thirty more steps finish the realign steps, after which the pelvis faces the look at
        // 100.
        Steps(30);
        False(pelvis.Realigning);
        Equal(100f, rig.Root.transform.eulerAngles.y, 1);
        All(Shins, shin => True(Vector2.Distance(new Vector2(0, -0.95f), Planar(rig, Foot(Leg(rig, shin)))) < 0.01f)); // the stand pose

        // Cleared so that only sounds from walking are counted.
        AudioSource.OneShots.Clear();
        rig.Move.Perform(new Vector2(0, 1));
        True(RunUntil(() => AudioSource.OneShots.Count > 0, 1f));
        Vector3 spot = rig.Root.GetComponentInChildren<StepSound>().transform.position;
        Equal(0f, spot.y, 3); // on the floor
        Equal(new[] { StepClip, soundMaterial ? MaterialClip : DefaultClip }, AudioSource.OneShots);
        AudioSource.OneShots.Clear();
        Engine.Frame();
        // One frame after the step, the planted leg is the one whose foot is nearest the sound's
        // spot.
        Transform planted = Shins.Select(s => Leg(rig, s)).OrderBy(s => Vector3.Distance(Foot(s), spot)).First();
        float reach = 0f;
        // Up to 50 frames, stopping at the next one-shot; reach keeps the spot's planar distance
        // as it was before the frame that caused that step.
        for (int i = 0; i < 50 && AudioSource.OneShots.Count == 0; i++)
        {
            True(Vector3.Distance(Foot(planted), spot) < 0.01f); // holds its spot
            reach = Planar(rig, spot).magnitude;
            Engine.Frame();
        }
        Equal(2, AudioSource.OneShots.Count); // the next step, once the spot left the reach
        True(reach < 1.15f && Planar(rig, spot).magnitude >= 1.15f);
    }

    [Fact]
    public void SwingingLegsFoldInTheAirTakeTheGroundPoseAndSizeTheColliders()
    {
        Floor();
        PlayerRig rig = PlayerBuilder.SpawnLocal(new Vector3(0, 8, 0), Legs);
        CharacterController walk = rig.Root.GetComponent<CharacterController>();
        Transform thigh = Leg(rig, "_upperLeftLeg");
        // Two 0.6 segments, the thigh at 30 and the shin at -60 relative (-30 overall), each drop
        // 0.6·cos 30, about 1.04 in total.
        float legs = 1.2f * Mathf.Cos(30 * Mathf.Deg2Rad); // the reach with bends of 30 and -60
        rig.Switch.Perform(); // swinging in the air
        Steps(40);
        True(Quaternion.Angle(Quaternion.Euler(-85, 0, 0), thigh.localRotation) < 20f); // folding
        True(walk.height < 1f + legs - 0.2f);
        Equal(1f, walk.center.y + walk.height / 2, 3); // the top stays
        foreach (string leg in Shins.Concat(new[] { "_upperLeftLeg", "_upperRightLeg" }))
        {
            // Forcing the fold: a thigh at -85 and a shin at 120 relative leave the shin at 35
            // overall.
            Leg(rig, leg).localRotation = Quaternion.Euler(leg.Contains("lower") ? 120 : -85, 0, 0); // folded: knees past 90
        }
        Steps(1);
        // 0.6·(cos 85 + cos 35) ≈ 0.6·(0.087 + 0.819) ≈ 0.54, so the height follows the forced
        // pose at about 1.54.
        Equal(1f + 0.6f * (Mathf.Cos(85 * Mathf.Deg2Rad) + Mathf.Cos(35 * Mathf.Deg2Rad)), walk.height, 3);
        // The swing state has to end on its own within 2 s; only then is the switch released.
        True(RunUntil(() => !rig.Movement.IsSwinging, 2f));
        rig.Switch.Cancel();
        Steps(50);
        Equal(1f + legs, walk.height, 3);
        // The sphere sits at the feet's depth, the full leg reach below the root.
        Equal(-legs, rig.Root.GetComponent<SphereCollider>().center.y, 3);
        Quaternion grounded = Quaternion.Euler(30, 0, 0);
        // Swinging on the ground has to bring the thigh at least 20% closer to the grounded pose
        // within 8 steps.
        float standing = Quaternion.Angle(grounded, thigh.localRotation);
        rig.Switch.Perform(); // swinging on the ground
        Steps(8);
        True(Quaternion.Angle(grounded, thigh.localRotation) < standing * 0.8f);
    }

    [Fact]
    public void StretchyArmLaysItsSegmentsOnTheCurveAndWidensWhenTheEndsAreClose()
    {
        Transform hand = new GameObject("Hand").transform;
        hand.SetPositionAndRotation(new Vector3(4, 0, 4), Quaternion.Euler(0, 90, 0));
        Transform[] segments = { new GameObject().transform, new GameObject().transform, new GameObject().transform };
        // The hook is built at the origin facing +z; its length limit is 3 and its width limit 2.
        Engine.Build("Hook", g => Set(g.AddComponent<StretchyArm>(), ("_armEnd", hand), ("_armSegments", segments), ("_curviness", 1f), ("_maxLength", 3f), ("_maxWidth", 2f)));
        Engine.Frame();
        Equal(Vector3.one, segments[1].localScale); // 5.66 apart, past 3
        // Now about 1.41 apart, within the length limit.
        hand.position = new Vector3(1, 0, 1);
        Engine.Frame();
        Vector3 previous = Vector3.zero;
        foreach (Vector3 p in segments.Select(s => s.position)) // on the curve from the hook (facing +z) to the hand
        {
            // Each segment moves further along both x and z, stays short of the hand and stays on
            // the y = 0 plane.
            True(p.x > previous.x && p.z > previous.z && p.x < 1 && p.z < 1 && Mathf.Abs(p.y) < 1e-4f, p.ToString());
            previous = p;
        }
        // The first segment faces along the chord to the next one, so the segments point along the
        // curve.
        True(Vector3.Angle(segments[1].position - segments[0].position, segments[0].forward) < 0.1f);
        Equal(Vector3.one, segments[0].localScale);
        // Only the x scale widens; the z scale stays 1.
        True(segments[1].localScale.x > 1.4f && segments[1].localScale.z == 1f); // 1.41 apart: wider
    }
}

/*
 * Tests the mech's obstacles: how a fist or a kick breaks them, which task a break registers, the
 * danger zone's highlight copies, weighted random choice of problems, and the arcing, falling and
 * sound effects of a break. Each test places obstacles around the mech that MechTest provides,
 * breaks them by contact or by calling Break with a MechFist or a LegKick, advances time with
 * Frame or Run, and asserts on ActiveTask, objects found by name and audio.
 */
using System.Linq;

using Unity.Netcode;

using UnityEngine;

using Xunit;

using static UnityEngine.Engine;
using static Xunit.Assert;

public class ObstacleTests : MechTest
{
    /// <summary>
    /// Every rock carries a single problem of weight 1, so any break that raises a problem raises
    /// rock problem.
    /// </summary>
    private static RockObstacle Rock(Vector3 at) => Obstacle<RockObstacle>(at, "_possibleProblems", Problems(("rock problem", 1f)));

    /// <summary>
    /// The match is on the exact name, so clones count only under their (Clone) name; sorting by
    /// instance ID keeps the order stable.
    /// </summary>
    private static Transform[] Named(string name) => GameObject.FindObjectsByType<Transform>(FindObjectsSortMode.InstanceID).Where(t => t.name == name).ToArray();

    [Fact]
    public void ABreakerTouchingAnObstacleBreaksItAndTheServerRegistersItsTask()
    {
        AudioClip[] clips = Clips("success", "problem");
        AudioSource echo = Add<ProblemSounds>(null, "_successClip", clips[0], "_problemClip", clips[1], "_pitchMinMax", new Vector2(2, 3)).GetComponent<AudioSource>();
        // The rock sits on the left fist, so the first frame's contact breaks it and leaves its
        // DestroyedPrefab at that position.
        RockObstacle rock = Set(Rock(LeftArm.Fist.position), "DestroyedPrefab", Prefab(new GameObject("Rubble"))), kicked = Rock(Vector3.back * 9);
        rock.gameObject.AddComponent<SphereCollider>(); // a second collider: still one break
        Frame();
        True(rock == null);
        Equal("rock problem", ActiveTask);
        Equal(LeftArm.Fist.position, Named("Rubble(Clone)").Single().position);
        // The echo's pitch must fall inside _pitchMinMax, between 2 and 3.
        InRange(echo.pitch, 2f, 3f);
        Set(Left.Physics, "IsKicking", true);
        // The fist contact played the problem clip, and this intended kick then adds the success
        // clip after it.
        kicked.Break(Left.Foot.GetComponent<LegKick>());
        Equal(new[] { clips[1], clips[0] }, AudioSource.OneShots);
    }

    [Fact]
    public void TheDangerZoneHighlightsObstaclesInItsBoxWhileItsClusterIsBound()
    {
        Material highlight = new Material(), fail = new Material();
        // The zone hangs off the legs at scale 10, with a highlight camera 100 units to the right;
        // each copy lies at its obstacle's position moved by that offset, so the rock at z 4 has
        // its copy at (100, 0, 4).
        Add<DangerZone>(Legs.transform, "_highlightMaterial", highlight, "_failMaterial", fail, "_failTime", 1f,
            "_highlightCamera", Child(null, "View", Vector3.right * 100)).transform.localScale = Vector3.one * 10;
        RockObstacle rock = Rock(Vector3.forward * 4);
        // A rock with two submeshes needs its copy to carry two highlight materials.
        rock.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { subMeshCount = 2 };
        Rock(Vector3.forward * 3);
        Rock(Vector3.forward * 6);
        Run(0.04f);
        Transform copy = Named("Danger").Single(c => c.position == new Vector3(100, 0, 4));
        Equal(new[] { highlight, highlight }, copy.GetComponent<MeshRenderer>().sharedMaterials);
        // After the break the copy shows the fail material for _failTime, 1 s, and is then
        // removed, leaving exactly one other copy.
        rock.Break(RightArm.Fist.GetComponent<MechFist>());
        Run(0.04f);
        Same(fail, copy.GetComponent<MeshRenderer>().sharedMaterial);
        Run(1.1f);
        True(copy == null);
        Single(Named("Danger"));
        Arms.BindAll();
        Frame();
        Empty(Named("Danger"));
    }

    [Theory]
    [InlineData("rock", false, true, null)]
    [InlineData("tree", false, true, "leg problem")]
    [InlineData("tree", true, false, "arm problem")]
    [InlineData("tree", true, true, null)]
    [InlineData("wall", true, false, "pushback")]
    [InlineData("wall", true, true, null)]
    [InlineData("fixed wall", true, true, "pushback")]
    public void EachObstacleDecidesItsTaskByHowItWasBroken(string kind, bool byFist, bool intended, string task)
    {
        GameObject wall = Prefab(Add<PushbackObstacle>(null, "_pushbackSpeed", 4f).gameObject);
        wall.AddComponent<NetworkObject>();
        Vector3 at = Vector3.forward * 5;
        // From the rows: an intended kick breaks a rock without a task; a kicked tree raises leg
        // problem, an unintended punch raises arm problem and an intended one nothing; a
        // destroyable wall pushes back only on an unintended punch, and a fixed wall pushes back
        // even on an intended one.
        Obstacle obstacle = kind == "rock" ? Rock(at) : kind == "tree"
            ? Obstacle<TreeObstacle>(at, "_possibleLegProblems", Problems(("leg problem", 1f)), "_possibleArmProblems", Problems(("arm problem", 1f)))
            : Obstacle<PushbackObstacle>(at, "_toPush", Legs.transform, "_pushPos", Vector3.back, "_canBeDestroyed", kind == "wall", "_respawnPrefab", wall);
        RightArm.Pose(0, 0, intended);
        Set(Left.Physics, "IsKicking", intended);
        obstacle.Break(byFist ? RightArm.Fist.GetComponent<MechFist>() : Left.Foot.GetComponent<LegKick>());
        Equal(task, ActiveTask);
        Run(1);
        // A pushback drives the legs toward _pushPos behind them within a second, past z -0.7; no
        // other outcome moves them that far.
        Equal(task == "pushback", Legs.transform.position.z < -0.7f);
    }

    [Theory]
    [InlineData(1, 3, 0.25f)]
    [InlineData(0, 2, 0)]
    public void AWeightedProblemSetChoosesEachOptionInProportionToItsWeight(float first, float second, float share)
    {
        object set = Problems(("first", first), ("second", second));
        // Out of 4000 draws, the first option's share must be within 0.03 of its weight over the
        // total: 1 against 3 gives 0.25, and weight 0 is never chosen.
        InRange(Enumerable.Range(0, 4000).Count(_ => (string)set.GetType().GetMethod("GetOption").Invoke(set, null) == "first") / 4000f, share - 0.03f, share + 0.03f);
    }

    [Fact]
    public void BrokenPiecesArcAndFallAndTheBreakSoundsTwoClips()
    {
        AudioClip[] clips = Clips("a", "b");
        Transform arc = Add<BreakingArc>(null, "_horizontalSpeed", 2f, "_verticalSpeed", 1f, "_inertia", 2f).transform;
        Transform fall = Add<BreakingFall>(null, "_fallSpeed", 90f, "_fallAcceleration", 2f, "_breakRotation", 90f, "_smashEffect", Prefab(new GameObject("Smash"))).transform;
        BreakingSound sound = Add<BreakingSound>(null, "_soundVariants", clips);
        Set(sound, "_highSource", sound.GetComponent<AudioSource>(), "_lowSource", Add<AudioSource>(sound.transform));
        // At 0.5 s the arcing piece must be at height 1.75, the falling piece tipped 22.5 degrees
        // about x, and both audio sources playing one of the given clips.
        Run(0.5f);
        Equal(1.75f, arc.position.y, 4);
        Near(Quaternion.LookRotation(Vector3.down - arc.position) * Quaternion.Euler(-90, 0, 0), arc);
        Near(Quaternion.Euler(22.5f, 0, 0), fall);
        All(sound.GetComponentsInChildren<AudioSource>(), s => True(s.isPlaying && clips.Contains(s.clip)));
        Run(0.48f);
        // The smash effect appears once between 0.5 s and 0.98 s, and the falling piece is gone by
        // 1.08 s without a second smash.
        Single(Named("Smash(Clone)"));
        Run(0.1f);
        True(fall == null);
        Single(Named("Smash(Clone)"));
    }
}

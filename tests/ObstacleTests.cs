using System;
using System.Collections;
using System.Linq;
using System.Reflection;

using Unity.Netcode;

using UnityEngine;

using Xunit;

public class ObstacleTests : StandInTest
{
    private readonly Mech m;

    public ObstacleTests()
    {
        SetStatic(typeof(IBindCluster), "<CurrentBound>k__BackingField", null);
        m = Mech.Build();
        foreach (string task in new[] { "rock problem", "leg problem", "arm problem", "pushback" })
        {
            m.AddTask(task);
        }
        Engine.Frame();
    }

    /// <summary>A WeightedProblemSet as the inspector fills it: (identifier, weight) pairs.</summary>
    public static object Problems(params (string id, float weight)[] options)
    {
        Type setType = typeof(Obstacle).GetNestedType("WeightedProblemSet", BindingFlags.NonPublic);
        object set = Activator.CreateInstance(setType, true);
        IList list = Engine.Get<IList>(set, "_options");
        foreach ((string id, float weight) in options)
        {
            object option = Activator.CreateInstance(setType.GetNestedType("WeightedProblem", BindingFlags.NonPublic), true);
            list.Add(Mech.Set(option, "TaskIdentifier", id, "Weight", weight));
        }
        return set;
    }

    public static T Obstacle<T>(string name, Vector3 position, Action<T> setup = null) where T : Obstacle
    {
        T obstacle = null;
        Engine.Build(name, g =>
        {
            g.transform.position = position;
            g.AddComponent<NetworkObject>();
            g.AddComponent<BoxCollider>();
            obstacle = g.AddComponent<T>();
            setup?.Invoke(obstacle);
        });
        obstacle.NetworkObject.Spawn();
        return obstacle;
    }

    /// <summary>The mech's right fist or left kick, punching or kicking as intended says.</summary>
    private ObstacleBreaker Breaker(bool byFist, bool intended)
    {
        if (byFist)
        {
            Engine.Get<NetworkVariable<bool>>(m.RightArm.Arm, "_isPunching").Value = intended;
            return m.RightArm.Fist;
        }
        Engine.Set(m.Left.Physics, "IsKicking", intended);
        return m.Left.Kick;
    }

    private static RockObstacle Rock(Vector3 at, GameObject destroyed = null) =>
        Obstacle<RockObstacle>("Rock", at, o => Mech.Set(o, "_possibleProblems", Problems(("rock problem", 1f)), "DestroyedPrefab", destroyed));

    private static int Named(string name) => UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.InstanceID).Count(t => t.name == name);

    [Fact]
    public void ABreakerTouchingAnObstacleBreaksItAndTheServerRegistersItsTask()
    {
        GameObject rubble = Engine.Prefab(new GameObject("Rubble"));
        AudioClip success = Mech.Clip("success"), problem = Mech.Clip("problem");
        MechArm arm = m.LeftArm;
        Vector3 rest = arm.Fist.transform.position;
        RockObstacle touched = Rock(rest, rubble), punched = Rock(new Vector3(0, 0, 30), rubble);
        AudioSource echo = Engine.Build("Problem Sounds", g => Mech.Set(g.AddComponent<ProblemSounds>(),
            "_successClip", success, "_problemClip", problem, "_pitchMinMax", new Vector2(0.8f, 1.2f))).GetComponent<AudioSource>();

        // The resting fist touches a rock: broken by accident, the rock rolls its problem.
        Engine.Frame();
        Assert.True(touched == null);
        Assert.False(touched.TaskAvoided);
        Assert.Equal("rock problem", m.ActiveTask);
        Assert.Equal(rest, GameObject.Find("Rubble(Clone)").transform.position);
        Assert.Equal(new[] { problem }, AudioSource.OneShots);
        Assert.InRange(echo.pitch, 0.8f, 1.2f);

        // A punching fist breaks one as meant: its particles play, no task, the success clip.
        m.Arms.BindAll();
        arm.Stick.Perform(new Vector2(0f, -1f));
        Engine.Run(1f);
        arm.Stick.Perform(new Vector2(0f, 1f));
        Engine.Frame();
        Assert.True(arm.Fist.GetComponent<ParticleSystem>().isPlaying);
        punched.transform.position = arm.Fist.transform.position;
        Engine.Frame();
        Assert.True(punched == null);
        Assert.True(punched.TaskAvoided);
        Assert.Equal(success, AudioSource.OneShots.Last());
        Assert.Equal(2, Named("Rubble(Clone)"));
        Assert.Equal("rock problem", m.ActiveTask);
    }

    [Fact]
    public void TheDangerZoneHighlightsObstaclesInItsBoxWhileItsClusterIsBound()
    {
        Material highlight = new Material(), fail = new Material();
        Mesh mesh = new Mesh { subMeshCount = 2 };
        Transform view = Engine.Build("Highlight Camera", g => g.transform.position = new Vector3(100, 0, 0)).transform;
        Engine.Build("Danger Zone", g =>
        {
            BoxCollider box = g.AddComponent<BoxCollider>();
            box.size = new Vector3(10, 10, 10);
            box.center = new Vector3(0, 0, 10);
            box.isTrigger = true;
            Mech.Set(g.AddComponent<DangerZone>(), "_highlightMaterial", highlight, "_failMaterial", fail, "_failTime", 1f, "_highlightCamera", view);
        }, m.Legs.transform);
        RockObstacle single = Rock(new Vector3(0, 0, 8)), composite = Rock(new Vector3(2, 0, 12)), outside = Rock(new Vector3(0, 0, 30));
        single.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        outside.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        for (int i = 0; i < 2; i++)
        {
            Mech.Child(composite.transform, "Part", new Vector3(i, 1, 0)).gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        }
        Engine.Frame();
        Assert.Equal(0, Named("Danger"));

        m.Legs.BindAll();
        Engine.Frame();
        Engine.Frame();
        Transform[] copies = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.InstanceID).Where(t => t.name == "Danger").ToArray();
        Assert.Equal(2, copies.Length);
        Transform singleCopy = copies.Single(c => c.childCount == 0), compositeCopy = copies.Single(c => c.childCount == 2);
        Assert.Equal(new Vector3(100, 0, 8), singleCopy.position);
        Assert.Equal(new Vector3(102, 0, 12), compositeCopy.position);
        Assert.Equal(new Vector3(1, 1, 0), compositeCopy.GetChild(1).localPosition);
        foreach (Transform copy in new[] { singleCopy, compositeCopy.GetChild(0), compositeCopy.GetChild(1) })
        {
            Assert.Equal(LayerMask.NameToLayer("Highlight"), copy.gameObject.layer);
            Assert.Same(mesh, copy.GetComponent<MeshFilter>().sharedMesh);
            Assert.Equal(new[] { highlight, highlight }, copy.GetComponent<MeshRenderer>().sharedMaterials);
        }

        // Broken with a problem it turns the fail material and goes after the fail time; avoided, it goes at once.
        single.Break(Breaker(true, false));
        composite.Break(Breaker(true, true));
        Engine.Frame();
        Engine.Frame();
        Assert.True(compositeCopy == null);
        Assert.Same(fail, singleCopy.GetComponent<MeshRenderer>().sharedMaterial);
        Engine.Run(1.1f);
        Assert.True(singleCopy == null);

        Rock(new Vector3(0, 0, 6));
        Engine.Frame();
        Assert.Equal(1, Named("Danger"));
        m.Arms.BindAll();
        Engine.Frame();
        Assert.Equal(0, Named("Danger"));
    }

    [Theory]
    [InlineData("rock", true, false, "rock problem")]
    [InlineData("rock", false, false, "rock problem")]
    [InlineData("rock", true, true, null)]
    [InlineData("rock", false, true, null)]
    [InlineData("tree", false, true, "leg problem")]
    [InlineData("tree", false, false, "leg problem")]
    [InlineData("tree", true, false, "arm problem")]
    [InlineData("tree", true, true, null)]
    public void RocksAndTreesDecideTheTaskByHowTheyWereBroken(string kind, bool byFist, bool intended, string task)
    {
        Obstacle obstacle = kind == "rock" ? Rock(Vector3.zero)
            : Obstacle<TreeObstacle>("Tree", Vector3.zero, o => Mech.Set(o, "_possibleLegProblems", Problems(("leg problem", 1f)), "_possibleArmProblems", Problems(("arm problem", 1f))));
        obstacle.Break(Breaker(byFist, intended));
        Assert.Equal(task == null, obstacle.TaskAvoided);
        Assert.Equal(task, m.ActiveTask);
    }

    [Theory]
    [InlineData(false, true, true)]
    [InlineData(true, false, true)]
    [InlineData(true, true, false)]
    public void APushbackObstacleBrokenByAccidentOrIndestructibleComesBackAndPushesItsTarget(bool intended, bool destructible, bool pushes)
    {
        Transform pushed = Engine.Build("Pushed", g => g.transform.position = new Vector3(0, 0, 4)).transform;
        GameObject prefab = Engine.Prefab(new GameObject("Wall"));
        prefab.AddComponent<NetworkObject>();
        Engine.Set(prefab.AddComponent<PushbackObstacle>(), "_pushbackSpeed", 4f);
        PushbackObstacle wall = Obstacle<PushbackObstacle>("Wall", new Vector3(0, 0, 5),
            o => Mech.Set(o, "_toPush", pushed, "_pushPos", Vector3.zero, "_canBeDestroyed", destructible, "_respawnPrefab", prefab));

        wall.Break(Breaker(true, intended));
        Engine.Frame();
        Assert.True(wall == null);
        PushbackObstacle[] walls = UnityEngine.Object.FindObjectsByType<PushbackObstacle>(FindObjectsSortMode.InstanceID);
        Assert.Equal(pushes ? 1 : 0, walls.Length);
        Assert.Equal(pushes ? "pushback" : null, m.ActiveTask);
        Assert.Equal(pushes ? 4f * Mathf.Pow(0.25f, 0.02f) : 4f, pushed.position.z, 4);
        if (pushes)
        {
            Assert.True(walls[0].NetworkObject.IsSpawned);
            Assert.Equal(new Vector3(0, 0, 5), walls[0].transform.position);
            Engine.Run(3f);
            float stop = pushed.position.z;
            Assert.InRange(stop, 0.18f, 0.2f);
            Engine.Run(0.5f);
            Assert.Equal(stop, pushed.position.z);
        }
    }

    [Theory]
    [InlineData(1f, 3f, 0.25f)]
    [InlineData(0f, 2f, 0f)]
    [InlineData(0f, 0f, 1f)]
    public void AWeightedProblemSetChoosesEachOptionInProportionToItsWeight(float first, float second, float share)
    {
        object set = Problems(("first", first), ("second", second));
        MethodInfo getOption = set.GetType().GetMethod("GetOption");
        int firsts = Enumerable.Range(0, 4000).Count(_ => (string)getOption.Invoke(set, null) == "first");
        Assert.InRange(firsts / 4000f, share - 0.03f, share + 0.03f);

        object empty = Problems();
        Assert.IsType<IndexOutOfRangeException>(Assert.Throws<TargetInvocationException>(() => getOption.Invoke(empty, null)).InnerException);
    }

    [Fact]
    public void BrokenPiecesArcAndFallAndTheBreakSoundsTwoClips()
    {
        GameObject smash = Engine.Prefab(new GameObject("Smash"));
        AudioClip[] clips = { Mech.Clip("crack a"), Mech.Clip("crack b") };
        Vector3 start = new Vector3(1, 2, 3);
        BreakingArc arc = null;
        BreakingFall fall = null;
        AudioSource high = null, low = null;
        Engine.Build("Piece", g =>
        {
            g.transform.position = start;
            arc = Mech.Set(g.AddComponent<BreakingArc>(), "_horizontalSpeed", 2f, "_verticalSpeed", 1f, "_inertia", 2f);
        });
        Engine.Build("Trunk", g => fall = Mech.Set(g.AddComponent<BreakingFall>(), "_fallSpeed", 90f, "_fallAcceleration", 2f, "_breakRotation", 90f, "_smashEffect", smash));
        Engine.Build("Break Sound", g =>
        {
            high = Mech.Child(g.transform, "High").gameObject.AddComponent<AudioSource>();
            low = Mech.Child(g.transform, "Low").gameObject.AddComponent<AudioSource>();
            Mech.Set(g.AddComponent<BreakingSound>(), "_soundVariants", clips, "_highSource", high, "_lowSource", low);
        });
        int Smashes() => UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.InstanceID).Count(t => t.name == "Smash(Clone)");

        Engine.Run(0.5f);
        Vector3 offset = arc.transform.position - start;
        Assert.Equal(1.75f, offset.y, 4);
        Assert.Equal(1f, new Vector2(offset.x, offset.z).magnitude, 4);
        Mech.Near(Quaternion.LookRotation(start + Vector3.down - arc.transform.position) * Quaternion.Euler(-90, 0, 0), arc.transform.rotation);
        Mech.Near(Quaternion.Euler(22.5f, 0, 0), fall.transform.rotation);
        Assert.Equal(0, Smashes());
        Assert.True(high.isPlaying && low.isPlaying);
        Assert.Contains(high.clip, clips);
        Assert.Contains(low.clip, clips);

        Engine.Run(0.48f);
        Mech.Near(Quaternion.Euler(86.436f, 0, 0), fall.transform.rotation);
        Assert.Equal(1, Smashes());
        Engine.Run(0.1f);
        Assert.True(fall == null);
        Assert.Equal(1, Smashes());
    }
}

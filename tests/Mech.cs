using System;
using System.Collections;
using System.Linq;
using System.Reflection;

using Unity.Netcode;
using Unity.VisualScripting;

using UnityEngine;
using UnityEngine.InputSystem;

using static UnityEngine.Engine;

public class MechLeg
{
    public LegPhysics Physics;
    public Transform Thigh, Calf, Foot;
    public AudioSource Motor, Shine;
    public InputAction Step = new(), Knee = new();

    public float Angle => Physics.Angle;

    // The target lies far along the velocity, none when still.
    public void Pose(float angle, float velocity = 0, bool bent = false)
    {
        Get<NetworkVariable<float>>(Physics, "_thighAngle").Value = angle;
        MechTest.Set(Physics, "_velocity", velocity, "_thighTarget", angle + velocity, "KneeBent", bent);
    }
}

public class MechArm
{
    public PunchArm Arm;
    public Transform Shoulder, Upper, Fist;
    public AudioSource Punch, Windup;
    public InputAction Stick = new();

    public void Pose(float distance, float axis, bool punching)
    {
        Get<NetworkVariable<float>>(Arm, "_punchDistance").Value = distance;
        Get<NetworkVariable<Vector2>>(Arm, "_punchAxis").Value = new Vector2(0f, axis);
        Get<NetworkVariable<bool>>(Arm, "_isPunching").Value = punching;
    }
}

// The mech as a scene holds it, spawned on a host, its legs bound.
public abstract class MechTest : StandInTest
{
    protected MechTasks Tasks;
    protected MechLegs Legs;
    protected MechArms Arms;
    protected MechLeg Left = new(), Right = new();
    protected MechArm LeftArm = new(), RightArm = new();

    protected string ActiveTask => Tasks.Problems.SingleOrDefault(t => t.IsProblematic)?.Identifier;

    // Sets serialized fields: name, value, name, value...
    public static T Set<T>(T target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
        {
            Engine.Set(target, (string)fields[i], fields[i + 1]);
        }
        return target;
    }

    protected static T Add<T>(Transform parent, params object[] fields) where T : Component
    {
        T component = null;
        Build(typeof(T).Name, g => component = Set(g.AddComponent<T>(), fields), parent);
        return component;
    }

    protected static Transform Child(Transform parent, string name, Vector3 localPosition = default)
    {
        Transform child = new GameObject(name).transform;
        child.SetParent(parent, false);
        child.localPosition = localPosition;
        return child;
    }

    protected static void Near(Quaternion expected, Transform actual) => Xunit.Assert.InRange(Quaternion.Angle(expected, actual.localRotation), 0f, 0.1f);

    protected static AudioClip[] Clips(params string[] names) => names.Select(name => AudioClip.Create(name, 44100, 1, 44100, false)).ToArray();

    protected static object Problems(params (string id, float weight)[] options)
    {
        Type type = typeof(Obstacle).GetNestedType("WeightedProblemSet", BindingFlags.NonPublic);
        object set = Activator.CreateInstance(type, true);
        foreach ((string id, float weight) in options)
        {
            Get<IList>(set, "_options").Add(Set(Activator.CreateInstance(type.GetNestedType("WeightedProblem", BindingFlags.NonPublic), true), "TaskIdentifier", id, "Weight", weight));
        }
        return set;
    }

    protected static T Obstacle<T>(Vector3 position, params object[] fields) where T : Obstacle
    {
        T obstacle = Add<T>(null, fields);
        obstacle.transform.position = position;
        obstacle.AddComponent<BoxCollider>();
        obstacle.AddComponent<NetworkObject>().Spawn();
        return obstacle;
    }

    protected MechTest()
    {
        MakeNetworkManager().StartHost();
        Add<Camera>(null).tag = "MainCamera";
        Build("Mech", g =>
        {
            g.AddComponent<NetworkObject>();
            Tasks = g.AddComponent<MechTasks>();
            foreach (string task in new[] { "rock problem", "leg problem", "arm problem", "pushback" })
            {
                Get<IList>(Tasks, "_problems").Add(Add<LowPressureTask>(g.transform, "Identifier", task, "_speedReduction", 100f, "_chargeReduction", 10f));
            }
            Legs = Station<MechLegs>(g.transform);
            Set(Legs, "_legLength", 2f, "_leftLeg", Leg(Left, Legs.transform, true), "_rightLeg", Leg(Right, Legs.transform, false));
            Set(Left.Physics, "_otherLeg", Right.Physics);
            Set(Right.Physics, "_otherLeg", Left.Physics);
            Arms = Station<MechArms>(g.transform);
            ResonateSounds resonance = Add<ResonateSounds>(Arms.transform, "_resonateClips", Clips("resonate"));
            Set(Arms, "_leftArm", Arm(LeftArm, resonance, true), "_rightArm", Arm(RightArm, resonance, false));
        }).GetComponent<NetworkObject>().Spawn();
        Legs.BindAll();
        Frame();
    }

    private static T Station<T>(Transform root) where T : Component
    {
        T station = Add<T>(root);
        MechCamera view = Add<MechCamera>(station.transform);
        view.tag = "MainCamera";
        view.gameObject.SetActive(false);
        return Set(station, "_mechCamera", view);
    }

    private static T Breaker<T>(Transform at) where T : ObstacleBreaker => Set(at.AddComponent<T>(), "_breakRadius", 0.5f, "_maxBreakIntersects", 8);

    private static LegPhysics Leg(MechLeg leg, Transform station, bool isLeft)
    {
        Transform t = Child(station, "Leg", new Vector3(isLeft ? -1 : 1, 0, 0));
        leg.Foot = Child(leg.Calf = Child(leg.Thigh = Child(t, "Thigh"), "Calf"), "Foot");
        Set(t.AddComponent<LegDisplay>(), "_thigh", leg.Thigh, "_calf", leg.Calf, "_foot", leg.Foot);
        Set(t.GetComponent<LegOscillator>(), "_toOscillate", leg.Thigh, "_oscillationSpeed", 20f, "OscillationMagnitude", 5f);
        leg.Motor = Set(t.AddComponent<LegMotorSound>(), "_deltaVolumeDivisor", 100f, "_volumeSpeed", 0.5f, "_deltaPitchMaxMin", new Vector2(2, 0.5f),
            "_deltaPitchSlope", 1.1f, "_pitchSpeed", 0.5f).GetComponent<AudioSource>();
        Breaker<LegKick>(leg.Foot);
        KickChargeup charge = Add<KickChargeup>(t, "_basePitch", 1f, "_fullPullbackPitch", 2f);
        leg.Shine = Add<AudioSource>(charge.transform);
        leg.Shine.clip = charge.GetComponent<AudioSource>().clip = Clips("shine")[0];
        Set(charge, "_chargeParticles", charge.GetComponent<ParticleSystem>(), "_chargeSound", charge.GetComponent<AudioSource>(),
            "_shineParticles", leg.Shine.AddComponent<ParticleSystem>(), "_shineSound", leg.Shine);
        return leg.Physics = Set(t.GetComponent<LegPhysics>(), "_stepInput", InputActionReference.Create(leg.Step), "_kneeInput", InputActionReference.Create(leg.Knee),
            "UngroundThreshold", 10f, "_isLeft", isLeft, "_legLength", 2f, "_angularRatio", 2f, "_targetLeniency", 1f,
            "_swingAcceleration", 3000f, "_swingDamper", 1000f, "_forwardDragReduction", 1f, "_kickWindupFactor", 0.02f);
    }

    private static PunchArm Arm(MechArm arm, ResonateSounds resonance, bool isLeft)
    {
        Transform t = Child(resonance.transform.parent, "Arm", new Vector3(isLeft ? -1 : 1, 2, 0));
        Transform lower = Child(arm.Upper = Child(arm.Shoulder = Child(t, "Shoulder"), "Upper"), "Lower");
        arm.Arm = Set(t.AddComponent<PunchArm>(), "_punchInput", InputActionReference.Create(arm.Stick), "_upper", arm.Upper, "_lower", lower,
            "_isLeft", isLeft, "_maxAngle", 30f, "_woundUpperAngle", 60f, "_woundLowerAngle", 90f, "_limpUpperAngle", 20f,
            "_limpPushback", 2f, "MinimumCharge", 0.5f,
            "_punchSpeed", 0.01f, "_punchInertia", 1.5f, "_retractSpeed", 0.01f, "_retractTime", 0.5f);
        Set(arm.Shoulder.AddComponent<ArmOscillator>(), "_oscillationMagnitude", 10f, "_oscillationSpeed", 20f);
        arm.Fist = Child(lower, "Fist");
        Transform[] fingers = Enumerable.Range(0, 5).Select(i => Child(arm.Fist, "Finger")).ToArray();
        Set(Breaker<MechFist>(arm.Fist), "_fingerBases", fingers[..4], "_fingerTips", fingers[..4].Select(f => Child(f, "Tip")).ToArray(), "_thumbTip", fingers[4],
            "_baseFistBonus", 0.2f, "_perFingerBonus", 0.1f);
        arm.Punch = Add<PunchSound>(t, "_resonance", resonance, "_windClip", Clips("wind")[0], "_motorClips", Clips("motor"), "_lockClip", Clips("lock")[0],
            "_releaseClips", Clips("release")).GetComponent<AudioSource>();
        arm.Windup = Add<PunchWindup>(t, "_fullVolumeChargePercent", 0.5f, "_punchVolumeExhaustion", 1f, "_basePitch", 1f, "_fullyWoundPitch", 2f,
            "_chargedClip", Clips("charged")[0]).GetComponent<AudioSource>();
        return arm.Arm;
    }
}

using System.Collections.Generic;
using System.Linq;

using Unity.Netcode;

using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>One leg of the legs station: its physics, display, motor sound, kick charge and kick.</summary>
public sealed class MechLeg
{
    public LegPhysics Physics;
    public LegOscillator Oscillator;
    public AudioSource Motor, ChargeSound, ShineSound;
    public Transform Thigh, Calf, Foot;
    public LegKick Kick;
    public ParticleSystem ChargeParticles, Shine;
    public InputAction Step = new InputAction("Step"), Knee = new InputAction("Knee");

    public float Angle
    {
        get => Physics.Angle;
        set => Engine.Get<NetworkVariable<float>>(Physics, "_thighAngle").Value = value;
    }

    public float Velocity => Engine.Get<float>(Physics, "_velocity");

    /// <summary>Poses the leg: its angle, its velocity and a target far along it (none when still).</summary>
    public void Pose(float angle, float velocity = 0f, bool bent = false)
    {
        Angle = angle;
        Mech.Set(Physics, "_velocity", velocity, "_thighTarget", angle + velocity, "KneeBent", bent);
    }

    /// <summary>Whether the oscillator restarted its wobble in the last frame.</summary>
    public bool Wobbling => Engine.Get<float>(Oscillator, "_oscillationTime") < 0.1f;
}

/// <summary>One arm of the arms station: the arm, its wobble, fist and sounds.</summary>
public sealed class MechArm
{
    public PunchArm Arm;
    public Transform Shoulder, Upper, Lower, Thumb;
    public MechFist Fist;
    public Transform[] FingerBases = new Transform[4], FingerTips = new Transform[4];
    public AudioSource Punch, Windup;
    public ParticleSystem WindupParticles;
    public InputAction Stick = new InputAction("Punch");

    public Vector2 Axis
    {
        get => Arm.PunchAxis;
        set => Engine.Get<NetworkVariable<Vector2>>(Arm, "_punchAxis").Value = value;
    }

    public float Distance
    {
        get => Arm.PunchDistance;
        set => Engine.Get<NetworkVariable<float>>(Arm, "_punchDistance").Value = value;
    }
}

/// <summary>
/// The mech as a scene holds it: MechTasks (with a low pressure task) above the legs and arms
/// stations, each with its station camera, plus a main camera. Spawned on a started host.
/// </summary>
public sealed class Mech
{
    public const float Threshold = 10f, LegLength = 2f, Ratio = 2f, Magnitude = 5f;
    public const float MinimumCharge = 0.5f, WoundUpper = 60f, WoundLower = 90f, LimpUpper = 20f, MaxAngle = 30f;

    public GameObject Root, MainCamera, LegsCamera, ArmsCamera;
    public MechTasks Tasks;
    public LowPressureTask Pressure;
    public MechLegs Legs;
    public MechLeg Left = new MechLeg(), Right = new MechLeg();
    public MechArms Arms;
    public MechArm LeftArm = new MechArm(), RightArm = new MechArm();
    public AudioClip Wind = Clip("wind"), Motor = Clip("motor"), Lock = Clip("lock"), Release = Clip("release"),
        Resonate = Clip("resonate"), Charged = Clip("charged");

    /// <summary>Sets serialized fields as a scene would: name, value, name, value...</summary>
    public static T Set<T>(T target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
        {
            Engine.Set(target, (string)fields[i], fields[i + 1]);
        }
        return target;
    }

    public static void Near(Quaternion expected, Quaternion actual, float degrees = 0.1f)
    {
        Xunit.Assert.True(Quaternion.Angle(expected, actual) < degrees, $"expected {expected.eulerAngles}, got {actual.eulerAngles}");
    }

    public static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    public static Transform Child(Transform parent, string name, Vector3 localPosition = default)
    {
        Transform child = new GameObject(name).transform;
        child.SetParent(parent, false);
        child.localPosition = localPosition;
        return child;
    }

    public static Mech Build()
    {
        StandInTest.MakeNetworkManager().StartHost();
        Mech mech = new Mech();
        mech.MainCamera = Engine.Build("Main Camera", g =>
        {
            g.tag = "MainCamera";
            g.AddComponent<Camera>();
        });
        mech.Root = Engine.Build("Mech", g =>
        {
            g.AddComponent<NetworkObject>();
            mech.Tasks = g.AddComponent<MechTasks>();
            mech.Pressure = Set(Child(g.transform, "Low Pressure").gameObject.AddComponent<LowPressureTask>(), "_speedReduction", 100f, "_chargeReduction", 10f);
            Engine.Get<List<RepairTask>>(mech.Tasks, "_problems").Add(mech.Pressure);
            mech.BuildLegs(g.transform);
            mech.BuildArms(g.transform);
        });
        mech.Root.GetComponent<NetworkObject>().Spawn();
        return mech;
    }

    /// <summary>Adds an idle repair task with the identifier to the mech's MechTasks.</summary>
    public void AddTask(string identifier)
    {
        Engine.Get<List<RepairTask>>(Tasks, "_problems").Add(Set(Child(Root.transform, identifier).gameObject.AddComponent<LowPressureTask>(), "Identifier", identifier));
    }

    /// <summary>The identifier of the one active task, or null when none is.</summary>
    public string ActiveTask => Tasks.Problems.SingleOrDefault(t => t.IsProblematic)?.Identifier;

    private static GameObject Station(Transform parent, string name, out GameObject view)
    {
        Transform station = Child(parent, name);
        view = Child(station, name + " Camera").gameObject;
        view.tag = "MainCamera";
        view.AddComponent<Camera>();
        view.AddComponent<MechCamera>();
        view.SetActive(false);
        return station.gameObject;
    }

    private void BuildLegs(Transform root)
    {
        GameObject station = Station(root, "Legs", out LegsCamera);
        Legs = Set(station.AddComponent<MechLegs>(), "_mechCamera", LegsCamera.GetComponent<MechCamera>(), "_legLength", LegLength,
            "_leftLeg", BuildLeg(Left, station.transform, true), "_rightLeg", BuildLeg(Right, station.transform, false));
        Engine.Set(Left.Physics, "_otherLeg", Right.Physics);
        Engine.Set(Right.Physics, "_otherLeg", Left.Physics);
    }

    private static LegPhysics BuildLeg(MechLeg leg, Transform station, bool isLeft)
    {
        GameObject g = Child(station, isLeft ? "Left Leg" : "Right Leg", new Vector3(isLeft ? -1 : 1, 0, 0)).gameObject;
        leg.Thigh = Child(g.transform, "Thigh");
        leg.Calf = Child(leg.Thigh, "Calf", new Vector3(0, -1, 0));
        leg.Foot = Child(leg.Calf, "Foot", new Vector3(0, -1, 0));
        Set(g.AddComponent<LegDisplay>(), "_thigh", leg.Thigh, "_calf", leg.Calf, "_foot", leg.Foot, "_conformPercent", 0.01f, "_bentConformPercent", 0.01f);
        leg.Oscillator = Set(g.GetComponent<LegOscillator>(), "_toOscillate", leg.Thigh, "_oscillationSpeed", 20f, "_oscillationFalloff", 10f, "OscillationMagnitude", Magnitude);
        leg.Physics = Set(g.GetComponent<LegPhysics>(), "_stepInput", InputActionReference.Create(leg.Step), "_kneeInput", InputActionReference.Create(leg.Knee),
            "UngroundThreshold", Threshold, "_isLeft", isLeft, "_legLength", LegLength, "_angularRatio", Ratio, "_targetLeniency", 1f,
            "_swingAcceleration", 3000f, "_swingDamper", 1000f, "_forwardDragReduction", 1f, "_kickWindupFactor", 0.02f);

        Set(g.AddComponent<LegMotorSound>(), "_deltaVolumeMinimum", 10f, "_deltaVolumeDivisor", 100f, "_volumeSpeed", 0.5f,
            "_deltaPitchMaxMin", new Vector2(2f, 0.5f), "_deltaPitchSlope", 1.1f, "_deltaPitchCenter", 50f, "_pitchSpeed", 0.5f);
        leg.Motor = g.GetComponent<AudioSource>();
        leg.Motor.clip = Clip("leg motor");
        leg.Kick = Breaker(leg.Foot.gameObject.AddComponent<LegKick>());

        GameObject charge = Child(g.transform, "Kick Charge").gameObject;
        KickChargeup chargeup = charge.AddComponent<KickChargeup>();
        leg.ChargeParticles = charge.GetComponent<ParticleSystem>();
        leg.ChargeSound = charge.GetComponent<AudioSource>();
        leg.ChargeSound.clip = Clip("kick charge");
        Transform shine = Child(charge.transform, "Shine");
        leg.Shine = shine.gameObject.AddComponent<ParticleSystem>();
        ParticleSystem.MainModule main = leg.Shine.main;
        main.startSizeY = new ParticleSystem.MinMaxCurve(2f);
        leg.ShineSound = shine.gameObject.AddComponent<AudioSource>();
        leg.ShineSound.clip = Clip("shine");
        leg.ShineSound.loop = true;
        leg.ShineSound.volume = 0f;
        Set(chargeup, "_chargeParticles", leg.ChargeParticles, "_chargeSound", leg.ChargeSound, "_shineParticles", leg.Shine, "_shineSound", leg.ShineSound,
            "_basePitch", 1f, "_fullPullbackPitch", 2f);
        return leg.Physics;
    }

    /// <summary>A breaker's reach: a sphere of radius 0.5 at its position.</summary>
    public static T Breaker<T>(T breaker) where T : ObstacleBreaker => Set(breaker, "_breakRadius", 0.5f, "_maxBreakIntersects", 8);

    private void BuildArms(Transform root)
    {
        GameObject station = Station(root, "Arms", out ArmsCamera);
        ResonateSounds resonance = Child(station.transform, "Resonance").gameObject.AddComponent<ResonateSounds>();
        Set(resonance, "_resonateClips", new[] { Resonate });
        Arms = Set(station.AddComponent<MechArms>(), "_mechCamera", ArmsCamera.GetComponent<MechCamera>(),
            "_leftArm", BuildArm(LeftArm, station.transform, true, resonance), "_rightArm", BuildArm(RightArm, station.transform, false, resonance));
    }

    private PunchArm BuildArm(MechArm arm, Transform station, bool isLeft, ResonateSounds resonance)
    {
        GameObject g = Child(station, isLeft ? "Left Arm" : "Right Arm", new Vector3(isLeft ? -1 : 1, 1, 0)).gameObject;
        arm.Shoulder = Child(g.transform, "Shoulder");
        arm.Upper = Child(arm.Shoulder, "Upper");
        arm.Lower = Child(arm.Upper, "Lower", new Vector3(0, 0, 1));
        arm.Arm = Set(g.AddComponent<PunchArm>(), "_punchInput", InputActionReference.Create(arm.Stick), "_upper", arm.Upper, "_lower", arm.Lower,
            "_isLeft", isLeft, "_maxAngle", MaxAngle, "_woundUpperAngle", WoundUpper, "_woundLowerAngle", WoundLower, "_limpUpperAngle", LimpUpper,
            "_windupSpeed", 0.01f, "_rotateSpeed", 0.01f, "_limpPushback", 2f, "MinimumCharge", MinimumCharge,
            "_punchSpeed", 0.01f, "_punchInertia", 1.5f, "_retractSpeed", 0.01f, "_retractTime", 0.5f);
        Set(arm.Shoulder.gameObject.AddComponent<ArmOscillator>(), "_oscillationMagnitude", 10f, "_oscillationSpeed", 20f, "_oscillationFalloff", 2f);

        Transform fist = Child(arm.Lower, "Fist", new Vector3(0, 0, 1));
        for (int i = 0; i < 4; i++)
        {
            arm.FingerBases[i] = Child(fist, "Finger Base " + i);
            arm.FingerTips[i] = Child(arm.FingerBases[i], "Finger Tip " + i);
        }
        arm.Thumb = Child(fist, "Thumb");
        arm.Fist = Set(Breaker(fist.gameObject.AddComponent<MechFist>()), "_fingerBases", arm.FingerBases, "_fingerTips", arm.FingerTips, "_thumbTip", arm.Thumb,
            "_baseFistBonus", 0.2f, "_perFingerBonus", 0.1f);

        GameObject sound = Child(g.transform, "Punch Sound").gameObject;
        Set(sound.AddComponent<PunchSound>(), "_resonance", resonance, "_windClip", Wind, "_motorClips", new[] { Motor }, "_lockClip", Lock, "_releaseClips", new[] { Release });
        arm.Punch = sound.GetComponent<AudioSource>();
        GameObject windup = Child(g.transform, "Windup").gameObject;
        Set(windup.AddComponent<PunchWindup>(), "_fullVolumeChargePercent", 0.5f, "_punchVolumeExhaustion", 1f, "_basePitch", 1f, "_fullyWoundPitch", 2f, "_chargedClip", Charged);
        arm.Windup = windup.GetComponent<AudioSource>();
        arm.WindupParticles = windup.GetComponent<ParticleSystem>();
        return arm.Arm;
    }
}

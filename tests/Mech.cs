using System;

using Unity.Netcode;

using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>One leg of the legs station: its physics, display, motor sound, kick charge and kick.</summary>
public sealed class MechLeg
{
    public LegPhysics Physics;
    public LegOscillator Oscillator;
    public AudioSource Motor;
    public Transform Thigh, Calf, Foot;
    public LegKick Kick;
    public ParticleSystem ChargeParticles, Shine;
    public AudioSource ChargeSound, ShineSound;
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
        Engine.Set(Physics, "_velocity", velocity);
        Engine.Set(Physics, "_thighTarget", angle + velocity);
        Engine.Set(Physics, "KneeBent", bent);
    }

    /// <summary>Whether the oscillator restarted its wobble in the last frame.</summary>
    public bool Wobbling => Engine.Get<float>(Oscillator, "_oscillationTime") < 0.1f;
}

/// <summary>One arm of the arms station: the arm, its wobble, fist and sounds.</summary>
public sealed class MechArm
{
    public PunchArm Arm;
    public Transform Shoulder, Upper, Lower;
    public MechFist Fist;
    public Transform[] FingerBases = new Transform[4], FingerTips = new Transform[4];
    public Transform Thumb;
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

    public GameObject Root;
    public MechTasks Tasks;
    public LowPressureTask Pressure;
    public MechLegs Legs;
    public MechLeg Left = new MechLeg(), Right = new MechLeg();
    public MechArms Arms;
    public MechArm LeftArm = new MechArm(), RightArm = new MechArm();
    public GameObject MainCamera, LegsCamera, ArmsCamera;
    public AudioSource Resonance;
    public AudioClip Wind = Clip("wind"), Motor = Clip("motor"), Lock = Clip("lock"), Release = Clip("release"),
        Resonate = Clip("resonate"), Charged = Clip("charged");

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

    public static Mech Build(Vector3 position = default)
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
            g.transform.position = position;
            g.AddComponent<NetworkObject>();
            mech.Tasks = g.AddComponent<MechTasks>();
            mech.Pressure = Child(g.transform, "Low Pressure").gameObject.AddComponent<LowPressureTask>();
            Engine.Set(mech.Pressure, "_speedReduction", 100f);
            Engine.Set(mech.Pressure, "_chargeReduction", 10f);
            Engine.Get<System.Collections.Generic.List<RepairTask>>(mech.Tasks, "_problems").Add(mech.Pressure);
            mech.BuildLegs(g.transform);
            mech.BuildArms(g.transform);
        });
        mech.Root.GetComponent<NetworkObject>().Spawn();
        return mech;
    }

    /// <summary>Adds an idle repair task with the identifier to the mech's MechTasks.</summary>
    public RepairTask AddTask(string identifier)
    {
        RepairTask task = Child(Root.transform, identifier).gameObject.AddComponent<LowPressureTask>();
        Engine.Set(task, "Identifier", identifier);
        Engine.Get<System.Collections.Generic.List<RepairTask>>(Tasks, "_problems").Add(task);
        return task;
    }

    /// <summary>The identifier of the one active task, or null when none is.</summary>
    public string ActiveTask => System.Linq.Enumerable.SingleOrDefault(Tasks.Problems, t => t.IsProblematic)?.Identifier;

    private static GameObject Station(Transform parent, string name, out MechCamera camera)
    {
        Transform station = Child(parent, name);
        Transform view = Child(station, name + " Camera");
        view.tag = "MainCamera";
        view.gameObject.AddComponent<Camera>();
        camera = view.gameObject.AddComponent<MechCamera>();
        view.gameObject.SetActive(false);
        return station.gameObject;
    }

    private void BuildLegs(Transform root)
    {
        GameObject station = Station(root, "Legs", out MechCamera camera);
        LegsCamera = camera.gameObject;
        Legs = station.AddComponent<MechLegs>();
        Engine.Set(Legs, "_mechCamera", camera);
        Engine.Set(Legs, "_legLength", LegLength);
        Engine.Set(Legs, "_leftLeg", BuildLeg(Left, station.transform, true));
        Engine.Set(Legs, "_rightLeg", BuildLeg(Right, station.transform, false));
        Engine.Set(Left.Physics, "_otherLeg", Right.Physics);
        Engine.Set(Right.Physics, "_otherLeg", Left.Physics);
    }

    private static LegPhysics BuildLeg(MechLeg leg, Transform station, bool isLeft)
    {
        GameObject g = Child(station, isLeft ? "Left Leg" : "Right Leg", new Vector3(isLeft ? -1 : 1, 0, 0)).gameObject;
        leg.Thigh = Child(g.transform, "Thigh");
        leg.Calf = Child(leg.Thigh, "Calf", new Vector3(0, -1, 0));
        leg.Foot = Child(leg.Calf, "Foot", new Vector3(0, -1, 0));

        LegDisplay display = g.AddComponent<LegDisplay>();
        leg.Physics = g.GetComponent<LegPhysics>();
        leg.Oscillator = g.GetComponent<LegOscillator>();
        Engine.Set(display, "_thigh", leg.Thigh);
        Engine.Set(display, "_calf", leg.Calf);
        Engine.Set(display, "_foot", leg.Foot);
        Engine.Set(display, "_conformPercent", 0.01f);
        Engine.Set(display, "_bentConformPercent", 0.01f);
        Engine.Set(leg.Oscillator, "_toOscillate", leg.Thigh);
        Engine.Set(leg.Oscillator, "_oscillationSpeed", 20f);
        Engine.Set(leg.Oscillator, "_oscillationFalloff", 10f);
        Engine.Set(leg.Oscillator, "OscillationMagnitude", Magnitude);

        LegPhysics physics = leg.Physics;
        Engine.Set(physics, "_stepInput", InputActionReference.Create(leg.Step));
        Engine.Set(physics, "_kneeInput", InputActionReference.Create(leg.Knee));
        Engine.Set(physics, "UngroundThreshold", Threshold);
        Engine.Set(physics, "_isLeft", isLeft);
        Engine.Set(physics, "_legLength", LegLength);
        Engine.Set(physics, "_angularRatio", Ratio);
        Engine.Set(physics, "_targetLeniency", 1f);
        Engine.Set(physics, "_swingAcceleration", 3000f);
        Engine.Set(physics, "_swingDamper", 1000f);
        Engine.Set(physics, "_forwardDragReduction", 1f);
        Engine.Set(physics, "_kickWindupFactor", 0.02f);

        g.AddComponent<LegMotorSound>();
        leg.Motor = g.GetComponent<AudioSource>();
        leg.Motor.clip = Clip("leg motor");
        Engine.Set(g.GetComponent<LegMotorSound>(), "_deltaVolumeMinimum", 10f);
        Engine.Set(g.GetComponent<LegMotorSound>(), "_deltaVolumeDivisor", 100f);
        Engine.Set(g.GetComponent<LegMotorSound>(), "_volumeSpeed", 0.5f);
        Engine.Set(g.GetComponent<LegMotorSound>(), "_deltaPitchMaxMin", new Vector2(2f, 0.5f));
        Engine.Set(g.GetComponent<LegMotorSound>(), "_deltaPitchSlope", 1.1f);
        Engine.Set(g.GetComponent<LegMotorSound>(), "_deltaPitchCenter", 50f);
        Engine.Set(g.GetComponent<LegMotorSound>(), "_pitchSpeed", 0.5f);

        leg.Kick = leg.Foot.gameObject.AddComponent<LegKick>();
        Breaker(leg.Kick);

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
        Engine.Set(chargeup, "_chargeParticles", leg.ChargeParticles);
        Engine.Set(chargeup, "_chargeSound", leg.ChargeSound);
        Engine.Set(chargeup, "_shineParticles", leg.Shine);
        Engine.Set(chargeup, "_shineSound", leg.ShineSound);
        Engine.Set(chargeup, "_basePitch", 1f);
        Engine.Set(chargeup, "_fullPullbackPitch", 2f);
        return physics;
    }

    /// <summary>A breaker's reach: a sphere of radius 0.5 at its position.</summary>
    public static void Breaker(ObstacleBreaker breaker)
    {
        Engine.Set(breaker, "_breakRadius", 0.5f);
        Engine.Set(breaker, "_maxBreakIntersects", 8);
    }

    private void BuildArms(Transform root)
    {
        GameObject station = Station(root, "Arms", out MechCamera camera);
        ArmsCamera = camera.gameObject;
        Arms = station.AddComponent<MechArms>();
        Engine.Set(Arms, "_mechCamera", camera);
        Transform resonance = Child(station.transform, "Resonance");
        resonance.gameObject.AddComponent<ResonateSounds>();
        Resonance = resonance.GetComponent<AudioSource>();
        Engine.Set(resonance.GetComponent<ResonateSounds>(), "_resonateClips", new[] { Resonate });
        Engine.Set(Arms, "_leftArm", BuildArm(LeftArm, station.transform, true, resonance.GetComponent<ResonateSounds>()));
        Engine.Set(Arms, "_rightArm", BuildArm(RightArm, station.transform, false, resonance.GetComponent<ResonateSounds>()));
    }

    private PunchArm BuildArm(MechArm arm, Transform station, bool isLeft, ResonateSounds resonance)
    {
        GameObject g = Child(station, isLeft ? "Left Arm" : "Right Arm", new Vector3(isLeft ? -1 : 1, 1, 0)).gameObject;
        arm.Arm = g.AddComponent<PunchArm>();
        arm.Shoulder = Child(g.transform, "Shoulder");
        arm.Upper = Child(arm.Shoulder, "Upper");
        arm.Lower = Child(arm.Upper, "Lower", new Vector3(0, 0, 1));
        Engine.Set(arm.Arm, "_punchInput", InputActionReference.Create(arm.Stick));
        Engine.Set(arm.Arm, "_upper", arm.Upper);
        Engine.Set(arm.Arm, "_lower", arm.Lower);
        Engine.Set(arm.Arm, "_isLeft", isLeft);
        Engine.Set(arm.Arm, "_maxAngle", MaxAngle);
        Engine.Set(arm.Arm, "_woundUpperAngle", WoundUpper);
        Engine.Set(arm.Arm, "_woundLowerAngle", WoundLower);
        Engine.Set(arm.Arm, "_limpUpperAngle", LimpUpper);
        Engine.Set(arm.Arm, "_windupSpeed", 0.01f);
        Engine.Set(arm.Arm, "_rotateSpeed", 0.01f);
        Engine.Set(arm.Arm, "_limpPushback", 2f);
        Engine.Set(arm.Arm, "MinimumCharge", MinimumCharge);
        Engine.Set(arm.Arm, "_punchSpeed", 0.01f);
        Engine.Set(arm.Arm, "_punchInertia", 1.5f);
        Engine.Set(arm.Arm, "_retractSpeed", 0.01f);
        Engine.Set(arm.Arm, "_retractTime", 0.5f);

        ArmOscillator wobble = arm.Shoulder.gameObject.AddComponent<ArmOscillator>();
        Engine.Set(wobble, "_oscillationMagnitude", 10f);
        Engine.Set(wobble, "_oscillationSpeed", 20f);
        Engine.Set(wobble, "_oscillationFalloff", 2f);

        Transform fist = Child(arm.Lower, "Fist", new Vector3(0, 0, 1));
        arm.Fist = fist.gameObject.AddComponent<MechFist>();
        Breaker(arm.Fist);
        for (int i = 0; i < 4; i++)
        {
            arm.FingerBases[i] = Child(fist, "Finger Base " + i);
            arm.FingerTips[i] = Child(arm.FingerBases[i], "Finger Tip " + i);
        }
        arm.Thumb = Child(fist, "Thumb");
        Engine.Set(arm.Fist, "_fingerBases", arm.FingerBases);
        Engine.Set(arm.Fist, "_fingerTips", arm.FingerTips);
        Engine.Set(arm.Fist, "_thumbTip", arm.Thumb);
        Engine.Set(arm.Fist, "_baseFistBonus", 0.2f);
        Engine.Set(arm.Fist, "_perFingerBonus", 0.1f);

        GameObject sound = Child(g.transform, "Punch Sound").gameObject;
        PunchSound punchSound = sound.AddComponent<PunchSound>();
        arm.Punch = sound.GetComponent<AudioSource>();
        Engine.Set(punchSound, "_resonance", resonance);
        Engine.Set(punchSound, "_windClip", Wind);
        Engine.Set(punchSound, "_motorClips", new[] { Motor });
        Engine.Set(punchSound, "_lockClip", Lock);
        Engine.Set(punchSound, "_releaseClips", new[] { Release });

        GameObject windup = Child(g.transform, "Windup").gameObject;
        PunchWindup punchWindup = windup.AddComponent<PunchWindup>();
        arm.Windup = windup.GetComponent<AudioSource>();
        arm.WindupParticles = windup.GetComponent<ParticleSystem>();
        Engine.Set(punchWindup, "_fullVolumeChargePercent", 0.5f);
        Engine.Set(punchWindup, "_punchVolumeExhaustion", 1f);
        Engine.Set(punchWindup, "_basePitch", 1f);
        Engine.Set(punchWindup, "_fullyWoundPitch", 2f);
        Engine.Set(punchWindup, "_chargedClip", Charged);
        return arm.Arm;
    }
}

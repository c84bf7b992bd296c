using System;

using UnityEngine;

/// <summary>
/// Scene parts for the player's physics jobs (floors and walls are BoxColliders) and parts added to
/// the player prefab before it is spawned (PlayerBuilder.SpawnLocal's extend).
/// </summary>
public static class World
{
    public static readonly AudioClip StepClip = Clip("step"), DefaultClip = Clip("default ground"), MaterialClip = Clip("metal");

    public static AudioClip Clip(string name)
    {
        return AudioClip.Create(name, 44100, 1, 44100, false);
    }

    public static BoxCollider Box(string name, Vector3 center, Vector3 size, Action<GameObject> setup = null)
    {
        BoxCollider box = null;
        Engine.Build(name, g =>
        {
            g.transform.position = center;
            box = g.AddComponent<BoxCollider>();
            box.size = size;
            setup?.Invoke(g);
        });
        return box;
    }

    /// <summary>A wide floor whose top is at the given height.</summary>
    public static BoxCollider Floor(float top = 0f, Action<GameObject> setup = null)
    {
        return Box("Floor", new Vector3(0, top - 0.5f, 0), new Vector3(40, 1, 40), setup);
    }

    public static Transform Child(Transform parent, string name, Vector3 localPosition)
    {
        Transform child = new GameObject(name).transform;
        child.SetParent(parent, false);
        child.localPosition = localPosition;
        return child;
    }

    public static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Xunit.Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"expected {expected}, got {actual}");
    }

    public static void Set(object target, params (string field, object value)[] fields)
    {
        foreach ((string field, object value) in fields)
        {
            Engine.Set(target, field, value);
        }
    }

    /// <summary>Runs frames until done holds or the time is up; whether it holds.</summary>
    public static bool RunUntil(Func<bool> done, float seconds)
    {
        for (float t = 0f; t < seconds && !done(); t += Engine.FrameTime)
        {
            Engine.Frame();
        }
        return done();
    }

    /// <summary>Frames of the fixed step's length.</summary>
    public static void Steps(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
        }
    }

    /// <summary>The Player layer for the whole player, as the game's player prefab has it.</summary>
    public static void OnPlayerLayer(PlayerRig rig)
    {
        rig.Root.AddComponent<PlayerLayer>();
    }

    /// <summary>
    /// Legs as the body animation needs them: the root is the pelvis (hips at its origin, the upper
    /// half above), each leg a thigh and a shin of 0.6. The colliders hold the body above the hips;
    /// SwingLegs adds the legs' reach below (1.04 with the swing-grounded bends of 30 and -60).
    /// </summary>
    public static void Legs(PlayerRig rig)
    {
        OnPlayerLayer(rig);
        Transform root = rig.Root.transform;
        CharacterController walk = root.GetComponent<CharacterController>();
        CapsuleCollider body = root.GetComponent<CapsuleCollider>();
        walk.height = body.height = 1f;
        walk.center = body.center = new Vector3(0, 0.5f, 0);
        SphereCollider feet = root.GetComponent<SphereCollider>();
        feet.radius = 0.25f;
        feet.center = new Vector3(0, 0.25f, 0);
        Engine.Set(rig.Movement, "_walkSpeed", 6f);

        Transform[] legs = new Transform[4];
        for (int side = 0; side < 2; side++)
        {
            string name = side == 0 ? "Left" : "Right";
            legs[2 * side] = Child(root, name + " Thigh", new Vector3(side == 0 ? -0.15f : 0.15f, 0, 0));
            legs[2 * side + 1] = Child(legs[2 * side], name + " Shin", new Vector3(0, -0.6f, 0));
        }
        StepSound step = Child(root, "Step Sound", Vector3.zero).gameObject.AddComponent<StepSound>();
        Set(step, ("_stepClips", new[] { StepClip }), ("_defaultMaterialClips", new[] { DefaultClip }), ("_pitchVariance", 0.1f));
        (string, object)[] legFields = { ("_upperLeftLeg", legs[0]), ("_lowerLeftLeg", legs[1]), ("_upperRightLeg", legs[2]), ("_lowerRightLeg", legs[3]), ("_upperLength", 0.6f), ("_lowerLength", 0.6f) };

        WalkLegs walkLegs = rig.Root.AddComponent<WalkLegs>();
        Set(walkLegs, legFields);
        Set(walkLegs, ("_audio", step), ("_maxLength", 1.15f), ("_restStandTime", 0.1f), ("_standSpeed", 100f), ("_standPlanar", new Vector2(0, -0.95f)),
            ("_liftSpeed", 5f), ("_plantDistance", 0.3f), ("_liftHorizontal", 0f), ("_liftHorizontalMult", -0.5f), ("_liftVertical", 0.2f), ("_liftVerticalMult", 1f));

        SwingLegs swingLegs = rig.Root.AddComponent<SwingLegs>();
        Set(swingLegs, legFields);
        Set(swingLegs, ("_rotateSpeed", 10f), ("_upperDefaultBend", 30f), ("_lowerDefaultBend", -60f));

        PelvisControl pelvis = rig.Root.AddComponent<PelvisControl>();
        Set(pelvis, ("_upperHalf", rig.UpperHalf), ("_torso", rig.Torso), ("_leftConnector", Child(root, "Left Connector", new Vector3(-0.1f, 0, 0))),
            ("_rightConnector", Child(root, "Right Connector", new Vector3(0.1f, 0, 0))), ("_pelvisWidth", 0.15f), ("_maxAngle", 60f), ("_walkingMaxAngle", 30f), ("_realignSpeed", 5f));
    }

    /// <summary>A leg's transform in a spawned player with Legs: "_upperLeftLeg" and so on.</summary>
    public static Transform Leg(PlayerRig rig, string field)
    {
        return Engine.Get<Transform>(rig.Root.GetComponent<WalkLegs>(), field);
    }

    /// <summary>Where a shin ends.</summary>
    public static Vector3 Foot(Transform shin)
    {
        return shin.position - shin.up * 0.6f;
    }
}

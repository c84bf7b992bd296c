/*
 * Builds physics scenes for the tests: boxes, a floor, child transforms, reflection setters and
 * loops that step frames. Legs turns a spawned rig into a walking one. It shares one set of thigh
 * and shin transforms between WalkLegs and SwingLegs, and adds a step sound and PelvisControl.
 */
using System;

using UnityEngine;

// Scene and player prefab parts for the physics jobs.
public static class World
{
    public static readonly AudioClip StepClip = Clip("step"), DefaultClip = Clip("default ground"), MaterialClip = Clip("metal");

    /// <summary>
    /// 44100 samples at 44100 Hz on one channel, so the clip is one second long.
    /// </summary>
    public static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    public static BoxCollider Box(string name, Vector3 center, Vector3 size, Action<GameObject> setup = null) => Engine.Build(name, g =>
    {
        g.transform.position = center;
        g.AddComponent<BoxCollider>().size = size;
        setup?.Invoke(g);
    }).GetComponent<BoxCollider>();

    /// <summary>
    /// The 1-thick slab is centred half a unit below top, so its upper face sits at top; for
    /// example, top 0 puts the centre at y -0.5.
    /// </summary>
    public static BoxCollider Floor(float top = 0f, Action<GameObject> setup = null) => Box("Floor", new Vector3(0, top - 0.5f, 0), new Vector3(40, 1, 40), setup);

    public static Transform Child(Transform parent, string name, Vector3 localPosition)
    {
        Transform child = new GameObject(name).transform;
        // Passing false keeps localPosition relative to the parent instead of holding the world
        // position.
        child.SetParent(parent, false);
        child.localPosition = localPosition;
        return child;
    }

    public static void AssertNear(Vector3 expected, Vector3 actual) => Xunit.Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"got {actual}");

    public static void Set(object target, params (string field, object value)[] fields)
    {
        foreach ((string field, object value) in fields) Engine.Set(target, field, value);
    }

    public static bool RunUntil(Func<bool> done, float seconds)
    {
        // done is checked before each frame and time advances by Engine.FrameTime. done is checked
        // once more at the end, so a condition met on the last frame still passes. With 0.02 s
        // frames, 1 s allows about 50 frames.
        for (float t = 0f; t < seconds && !done(); t += Engine.FrameTime) Engine.Frame();
        return done();
    }

    public static void Steps(int count)
    {
        for (int i = 0; i < count; i++) Engine.Frame();
    }

    public static void OnPlayerLayer(PlayerRig rig) => rig.Root.AddComponent<PlayerLayer>();

    public static void Legs(PlayerRig rig)
    {
        OnPlayerLayer(rig);
        Transform root = rig.Root.transform;
        CharacterController walk = root.GetComponent<CharacterController>();
        // A 1-tall controller centred 0.5 up puts the capsule's bottom at the root.
        walk.height = 1f;
        walk.center = new Vector3(0, 0.5f, 0);
        Engine.Set(rig.Movement, "_walkSpeed", 6f);

        // Thighs sit 0.15 either side of the root, and each shin hangs 0.6 below, matching
        // _upperLength.
        Transform leftThigh = Child(root, "Left Thigh", new Vector3(-0.15f, 0, 0)), rightThigh = Child(root, "Right Thigh", new Vector3(0.15f, 0, 0));
        (string, object)[] legFields = { ("_upperLeftLeg", leftThigh), ("_lowerLeftLeg", Child(leftThigh, "Left Shin", new Vector3(0, -0.6f, 0))),
            ("_upperRightLeg", rightThigh), ("_lowerRightLeg", Child(rightThigh, "Right Shin", new Vector3(0, -0.6f, 0))), ("_upperLength", 0.6f), ("_lowerLength", 0.6f) };
        StepSound step = Child(root, "Step Sound", Vector3.zero).gameObject.AddComponent<StepSound>();
        Set(step, ("_stepClips", new[] { StepClip }), ("_defaultMaterialClips", new[] { DefaultClip }));
        WalkLegs walkLegs = rig.Root.AddComponent<WalkLegs>();
        Set(walkLegs, legFields);
        Set(walkLegs, ("_audio", step), ("_maxLength", 1.15f), ("_restStandTime", 0.1f), ("_standSpeed", 100f), ("_standPlanar", new Vector2(0, -0.95f)),
            ("_liftSpeed", 5f), ("_plantDistance", 0.3f), ("_liftHorizontalMult", -0.5f), ("_liftVertical", 0.2f), ("_liftVerticalMult", 1f));
        // SwingLegs gets the same legFields, so both components move the same four transforms.
        SwingLegs swingLegs = rig.Root.AddComponent<SwingLegs>();
        Set(swingLegs, legFields);
        Set(swingLegs, ("_rotateSpeed", 10f), ("_upperDefaultBend", 30f), ("_lowerDefaultBend", -60f));
        Set(rig.Root.AddComponent<PelvisControl>(), ("_upperHalf", rig.UpperHalf), ("_torso", rig.Torso), ("_leftConnector", Child(root, "Left Connector", Vector3.zero)),
            ("_rightConnector", Child(root, "Right Connector", Vector3.zero)), ("_maxAngle", 60f), ("_walkingMaxAngle", 30f), ("_realignSpeed", 5f));
    }

    public static Transform Leg(PlayerRig rig, string field) => Engine.Get<Transform>(rig.Root.GetComponent<WalkLegs>(), field);

    /// <summary>
    /// 0.6 down the shin's own axis, the _lowerLength given in Legs.
    /// </summary>
    public static Vector3 Foot(Transform shin) => shin.position - shin.up * 0.6f;
}

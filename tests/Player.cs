/*
 * Builds in code a player prefab with movement, camera, face, identity, two pockets and two hands,
 * filling component references by field name through Engine.Set. Prefab creates the template and
 * its InputActions. SpawnLocal makes a new prefab, instantiates it, spawns it as the local
 * client's player object, runs a frame and then hands the instance to Of. Of gathers the
 * instance's parts through PlayerComponents and private fields into a new PlayerRig, while the
 * InputActions come from the prefab rig.
 */
using System;

using Unity.Netcode;

using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The player as the game's player prefab holds it, and the local player spawned from it.
/// </summary>
public sealed class PlayerRig
{
    public GameObject Root;
    public PlayerComponents Components;
    public PlayerMovement Movement;
    public PlayerCamera Look;
    public Camera Camera;
    public PlayerItems Items;
    public FaceSystem Face;
    public PlayerIdentity Identity;
    public NetworkObject NetworkObject;
    public GrabHand LeftHand, RightHand;
    public GestureTarget LeftGesture, RightGesture;
    public PocketArm LeftPocket, RightPocket;
    public Transform Head, Torso, UpperHalf;

    /// <summary>
    /// Prefab creates these actions, and the components read them through references made with
    /// InputActionReference.Create.
    /// </summary>
    public InputAction Move, Switch, LookDelta, LookStick;
    public InputAction LeftGrab, RightGrab, LeftUse, RightUse, LeftPocketInput, RightPocketInput;
}

public static class PlayerBuilder
{
    /// <summary>The player prefab: a template kept out of the scene. Its actions are those of the returned rig.</summary>
    public static PlayerRig Prefab()
    {
        PlayerRig rig = new PlayerRig();
        // Engine.Prefab keeps the root out of the scene as a template, so the Player tag set here
        // is carried by every instance.
        GameObject root = Engine.Prefab(new GameObject("Player"));
        root.tag = "Player";
        rig.Root = root;
        rig.Move = new InputAction("Move");
        rig.Switch = new InputAction("Switch");
        rig.LookDelta = new InputAction("Look Delta");
        rig.LookStick = new InputAction("Look");

        CharacterController walk = root.AddComponent<CharacterController>();
        walk.height = 2f;
        walk.radius = 0.5f;
        rig.NetworkObject = root.AddComponent<NetworkObject>();
        rig.Movement = root.AddComponent<PlayerMovement>();
        Engine.Set(rig.Movement, "_moveInput", InputActionReference.Create(rig.Move));
        Engine.Set(rig.Movement, "_switchInput", InputActionReference.Create(rig.Switch));
        Engine.Set(rig.Movement, "_walkSpeed", 4f);
        Engine.Set(rig.Movement, "_walkGravity", 9.81f);
        Engine.Set(rig.Movement, "_walkMaxAirtime", 0.5f);
        Engine.Set(rig.Movement, "_swingSpeed", 10f);
        root.GetComponent<CapsuleCollider>().height = 2f;

        // The upper half, torso and head nest in that order. PlayerCamera receives each one
        // separately, and Of reads them back from its _head, _torso and _upperHalf fields.
        rig.UpperHalf = Child(root.transform, "Upper Half", new Vector3(0, 0.5f, 0));
        rig.Torso = Child(rig.UpperHalf, "Torso", Vector3.zero);
        rig.Head = Child(rig.Torso, "Head", new Vector3(0, 0.4f, 0));
        Transform cameraObject = Child(rig.Head, "Player Camera", Vector3.zero);
        cameraObject.tag = "MainCamera";
        // The camera starts inactive. Of finds it with GetComponentInChildren(true), which
        // includes inactive objects, so it is found whether or not it has been switched on.
        cameraObject.gameObject.SetActive(false);
        rig.Camera = cameraObject.gameObject.AddComponent<Camera>();

        rig.Look = root.AddComponent<PlayerCamera>();
        Engine.Set(rig.Look, "_playerCamera", cameraObject);
        Engine.Set(rig.Look, "_hiddenMeshes", new MeshRenderer[0]);
        Engine.Set(rig.Look, "_deltaInput", InputActionReference.Create(rig.LookDelta));
        Engine.Set(rig.Look, "_directionInput", InputActionReference.Create(rig.LookStick));
        Engine.Set(rig.Look, "_deltaSensitivity", 0.1f);
        Engine.Set(rig.Look, "_lookSensitivity", 90f);
        Engine.Set(rig.Look, "_head", rig.Head);
        Engine.Set(rig.Look, "_torso", rig.Torso);
        Engine.Set(rig.Look, "_upperHalf", rig.UpperHalf);
        Engine.Set(rig.Look, "_headMaxBend", 30f);

        rig.Face = Child(rig.Head, "Face", Vector3.zero).gameObject.AddComponent<FaceSystem>();
        rig.Identity = root.AddComponent<PlayerIdentity>();

        // Sides -1 and 1 mirror the pockets to x -0.4 and 0.4.
        rig.LeftPocket = Pocket(root.transform, "Left Pocket", -1f);
        rig.RightPocket = Pocket(root.transform, "Right Pocket", 1f);
        rig.Items = root.AddComponent<PlayerItems>();
        Engine.Set(rig.Items, "_leftPocket", rig.LeftPocket);
        Engine.Set(rig.Items, "_rightPocket", rig.RightPocket);

        (rig.LeftHand, rig.LeftGesture) = Hand(rig, true, out rig.LeftGrab, out rig.LeftUse, out rig.LeftPocketInput);
        (rig.RightHand, rig.RightGesture) = Hand(rig, false, out rig.RightGrab, out rig.RightUse, out rig.RightPocketInput);

        // PlayerComponents is added last so that every part it refers to already exists; Of reads
        // these fields back to rebuild a rig from an instance.
        rig.Components = root.AddComponent<PlayerComponents>();
        Engine.Set(rig.Components, "Movement", rig.Movement);
        Engine.Set(rig.Components, "Camera", rig.Look);
        Engine.Set(rig.Components, "ItemSystem", rig.Items);
        Engine.Set(rig.Components, "FaceSystem", rig.Face);
        Engine.Set(rig.Components, "LeftHand", rig.LeftHand);
        Engine.Set(rig.Components, "RightHand", rig.RightHand);
        Engine.Set(rig.Components, "LeftGrapple", rig.LeftHand.GetComponent<GrappleHand>());
        Engine.Set(rig.Components, "RightGrapple", rig.RightHand.GetComponent<GrappleHand>());
        return rig;
    }

    /// <summary>Finds the rig's parts in a player made from the prefab; the actions stay the prefab's.</summary>
    public static PlayerRig Of(GameObject player, PlayerRig prefab)
    {
        PlayerComponents components = player.GetComponent<PlayerComponents>();
        return new PlayerRig
        {
            Root = player,
            Components = components,
            Movement = components.Movement,
            Look = components.Camera,
            Camera = player.GetComponentInChildren<Camera>(true),
            Items = components.ItemSystem,
            Face = components.FaceSystem,
            Identity = player.GetComponent<PlayerIdentity>(),
            NetworkObject = player.GetComponent<NetworkObject>(),
            LeftHand = components.LeftHand,
            RightHand = components.RightHand,
            LeftGesture = components.LeftHand.GestureSystem,
            RightGesture = components.RightHand.GestureSystem,
            LeftPocket = Engine.Get<PocketArm>(components.ItemSystem, "_leftPocket"),
            RightPocket = Engine.Get<PocketArm>(components.ItemSystem, "_rightPocket"),
            Head = Engine.Get<Transform>(components.Camera, "_head"),
            Torso = Engine.Get<Transform>(components.Camera, "_torso"),
            UpperHalf = Engine.Get<Transform>(components.Camera, "_upperHalf"),
            Move = prefab.Move, Switch = prefab.Switch, LookDelta = prefab.LookDelta, LookStick = prefab.LookStick,
            LeftGrab = prefab.LeftGrab, RightGrab = prefab.RightGrab, LeftUse = prefab.LeftUse, RightUse = prefab.RightUse,
            LeftPocketInput = prefab.LeftPocketInput, RightPocketInput = prefab.RightPocketInput
        };
    }

    /// <summary>Starts a host (when no session runs), spawns the local player at the position and runs its first frame; extend adds parts to the prefab first.</summary>
    public static PlayerRig SpawnLocal(Vector3 position, Action<PlayerRig> extend = null)
    {
        // A session already running as server is reused. Otherwise a manager is made if none
        // exists and a host is started, so the player can belong to the local client.
        if (NetworkManager.Singleton == null)
        {
            StandInTest.MakeNetworkManager();
        }
        if (!NetworkManager.Singleton.IsServer)
        {
            NetworkManager.Singleton.StartHost();
        }
        // A new prefab per call gives each spawned player its own actions, and extend changes that
        // template before it is copied.
        PlayerRig prefab = Prefab();
        extend?.Invoke(prefab);
        GameObject player = UnityEngine.Object.Instantiate(prefab.Root, position, Quaternion.identity);
        // Spawning it as LocalClientId's player object makes this peer own it as its player.
        player.GetComponent<NetworkObject>().SpawnAsPlayerObject(NetworkManager.Singleton.LocalClientId);
        // One frame runs before the rig is read, and Of then reads the instance's parts rather
        // than the prefab's.
        Engine.Frame();
        return Of(player, prefab);
    }

    /// <summary>
    /// Because SetParent does not keep the world position, the localPosition set next is relative
    /// to the parent.
    /// </summary>
    private static Transform Child(Transform parent, string name, Vector3 localPosition)
    {
        Transform child = new GameObject(name).transform;
        child.SetParent(parent, false);
        child.localPosition = localPosition;
        return child;
    }

    private static PocketArm Pocket(Transform root, string name, float side)
    {
        // Side -1 puts the arm at (-0.4, 0.2, 0) and side 1 at (0.4, 0.2, 0). The pocket hand is
        // the arm's first child, so GetChild(0) below finds it and the three fingers nest under
        // it.
        Transform arm = Child(root, name, new Vector3(0.4f * side, 0.2f, 0));
        Child(arm, "Pocket Hand", new Vector3(0, -0.3f, 0));
        PocketArm pocket = arm.gameObject.AddComponent<PocketArm>();
        Engine.Set(pocket, "_armMaxAngle", 90f);
        Engine.Set(pocket, "_handMaxAngle", 20f);
        Engine.Set(pocket, "_retractionSpeed", 2f);
        foreach (string finger in new[] { "_pinkyFinger", "_pointerFinger", "_thumb" })
        {
            Engine.Set(pocket, finger, Child(arm.GetChild(0), finger, Vector3.zero));
        }
        return pocket;
    }

    /// <summary>
    /// Makes one hand: a body with four finger transforms, a gesture target on the upper half
    /// joined to the hand's Rigidbody by a spring, the grapple settings, and three actions named
    /// after the side that reach the rig through out parameters.
    /// </summary>
    private static (GrabHand, GestureTarget) Hand(PlayerRig rig, bool isLeft, out InputAction grab, out InputAction use, out InputAction pocket)
    {
        string side = isLeft ? "Left" : "Right";
        float x = isLeft ? -0.5f : 0.5f;
        Transform hand = Child(rig.Root.transform, side + " Hand", new Vector3(x, 0.3f, 0.5f));
        hand.gameObject.AddComponent<SphereCollider>();
        GrabHand grabHand = hand.gameObject.AddComponent<GrabHand>();
        SpringJoint grappleJoint = hand.GetComponent<SpringJoint>();
        grappleJoint.spring = 50f;
        grappleJoint.damper = 5f;
        Engine.Set(hand.GetComponent<HandReturn>(), "_detectionMax", 2f);
        BigFingers fingers = hand.GetComponent<BigFingers>();
        Engine.Set(fingers, "_fingerLength", 0.2f);
        Engine.Set(fingers, "_rotateSpeed", 10f);
        foreach (string finger in new[] { "_northFinger", "_southFinger", "_eastFinger", "_westFinger" })
        {
            Engine.Set(fingers, finger, Child(hand, finger, new Vector3(0, 0, 0.1f)));
        }

        Transform target = Child(rig.UpperHalf, side + " Gesture Target", new Vector3(x, 0, 0.5f));
        SpringJoint gestureJoint = target.gameObject.AddComponent<SpringJoint>();
        gestureJoint.spring = 100f;
        gestureJoint.damper = 10f;
        gestureJoint.connectedBody = hand.GetComponent<Rigidbody>();
        GestureTarget gesture = target.gameObject.AddComponent<GestureTarget>();
        Engine.Set(gesture, "_gestureFingers", fingers);
        Engine.Set(gesture, "_gestureTorque", 1f);
        Engine.Set(gesture, "_gestures", Gestures(rig.UpperHalf, x));

        GrappleHand grapple = hand.GetComponent<GrappleHand>();
        Engine.Set(grapple, "_gestureSystem", gesture);
        Engine.Set(grapple, "_grappleLength", 20f);
        Engine.Set(grapple, "_grappleRadius", 0.5f);
        Engine.Set(grapple, "_grappleSurfaceSpacing", 0.1f);

        grab = new InputAction(side + " Grab");
        use = new InputAction(side + " Use");
        pocket = new InputAction(side + " Pocket");
        Engine.Set(grabHand, "_grabInput", InputActionReference.Create(grab));
        Engine.Set(grabHand, "_useInput", InputActionReference.Create(use));
        Engine.Set(grabHand, "_pocketInput", InputActionReference.Create(pocket));
        Engine.Set(grabHand, "IsLeft", isLeft);
        Engine.Set(grabHand, "_grabRange", 3f);
        Engine.Set(grabHand, "GestureSystem", gesture);
        return (grabHand, gesture);
    }

    /// <summary>One pose per GestureTarget.Gesture value, in order: each a little further forward, its finger angle 10 × its index.</summary>
    private static Array Gestures(Transform relative, float x)
    {
        // GestureData is a private nested type, so it is found only by asking for non-public
        // nested types, and the array is created with it as the element type.
        Type dataType = typeof(GestureTarget).GetNestedType("GestureData", System.Reflection.BindingFlags.NonPublic);
        // The array holds one entry per Gesture enum value, so adding a gesture adds a pose.
        Array gestures = Array.CreateInstance(dataType, Enum.GetValues(typeof(GestureTarget.Gesture)).Length);
        for (int i = 0; i < gestures.Length; i++)
        {
            object data = Activator.CreateInstance(dataType);
            // Index 0 sits at z 0.5 with finger angle 0, and index 3 at z 0.8 with angle 30.
            Engine.Set(data, "Pos", new Vector3(x, 0, 0.5f + 0.1f * i));
            Engine.Set(data, "Rot", Quaternion.identity);
            Engine.Set(data, "Relative", relative);
            Engine.Set(data, "FingerRot", 10f * i);
            gestures.SetValue(data, i);
        }
        return gestures;
    }
}

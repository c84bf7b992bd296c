using System;
using System.Collections.Generic;

using TMPro;

using Unity.Netcode;

using UnityEngine;

/// <summary>
/// Builders for the repair tasks' scenes: a hosted mech with its MechTasks, tasks on its children,
/// and the objects a scene wires to them.
/// </summary>
public static class TaskScene
{
    /// <summary>Builds an object with a T as a scene does: set up while inactive, then activated.</summary>
    public static T Make<T>(string name, Action<T> setup = null, Transform parent = null, Vector3 at = default) where T : Component
    {
        T made = null;
        Engine.Build(name, g =>
        {
            g.transform.localPosition = at;
            made = g.AddComponent<T>();
            setup?.Invoke(made);
        }, parent);
        return made;
    }

    /// <summary>Sets serialized fields given as name, value pairs.</summary>
    public static void Set(object target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
        {
            Engine.Set(target, (string)fields[i], fields[i + 1]);
        }
    }

    /// <summary>Starts a host and builds the mech: a spawned NetworkObject with its MechTasks.</summary>
    public static MechTasks Mech()
    {
        StandInTest.MakeNetworkManager().StartHost();
        MechTasks mech = Make<MechTasks>("Mech", m => m.gameObject.AddComponent<NetworkObject>());
        mech.GetComponent<NetworkObject>().Spawn();
        return mech;
    }

    /// <summary>A floor, and the local player standing on it at (0, 1, -3), eyes at (0, 1.9, -3), looking along z.</summary>
    public static PlayerRig Player()
    {
        World.Floor();
        return PlayerBuilder.SpawnLocal(new Vector3(0, 1, -3), World.OnPlayerLayer);
    }

    /// <summary>The player's grab: press to take what the camera looks at, release; press and release again to drop it.</summary>
    public static void Grab(PlayerRig player)
    {
        player.RightGrab.Perform();
        player.RightGrab.Cancel();
    }

    public static void Drop(PlayerRig player) => Grab(player);

    /// <summary>A task on a child of the mech (at the origin), 1.5 in front of the Player's eyes, listed last in its problems.</summary>
    public static T Task<T>(MechTasks mech, string identifier, Action<T> setup = null) where T : RepairTask
    {
        T task = Make<T>(identifier, t =>
        {
            Set(t, "Identifier", identifier, "ListedName", identifier + " task", "ListedLocation", "Deck",
                "ListedCaption", identifier + " caption", "ListedInstructions", new[] { "Do it", "Check it" }, "ListedRequirements", new[] { true, false });
            setup?.Invoke(t);
        }, mech.transform, new Vector3(0, 1.9f, -1.5f));
        List(mech).Add(task);
        return task;
    }

    public static List<RepairTask> List(MechTasks mech) => Engine.Get<List<RepairTask>>(mech, "_problems");

    /// <summary>A template kept out of the scene with the given components added in order.</summary>
    public static GameObject Prefab(string name, params Type[] components)
    {
        GameObject template = new GameObject(name);
        foreach (Type type in components)
        {
            template.AddComponent(type);
        }
        return Engine.Prefab(template);
    }

    /// <summary>A grabbable part as the task prefabs hold it.</summary>
    public static GameObject Part(string name) => Prefab(name, typeof(NetworkObject), typeof(BoxCollider), typeof(TrackingGrabbable));

    public static T[] Live<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.InstanceID);

    public static RectTransform Rect(string name, Transform parent, float width, float height) => UiKit.Make(name, parent, null, width, height).GetComponent<RectTransform>();

    public static TMP_Text Text(string name, Transform parent = null) => Make<TMP_Text>(name, null, parent);
}

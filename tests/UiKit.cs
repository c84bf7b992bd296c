using System;

using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Builders for the UI tests: objects made as a scene makes them (inactive while their fields are set).
/// </summary>
public static class UiKit
{
    /// <summary>A UI object with a RectTransform of the given size, set up before it activates.</summary>
    public static GameObject Make(string name, Transform parent = null, Action<GameObject> setup = null, float width = 100f, float height = 20f)
    {
        return Engine.Build(name, g =>
        {
            g.AddComponent<RectTransform>().sizeDelta = new Vector2(width, height);
            setup?.Invoke(g);
        }, parent);
    }

    /// <summary>Adds a component and sets its serialized fields (name, value, name, value ...).</summary>
    public static T Add<T>(this GameObject g, params object[] fields) where T : Component
    {
        T component = g.AddComponent<T>();
        Fill(component, fields);
        return component;
    }

    /// <summary>A path step, added disabled as a scene holds the steps that wait their turn.</summary>
    public static T Step<T>(this GameObject g, params object[] fields) where T : Behaviour
    {
        T step = g.Add<T>(fields);
        step.enabled = false;
        return step;
    }

    /// <summary>A serialized value of the type (private nested ones too) with its fields set.</summary>
    public static object Data(Type type, params object[] fields)
    {
        return Fill(Activator.CreateInstance(type, true), fields);
    }

    public static T Data<T>(params object[] fields)
    {
        return (T)Data(typeof(T), fields);
    }

    /// <summary>An array of a (possibly private) element type.</summary>
    public static Array Array(Type type, params object[] items)
    {
        Array array = System.Array.CreateInstance(type, items.Length);
        for (int i = 0; i < items.Length; i++)
        {
            array.SetValue(items[i], i);
        }
        return array;
    }

    public static Type Nested<T>(string name)
    {
        return typeof(T).GetNestedType(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
    }

    /// <summary>A set of hints; a blank is "", as a scene holds it.</summary>
    public static ControlsIndicators.Indicators Hints(string left, string right = "", string center = "", Transform focus = null)
    {
        return Data<ControlsIndicators.Indicators>("Left", left, "Right", right, "Center", center, "Focus", focus);
    }

    public static InputActionReference Key(out InputAction action, string name)
    {
        action = new InputAction(name);
        return InputActionReference.Create(action);
    }

    /// <summary>A clip of the given length in seconds.</summary>
    public static AudioClip Clip(float seconds)
    {
        return AudioClip.Create("clip", Mathf.RoundToInt(seconds * 1000f), 1, 1000, false);
    }

    /// <summary>A camera tagged MainCamera at the pose (inactive when asked).</summary>
    public static Camera MainCamera(Vector3 position, Quaternion rotation, bool active = true)
    {
        Camera camera = null;
        GameObject g = Engine.Build("Main Camera", o =>
        {
            o.tag = "MainCamera";
            o.transform.SetPositionAndRotation(position, rotation);
            camera = o.AddComponent<Camera>();
        });
        g.SetActive(active);
        return camera;
    }

    /// <summary>A 2 m trigger box standing on the floor at the given z.</summary>
    public static BoxCollider Trigger(float z, Action<GameObject> setup)
    {
        return World.Box("Trigger", new Vector3(0, 1, z), Vector3.one * 2, g =>
        {
            g.GetComponent<BoxCollider>().isTrigger = true;
            setup(g);
        });
    }

    /// <summary>The player walks into the trigger: it stands there for a frame of the given time, and the physics step sends the enter.</summary>
    public static void Enter(Collider trigger, PlayerRig player, float frameTime = 0.02f)
    {
        player.Root.transform.position = trigger.transform.position;
        Engine.Frame(frameTime);
    }

    /// <summary>The player walks back to the origin (outside every trigger) for a frame.</summary>
    public static void Exit(PlayerRig player, float frameTime = 0.02f)
    {
        player.Root.transform.position = new Vector3(0, 1, 0);
        Engine.Frame(frameTime);
    }

    /// <summary>The local player standing at the origin on a wide floor.</summary>
    public static PlayerRig Player()
    {
        World.Floor();
        return PlayerBuilder.SpawnLocal(new Vector3(0, 1, 0));
    }

    /// <summary>A mech station's camera (tagged MainCamera, off until the station binds it).</summary>
    public static MechCamera Station(Vector3 position)
    {
        return MainCamera(position, Quaternion.identity, false).gameObject.AddComponent<MechCamera>();
    }

    private static object Fill(object target, object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
        {
            Engine.Set(target, (string)fields[i], fields[i + 1]);
        }
        return target;
    }
}

/// <summary>The hint display as the game's HUD holds it: three wiping text boxes and a focus marker on a canvas.</summary>
public sealed class Hud
{
    public ControlsIndicators Indicators;
    public TextTransition Left, Right, Center;
    public FocusIndicator Focus;
    public RectTransform Canvas;

    /// <summary>Text boxes 200 wide (bars 50), wiping in over 0.4 s; a 1000x500 canvas; a 20x20 marker with margin 40.</summary>
    public static Hud Make()
    {
        Hud hud = new Hud();
        hud.Canvas = UiKit.Make("Canvas", setup: g => g.AddComponent<Canvas>(), width: 1000f, height: 500f).GetComponent<RectTransform>();
        hud.Left = Box("Left");
        hud.Right = Box("Right");
        hud.Center = Box("Center");
        hud.Focus = UiKit.Make("Focus", hud.Canvas, g => g.Add<FocusIndicator>("_margin", 40f), 20f, 20f).GetComponent<FocusIndicator>();
        hud.Indicators = hud.Canvas.gameObject.Add<ControlsIndicators>("_leftIndicator", hud.Left, "_rightIndicator", hud.Right,
            "_centerIndicator", hud.Center, "_focuser", hud.Focus);
        return hud;

        TextTransition Box(string name)
        {
            return UiKit.Make(name, hud.Canvas, g =>
            {
                GameObject newMask = UiKit.Make("New Mask", g.transform, width: 200f, height: 40f), oldMask = UiKit.Make("Old Mask", g.transform, width: 200f, height: 40f);
                g.Add<TextTransition>("_newText", UiKit.Make("New", newMask.transform).AddComponent<TMPro.TMP_Text>(),
                    "_oldText", UiKit.Make("Old", oldMask.transform).AddComponent<TMPro.TMP_Text>(),
                    "_newTextMask", newMask.transform, "_oldTextMask", oldMask.transform,
                    "_transitionBar", UiKit.Make("Bar", g.transform, width: 50f, height: 40f).transform, "_transitionTime", 0.4f);
            }).GetComponent<TextTransition>();
        }
    }

    /// <summary>The text a box shows (its new text) and the one wiping out.</summary>
    public static (string shown, string old) Texts(TextTransition box)
    {
        return (box.Current, Engine.Get<TMPro.TMP_Text>(box, "_oldText").text);
    }

    public static float Width(TextTransition box, string part)
    {
        return Engine.Get<RectTransform>(box, part).sizeDelta.x;
    }
}

/*
 * Make builds each UI piece inside Engine.Build, giving it a RectTransform and then running the
 * setup. Add and Step attach components, and Fill writes their private fields through Engine.Set
 * from alternating name and value pairs. Data and Nested fill plain objects, and arrays of private
 * nested types, the same way. Hud combines these into three text boxes and a focus marker, all
 * wired into one ControlsIndicators.
 */
using System;
using System.Linq;

using UnityEngine;

// Built as a scene builds them: fields (name, value, ...) set before objects wake.
public static class UiKit
{
    /// <summary>
    /// Sizes default to 100 by 20; the setup runs after the RectTransform is added, so components
    /// added there already find it.
    /// </summary>
    public static GameObject Make(string name, Transform parent = null, Action<GameObject> setup = null, float width = 100f, float height = 20f) => Engine.Build(name, g =>
    {
        g.AddComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        setup?.Invoke(g);
    }, parent);

    /// <summary>
    /// The object is named after the type, so Make&lt;Timer&gt;(...) builds "Timer".
    /// </summary>
    public static T Make<T>(params object[] fields) where T : Component => Make(typeof(T).Name, setup: g => g.Add<T>(fields)).GetComponent<T>();

    public static T Add<T>(this GameObject g, params object[] fields) where T : Component => (T)Fill(g.AddComponent<T>(), fields);

    public static T Step<T>(this GameObject g, params object[] fields) where T : Behaviour
    {
        T step = g.Add<T>(fields);
        // Added disabled, as the path steps in the title and terminal tests expect.
        step.enabled = false;
        return step;
    }

    /// <summary>
    /// For a struct, Fill works on one boxed copy and the cast unboxes that same copy, so the set
    /// fields are kept.
    /// </summary>
    public static T Data<T>(params object[] fields) => (T)Fill(Activator.CreateInstance<T>(), fields);

    public static Array Nested<T>(string type, params object[][] elements)
    {
        // Only non-public nested types are found; any other name yields null, and
        // Array.CreateInstance then throws.
        Type nested = typeof(T).GetNestedType(type, System.Reflection.BindingFlags.NonPublic);
        Array array = Array.CreateInstance(nested, elements.Length);
        for (int i = 0; i < elements.Length; i++)
        {
            // Each row is its own name and value list; for example, the terminal test passes three
            // rows of ResponseOption.
            array.SetValue(Fill(Activator.CreateInstance(nested), elements[i]), i);
        }
        return array;
    }

    public static ControlsIndicators.Indicators Hints(string left, Transform focus = null) =>
        Data<ControlsIndicators.Indicators>("Left", left, "Right", "", "Center", "", "Focus", focus);

    public static Camera MainCamera(bool active = true)
    {
        // The MainCamera tag is what Camera.main looks for; passing false leaves the object
        // inactive.
        Camera camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        camera.gameObject.SetActive(active);
        return camera;
    }

    public static BoxCollider Trigger(float z, Action<GameObject> setup) => World.Box("Trigger", new Vector3(0, 1, z), Vector3.one * 2, g =>
    {
        g.GetComponent<BoxCollider>().isTrigger = true;
        setup(g);
    });

    public static PlayerRig Player()
    {
        World.Floor();
        return PlayerBuilder.SpawnLocal(Vector3.up);
    }

    public static void Enter(PlayerRig player, Collider trigger = null)
    {
        // With no trigger, the player returns to 1 up, where Player spawned it.
        player.Root.transform.position = trigger ? trigger.transform.position : Vector3.up;
        Engine.Frame();
    }

    private static object Fill(object target, object[] fields)
    {
        // Fields must come in pairs; an odd count makes fields[i + 1] run past the end.
        for (int i = 0; i < fields.Length; i += 2)
        {
            Engine.Set(target, (string)fields[i], fields[i + 1]);
        }
        return target;
    }
}

// 1000x500 canvas: text boxes 200 wide wiping in over 0.4 s, and a focus marker.
public sealed class Hud
{
    public ControlsIndicators Indicators;
    public TextTransition Left;
    public FocusIndicator Focus;

    public static Hud Make()
    {
        Transform canvas = UiKit.Make("Canvas", setup: g => g.AddComponent<Canvas>(), width: 1000f, height: 500f).transform;
        Hud hud = new Hud { Left = Box(canvas) };
        hud.Focus = UiKit.Make("Focus", canvas, g => g.Add<FocusIndicator>("_margin", 40f), 20f, 20f).GetComponent<FocusIndicator>();
        hud.Indicators = canvas.gameObject.Add<ControlsIndicators>("_leftIndicator", hud.Left, "_rightIndicator", Box(canvas),
            "_centerIndicator", Box(canvas), "_focuser", hud.Focus);
        return hud;
    }

    /// <summary>
    /// The new and old texts sit in separate masks, with a 50-wide bar beside them.
    /// </summary>
    private static TextTransition Box(Transform canvas) => UiKit.Make("Box", canvas, g =>
    {
        Transform newMask = UiKit.Make("New Mask", g.transform, width: 200f).transform, oldMask = UiKit.Make("Old Mask", g.transform, width: 200f).transform;
        g.Add<TextTransition>("_newText", UiKit.Make("New", newMask).AddComponent<TMPro.TMP_Text>(), "_oldText", UiKit.Make("Old", oldMask).AddComponent<TMPro.TMP_Text>(),
            "_newTextMask", newMask, "_oldTextMask", oldMask, "_transitionBar", UiKit.Make("Bar", g.transform, width: 50f).transform, "_transitionTime", 0.4f);
    }).GetComponent<TextTransition>();

    /// <summary>
    /// The Hud's indicators and a left-only hint go first, followed by any fields the caller adds.
    /// </summary>
    public T Hint<T>(GameObject g, string left, params object[] fields) where T : IndicatorChanger =>
        g.Add<T>(new object[] { "_toIndicate", Indicators, "_indicate", UiKit.Hints(left) }.Concat(fields).ToArray());

    public static (string, string) Texts(TextTransition box) => (box.Current, Engine.Get<TMPro.TMP_Text>(box, "_oldText").text);
}

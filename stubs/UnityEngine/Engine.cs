// Stand-in for the engine's runtime: the object registry, lifecycle messages, the frame loop,
// deferred destruction, Instantiate's cloning and scene loads, plus the host side that the start
// and the tests use in place of the engine's player (reset, frames, scene builders, prefabs,
// serialized fields, the data folder). Not a game engine: nothing is drawn or simulated here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Behaviour> _behaviours = new List<Behaviour>();
        private static readonly List<(Object target, float time)> _destroyQueue = new List<(Object, float)>();
        private static readonly Dictionary<string, Action> _sceneBuilders = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static string _pendingScene;
        private static float _fixedAccumulator;

        /// <summary>The time one frame advances the clock by when none is given.</summary>
        public static float FrameTime { get; set; } = 0.02f;

        /// <summary>True while a frame runs.</summary>
        public static bool InFrame { get; private set; }

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Exceptions the game's messages threw; each is also written to standard error, as the engine logs them.</summary>
        public static List<Exception> Exceptions { get; } = new List<Exception>();

        /// <summary>Raised with the scene's name each time a scene has loaded.</summary>
        public static event Action<string> SceneLoaded;

        /// <summary>Puts the whole stand-in back to its first state: no objects, clock at zero, no session.</summary>
        public static void Reset()
        {
            foreach (GameObject g in _objects.ToArray())
            {
                g.destroyed = true;
                foreach (Component c in g.components)
                {
                    c.destroyed = true;
                }
            }
            _objects.Clear();
            _behaviours.Clear();
            _destroyQueue.Clear();
            _sceneBuilders.Clear();
            _pendingScene = null;
            _fixedAccumulator = 0f;
            FrameTime = 0.02f;
            InFrame = false;
            QuitRequested = false;
            Exceptions.Clear();
            SceneLoaded = null;
            Time.ResetState();
            SceneManagement.SceneManager.ResetState();
            Screen.ResetState();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            PlayerPrefs.ResetState();
            Physics.ResetState();
            AudioSource.ResetState();
            Unity.Netcode.NetworkSession.ResetState();
            InputSystem.InputAction.ResetState();
            // Seeds Random with 0 on every reset, so runs repeat; Unity seeds it from an arbitrary
            // value at each start.
            Random.InitState(0);
        }

        public static void RegisterScene(string sceneName, Action build)
        {
            _sceneBuilders[sceneName] = build;
        }

        /// <summary>Loads a scene now, as the end of a frame does for SceneManager.LoadScene.</summary>
        public static void LoadScene(string sceneName)
        {
            _pendingScene = null;
            foreach (GameObject g in _objects.ToArray())
            {
                GameObject root = g.transform.root.gameObject;
                if (!g.destroyed && g.transform.parent is null && !root.keepAcrossLoads && !root.isTemplate)
                {
                    DestroyNow(g);
                }
            }
            SceneManagement.SceneManager.SetActive(sceneName);
            Time.LevelLoaded();
            // A name with no builder still clears the scene and becomes the active, empty scene;
            // Unity does not load a scene missing from the build.
            if (_sceneBuilders.TryGetValue(sceneName, out Action build))
            {
                build();
            }
            SceneLoaded?.Invoke(sceneName);
        }

        internal static void RequestScene(string sceneName)
        {
            _pendingScene = sceneName;
        }

        /// <summary>Runs one frame of the given length (FrameTime when none).</summary>
        public static void Frame(float frameTime = -1f)
        {
            float dt = frameTime < 0f ? FrameTime : frameTime;
            InFrame = true;
            try
            {
                Time.Advance(dt);
                foreach (Behaviour b in _behaviours.ToArray())
                {
                    EnsureStarted(b);
                }
                _fixedAccumulator += dt;
                // There is no cap on fixed steps per frame: a frame of 1 second runs 50
                // FixedUpdates, where Unity's maximumDeltaTime limits how many steps one frame
                // catches up.
                while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
                {
                    _fixedAccumulator -= Time.fixedDeltaTime;
                    // Time.time stays at the frame's time during these steps, unlike Unity, where
                    // Time.time read in FixedUpdate gives fixedTime.
                    Time.inFixedStep = true;
                    Broadcast("FixedUpdate");
                    Physics.Step(Time.fixedDeltaTime);
                    Time.inFixedStep = false;
                }
                Broadcast("Update");
                Broadcast("LateUpdate");
                ProcessDestroys();
                Screen.ApplyPending();
            }
            finally
            {
                Time.inFixedStep = false;
                InFrame = false;
            }
            if (_pendingScene != null)
            {
                LoadScene(_pendingScene);
            }
        }

        /// <summary>Runs frames until the given game time has passed or the application quits.</summary>
        public static void Run(float seconds, float frameTime = -1f)
        {
            float end = Time.time + seconds;
            while (Time.time < end - 1e-5f && !QuitRequested)
            {
                Frame(frameTime);
            }
        }

        /// <summary>Makes an object (and its children) a prefab: kept out of the scene, no lifecycle, not found by Find*.</summary>
        public static GameObject Prefab(GameObject template)
        {
            template.isTemplate = true;
            RefreshTree(template);
            return template;
        }

        /// <summary>Builds an object inactive, lets the caller set it up, then activates it, as a scene load does.</summary>
        public static GameObject Build(string name, Action<GameObject> setup, Transform parent = null)
        {
            GameObject g = new GameObject(name);
            g.SetActive(false);
            if (parent != null)
            {
                g.transform.SetParent(parent, false);
            }
            setup(g);
            g.SetActive(true);
            return g;
        }

        /// <summary>Sets a serialized field (private ones too, also those of base classes), as a scene would.</summary>
        public static void Set(object target, string field, object value)
        {
            FieldInfo info = FindField(target.GetType(), field) ?? throw new ArgumentException($"{target.GetType().Name} has no field {field}");
            info.SetValue(target, value);
        }

        /// <summary>Reads a field (private ones too), for the host to check what the game computed.</summary>
        public static T Get<T>(object target, string field)
        {
            FieldInfo info = FindField(target.GetType(), field) ?? throw new ArgumentException($"{target.GetType().Name} has no field {field}");
            return (T)info.GetValue(target);
        }

        private static FieldInfo FindField(Type type, string field)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo info = t.GetField(field, AllInstance | BindingFlags.DeclaredOnly) ?? t.GetField($"<{field}>k__BackingField", AllInstance | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    return info;
                }
            }
            return null;
        }

        // ----- registry and lifecycle -----

        internal static void Register(GameObject g)
        {
            _objects.Add(g);
        }

        internal static void RegisterBehaviour(Behaviour b)
        {
            _behaviours.Add(b);
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return _objects.Where(g => !g.destroyed && !g.transform.root.gameObject.isTemplate);
        }

        /// <summary>Brings a behaviour's Awake/OnEnable/OnDisable in line with its object's state.</summary>
        internal static void Refresh(Behaviour b)
        {
            if (b.destroyed || b.owner == null)
            {
                return;
            }
            if (b.owner.Live)
            {
                if (!b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
                if (b.enabledFlag && !b.enabledNotified && b.owner.Live && !b.destroyed)
                {
                    b.enabledNotified = true;
                    Send(b, "OnEnable");
                }
                else if (!b.enabledFlag && b.enabledNotified)
                {
                    b.enabledNotified = false;
                    Send(b, "OnDisable");
                }
            }
            else if (b.enabledNotified)
            {
                b.enabledNotified = false;
                Send(b, "OnDisable");
            }
        }

        internal static void RefreshTree(GameObject g)
        {
            if (g.destroyed)
            {
                return;
            }
            foreach (Behaviour b in g.components.OfType<Behaviour>().ToArray())
            {
                Refresh(b);
            }
            foreach (Transform child in g.transform.children.ToArray())
            {
                RefreshTree(child.gameObject);
            }
        }

        internal static void ParentChanged(Transform t)
        {
            RefreshTree(t.gameObject);
            if (t.gameObject.Live)
            {
                SendTree(t.gameObject, "OnTransformParentChanged");
            }
        }

        private static void SendTree(GameObject g, string message)
        {
            foreach (Behaviour b in g.components.OfType<Behaviour>().ToArray())
            {
                if (b.enabledNotified)
                {
                    Send(b, message);
                }
            }
            foreach (Transform child in g.transform.children.ToArray())
            {
                SendTree(child.gameObject, message);
            }
        }

        private static void EnsureStarted(Behaviour b)
        {
            if (!b.started && b.enabledNotified && !b.destroyed)
            {
                b.started = true;
                Send(b, "Start");
            }
        }

        private static void Broadcast(string message)
        {
            foreach (Behaviour b in _behaviours.ToArray())
            {
                if (!b.enabledNotified || b.destroyed)
                {
                    continue;
                }
                EnsureStarted(b);
                if (b.enabledNotified && !b.destroyed)
                {
                    Send(b, message);
                }
            }
        }

        /// <summary>Sends a message with one argument (trigger and collision messages) to every behaviour on the object, disabled ones too.</summary>
        public static void SendToObject(GameObject g, string message, object argument)
        {
            if (g == null || !g.Live)
            {
                return;
            }
            foreach (Behaviour b in g.components.OfType<Behaviour>().ToArray())
            {
                if (!b.destroyed && b.awoken)
                {
                    Send(b, message, argument);
                }
            }
        }

        internal static void Send(Behaviour b, string message, object argument = null)
        {
            MethodInfo method = FindMessage(b.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                // A message written as a coroutine (returning IEnumerator, as Start may be) is
                // only called here, which runs none of its body; Unity starts it as a coroutine.
                method.Invoke(b, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Exception inner = e.InnerException ?? e;
                Exceptions.Add(inner);
                Console.Error.WriteLine($"{b.GetType().Name}.{message} on {b.owner?.name}: {inner}");
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (_messages.TryGetValue((type, message), out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(AllInstance | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1 && !m.IsAbstract);
                if (found != null)
                {
                    break;
                }
            }
            _messages[(type, message)] = found;
            return found;
        }

        // ----- destruction -----

        internal static void QueueDestroy(Object target, float delay = 0f)
        {
            if (target is null || target.destroyed)
            {
                return;
            }
            _destroyQueue.Add((target, Time.time + delay));
        }

        private static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = _destroyQueue.Where(d => d.time <= Time.time + 1e-6f).ToList();
                if (due.Count == 0)
                {
                    return;
                }
                _destroyQueue.RemoveAll(d => d.time <= Time.time + 1e-6f);
                foreach (var (target, _) in due)
                {
                    DestroyNow(target);
                }
            }
        }

        private static void DestroyNow(Object target)
        {
            if (target.destroyed)
            {
                return;
            }
            if (target is GameObject g)
            {
                DestroyTree(g);
                g.transform.parentTransform?.children.Remove(g.transform);
            }
            else if (target is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (target is Component c)
            {
                DestroyComponent(c);
                c.owner.components.Remove(c);
            }
            else
            {
                target.destroyed = true;
            }
        }

        private static void DestroyTree(GameObject g)
        {
            foreach (Transform child in g.transform.children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            foreach (Component c in g.components.ToArray())
            {
                DestroyComponent(c);
            }
            g.destroyed = true;
            _objects.Remove(g);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            if (c is Behaviour b)
            {
                if (b.enabledNotified)
                {
                    b.enabledNotified = false;
                    Send(b, "OnDisable");
                }
                if (b.awoken)
                {
                    Send(b, "OnDestroy");
                }
                _behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        // ----- Instantiate -----

        internal static T Clone<T>(T original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original is null || original.destroyed)
            {
                throw new ArgumentException("The object to instantiate is null.");
            }
            GameObject source = original is GameObject og ? og : ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            copy.constructing = true;
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from)
                {
                    CopyFields(from, pair.Value, from.GetType(), map);
                }
            }
            if (parent != null)
            {
                copy.transform.SetParent(parent, worldSpace);
            }
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation.Value;
            }
            copy.constructing = false;
            RefreshTree(copy);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            if (source.transform is RectTransform)
            {
                copy.AddComponent<RectTransform>();
            }
            copy.constructing = true;
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Skip(1))
            {
                if (c.destroyed)
                {
                    continue;
                }
                Component made = (Component)Activator.CreateInstance(c.GetType(), true);
                if (made is Behaviour mb)
                {
                    mb.enabledFlag = ((Behaviour)c).enabledFlag;
                }
                copy.Attach(made);
                map[c] = made;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
                childCopy.constructing = false;
            }
            copy.constructing = false;
            return copy;
        }

        private static bool IsStandIn(Type type)
        {
            return type.Assembly == typeof(Engine).Assembly;
        }

        private static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(AllInstance | BindingFlags.DeclaredOnly))
                {
                    if (field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute)))
                    {
                        continue;
                    }
                    bool serialized = IsStandIn(t) || field.IsPublic || field.IsDefined(typeof(SerializeField));
                    // A stand-in's [SerializeField] field is copied whatever its type (UnityEvent's listeners).
                    bool copied = IsSerializable(field.FieldType) || IsStandIn(t) && field.IsDefined(typeof(SerializeField));
                    if (!serialized || (field.IsInitOnly && !IsStandIn(t)) || !copied)
                    {
                        continue;
                    }
                    field.SetValue(to, CopyValue(field.GetValue(from), map));
                }
            }
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract)
            {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false) || (type.IsValueType && IsStandIn(type));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null field of a plain serializable class stays null in the copy; Unity's
                // serializer gives such a field a new default instance instead.
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
                case Delegate call:
                    return call.Target is Object target && map.TryGetValue(target, out Object counterpart) ? Delegate.CreateDelegate(call.GetType(), counterpart, call.Method) : call;
                case Array array:
                    Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    }
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    IList listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(CopyValue(item, map));
                    }
                    return listCopy;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || IsStandIn(type) && type.IsValueType)
            {
                return value;
            }
            // The copy takes the value's own type, so a subclass instance in a base-typed field
            // stays a subclass; Unity's serializer, without SerializeReference, rebuilds it as the
            // field's declared type.
            object made = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
            CopyFields(value, made, type, map);
            return made;
        }
    }
}

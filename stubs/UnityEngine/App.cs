// Stand-in for the engine's application services: Time, scenes, Screen, Cursor, Application,
// PlayerPrefs (kept in a file under persistentDataPath) and the layer table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        private static float _deltaTime;
        private static float _levelLoadTime;
        internal static bool inFixedStep;

        public static float time { get; private set; }

        public static float deltaTime => inFixedStep ? fixedDeltaTime : _deltaTime;

        /// <summary>
        /// Fixed at 0.02 and read-only in this stub, unlike Unity, where fixedDeltaTime starts at
        /// 0.02 but can be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;

        public static float timeSinceLevelLoad => time - _levelLoadTime;

        internal static void Advance(float dt)
        {
            _deltaTime = dt;
            time += dt;
        }

        internal static void LevelLoaded()
        {
            _levelLoadTime = time;
        }

        internal static void ResetState()
        {
            time = 0f;
            _deltaTime = 0f;
            _levelLoadTime = 0f;
            inFixedStep = false;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public enum FullScreenMode
    {
        FullScreenWindow = 0,
        ExclusiveFullScreen = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    /// <summary>
    /// A change of resolution or mode applies at the end of the frame, as on a display: until then
    /// reads give the current state, and the last change asked for wins.
    /// </summary>
    public static class Screen
    {
        private static Resolution? s_PendingResolution;
        private static FullScreenMode s_Mode, s_PendingMode;

        /// <summary>
        /// Settable here, and ApplyPending changes it, so width and height follow it; in Unity
        /// currentResolution is read-only and gives the display's mode, apart from the window size.
        /// </summary>
        public static Resolution currentResolution { get; set; }

        public static bool fullScreen
        {
            get => s_Mode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        public static FullScreenMode fullScreenMode { get => s_Mode; set => s_PendingMode = value; }

        public static int width => currentResolution.width;

        public static int height => currentResolution.height;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_PendingResolution = new Resolution { width = width, height = height };
            fullScreen = fullscreen;
        }

        internal static void ApplyPending()
        {
            currentResolution = s_PendingResolution ?? currentResolution;
            s_PendingResolution = null;
            s_Mode = s_PendingMode;
        }

        internal static void ResetState()
        {
            currentResolution = new Resolution { width = 1920, height = 1080 };
            s_PendingResolution = null;
            s_Mode = s_PendingMode = FullScreenMode.Windowed;
        }

        static Screen()
        {
            ResetState();
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;
    }

    public static class Application
    {
        private static string _persistentDataPath;

        /// <summary>A folder on this machine; the host may point it elsewhere (the tests use a temporary one).</summary>
        public static string persistentDataPath
        {
            get => _persistentDataPath ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Program");
            // Unity's persistentDataPath has no setter; here setting it also drops the loaded
            // PlayerPrefs, so the next read loads the file in the new folder.
            set
            {
                _persistentDataPath = value;
                PlayerPrefs.ResetState();
            }
        }

        public static void Quit()
        {
            // Only sets Engine.QuitRequested, which Engine.Run stops on; unlike Unity's player,
            // nothing exits.
            Engine.QuitRequested = true;
        }
    }

    /// <summary>Keys and values kept in a file in persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0)
                            {
                                _values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                            }
                        }
                    }
                }
                return _values;
            }
        }

        private static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }

        public static int GetInt(string key)
        {
            return Values.TryGetValue(key, out string value) && int.TryParse(value, out int number) ? number : 0;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value.ToString();
            // Each set writes the whole file at once, whereas Unity writes PlayerPrefs to disk on
            // quit or on PlayerPrefs.Save.
            Save();
        }

        public static string GetString(string key)
        {
            return Values.TryGetValue(key, out string value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        internal static void ResetState()
        {
            _values = null;
        }
    }

    public struct LayerMask
    {
        private static readonly string[] _names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Player", "OtherPlayer", "Highlight" };

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(_names, layerName);
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < _names.Length ? _names[layer] : "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static string _active = "";

        public static Scene GetActiveScene()
        {
            return new Scene { name = _active };
        }

        /// <summary>Loads the scene at the end of the frame (at once when no frame runs).</summary>
        public static void LoadScene(string sceneName)
        {
            if (Engine.InFrame)
            {
                Engine.RequestScene(sceneName);
            }
            else
            {
                Engine.LoadScene(sceneName);
            }
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // The mode is ignored, so an additive load here also destroys the current scene's
            // objects, unlike Unity.
            LoadScene(sceneName);
        }

        internal static void SetActive(string sceneName)
        {
            _active = sceneName;
        }

        internal static void ResetState()
        {
            _active = "";
        }
    }
}

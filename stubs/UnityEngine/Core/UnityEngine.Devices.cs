// Stand-in for Unity (UnityEngine): Input (pressed by the host), Screen, SystemInfo, Cursor, QualitySettings, LayerMask.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public static partial class Input
    {
        static readonly Dictionary<KeyCode, int> s_Keys = new Dictionary<KeyCode, int>();
        static int s_LeftButton = -2;

        /// <summary>
        /// This is settable here so the host can move the pointer. In Unity, Input.mousePosition is
        /// read-only and follows the real mouse.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        // Host: the key is down during the next frame.
        public static void PressKey(KeyCode key) => s_Keys[key] = Time.frameCount + 1;
        public static bool GetKeyDown(KeyCode key) => s_Keys.TryGetValue(key, out int f) && f == Time.frameCount;

        // Host: a click of the left mouse button, down during the next frame and up the frame after.
        public static void PressMouse() => s_LeftButton = Time.frameCount + 1;
        /// <summary>
        /// Only button 0 is ever reported down in this stub, while Unity also reports the right and
        /// middle buttons. A click counts as held for just the one frame it is down.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && s_LeftButton == Time.frameCount;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_LeftButton == Time.frameCount;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_LeftButton + 1 == Time.frameCount;
    }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static partial class Screen
    {
        // The player starts at the resolution it saved in PlayerPrefs.
        public static int width { get; private set; } = PlayerPrefs.GetInt("Screenmanager Resolution Width", 1920);
        public static int height { get; private set; } = PlayerPrefs.GetInt("Screenmanager Resolution Height", 1080);
        /// <summary>
        /// This is a fixed value here. Unity reads it from the display and gives 0 when it cannot
        /// tell.
        /// </summary>
        public static float dpi => 96f;
        public static bool fullScreen { get; set; } = true;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        // The display's modes by size, then refresh rate: each size at two rates, as desktop displays report them.
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1280, height = 720, refreshRate = 144 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 144 },
        };
        public static Rect safeArea => new Rect(0f, 0f, width, height);

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size shows in width and height at once here. Unity applies a resolution
            // switch only when the current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public static partial class SystemInfo
    {
        /// <summary>
        /// These are fixed values in this stub, where Unity reports the real device.
        /// </summary>
        public static string deviceModel => "PC";
        public static string deviceName => "catquest";
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string deviceUniqueIdentifier => "00000000000000000000000000000000";
        public static string operatingSystem => "Linux";
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static partial class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public partial struct LayerMask
    {
        int m_Mask;

        // Unity's built-in layers and every layer name the game uses.
        static readonly string[] s_Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "GameTrigger", "PlayerMover", "PlayerMoverFlying", "PlayerHitBox", "EnemyHitBox", "Clickable", "Collectible", "LandBoundary",
            "ObjectiveTrigger", "Terrain",
        };

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(s_Names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < s_Names.Length ? s_Names[layer] ?? "" : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }
}

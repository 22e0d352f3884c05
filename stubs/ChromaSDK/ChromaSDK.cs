// Stand-in for the Razer Chroma SDK Unity plugin (ChromaSDK): the keyboard lighting; keeps what it plays.
using UnityEngine;

namespace ChromaSDK
{
    public static partial class UnityNativeChromaSDK
    {
        // How long a one-shot animation plays here (the .chroma files and their frames are not here).
        const float OneShotLength = 1f;

        static bool initialized;
        static string animation;
        static float end;

        public static int Init() { initialized = true; return 0; }
        public static int Uninit() { initialized = false; animation = null; return 0; }
        public static bool PluginIsInitialized() => initialized;
        public static bool IsPlatformSupported() => true;

        // A composite plays its "<name>_Keyboard.chroma" animation on the keyboard in place of the one before:
        // a loop until another starts, a one-shot for its length.
        public static void PlayComposite(string name, bool loop)
        {
            animation = name + "_Keyboard.chroma";
            end = loop ? float.MaxValue : Time.realtimeSinceStartup + OneShotLength;
        }

        // Host: what the keyboard plays now (null when nothing).
        public static string Playing => initialized && Time.realtimeSinceStartup < end ? animation : null;

        public static bool IsPlaying(string animation) => animation == Playing;
    }
}

// Stand-in for the Razer Chroma SDK Unity plugin (ChromaSDK): the keyboard lighting; keeps what was set.
namespace ChromaSDK
{
    public static partial class UnityNativeChromaSDK
    {
        static bool initialized;
        static string loopingAnimation;

        public static int Init() { initialized = true; return 0; }
        public static int Uninit() { initialized = false; loopingAnimation = null; return 0; }
        public static bool PluginIsInitialized() => initialized;
        public static bool IsPlatformSupported() => true;

        // A composite plays its "<name>_Keyboard.chroma" animation; only a looping one keeps playing here.
        public static void PlayComposite(string name, bool loop)
        {
            if (loop) loopingAnimation = name + "_Keyboard.chroma";
        }

        public static bool IsPlaying(string animation) => initialized && animation == loopingAnimation;
    }
}

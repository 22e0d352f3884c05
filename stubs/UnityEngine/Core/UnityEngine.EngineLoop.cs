// Stand-in for Unity (UnityEngine): the frame loop on virtual time, and Time.
using System;

namespace UnityEngine
{
    public static partial class Time
    {
        /// <summary>
        /// Each frame advances virtual time by a fixed 1/60 second, so deltaTime, unscaledDeltaTime
        /// and realtimeSinceStartup follow the frame count rather than wall-clock time as they do
        /// in Unity.
        /// </summary>
        internal const double FrameStep = 1.0 / 60.0;
        internal static double s_Time, s_Unscaled, s_FixedTime;
        internal static bool s_InFixed;

        public static float time => (float)(s_InFixed ? s_FixedTime : s_Time);
        public static float deltaTime => s_InFixed ? fixedDeltaTime : (float)(FrameStep * timeScale);
        public static float unscaledTime => (float)s_Unscaled;
        public static float unscaledDeltaTime => (float)FrameStep;
        public static float fixedDeltaTime { get; set; } = (float)FrameStep;
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup => (float)s_Unscaled;
        public static int frameCount { get; internal set; }
    }

    public static partial class EngineLoop
    {
        public static event Action TimeAdvanced;
        public static event Action FixedStep;
        public static event Action AfterUpdate;
        public static event Action AfterLateUpdate;

        static double s_FixedAccum;

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / Time.FrameStep - 1e-6);
            for (int i = 0; i < frames; i++) RunFrame();
        }

        public static void RunFrame()
        {
            Time.frameCount++;
            CoreLifecycle.RunStarts();
            s_FixedAccum += Time.FrameStep * Time.timeScale;
            while (s_FixedAccum >= Time.fixedDeltaTime - 1e-7)
            {
                s_FixedAccum -= Time.fixedDeltaTime;
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixed = true;
                try
                {
                    CoreLifecycle.Call(m => m.FixedUpdate);
                    Raise(FixedStep);
                    CoreCoroutines.RunFixed();
                }
                finally { Time.s_InFixed = false; }
            }
            Time.s_Time += Time.FrameStep * Time.timeScale;
            Time.s_Unscaled += Time.FrameStep;
            Raise(TimeAdvanced);
            SceneManagement.SceneManager.Tick();
            CoreLifecycle.RunStarts();
            CoreLifecycle.Call(m => m.Update);
            CoreCoroutines.RunFrame();
            Raise(AfterUpdate);
            CoreLifecycle.Call(m => m.LateUpdate);
            Raise(AfterLateUpdate);
            CoreCoroutines.RunEndOfFrame();
            CoreLifecycle.FlushDestroys();
        }

        // Each handler on its own: one that throws is logged and the others still run.
        static void Raise(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
            {
                try { h(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

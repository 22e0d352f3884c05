// Stand-in for Unity (UnityEngine): ParticleSystem (keeps its state; no particles).
namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        [SerializeField] bool m_Prewarm;
        [SerializeField] bool m_Loop = true;
        bool m_Playing;

        public bool isPlaying => m_Playing;
        public MainModule main => new MainModule(this);

        public void Play() { m_Playing = true; }
        public void Play(bool withChildren) { m_Playing = true; }
        public void Stop() { m_Playing = false; }
        public void Stop(bool withChildren) { m_Playing = false; }
        public void Clear() { }
        public void Clear(bool withChildren) { }

        // A view onto the system: its setters write to the system, as Unity's module structs do.
        public partial struct MainModule
        {
            readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public bool prewarm { get => m_System.m_Prewarm; set => m_System.m_Prewarm = value; }
            public bool loop { get => m_System.m_Loop; set => m_System.m_Loop = value; }
        }
    }
}

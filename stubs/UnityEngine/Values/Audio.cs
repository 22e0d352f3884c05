// Stand-in for Unity (UnityEngine, UnityEngine.Audio): audio sources keep their values; nothing is heard.
namespace UnityEngine
{
    public partial class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_Mute;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] float m_SpatialBlend;
        [SerializeField] UnityEngine.Audio.AudioMixerGroup m_OutputAudioMixerGroup;
        bool m_Playing;
        float m_StartTime;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool mute { get => m_Mute; set => m_Mute = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = value; }
        public UnityEngine.Audio.AudioMixerGroup outputAudioMixerGroup { get => m_OutputAudioMixerGroup; set => m_OutputAudioMixerGroup = value; }

        // Seconds into the clip; a clip that does not loop ends after its length (in unscaled time).
        public float time => m_Playing ? (Time.unscaledTime - m_StartTime) * Mathf.Abs(m_Pitch) : 0f;
        public bool isPlaying => m_Playing && m_Clip != null && (m_Loop || time < m_Clip.length);

        public void Play() { m_Playing = m_Clip != null; m_StartTime = Time.unscaledTime; }
        public void Stop() { m_Playing = false; }
        public void Pause() { m_Playing = false; }
        /// <summary>
        /// PlayOneShot does nothing in this stub, whatever the clip or volume scale, while Unity
        /// plays the clip through this source.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public partial class AudioListener : Behaviour
    {
        static float s_Volume = 1f;

        public static float volume { get => s_Volume; set => s_Volume = value; }
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public partial class AudioMixerGroup : Object
    {
        public AudioMixerGroup() { }
    }
}

// Stand-in for UnityEngine.AudioClip, AudioSource and AudioType: no sound device; a source keeps its clip, volume and play state.
namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

    public sealed class AudioClip : Object
    {
        // A blank clip (placeholder asset, or audio whose data is not decoded): no samples.
        AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
    }

    public class AudioSource : Behaviour
    {
        float m_Volume = 1f;
        bool m_Playing;
        float m_StartedAt;
        float m_PausedAt = -1f;

        [SerializeField] AudioClip m_Clip;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public bool loop { get; set; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }

        /// <summary>
        /// True from Play until Stop or Pause; a non-looping clip with a known length also ends once that much
        /// time has passed.
        /// </summary>
        public bool isPlaying
        {
            get
            {
                if (!m_Playing) return false;
                if (!loop && clip != null && clip.length > 0f && Time.time - m_StartedAt >= clip.length)
                    m_Playing = false;
                return m_Playing;
            }
        }

        public void Play()
        {
            if (clip == null) return;
            m_Playing = true;
            m_StartedAt = Time.time;
        }

        public void Stop() { m_Playing = false; m_PausedAt = -1f; }

        /// <summary>A one-shot plays over the source without changing its state; there is no device, so nothing is kept.</summary>
        public void PlayOneShot(AudioClip clip) { }
    }
}

namespace UnityEngine.Audio
{
    // Stand-in for UnityEngine.Audio.AudioMixerGroup. The game imports the namespace but calls nothing in it;
    // this one type makes the namespace exist.
    public class AudioMixerGroup : Object
    {
    }
}

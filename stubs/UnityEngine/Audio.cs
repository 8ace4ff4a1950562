// Stand-in for Unity's audio (no Unity on this machine): nothing is heard, but the clock is real.
// AudioClip has samples, frequency and length; AudioSource.time advances by dt x pitch while playing
// (negative pitch runs back), wraps when looping and stops at the clip's end, which the sequencer's
// beat clock and the sound pool rest on. The mixer does nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] m_data = new float[0];

        public int samples { get; private set; }
        public int frequency { get; private set; } = 44100;
        public int channels { get; private set; } = 1;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, m_data, offsetSamples * channels, Math.Min(data.Length, m_data.Length - offsetSamples * channels));
            return true;
        }

        /// <summary>Reads a PCM WAV file's format and sample count; null when it is not one.</summary>
        internal static AudioClip FromWav(string name, byte[] bytes)
        {
            if (bytes == null || bytes.Length < 12 || BitConverter.ToUInt32(bytes, 0) != 0x46464952 || BitConverter.ToUInt32(bytes, 8) != 0x45564157)
            {
                return null;
            }
            int channels = 1, rate = 44100, bits = 16;
            for (int pos = 12; pos + 8 <= bytes.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(bytes, pos, 4);
                int size = BitConverter.ToInt32(bytes, pos + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(bytes, pos + 10);
                    rate = BitConverter.ToInt32(bytes, pos + 12);
                    bits = BitConverter.ToInt16(bytes, pos + 22);
                }
                else if (id == "data")
                {
                    int frames = Math.Min(size, bytes.Length - pos - 8) / Math.Max(1, channels * bits / 8);
                    return Create(name, frames, channels, rate, false);
                }
                pos += 8 + size + (size & 1);
            }
            return null;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        internal static readonly List<AudioSource> s_all = new List<AudioSource>();
        private float m_time;
        private float m_delay;
        private bool m_playing;
        private bool m_paused;

        public AudioSource() { s_all.Add(this); }

        internal void Release() { s_all.Remove(this); }

        [SerializeField] private AudioClip m_audioClip;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private Audio.AudioMixerGroup m_OutputAudioMixerGroup;

        public AudioClip clip { get { return m_audioClip; } set { m_audioClip = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = value; } }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }

        /// <summary>Playing and not paused; true from Play or PlayDelayed until the clip ends or Stop.</summary>
        public bool isPlaying { get { return m_playing && !m_paused; } }

        public float time
        {
            get { return m_time; }
            set { m_time = clip == null ? 0f : Mathf.Clamp(value, 0f, clip.length); }
        }

        public int timeSamples
        {
            get { return clip == null ? 0 : Mathf.FloorToInt(m_time * clip.frequency); }
            set { m_time = clip == null || clip.frequency == 0 ? 0f : Mathf.Clamp((float)value / clip.frequency, 0f, clip.length); }
        }

        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float delay)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            m_playing = clip != null;
            m_paused = false;
            m_delay = delay;
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
            m_time = 0f;
        }

        public void Pause() { m_paused = m_playing; }

        public void UnPause() { m_paused = false; }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        /// <summary>
        /// This overload has an empty body here, so no sound is played and nothing else changes,
        /// whereas Unity plays the clip once at the given volume scale on top of whatever the
        /// source is playing.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        private void OnEnable()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        private void OnDisable() { Stop(); }

        /// <summary>Moves the play head on by one frame of game time.</summary>
        internal void Advance(float dt)
        {
            if (!m_playing || m_paused)
            {
                return;
            }
            if (m_delay > 0f)
            {
                m_delay -= dt;
                if (m_delay > 0f)
                {
                    return;
                }
                dt = -m_delay;
                m_delay = 0f;
            }
            float length = clip == null ? 0f : clip.length;
            if (length <= 0f)
            {
                Stop();
                return;
            }
            m_time += dt * m_Pitch;
            if (m_time >= length || m_time < 0f)
            {
                if (!m_Loop)
                {
                    Stop();
                    return;
                }
                m_time = Mathf.Repeat(m_time, length);
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        /// <summary>
        /// This method is empty here, so the mixer never changes, whereas Unity blends the mixer
        /// toward the snapshots in proportion to their weights over timeToReach seconds.
        /// </summary>
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) { }
    }

    public class AudioMixerGroup : Object
    {
        private AudioMixer m_mixer;

        public AudioMixer audioMixer { get { return m_mixer ?? (m_mixer = new AudioMixer { name = name }); } }
    }

    public class AudioMixerSnapshot : Object { }
}

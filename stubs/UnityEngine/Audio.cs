// Stand-in for the engine's audio and particle types: AudioSource, AudioClip and ParticleSystem.
// Nothing is heard or drawn; these hold what is playing (by the clock), record one-shot clips for
// the host, and keep the particle settings the game reads back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Every clip passed to PlayOneShot, in order, on any source (for the host to read).
        /// </summary>
        public static List<AudioClip> OneShots { get; } = new List<AudioClip>();

        [SerializeField]
        private AudioClip m_Clip;

        [SerializeField]
        private float m_Volume = 1f;

        [SerializeField]
        private float m_Pitch = 1f;

        [SerializeField]
        private bool m_Loop;

        private bool m_Playing;

        private float m_StartTime;

        public AudioClip clip
        {
            get
            {
                return m_Clip;
            }
            set
            {
                m_Clip = value;
            }
        }

        public float volume
        {
            get
            {
                return m_Volume;
            }
            set
            {
                m_Volume = value;
            }
        }

        public float pitch
        {
            get
            {
                return m_Pitch;
            }
            set
            {
                m_Pitch = value;
            }
        }

        public bool loop
        {
            get
            {
                return m_Loop;
            }
            set
            {
                m_Loop = value;
            }
        }

        /// <summary>
        /// From Play until Stop, or until the clock passes the start plus the clip's length (never
        /// ending while looping). No clip, nothing playing.
        /// </summary>
        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Clip == null)
                {
                    return false;
                }
                return m_Loop || Time.time <= m_StartTime + m_Clip.length;
            }
        }

        public void Play()
        {
            m_Playing = true;
            m_StartTime = Time.time;
        }

        public void Stop()
        {
            m_Playing = false;
        }

        /// <summary>
        /// Plays clip over whatever is playing; recorded in OneShots.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null)
            {
                return;
            }
            OneShots.Add(clip);
        }

        /// <summary>
        /// Forgets the recorded one-shots. Called by the host's reset.
        /// </summary>
        internal static void ResetState()
        {
            OneShots.Clear();
        }
    }

    /// <summary>
    /// A sound asset; only its length in seconds is held.
    /// </summary>
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.length = frequency > 0 ? (float)lengthSamples / frequency : 0f;
            return clip;
        }
    }

    /// <summary>
    /// A particle emitter: whether it plays (and so emits) and its main start size. While emitting
    /// it counts one particle, otherwise none.
    /// </summary>
    public class ParticleSystem : Component
    {
        /// <summary>
        /// Whether it plays from the start, before any Play or Stop (host-set; off by default).
        /// </summary>
        public bool playOnAwake;

        [SerializeField]
        private MinMaxCurve m_StartSizeY = new MinMaxCurve(1f);

        private bool m_PlayStateSet;

        private bool m_Playing;

        private bool Playing => m_PlayStateSet ? m_Playing : playOnAwake;

        public bool isPlaying => Playing;

        public bool isEmitting => Playing;

        public int particleCount => Playing ? 1 : 0;

        /// <summary>
        /// The main settings; a copy that writes through to this system.
        /// </summary>
        public MainModule main => new MainModule(this);

        public void Play()
        {
            Play(true);
        }

        /// <summary>
        /// Plays this system and, when withChildren, every ParticleSystem below it.
        /// </summary>
        public void Play(bool withChildren)
        {
            SetPlaying(true, withChildren);
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            SetPlaying(false, withChildren);
        }

        private void SetPlaying(bool playing, bool withChildren)
        {
            m_PlayStateSet = true;
            m_Playing = playing;
            if (!withChildren)
            {
                return;
            }
            foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (!ReferenceEquals(child, this))
                {
                    child.m_PlayStateSet = true;
                    child.m_Playing = playing;
                }
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public MinMaxCurve startSizeY
            {
                get
                {
                    return m_System.m_StartSizeY;
                }
                set
                {
                    m_System.m_StartSizeY = value;
                }
            }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField]
            private float m_ConstantMax;

            public MinMaxCurve(float constant)
            {
                m_ConstantMax = constant;
            }

            public float constantMax
            {
                get
                {
                    return m_ConstantMax;
                }
                set
                {
                    m_ConstantMax = value;
                }
            }
        }
    }
}

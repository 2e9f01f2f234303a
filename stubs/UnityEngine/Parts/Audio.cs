// Stand-in for the engine's audio: clips know their length from the WAV header; sources keep a
// play position that advances with the frames while they play. No sound is made.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public float length { get; private set; }

        // Reads the fmt chunk's block size and rate and the data chunk's size.
        internal static AudioClip FromWav(byte[] bytes)
        {
            int rate = 0;
            int block = 0;
            int data = 0;
            int at = 12;
            while (at + 8 <= bytes.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(bytes, at, 4);
                int size = BitConverter.ToInt32(bytes, at + 4);
                if (id == "fmt ")
                {
                    rate = BitConverter.ToInt32(bytes, at + 12);
                    block = BitConverter.ToInt16(bytes, at + 20);
                }
                else if (id == "data")
                {
                    data = size;
                }
                at += 8 + size + (size & 1);
            }
            AudioClip clip = new AudioClip();
            clip.length = rate > 0 && block > 0 ? (float)data / block / rate : 0f;
            return clip;
        }
    }

    public static class AudioListener
    {
        static AudioListener()
        {
            EngineHost.Resetting += () => pause = false;
        }

        public static bool pause { get; set; }
    }

    public class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> sPlaying = new List<AudioSource>();
        private float mVolume = 1f;
        private bool mPlaying;

        static AudioSource()
        {
            EngineHost.Frame += Advance;
            EngineHost.Resetting += sPlaying.Clear;
        }

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float time { get; private set; }

        public float volume
        {
            get { return mVolume; }
            set { mVolume = Mathf.Clamp01(value); }
        }

        public bool isPlaying
        {
            get { return mPlaying && clip != null; }
        }

        public void Play()
        {
            time = 0f;
            mPlaying = true;
            if (!sPlaying.Exists(x => ReferenceEquals(x, this)))
            {
                sPlaying.Add(this);
            }
        }

        public void Stop()
        {
            time = 0f;
            mPlaying = false;
            sPlaying.RemoveAll(x => ReferenceEquals(x, this));
        }

        // Playback is not copied by Instantiate.
        internal override void OnCloned()
        {
            time = 0f;
            mPlaying = false;
        }

        // Held while the listener is paused or the source is disabled; at the clip's end a looping
        // source wraps, any other stops.
        private static void Advance()
        {
            foreach (AudioSource s in sPlaying.ToArray())
            {
                if (s == null || s.clip == null)
                {
                    s.mPlaying = false;
                    sPlaying.RemoveAll(x => ReferenceEquals(x, s));
                    continue;
                }
                if (AudioListener.pause || !s.enabled || !s.gameObject.activeInHierarchy)
                {
                    continue;
                }
                s.time += Time.deltaTime;
                if (s.time >= s.clip.length)
                {
                    if (s.loop && s.clip.length > 0f)
                    {
                        s.time %= s.clip.length;
                    }
                    else
                    {
                        s.Stop();
                    }
                }
            }
        }
    }
}

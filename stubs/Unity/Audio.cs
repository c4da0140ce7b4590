// Stand-in for UnityEngine's audio clips and sources: only what the plug-in and its tests call.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Linear
    }

    public class AudioClip : Object
    {
        private float[] _data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                _data = new float[lengthSamples * channels]
            };
        }

        // Data is interleaved by channel; writes and reads past the end wrap to the start.
        public bool SetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length; i++)
                _data[(offsetSamples * channels + i) % _data.Length] = data[i];
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length; i++)
                data[i] = _data[(offsetSamples * channels + i) % _data.Length];
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        // Stand-in only: every clip that Play and PlayOneShot played, in order.
        public List<AudioClip> playedClips = new List<AudioClip>();

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        /// <summary>
        /// In this stub this stays true until Stop, because nothing actually plays out; in Unity it
        /// turns false once a clip that does not loop has finished.
        /// </summary>
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (clip == null) return;
            playedClips.Add(clip);
            isPlaying = true;
        }

        public void Stop() => isPlaying = false;

        /// <summary>
        /// volumeScale is ignored in this stub, whereas Unity plays the one-shot at the source's
        /// volume times volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null) playedClips.Add(clip);
        }
    }
}

// Stand-in for Unity's engine: AudioSource and AudioClip hold sample buffers; the Microphone records silence.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] data;
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public int samples { get { return data.Length / Math.Max(1, channels); } }
        public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }
        public bool GetData(float[] target, int offsetSamples)
        {
            for (int i = 0; i < target.Length && data.Length > 0; i++) target[i] = data[(offsetSamples * channels + i) % data.Length];
            return true;
        }
        public bool SetData(float[] source, int offsetSamples)
        {
            for (int i = 0; i < source.Length && data.Length > 0; i++) data[(offsetSamples * channels + i) % data.Length] = source[i];
            return true;
        }
        // Audio data as Unity takes it: Ogg Vorbis (decoded by NVorbis) or 16-bit PCM RIFF/WAVE; anything else is an empty clip.
        internal static AudioClip Decode(byte[] b, string name)
        {
            if (b.Length > 4 && b[0] == 'O' && b[1] == 'g' && b[2] == 'g' && b[3] == 'S')
                using (NVorbis.VorbisReader r = new NVorbis.VorbisReader(new System.IO.MemoryStream(b), true))
                {
                    AudioClip clip = Create(name, (int)r.TotalSamples, r.Channels, r.SampleRate, false);
                    r.ReadSamples(clip.data, 0, clip.data.Length);
                    return clip;
                }
            if (b.Length > 44 && b[0] == 'R' && b[1] == 'I' && b[2] == 'F' && b[3] == 'F') return FromWav(b);
            return Create(name, 0, 1, 44100, false);
        }

        // 16-bit PCM RIFF/WAVE
        internal static AudioClip FromWav(byte[] b)
        {
            int channels = BitConverter.ToInt16(b, 22), rate = BitConverter.ToInt32(b, 24), pos = 12;
            while (pos + 8 <= b.Length && System.Text.Encoding.ASCII.GetString(b, pos, 4) != "data") pos += 8 + BitConverter.ToInt32(b, pos + 4);
            int bytes = Math.Min(BitConverter.ToInt32(b, pos + 4), b.Length - pos - 8);
            AudioClip clip = Create("", bytes / 2 / channels, channels, rate, false);
            for (int i = 0; i < bytes / 2; i++) clip.data[i] = BitConverter.ToInt16(b, pos + 8 + i * 2) / 32768f;
            return clip;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        /// <summary>
        /// Only stored: nothing in this stub starts the clip, whereas Unity plays it when the
        /// source is enabled.
        /// </summary>
        public bool playOnAwake = true;
        public bool ignoreListenerPause, ignoreListenerVolume, bypassEffects, bypassListenerEffects, bypassReverbZones;
        float playStarted;
        // The play position in samples, from the time since Play, wrapping when looping.
        public int timeSamples
        {
            get
            {
                if (!playing || clip == null || clip.samples == 0) return 0;
                int s = (int)((Time.time - playStarted) * clip.frequency);
                return loop ? s % clip.samples : Math.Min(s, clip.samples);
            }
        }
        bool playing;
        // A clip that does not loop stops at its end.
        public bool isPlaying { get { return playing && clip != null && (loop || Time.time - playStarted < clip.length); } }
        public void Play() { playing = clip != null; playStarted = Time.time; }
        public void Stop() { playing = false; }
    }

    public static class Microphone
    {
        static float started;
        static AudioClip recording;
        /// <summary>
        /// One fixed name; Unity lists the recording devices actually present, which may be none.
        /// </summary>
        public static string[] devices { get { return new[] { "Default" }; } }
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            started = Time.time;
            return recording = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
        }
        public static void End(string deviceName) { recording = null; }
        public static int GetPosition(string deviceName)
        {
            return recording == null ? 0 : (int)((Time.time - started) * recording.frequency) % recording.samples;
        }
        /// <summary>
        /// Always 0 and 0, which in Unity means the device takes any frequency; the real call gives
        /// a device's limits where it has them.
        /// </summary>
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) { minFreq = 0; maxFreq = 0; }
    }
}

namespace UnityEngine
{
    public class AudioListener : Behaviour { }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
}

// Stand-in for the Unity engine's audio: sources keep their settings, the audio renderer gives silence of the
// right length.
using System;
using Unity.Collections;

namespace UnityEngine
{
    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }

    public static class AudioSettings
    {
        public static int outputSampleRate { get; set; } = 48000;
        public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;

        /// <summary>The audio clock: unscaled time since the first frame.</summary>
        public static double dspTime => Time.unscaledTimeAsDouble;
    }

    /// <summary>
    /// Between Start and Stop, each Render hands out the sample frames for the (unscaled) time that passed since
    /// Start at the output sample rate, as silence.
    /// </summary>
    public static class AudioRenderer
    {
        private static bool _running;
        private static double _start;
        private static long _given;

        public static bool Start()
        {
            if (_running) return false;
            _running = true;
            _start = Time.unscaledTimeAsDouble;
            _given = 0;
            return true;
        }

        public static bool Stop()
        {
            bool was = _running;
            _running = false;
            return was;
        }

        /// <summary>Sample frames (per channel) due now.</summary>
        public static int GetSampleCountForCaptureFrame()
            => _running ? (int)Math.Max(0, (long)((Time.unscaledTimeAsDouble - _start) * AudioSettings.outputSampleRate) - _given) : 0;

        /// <summary>
        /// Fills the buffer (the due frames times the speaker mode's channels, as the caller sizes it) with
        /// silence; the due frames count as given.
        /// </summary>
        public static bool Render(NativeArray<float> buffer)
        {
            if (!_running) return false;
            Array.Clear(buffer.items, 0, buffer.Length);
            _given += GetSampleCountForCaptureFrame();
            return true;
        }
    }

    public class AudioClip : Object { }

    /// <summary>Keeps its settings; playing makes no sound.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }

        public void Play() { }
        public void Stop() { }
        public void PlayOneShot(AudioClip clip) { }
    }
}

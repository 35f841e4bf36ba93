// Stand-in for UnityEngine.AudioClip / AudioSource / AudioType / AudioRolloffMode (Unity engine): sources keep their settings and play state; no sound is decoded or heard.
namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public sealed class AudioClip : Object
    {
        public float length { get; } // blank clips are silent and last 0 s
    }

    public class AudioBehaviour : Behaviour { }

    public sealed class AudioSource : AudioBehaviour
    {
        bool _playing;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float spread { get; set; }
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        // Playing from Play until Stop: nothing is heard, so the clip never runs out.
        public bool isPlaying => _playing;

        public void Play() { _playing = true; }
        public void Stop() { _playing = false; }
    }
}

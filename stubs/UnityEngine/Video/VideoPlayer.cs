// Stand-in for UnityEngine.Video.VideoPlayer (Unity engine): keeps its target and time, plays from Play until Stop; no video is decoded, so the loop point is never reached.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;

        public RenderTexture targetTexture { get; set; }
        public double time { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; time = 0; }
    }
}

// Stand-in for Unity video (UnityEngine.Video): VideoClip and VideoPlayer as plain holders; nothing is decoded or shown. See README.
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
    }

    public sealed class VideoPlayer : Behaviour
    {
        public VideoClip clip { get; set; }

        public bool isPlaying { get; private set; }

        public void Pause()
        {
            isPlaying = false;
        }
    }
}

// Stand-in for Unity's engine: audio and video parts as plain state (headless, nothing is heard).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }
    }

    public sealed class AudioSource : Behaviour
    {
        [System.NonSerialized] bool playing, paused;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        /// <summary>From Play (with a clip) until Stop; not while paused.</summary>
        public bool isPlaying => playing && !paused;

        public void Play() { playing = clip != null; paused = false; }
        public void Stop() { playing = paused = false; }
        public void Pause() => paused = true;
        public void UnPause() => paused = false;
        public void PlayOneShot(AudioClip clip) { }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour { }
}

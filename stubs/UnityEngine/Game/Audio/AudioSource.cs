// Stand-in for UnityEngine's AudioSource (Unity is not available here): plays clips on the simulated clock; nothing is heard.
namespace UnityEngine
{
    /// <summary>
    /// Play makes <see cref="isPlaying"/> true until Stop, until the source is disabled, or, when not
    /// looping, until the clip's length has passed (frame time). Every Play and PlayOneShot is
    /// reported through <see cref="UnityEngine.StandIn.Speakers.Played"/>.
    /// </summary>
    public class AudioSource : Behaviour
    {
        private float volumeValue = 1f;
        private float playedTime;

        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public float volume
        {
            get { return volumeValue; }
            set { volumeValue = Mathf.Clamp01(value); }
        }

        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            isPlaying = true;
            playedTime = 0f;
            UnityEngine.StandIn.Speakers.Report(this, clip, false);
        }

        public void Stop()
        {
            isPlaying = false;
            playedTime = 0f;
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null)
            {
                return;
            }
            UnityEngine.StandIn.Speakers.Report(this, clip, true);
        }

        private void Update()
        {
            if (!isPlaying || loop)
            {
                return;
            }
            playedTime += Time.deltaTime;
            if (clip == null || playedTime >= clip.length)
            {
                Stop();
            }
        }

        private void OnDisable()
        {
            Stop();
        }
    }
}

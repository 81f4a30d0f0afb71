/*
 * Crossfades two ambient mixer channels by camera height each frame. Wind rises and city falls as
 * the main camera climbs from minCamHeight to maxCamHeight.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class AmbientFade : MonoBehaviour
    {
        public float minCamHeight = 7.5f;
        public float maxCamHeight = 20;
        Camera mainCam;
        UnityEngine.Audio.AudioMixer mixer;
        // Start is called before the first frame update
        void Start()
        {
            mainCam = Camera.main;
            mixer = AudioManager.Instance.Mixer;
        }

        // Update is called once per frame
        void Update()
        {
            float percent = 0;
            float camHeight = mainCam.transform.position.y;
            if (camHeight >= maxCamHeight)
            {
                percent = 1;
            }
            else if (camHeight <= minCamHeight)
            {
                percent = 0;
            }
            else
            {
                // Linear position between the two heights. With the defaults 7.5 and 20, a height
                // of 13.75 gives (13.75 - 7.5) / 12.5 = 0.5.
                percent = (camHeight - minCamHeight) / (maxCamHeight - minCamHeight);
            }

            mixer.SetFloat("AmbientWind", AudioManager.LinearToDecibel(percent));
            mixer.SetFloat("AmbientCity", AudioManager.LinearToDecibel(1 - percent));
        }
    }
}

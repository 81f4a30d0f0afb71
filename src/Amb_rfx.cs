/*
 * Plays a clip picked at random from audioClipArray on the attached AudioSource, over and over.
 * Update starts WaitAnim whenever playAnim is true. The coroutine clears playAnim before its first
 * wait, so only one cycle runs at a time. It sets playAnim back after playing, so the next frame
 * starts the next cycle. Only the first cycle also waits initialDelayTime seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Amb_rfx : MonoBehaviour
{
    public int rnd_max;
    public int rnd_min;
    private AudioSource mysource;
    public AudioClip[] audioClipArray;
    bool playAnim = true;
    bool initialDelay;
    public int initialDelayTime;

    private void Awake()
    {
        mysource = GetComponent<AudioSource>();
    }
    // Update is called once per frame
    void Update()
    {
        if (playAnim)
        {
            StartCoroutine(WaitAnim());
        }
    }

    public IEnumerator WaitAnim()
    {
        if (!initialDelay)
        {
            playAnim = false;
            yield return new WaitForSeconds(initialDelayTime);
            mysource.clip = audioClipArray[Random.Range(0, audioClipArray.Length)];
            // The wait is the clip's length plus rnd_max seconds; a 4 s clip with rnd_max 2 waits
            // 6 s and then plays.
            yield return new WaitForSeconds((mysource.clip.length + rnd_max));
            mysource.PlayOneShot(mysource.clip);
            playAnim = true;
            initialDelay = true;
        }
        else
        {

            playAnim = false;
            mysource.clip = audioClipArray[Random.Range(0, audioClipArray.Length)];
            yield return new WaitForSeconds((mysource.clip.length + rnd_max));
            mysource.PlayOneShot(mysource.clip);
            playAnim = true;
            initialDelay = true;
        }

    }
}

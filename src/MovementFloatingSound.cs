/*
 * Each physics step sets the AudioSource volume to the Animator's Speed clamped to 0–1; for
 * example, Speed 1.4 gives full volume.
 */
using UnityEngine;

public class MovementFloatingSound : MonoBehaviour
{
    private AudioSource source;
    private Animator animator;

    private void Start()
    {
        source = GetComponent<AudioSource>();
        animator = GetComponent<Animator>();
    }

    private void FixedUpdate()
    {
        source.volume = Mathf.Clamp01(animator.GetFloat("Speed"));
    }
}

/*
 * Plays one of four assigned clips as a one-shot through a single AudioSource; Instance() returns
 * whichever SoundMgr woke last, and null before any has woken.
 */
using UnityEngine;

public class SoundMgr : MonoBehaviour {
    public AudioSource audioSource;
    public AudioClip powerUpClip;
    public AudioClip ballPopClip;
    public AudioClip swishClip;
    public AudioClip segmentEntryClip;

    static SoundMgr instance;

    public static SoundMgr Instance() {
        return instance;
    }

    void Awake() {
        instance = this;
    }

    public void PlayPowerUp() {
        audioSource.PlayOneShot(powerUpClip);
    }

    public void PlayBallPop() {
        audioSource.PlayOneShot(ballPopClip);
    }

    public void PlaySwish() {
        audioSource.PlayOneShot(swishClip);
    }

    public void PlaySegmentEntry() {
        audioSource.PlayOneShot(segmentEntryClip);
    }
}

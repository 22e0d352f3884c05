/*
 * Plays sounds from animation events by id, where each id selects the clip at the same index in
 * audioClips.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class CutsceneAnimationEventHandler : MonoBehaviour {

    AudioSource audioSource;

    [SerializeField] List<string> audioClipIds;
    [SerializeField] List<AudioClip> audioClips;

    private void Awake() {
        audioSource = GetComponent<AudioSource>();
    }

    public void OnPlayAudio(string clipId) {
        // An id that is not listed gives -1, which the list indexer rejects with an exception.
        var index = audioClipIds.IndexOf(clipId);
        audioSource.PlayOneShot(audioClips[index]);
    }

}

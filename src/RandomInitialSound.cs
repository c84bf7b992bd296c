using UnityEngine;

/// <summary>
/// Chooses a random clip from a list and plays it on an audio source.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class RandomInitialSound : MonoBehaviour
{
    [SerializeField] AudioClip[] _randomClips;

    private void Start()
    {
        AudioSource src = GetComponent<AudioSource>();
        // An empty clip array makes PickRandom throw, so nothing plays.
        src.clip = _randomClips.PickRandom();
        src.Play();
    }
}

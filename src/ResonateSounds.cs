/*
 * Plays a random resonance clip as a one-shot on this object's AudioSource when Resonate is
 * called.
 */
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(AudioSource))]
public class ResonateSounds : MonoBehaviour
{
    // Private members

    AudioSource             _resonanceSource;

    [SerializeField] AudioClip[]        _resonateClips;



    // Monobehaviour

    void Start()
    {
        // Get components required
        _resonanceSource = GetComponent<AudioSource>();
    }



    // Public interface

    public void Resonate()
    {
        // The integer Random.Range excludes Length, so any index is valid as long as there is at
        // least one clip.
        _resonanceSource.PlayOneShot(_resonateClips[Random.Range(0, _resonateClips.Length)]);
    }
}

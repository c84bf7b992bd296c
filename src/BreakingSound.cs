/*
 * On start, sets a clip from PickRandom over the same variant array on each of two audio sources,
 * then plays both.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class BreakingSound : MonoBehaviour
{
    [SerializeField] private AudioClip[] _soundVariants;
    [SerializeField] private AudioSource _highSource, _lowSource;

    void Start()
    {
        _highSource.clip = _soundVariants.PickRandom();
        _lowSource.clip = _soundVariants.PickRandom();
        _highSource.Play();
        _lowSource.Play();
    }
}

using UnityEngine;

/// <summary>
/// Chooses a random initial pitch from the given min-max and applies it to an audio source.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class RandomInitialPitch : MonoBehaviour
{
    [SerializeField] private Vector2 _pitchMinMax = Vector2.one;

    void Start()
    {
        // Float Random.Range includes both ends; the default (1, 1) always gives pitch 1.
        GetComponent<AudioSource>().pitch = Random.Range(_pitchMinMax.x, _pitchMinMax.y);
        enabled = false;
    }
}

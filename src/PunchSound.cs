/*
 * Plays punch audio by watching a parent PunchArm each frame. A rising edge of IsPunching starts a
 * random motor clip plus a wind one-shot. A falling edge plays the lock clip and the optional
 * resonance. After a lock, the first frame whose PunchDistance is below the previous frame's plays
 * a release clip.
 */
using UnityEngine;
using Unity.Mathematics;

[RequireComponent(typeof(AudioSource))]
public class PunchSound : MonoBehaviour
{
    // Private members

    PunchArm                _effected;

    AudioSource             _punchSounds;

    [SerializeField] ResonateSounds         _resonance;

    [SerializeField] AudioClip              _windClip;
    [SerializeField] AudioClip[]            _motorClips;
    [SerializeField] AudioClip              _lockClip;
    [SerializeField] AudioClip[]            _releaseClips;

    bool                    _wasPunching;

    /// <summary>
    /// These hold the previous frame's values, recorded at the end of Update, and give both the
    /// edges and the distance comparison.
    /// </summary>
    float                   _lastDistance;
    bool                    _hasLocked;



    // Monobehaviour

    void Start()
    {
        // Get components needed
        _effected = GetComponentInParent<PunchArm>();
        _punchSounds = GetComponent<AudioSource>();
    }

    void Update()
    {
        if (_effected.IsPunching && !_wasPunching) // Begun punching
        {
            _punchSounds.clip = _motorClips.PickRandom();

            _punchSounds.Play();
            _punchSounds.PlayOneShot(_windClip);
        }
        else if (!_effected.IsPunching && _wasPunching) // We have lockage
        {
            // Play the lock sound
            _punchSounds.clip = _lockClip;
            _punchSounds.Play();

            _hasLocked = true;

            if (_resonance != null) 
            {
                _resonance.Resonate();
            }
        }
        else if (_lastDistance > _effected.PunchDistance && _hasLocked) // Releasepoint reached
        {
            // The branches are exclusive, so a release can never sound in the same frame as the
            // lock.
            _punchSounds.PlayOneShot(_releaseClips.PickRandom());

            _hasLocked = false;
        }

        _wasPunching = _effected.IsPunching;
        _lastDistance = _effected.PunchDistance;
    }
}

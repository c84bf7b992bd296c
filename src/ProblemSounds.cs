using System;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class ProblemSounds : MonoBehaviour
{
    // Private members

    AudioSource             _echoSource;

    [SerializeField] AudioClip      _successClip;
    [SerializeField] AudioClip      _problemClip;
    /// <summary>
    /// x is the lower and y the upper bound passed to Random.Range for the pitch.
    /// </summary>
    [SerializeField] Vector2        _pitchMinMax;

    Obstacle[]              _soundableObstacles;



    // Monobehaviour

    void Start()
    {
        // Get components needed
        _echoSource = GetComponent<AudioSource>();
        // Obstacles are collected once, at Start. Any created later are never subscribed.
        _soundableObstacles = FindObjectsByType<Obstacle>(FindObjectsSortMode.InstanceID);

        // Subscribe to the Broken event of each Obstacle
        foreach (Obstacle soundableObstacle in _soundableObstacles)
        {
            soundableObstacle.OnBroken += SoundBroken;
        }
    }

    /// <summary>
    /// Unsubscribes the same array filled in Start, so no obstacle keeps calling into this
    /// destroyed component.
    /// </summary>
    void OnDestroy()
    {
        // Unsubscribe to avoid null references
        foreach (Obstacle soundableObstacle in _soundableObstacles)
        {
            soundableObstacle.OnBroken -= SoundBroken;
        }
    }

    /// <summary>
    /// taskAvoided picks the success clip, otherwise the problem clip. PlayOneShot lets overlapping
    /// breakdown sounds stack instead of cutting each other off.
    /// </summary>
    public void SoundBroken(bool taskAvoided)
    {
        if (taskAvoided) 
        {
            _echoSource.PlayOneShot(_successClip);
        }
        else // Ruh roh!
        {
            _echoSource.PlayOneShot(_problemClip);
        }

        // Make the audio different each time
        _echoSource.pitch = UnityEngine.Random.Range(_pitchMinMax.x, _pitchMinMax.y);
    }
}

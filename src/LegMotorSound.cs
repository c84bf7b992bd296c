/*
 * Drives a motor loop's volume and pitch from how fast the leg's absolute angle changes, easing
 * both each physics step. It disables the source when it is nearly silent.
 */
using UnityEngine;

/// <summary>
/// Handles the sound that plays when the legs are moving
/// </summary>
[RequireComponent(typeof(LegPhysics), typeof(AudioSource))]
public class LegMotorSound : MonoBehaviour
{
    private LegPhysics _leg;
    private float _lastAngle;
    private AudioSource _motorAudio;

    [SerializeField] private float _deltaVolumeMinimum;
    [SerializeField] private float _deltaVolumeDivisor;
    [SerializeField] [Range(0, 1)] private float _volumeSpeed;

    [SerializeField] private Vector2 _deltaPitchMaxMin;
    [SerializeField] private float _deltaPitchSlope;
    [SerializeField] private float _deltaPitchCenter;
    [SerializeField] [Range(0, 1)] private float _pitchSpeed;

    private void Start()
    {
        _leg = GetComponent<LegPhysics>();
        _motorAudio = GetComponent<AudioSource>();
    }

    private void FixedUpdate()
    {
        // This is the change in the angle's magnitude per second, positive while the leg swings
        // away from zero.
        float deltaAngle = (Mathf.Abs(_leg.Angle) - _lastAngle) / Time.fixedDeltaTime;
        _lastAngle = Mathf.Abs(_leg.Angle);

        //Velocity behind, say, 30 becomes possible
        _motorAudio.volume = Mathf.Lerp(_motorAudio.volume, Mathf.Clamp01((Mathf.Abs(deltaAngle) - _deltaVolumeMinimum) / _deltaVolumeDivisor), _volumeSpeed);
        // Follows a logistic curve from _deltaPitchMaxMin.y up to .x. When deltaAngle equals
        // _deltaPitchCenter the power is 1, which gives the midpoint (x+y)/2.
        _motorAudio.pitch = Mathf.Lerp(_motorAudio.pitch, (_deltaPitchMaxMin.x - _deltaPitchMaxMin.y) / (1 + Mathf.Pow(_deltaPitchSlope, -deltaAngle + _deltaPitchCenter)) + _deltaPitchMaxMin.y, _pitchSpeed);
        // Below 0.01 the source is disabled, but volume keeps easing and re-enables it once it
        // rises.
        _motorAudio.enabled = _motorAudio.volume > 0.01f;
    }
}

/*
 * Sets a wind-up loop's volume and pitch from the parent PunchArm's charge and punch distance. It
 * plays particles and a clip once when the charge crosses MinimumCharge.
 */
using UnityEngine;

/// <summary>
/// Handles the sounds and effects of a punching arm.
/// </summary>
[RequireComponent(typeof(AudioSource), typeof(ParticleSystem))]
public class PunchWindup : MonoBehaviour
{
    private PunchArm _effected;
    private AudioSource _windupSound;
    private ParticleSystem _chargedParticles;

    [SerializeField][Range(0, 1)] private float _fullVolumeChargePercent;
    [SerializeField] private float _punchVolumeExhaustion;
    [SerializeField] private float _basePitch, _fullyWoundPitch;
    [SerializeField] private AudioClip _chargedClip;
    private bool _isCharged;

    private void Start()
    {
        _effected = GetComponentInParent<PunchArm>();
        _windupSound = GetComponent<AudioSource>();
        _chargedParticles = GetComponent<ParticleSystem>();
    }

    private void Update()
    {
        //The volume must increase as it winds up, but must also decrease when punching
        _windupSound.volume = Mathf.Min(1, (-_effected.PunchAxis.y / _fullVolumeChargePercent) - _effected.PunchDistance * _punchVolumeExhaustion);
        // At PunchAxis.y of 0 the pitch is _basePitch, and at -1 it is _fullyWoundPitch.
        _windupSound.pitch = _basePitch - _effected.PunchAxis.y * (_fullyWoundPitch - _basePitch);
        // Volume rises as y goes more negative and falls as the punch extends. For example, y -0.4
        // with a full-volume point of 0.8 gives 0.5.
        _windupSound.enabled = _windupSound.volume > 0.01f;

        //Charged
        if (!_isCharged && _effected.PunchAxis.y < -_effected.MinimumCharge)
        {
            // Passing false plays this particle system without its children.
            _chargedParticles.Play(false);
            _windupSound.PlayOneShot(_chargedClip);
        }

        // This is updated after the check, so the effect fires only on the step the threshold is
        // crossed, not while the charge is held.
        _isCharged = _effected.PunchAxis.y < -_effected.MinimumCharge;
    }
}

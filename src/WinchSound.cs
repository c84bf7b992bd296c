/*
 * Drives a winch sound from how fast _winchEnd's local distance changes. Volume grows with the
 * rate's size past _deltaVolumeMinimum, and pitch follows a logistic curve of the signed rate.
 * Both ease by a fixed fraction per physics step, and the source is disabled while nearly silent.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class WinchSound : MonoBehaviour
{
	[SerializeField]
	private Transform _winchEnd;

	private float _lastDistance;

	private AudioSource _winchAudio;

	[SerializeField]
	private float _deltaVolumeMinimum;

	[SerializeField]
	private float _deltaVolumeDivisor;

	[SerializeField]
	[Range(0f, 1f)]
	private float _volumeSpeed;

	[SerializeField]
	private Vector2 _deltaPitchMaxMin;

	[SerializeField]
	private float _deltaPitchSlope;

	[SerializeField]
	private float _deltaPitchCenter;

	[SerializeField]
	[Range(0f, 1f)]
	private float _pitchSpeed;

	// Start is called once before the first execution of Update after the MonoBehaviour is created
	private void Start()
	{
		_winchAudio = GetComponent<AudioSource>();
	}

	private void FixedUpdate()
	{
		// Positive while the end draws closer, negative while it moves away.
		float winchRate
			= (_lastDistance - _winchEnd.localPosition.magnitude) / Time.fixedDeltaTime;

		_lastDistance = _winchEnd.localPosition.magnitude;

		_winchAudio.volume = Mathf.Lerp(
			_winchAudio.volume,

			Mathf.Clamp01(
				(Mathf.Abs(winchRate) - _deltaVolumeMinimum) / _deltaVolumeDivisor
			),

			_volumeSpeed
		);

		// At a rate equal to _deltaPitchCenter, pitch sits midway between the two Vector2
		// components; with a slope above 1, faster reeling in approaches x.
		_winchAudio.pitch = Mathf.Lerp(
			_winchAudio.pitch,

			(_deltaPitchMaxMin.x - _deltaPitchMaxMin.y)
				/ (1f + Mathf.Pow(_deltaPitchSlope, -winchRate + _deltaPitchCenter))
			+ _deltaPitchMaxMin.y,

			_pitchSpeed
		);

		_winchAudio.enabled = _winchAudio.volume > 0.01f;
	}
}

/*
 * Plays a grinding sound while a widened copy of the capsule collider found from this object
 * upward touches anything outside the Player and OtherPlayer layers. Volume rises with the
 * Rigidbody's speed and pitch follows a logistic curve of it; with no contact, volume only decays.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class GrindSound : MonoBehaviour
{
	private AudioSource _grindAudio;

	private Rigidbody _grindPhysics;

	private CapsuleCollider _grindCollider;

	[SerializeField]
	private float _radiusLeniency;

	[SerializeField]
	private float _deltaVolumeMinimum;

	[SerializeField]
	private float _deltaVolumeDivisor;

	[SerializeField]
	private float _volumeFalloffSpeed;

	[SerializeField]
	private Vector2 _deltaPitchMaxMin;

	[SerializeField]
	private float _deltaPitchSlope;

	[SerializeField]
	private float _deltaPitchCenter;

	private void Start()
	{
		_grindAudio = GetComponent<AudioSource>();
		_grindPhysics = GetComponentInParent<Rigidbody>();
		_grindCollider = GetComponentInParent<CapsuleCollider>();
	}

	private void FixedUpdate()
	{
		float clipVolumeTarget = 0f;

		// Dividing by _volumeFalloffSpeed raised to the step time shrinks volume by that factor
		// per second at any step rate, e.g. 4 leaves a quarter after one second.
		_grindAudio.volume /= Mathf.Pow(_volumeFalloffSpeed, Time.fixedDeltaTime);

		if (Physics.OverlapCapsuleNonAlloc(
				_grindCollider.transform.TransformPoint(_grindCollider.center)
					+ Vector3.down * (_grindCollider.height / 2f - _grindCollider.radius),
				_grindCollider.transform.TransformPoint(_grindCollider.center)
					+ Vector3.up * (_grindCollider.height / 2f - _grindCollider.radius),
				_grindCollider.radius + _radiusLeniency,
				new Collider[1],
				~LayerMask.GetMask(new[] {"Player", "OtherPlayer"})
			) > 0)
		{
			clipVolumeTarget = Mathf.Clamp01(
				(_grindPhysics.linearVelocity.magnitude - _deltaVolumeMinimum) / _deltaVolumeDivisor
			);

			_grindAudio.pitch = (_deltaPitchMaxMin.x - _deltaPitchMaxMin.y)
				/ (
					1f + Mathf.Pow(
						_deltaPitchSlope, _grindPhysics.linearVelocity.magnitude - _deltaPitchCenter
					)
				)
				+ _deltaPitchMaxMin.y;
		}

		// Max lets a louder target take over at once, while a quieter one only wins once the decay
		// brings volume down to it.
		_grindAudio.volume = Mathf.Max(_grindAudio.volume, clipVolumeTarget);
	}
}

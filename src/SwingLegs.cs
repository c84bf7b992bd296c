/*
 * Poses the legs while swinging and resizes the colliders to fit them. While Movement reports
 * swinging, the four leg bones ease toward a default bend when _clientGrounded is set, or a fixed
 * pose otherwise; the owner computes that flag and other clients read the synced value. While
 * _isContracted, the longer leg's vertical reach sets how far the controller, capsule and foot
 * sphere extend below their sizes from Start, until the legs come near the default bend.
 */
using UnityEngine;
using Unity.Netcode;

[RequireComponent(
	typeof(CharacterController),
	typeof(CapsuleCollider),
	typeof(SphereCollider))]

public class SwingLegs : NetworkBehaviour
{
	private PlayerComponents _componentSet;

	[SerializeField]
	private Transform _upperLeftLeg;

	[SerializeField]
	private Transform _lowerLeftLeg;

	[SerializeField]
	private Transform _upperRightLeg;

	[SerializeField]
	private Transform _lowerRightLeg;

	[SerializeField]
	private float _rotateSpeed;

	[SerializeField]
	private float _upperDefaultBend;

	[SerializeField]
	private float _lowerDefaultBend;

	[SerializeField]
	private float _upperLength;

	[SerializeField]
	private float _lowerLength;

	/// <summary>
	/// Starts true so the first physics step sizes the colliders; every swinging step sets it
	/// again.
	/// </summary>
	private bool _isContracted = true;

	private CharacterController _charHitbox;
	private float _charOffset;
	private float _charHeight;

	private CapsuleCollider _hitbox;
	private float _hitboxOffset;
	private float _hitboxHeight;

	private SphereCollider _feetHitbox;
	private float _feetOffset;

	private NetworkVariable<bool> _clientGrounded
		= new(true, writePerm: NetworkVariableWritePermission.Owner);

	private void Start()
	{
		_componentSet = GetComponentInParent<PlayerComponents>();

		_charHitbox = GetComponent<CharacterController>();

		// Base sizes must be read before any resizing, since every later size is base plus leg
		// length.
		_charOffset = _charHitbox.center.y;
		_charHeight = _charHitbox.height;

		_hitbox = GetComponent<CapsuleCollider>();

		_hitboxOffset = _hitbox.center.y;
		_hitboxHeight = _hitbox.height;

		_feetHitbox = GetComponent<SphereCollider>();

		_feetOffset = _feetHitbox.center.y;
	}

	private void FixedUpdate()
	{
		if (_componentSet.Movement.IsSwinging)
		{
			_isContracted = true;

			// Each second the gap to the target pose shrinks by a factor of _rotateSpeed at any
			// step rate, e.g. 10 closes 90%.
			float lerpAmount
				= 1f - Mathf.Pow(1f / _rotateSpeed, Time.fixedDeltaTime);

			if (IsLocalPlayer)
			{
				// Grounded only with both grapples free and a half-radius spherecast hitting
				// non-Player geometry within half the controller's height below.
				_clientGrounded.Value
					= !_componentSet.LeftGrapple.IsGrappled
						&& !_componentSet.RightGrapple.IsGrappled
						&& Physics.SphereCast(
							transform.position,
							_charHitbox.radius * 0.5f,
							Vector3.down,
							out RaycastHit _,
							_charHitbox.height / 2f,
							~LayerMask.GetMask("Player")
						);
			}

			if (_clientGrounded.Value)
			{
				_upperLeftLeg.localRotation = Quaternion.Lerp(
					_upperLeftLeg.localRotation,
					Quaternion.Euler(_upperDefaultBend, 0, 0),
					lerpAmount
				);

				_upperRightLeg.localRotation = Quaternion.Lerp(
					_upperRightLeg.localRotation,
					Quaternion.Euler(_upperDefaultBend, 0, 0),
					lerpAmount
				);

				_lowerLeftLeg.localRotation = Quaternion.Lerp(
					_lowerLeftLeg.localRotation,
					Quaternion.Euler(_lowerDefaultBend, 0, 0),
					lerpAmount
				);

				_lowerRightLeg.localRotation = Quaternion.Lerp(
					_lowerRightLeg.localRotation,
					Quaternion.Euler(_lowerDefaultBend, 0, 0),
					lerpAmount
				);
			}

			else
			{
				_upperLeftLeg.localRotation
					= Quaternion.Lerp(_upperLeftLeg.localRotation, Quaternion.Euler(-85, 0, 0), lerpAmount);

				_upperRightLeg.localRotation
					= Quaternion.Lerp(_upperRightLeg.localRotation, Quaternion.Euler(-85, 0, 0), lerpAmount);

				_lowerLeftLeg.localRotation
					= Quaternion.Lerp(_lowerLeftLeg.localRotation, Quaternion.Euler(120, 0, 0), lerpAmount);

				_lowerRightLeg.localRotation
					= Quaternion.Lerp(_lowerRightLeg.localRotation, Quaternion.Euler(120, 0, 0), lerpAmount);

			}

		}

		if (_isContracted)
		{
			// Vertical reach of a two-bone leg, where the lower bone's pitch adds to the upper's.
			// With both lengths 1, upper -85 and lower 120 give about 0.087 + 0.819 = 0.906.
			float leftLength
				= _upperLength * Mathf.Cos(PitchOf(_upperLeftLeg) * Mathf.Deg2Rad)
					+ _lowerLength * Mathf.Cos(
						(PitchOf(_upperLeftLeg) + PitchOf(_lowerLeftLeg))
							* Mathf.Deg2Rad
						);

			float rightLength
				= _upperLength * Mathf.Cos(PitchOf(_upperRightLeg) * Mathf.Deg2Rad)
					+ _lowerLength * Mathf.Cos(
						(PitchOf(_upperRightLeg) + PitchOf(_lowerRightLeg))
							* Mathf.Deg2Rad
						);

			float legLength = leftLength > rightLength ? leftLength : rightLength;

			float baseLength
				= _upperLength * Mathf.Cos(_upperDefaultBend * Mathf.Deg2Rad)
					+ _lowerLength * Mathf.Cos((_upperDefaultBend + _lowerDefaultBend) * Mathf.Deg2Rad);

			// Within 0.1 of the default-bend reach, or beyond it, the length snaps to that reach
			// and contraction ends.
			if ((legLength - baseLength) > -0.1f)
			{
				_isContracted = false;

				legLength = baseLength;
			}

			// Growing height by legLength while lowering the center by half keeps each capsule's
			// top in place; the foot sphere drops the full length.
			_charHitbox.height = _charHeight + legLength;
			_charHitbox.center = Vector3.up * (_charOffset - legLength / 2f);

			_hitbox.height = _hitboxHeight + legLength;
			_hitbox.center = Vector3.up * (_hitboxOffset - legLength / 2f);

			_feetHitbox.center = Vector3.up * (_feetOffset - legLength);
		}
	}

	/// <summary>
	/// A leg's signed angle about its x axis, the only axis the legs turn on. Its Euler x would
	/// fold angles past 90, e.g. 120 reads back as 60.
	/// </summary>
	private static float PitchOf(Transform leg)
	{
		// A rotation about x alone is (sin(a/2), 0, 0, cos(a/2)), so twice this atan2 recovers a.
		return 2f * Mathf.Atan2(leg.localRotation.x, leg.localRotation.w) * Mathf.Rad2Deg;
	}
}

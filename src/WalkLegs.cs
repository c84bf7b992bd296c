/*
 * Walks two legs procedurally in the plane of this transform's forward and up axes. One leg holds
 * a foothold while the free one swings toward _liftedTarget as the body moves. When the foothold
 * leaves reach, the legs swap, and the free foot lands either where a raycast finds floor, playing
 * a step sound, or in midair. A foothold on a hit object is kept in that object's space, otherwise
 * in world space during FixedUpdate and in the PlayerComponents object's parent's space between
 * steps.
 */
using UnityEngine;
using Unity.Netcode;

public class WalkLegs : NetworkBehaviour
{
	private PlayerComponents _componentSet;

	/// <summary>
	/// Seconds of consecutive near-still physics steps; any larger move resets it to zero.
	/// </summary>
	public float StandTime { get; set; }

	[SerializeField]
	private StepSound _audio;

	[SerializeField]
	private Transform _upperLeftLeg;

	[SerializeField]
	private Transform _lowerLeftLeg;

	[SerializeField]
	private Transform _upperRightLeg;

	[SerializeField]
	private Transform _lowerRightLeg;

	[SerializeField]
	private float _upperLength;

	[SerializeField]
	private float _lowerLength;

	[SerializeField]
	private float _maxLength;

	private Vector3 _lastPosition;

	[SerializeField]
	private float _restStandTime;

	[SerializeField]
	private float _standSpeed;

	[SerializeField]
	private Vector2 _standPlanar;

	/// <summary>
	/// When set, _steppingPos is local to this transform, so the foothold rides along with it.
	/// </summary>
	private Transform _steppingOn;

	private Vector3 _steppingPos;

	private bool _leftLifted;

	private Vector2 _liftedTarget;

	[SerializeField]
	private float _liftSpeed;

	[SerializeField]
	private float _plantDistance;

	[SerializeField]
	private float _liftHorizontal;

	[SerializeField]
	private float _liftHorizontalMult;

	[SerializeField]
	private float _liftVertical;

	[SerializeField]
	private float _liftVerticalMult;

	private void Start()
	{
		_componentSet = GetComponentInParent<PlayerComponents>();

		_componentSet.Movement.OnSwitched += OnSwitchMovement;

		_steppingPos = _maxLength * Vector3.down;

		_liftedTarget = _maxLength * Vector2.down;
	}

	private void OnEnable()
	{
		// Start subscribes the first time; a later enable undoes OnDisable.
		if (_componentSet != null)
		{
			_componentSet.Movement.OnSwitched += OnSwitchMovement;
		}
	}

	private void OnDisable()
	{
		_componentSet.Movement.OnSwitched -= OnSwitchMovement;
	}

	private void FixedUpdate()
	{
		// Turns a free foothold from parent space to world for this step; the end of FixedUpdate
		// converts it back, so a moving parent carries it.
		if (_steppingOn == null && _componentSet.transform.parent != null)
		{
			_steppingPos = _componentSet.transform.parent.TransformPoint(_steppingPos);
		}

		// Previous minus current position, so the delta points against the motion.
		Vector3 moveDelta
			= transform.InverseTransformDirection(
				_lastPosition - _componentSet.transform.localPosition
			);

		Vector2 planarDelta = new(moveDelta.z, moveDelta.y);

		_lastPosition = _componentSet.transform.localPosition;

		if (moveDelta.sqrMagnitude < 0.01f)
		{
			StandTime += Time.fixedDeltaTime;
		}

		else
		{
			StandTime = 0;

		}

		if (!_componentSet.Movement.IsSwinging)
		{
			// UNIVERSAL

			if (StandTime > _restStandTime)
			{
				// A standing foothold moves into world space before its anchor is dropped; then it
				// and the free target ease toward the _standPlanar offset, closing by a factor of
				// _standSpeed per second.
				if (_steppingOn != null)
				{
					_steppingPos = _steppingOn.TransformPoint(_steppingPos);
				}

				_steppingOn = null;

				_steppingPos = Vector3.Lerp(
					_steppingPos,
					transform.position + new Vector3(0, _standPlanar.y, _standPlanar.x),
					1f - Mathf.Pow(1f / _standSpeed, Time.fixedDeltaTime)
				);

				_liftedTarget = Vector2.Lerp(
					_liftedTarget,
					_standPlanar,
					1f - Mathf.Pow(1f / _standSpeed, Time.fixedDeltaTime)
				);
			}

			Vector2 stepSpot = WorldToPlanarPoint(
				(_steppingOn == null)
					? _steppingPos
					: _steppingOn.TransformPoint(_steppingPos)
			);

			// Angles come back absolute in the plane, so the lower bone gets its angle minus the
			// upper's, as a child rotation needs.
			Vector2 planted = PlanarPointToAngles(stepSpot);

			(_leftLifted ? _upperRightLeg : _upperLeftLeg).localRotation
				= Quaternion.Euler(planted.x, 0, 0);

			(_leftLifted ? _lowerRightLeg : _lowerLeftLeg).localRotation
				= Quaternion.Euler(planted.y - planted.x, 0, 0);

			// UNIVERSAL END

			Vector2 tryTarget = Vector2.Lerp(
				_liftedTarget,

				new Vector2(
					_liftHorizontalMult * (stepSpot.x + _liftHorizontal),
					_liftVerticalMult * (stepSpot.y + _liftVertical)
				),

				planarDelta.magnitude * _liftSpeed
			);

			// The free target moves toward a scaled, offset copy of the foothold by planar speed
			// times _liftSpeed, capped at 1 by Lerp; a move that would leave reach is dropped,
			// keeping the solve in range.
			if (tryTarget.magnitude < _maxLength)
			{
				_liftedTarget = tryTarget;
			}

			Vector2 lifted = PlanarPointToAngles(_liftedTarget);

			(_leftLifted ? _upperLeftLeg : _upperRightLeg).localRotation
				= Quaternion.Euler(lifted.x, 0, 0);

			(_leftLifted ? _lowerLeftLeg : _lowerRightLeg).localRotation
				= Quaternion.Euler(lifted.y - lifted.x, 0, 0);

			// Once the foothold is out of reach, three rays are tried from the free lower leg:
			// along its down axis, straight down, then backward from its tip. Since ||
			// short-circuits, verticalStepHit is the first hit within reach, and its normal's y
			// must be at least its x and z.
			if (stepSpot.magnitude >= _maxLength)
			{
				if (
					(
						Physics.Raycast(
							(_leftLifted ? _lowerLeftLeg : _lowerRightLeg).position,
							-(_leftLifted ? _lowerLeftLeg : _lowerRightLeg).up,
							out RaycastHit verticalStepHit,
							_lowerLength + _plantDistance,
							~LayerMask.GetMask("Player", "OtherPlayer")
						) &&
						WorldToPlanarPoint(verticalStepHit.point).magnitude < _maxLength ||
						Physics.Raycast(
							(_leftLifted ? _lowerLeftLeg : _lowerRightLeg).position,
							Vector3.down,
							out verticalStepHit,
							_lowerLength + _plantDistance,
							~LayerMask.GetMask("Player", "OtherPlayer")
						) &&
						WorldToPlanarPoint(verticalStepHit.point).magnitude < _maxLength ||
						Physics.Raycast(
							(_leftLifted ? _lowerLeftLeg : _lowerRightLeg).position
								- (_leftLifted ? _lowerLeftLeg : _lowerRightLeg).up * _lowerLength,
							-transform.forward,
							out verticalStepHit,
							_plantDistance,
							~LayerMask.GetMask("Player", "OtherPlayer")
						) &&
						WorldToPlanarPoint(verticalStepHit.point).magnitude < _maxLength
					) &&
					verticalStepHit.normal.y >= verticalStepHit.normal.x &&
					verticalStepHit.normal.y >= verticalStepHit.normal.z
				)
				{
					// The free foot plants on the hit, stored in the hit object's space so it
					// follows that object; the new free leg starts from the old foothold clamped
					// to reach.
					_leftLifted = !_leftLifted;

					_steppingOn = verticalStepHit.transform;

					_steppingPos
						= _steppingOn.InverseTransformPoint(verticalStepHit.point);

					_liftedTarget = Vector2.ClampMagnitude(stepSpot, _maxLength);

					_audio.PlayStep(
						verticalStepHit.transform.gameObject,
						verticalStepHit.point
					);

				}

				else
				{
					// With no floor, the free foot plants in midair at its current target, in
					// world space.
					_leftLifted = !_leftLifted;

					_steppingOn = null;

					_steppingPos = transform.TransformPoint(
						new Vector3(0, _liftedTarget.y, _liftedTarget.x)
					);

					_liftedTarget = Vector2.ClampMagnitude(stepSpot, _maxLength);
				}
			}

		}

		if (_steppingOn == null && _componentSet.transform.parent != null)
		{
			_steppingPos = _componentSet.transform.parent.InverseTransformPoint(_steppingPos);
		}
	}

	private void OnTransformParentChanged()
	{
	}

	private void OnSwitchMovement()
	{
		// On leaving swinging, the free leg's target becomes its lower bone's tip, and the planted
		// foot is sought by a ray down its lower bone, as long as the bone plus the reach left
		// beyond the tip.
		if (!_componentSet.Movement.IsSwinging)
		{
			_liftedTarget = WorldToPlanarPoint(
				(_leftLifted ? _lowerLeftLeg : _lowerRightLeg).position
					- (_leftLifted ? _lowerLeftLeg : _lowerRightLeg).up * _lowerLength
			);

			Vector3 nextPosition
				= (_leftLifted ? _lowerRightLeg : _lowerLeftLeg).position
					- (_leftLifted ? _lowerRightLeg : _lowerLeftLeg).up * _lowerLength;

			if (
				Physics.Raycast(
					(_leftLifted ? _lowerRightLeg : _lowerLeftLeg).position,
					-(_leftLifted ? _lowerRightLeg : _lowerLeftLeg).up,
					out RaycastHit progressHit,
					_lowerLength + _maxLength - WorldToPlanarPoint(nextPosition).magnitude,
					~LayerMask.GetMask("Player", "OtherPlayer")
				) &&
				WorldToPlanarPoint(progressHit.point).magnitude < _maxLength
			)
			{
				_steppingOn = progressHit.transform;

				_steppingPos = _steppingOn.InverseTransformPoint(
					progressHit.point
				);

			}

			else
			{
				_steppingOn = null;

				// With no hit, the foot keeps its current position, stored in the parent's space
				// when there is a parent, as between steps.
				_steppingPos = _componentSet.transform.parent != null
					? _componentSet.transform.parent.InverseTransformPoint(nextPosition)
					: nextPosition;

			}
		}
	}

	private Vector2 WorldToPlanarPoint(Vector3 worldPoint)
	{
		// Planar points are X = forward, Y = up

		Vector3 localVersion
			= transform.InverseTransformPoint(worldPoint);

		return new Vector2(localVersion.z, localVersion.y);
	}

	/// <summary>
	/// Two-bone inverse kinematics by circle intersection: d is where the knee projects onto the
	/// hip-to-target line (law of cosines), dHeight its sideways offset, 0 when out of reach. With
	/// both bones 1 and target (0, -1.414): d = dHeight = 0.707, knee (0.707, -0.707), upper -45
	/// and lower 45.
	/// </summary>
	private Vector2 PlanarPointToAngles(Vector2 planarPoint)
	{
		float d
			= (_upperLength * _upperLength
				- _lowerLength * _lowerLength + planarPoint.sqrMagnitude)
				/ (2 * planarPoint.magnitude);

		float dHeight = Mathf.Sqrt(_upperLength * _upperLength - d * d);

		if (float.IsNaN(dHeight))
		{
			dHeight = 0;
		}

		Vector2 duv = new(
			(d * planarPoint.x - dHeight * planarPoint.y) / planarPoint.magnitude,
			(d * planarPoint.y + dHeight * planarPoint.x) / planarPoint.magnitude
		);

		return new Vector2(
			Mathf.Atan(duv.x / duv.y * (duv.y > 0 ? -1 : 1)) * Mathf.Rad2Deg,
			Mathf.Atan((duv.x - planarPoint.x) / (duv.y - planarPoint.y) * (duv.y > 0 ? -1 : 1)) * Mathf.Rad2Deg
		);
	}
}

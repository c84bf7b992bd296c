/*
 * Makes wire segments hang after _wireEnd. Start records each segment's rest local position and
 * the end's rest position. Each frame the last segment moves by the end's offset from rest, while
 * each earlier segment takes its successor's offset scaled by _segmentScalar.
 */
using System.Linq;
using UnityEngine;

// Used to make a descending rope look hangy

public class WireConformity : MonoBehaviour
{
	[SerializeField]
	private Transform _wireEnd;

	private Vector3 _endTarget;

	[SerializeField]
	private Transform[] _wireSegments;

	private Vector3[] _targetPositions;

	[SerializeField]
	private float _segmentScalar;

	private void Start()
	{
		_targetPositions = _wireSegments.Select(segment => segment.localPosition).ToArray();

		_endTarget = transform.InverseTransformPoint(_wireEnd.position);
	}

	private void Update()
	{
		_wireSegments[_wireSegments.Length - 1].localPosition
			= _targetPositions[^1] + transform.InverseTransformPoint(_wireEnd.position) - _endTarget;

		_wireSegments[_wireSegments.Length - 1].rotation
			= Quaternion.LookRotation(
				_wireEnd.position - _wireSegments[_wireSegments.Length - 1].position,
				_wireEnd.up
			);

		// Runs from the end backward, since each segment reads its successor's new position; a
		// scalar of 0.5 with the end moved 1 gives 0.5, 0.25 and so on.
		for (int i = _wireSegments.Length - 2; i >= 0; i--)
		{
			_wireSegments[i].SetLocalPositionAndRotation(

				_targetPositions[i]
					+ (_wireSegments[i + 1].localPosition - _targetPositions[i + 1]) * _segmentScalar,

				Quaternion.LookRotation(
					_wireSegments[i + 1].localPosition - _wireSegments[i].localPosition,
					transform.InverseTransformDirection(_wireSegments[i + 1].up)
				)

			);
		}
	}
}

/*
 * Each frame, places a chain of arm segments on a cubic Hermite curve from this transform to
 * _armEnd, with end tangents along each end's forward scaled by _curviness. It then aims every
 * segment at the next and thickens odd segments as the ends draw closer.
 */
using UnityEngine;
using Unity.Netcode;

// Limbically stretches an arm from hook to hand

public class StretchyArm : NetworkBehaviour
{
	[SerializeField]
	private Transform _armEnd;

	[SerializeField]
	private Transform[] _armSegments;

	[SerializeField]
	private float _curviness;

	[SerializeField]
	private float _maxLength;

	[SerializeField]
	private float _maxWidth;

	private void Update()
	{
		float extension = _maxLength - Vector3.Distance(transform.position, _armEnd.position);

		for (int i = 0; i < _armSegments.Length; i++)
		{
			// The Length + 2 denominator keeps points off the ends; three segments sit at t = 0.2,
			// 0.4, 0.6.
			float t = ((float) i + 1) / (_armSegments.Length + 2);

			_armSegments[i].position = Hermite(
				transform.position, _armEnd.position,
				transform.forward * _curviness, _armEnd.forward * _curviness,
				t);

			if (i > 0)
			{
				_armSegments[i - 1].LookAt(_armSegments[i], Vector3.Slerp(transform.up, _armEnd.up, t));
			}

			if (i % 2 == 1 && extension > 0)
			{
				// Scale is 1 at full length and reaches _maxWidth when the ends meet.
				float scale = (_maxWidth - 1f) * extension / _maxLength + 1f;

				_armSegments[i].localScale = new Vector3(scale, scale, 1f);
			}
		}

		_armSegments[_armSegments.Length - 1].LookAt(_armEnd, _armEnd.up);
	}

	private static Vector3 Hermite(
		Vector3 start,
		Vector3 end,
		Vector3 startNormal,
		Vector3 endNormal,
		float t
	)

	{
		float squaredT = t * t;
		float cubedT = squaredT * t;

		return (2 * cubedT - 3 * squaredT + 1) * start
			+ (cubedT - 2 * squaredT + t) * startNormal
			+ (-2 * cubedT + 3 * squaredT) * end + (cubedT - squaredT) * endNormal;
	}
}

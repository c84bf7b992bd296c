using UnityEngine;

/// <summary>
/// Pushes the local player's CharacterController sideways out of any non-Player collider that
/// overlaps a sphere at _intersectOffset. Copies on remote players turn themselves off.
/// </summary>
public class XRayPrevention : MonoBehaviour
{
    private PlayerComponents _componentSet;
    private CharacterController _toPush;

    [SerializeField]
    private Vector3 _intersectOffset;
    [SerializeField]
    private float _intersectRadius;
    [SerializeField]
    private float _pushMagnitude;

    private Vector3 _lastIntersectDir;

    private void Start()
    {
        //find the player components in the entire family, and store the CC if we are the local player
        _componentSet = GetComponentInParent<PlayerComponents>();
        if (_componentSet.IsLocalPlayer)
        {
            _toPush = GetComponentInParent<CharacterController>();
        }
        else
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Size one, so only the first overlap found is handled each physics step.
    /// </summary>
    private Collider[] _intersecting = new Collider[1];

    private void FixedUpdate()
    {
        //if we have an intersection, and are not on a zipline, keep track of the largest
        //depth of intersection, and move away from the obstacle in that direction.
        //this is not a very smooth or accurate method but it works in the context of this
        //game, that's all I needed out of it. And it looks kind of funny when you fall
        //through until you can't, then slide off.
        if (!_componentSet.Movement.IsSwinging)
        {
            if (Physics.OverlapSphereNonAlloc
            (
                transform.TransformPoint(_intersectOffset),
                _intersectRadius,
                _intersecting,
                ~LayerMask.GetMask("Player")
            ) > 0)
            {
                var intersectDifference = _intersecting[0].ClosestPoint(transform.TransformPoint
                (
                    _intersectOffset
                )) - transform.TransformPoint
                (
                    _intersectOffset
                );

                // Keeps the largest offset seen during one continuous overlap, so the push
                // direction stays steady while the player sinks deeper.
                if (intersectDifference.sqrMagnitude > _lastIntersectDir.sqrMagnitude)
                {
                    _lastIntersectDir = intersectDifference;
                }
                // When the sphere center is inside the collider, ClosestPoint returns that center
                // and the offset is zero. In that case the parent's position is used instead.
                if (_lastIntersectDir.magnitude == 0)
                {
                    _lastIntersectDir = _intersecting[0].ClosestPoint(transform.parent.position) - transform.parent.position;
                }
                //do not push in the vertical direction
                _toPush.transform.position -= new Vector3
                (
                    _lastIntersectDir.x,
                    0,
                    _lastIntersectDir.z
                ).normalized * _pushMagnitude;
            }
            else
            {
                // Reset so the next overlap starts with a fresh direction.
                _lastIntersectDir = Vector3.zero;
            }
        }
        else
        {
            _lastIntersectDir = Vector3.zero;
        }
    }
}

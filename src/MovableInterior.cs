/*
 * Parents Rigidbodies that enter a box to this networked object, so they ride along with it, and
 * unparents them when they leave. Each physics step it collects the outermost Rigidbody above
 * every overlapping collider and compares that set with the previous step's. Only bodies that
 * entered or left are reparented. Bodies under a NetworkObject are moved only by their owner when
 * owner parenting is allowed, and by the server otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

public class MovableInterior : NetworkBehaviour
{
    [SerializeField] private BoxCollider _checkingBox;
    private List<Rigidbody> _currentlyInterior = new();

    private void FixedUpdate()
    {
        // This uses half extents in world scale; Abs keeps the extents positive under negative
        // scale.
        Vector3 halfSizeScaled = Vector3.Scale((_checkingBox.size / 2), transform.lossyScale);
        List<Rigidbody> inInterior = Physics.OverlapBox(_checkingBox.transform.TransformPoint(_checkingBox.center),
            new Vector3(Mathf.Abs(halfSizeScaled.x), Mathf.Abs(halfSizeScaled.y), Mathf.Abs(halfSizeScaled.z)),
            _checkingBox.transform.rotation).Select(overlapping =>
            {
                Rigidbody rigidbody = null;

                // The walk goes all the way to the root and keeps the last match, so the outermost
                // Rigidbody wins. A collider with no Rigidbody above it maps to null and is
                // filtered out.
                for (Transform current = overlapping.transform; current != null; current = current.parent)
                {
                    if (current.TryGetComponent<Rigidbody>(out var found))
                    {
                        rigidbody = found;
                    }
                }

                return rigidbody;
            }).Where(overlapping => overlapping != null).ToList();

        foreach (Rigidbody nowInterior in inInterior)
        {
            if (!_currentlyInterior.Contains(nowInterior))
            {
                NetworkObject interiorOwner = nowInterior.GetComponentInParent<NetworkObject>();

                if (interiorOwner == null)
                {
                    // A plain body is reparented itself; a networked one moves its NetworkObject's
                    // transform instead.
                    nowInterior.transform.parent = NetworkObject.transform;
                }
                else if ((interiorOwner.AllowOwnerToParent && interiorOwner.IsOwner) || (!interiorOwner.AllowOwnerToParent && IsServer))
                {
                    interiorOwner.transform.parent = NetworkObject.transform;
                }
            }
        }

        foreach (Rigidbody wasInterior in _currentlyInterior)
        {
            // Unity's null check skips bodies destroyed since the last step.
            if (wasInterior != null && !inInterior.Contains(wasInterior))
            {
                NetworkObject interiorOwner = wasInterior.GetComponentInParent<NetworkObject>();

                if (interiorOwner == null || (interiorOwner.AllowOwnerToParent && interiorOwner.IsOwner) || (!interiorOwner.AllowOwnerToParent && IsServer))
                {
                    // A body that left stays parented if it is a child of a body still inside.
                    if (!inInterior.Any(nowInterior => wasInterior.transform.IsChildOf(nowInterior.transform)))
                    {
                        wasInterior.transform.parent = null;
                    }
                }
            }
        }

        // The list may hold the same body more than once when several of its colliders overlap.
        _currentlyInterior = inInterior;
    }
}

/*
 * Lets the local holder build a box in three releases of the use action: the first drops a flat
 * marker on the surface at the camera's center, the next fixes a rectangle stretched across that
 * surface, and the last fixes a height and asks the server to spawn the finished object. Between
 * releases, Update keeps reshaping the marker to follow the view, and StretchTo and Heighten both
 * rebuild it from _lastPosition each time.
 */
using UnityEngine;
using Unity.Netcode;

/// <summary>
/// A debug object which allows the player to place objects in the scene and despawn them.
/// </summary>
public class DebugPlacer : PhysicsConfigGrabbable
{
    [SerializeField] private float _pointMarkerSize;
    [SerializeField] private float _scaleNotchSize;
    [SerializeField] private GameObject _placementPrefab;
    [SerializeField] private GameObject _placedPrefab;

    /// <summary>
    /// Static, so one marker is shared by every DebugPlacer instance on this client.
    /// </summary>
    private static Transform _currentPlacement = null;
    /// <summary>
    /// Base point for reshaping: the first hit point, then the rectangle's center once stretched.
    /// </summary>
    private Vector3 _lastPosition;
    private bool _isStretched;

    public override void OnUse()
    {
        GrabbedBy.GestureSystem.CurrentGesture = GestureTarget.Gesture.Aim;
    }

    private void Update()
    {
        // Push stretch on every update.
        if (GrabbedBy != null && GrabbedBy.IsLocalPlayer && _currentPlacement != null)
        {
            // Once the rectangle is fixed, the view drives height instead of the footprint.
            if (_isStretched)
            {
                Heighten();
            }
            else if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out RaycastHit hit, Mathf.Infinity, ~LayerMask.GetMask("Player", "OtherPlayer")))
            {
                StretchTo(hit.point);
            }
        }
    }

    public override void OnStopUse()
    {
        GrabbedBy.GestureSystem.CurrentGesture = GestureTarget.Gesture.Hold;
        // Look for screen target.
        if (GrabbedBy.IsLocalPlayer)
        {
            if (_currentPlacement != null && _isStretched)
            {
                Heighten(); // Set stretch for heighten.
                FinishPlacementRPC(_currentPlacement.position, _currentPlacement.rotation, _currentPlacement.localScale);
                Destroy(_currentPlacement.gameObject);
            }

            if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out RaycastHit hit, Mathf.Infinity, ~LayerMask.GetMask("Player", "OtherPlayer")))
            {
                if (_currentPlacement == null)
                {
                    // LookRotation of the normal points the marker's local Z out of the surface,
                    // so its local XY plane lies on it.
                    _currentPlacement = Instantiate(_placementPrefab, hit.point, Quaternion.LookRotation(hit.normal)).transform;
                    _currentPlacement.localScale = Vector3.one * _pointMarkerSize;
                    _lastPosition = hit.point;
                    _isStretched = false;
                }
                else
                {
                    StretchTo(hit.point);
                    _lastPosition = _currentPlacement.position; // change origin marker for the next stretch.
                    _isStretched = true;
                }
            }
        }
    }

    /// <summary>
    /// Stretch and localize the object from the origin point to end point specified.
    /// </summary>
    private void StretchTo(Vector3 stretch)
    {
        _currentPlacement.position = _lastPosition;
        _currentPlacement.localScale = Vector3.one; // Allow for lossyScale -> localScale roundtrip.
        // The Vector2 cast drops depth along the normal; a hit at local (2, -1) gives a center at
        // (1, -0.5) and footprint scale (2, 1).
        Vector2 scale = _currentPlacement.InverseTransformPoint(stretch);
        _currentPlacement.position = _currentPlacement.TransformPoint(scale / 2);
        // Each footprint side is held to at least 0.02.
        _currentPlacement.localScale = new Vector3(Mathf.Max(Mathf.Abs(scale.x), 0.02f), Mathf.Max(Mathf.Abs(scale.y), 0.02f), _pointMarkerSize);
    }

    /// <summary>
    /// Stretch the object's Z axis to the intersection with the camera.
    /// </summary>
    private void Heighten()
    {
        _currentPlacement.position = _lastPosition;
        Vector2 stretch = _currentPlacement.localScale;
        _currentPlacement.localScale = Vector3.one; // Allow for lossyScale -> localScale roundtrip.

        Vector3 cam = _currentPlacement.InverseTransformPoint(Camera.main.transform.position);
        // Angle between the view direction and the rectangle's plane; looking parallel to it gives
        // 0, so the height below becomes cam.z, the camera's height above the rectangle.
        float altitude = Mathf.Asin(Vector3.Dot(Camera.main.transform.forward, _currentPlacement.forward));
        _currentPlacement.localScale = new Vector3(stretch.x, stretch.y, Mathf.Max(cam.z * Mathf.Cos(altitude) + ((Vector2)cam).magnitude * Mathf.Tan(altitude), 0.02f));
        // Shifts by half the height so the base stays on the rectangle.
        _currentPlacement.position = _lastPosition + _currentPlacement.forward * _currentPlacement.localScale.z / 2;
    }

    [Rpc(SendTo.Server)]
    private void FinishPlacementRPC(Vector3 center, Quaternion rot, Vector3 scale)
    {
        GameObject placed = Instantiate(_placedPrefab, center, rot);
        placed.transform.localScale = scale;
        // Keeps the spawned object alive through scene unloads.
        placed.GetComponent<NetworkObject>().Spawn(destroyWithScene: false);
    }
}

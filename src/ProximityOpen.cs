/*
 * Holds the parent ElevatorDoor open exactly while a collider under a MechTasks object overlaps
 * this BoxCollider's volume.
 */
using UnityEngine;

[RequireComponent
(
    typeof(ElevatorDoor),
    typeof(BoxCollider)
)]
public class ProximityOpen : MonoBehaviour
{
    private ElevatorDoor _toOpen;
    private BoxCollider _proximityBox;

    private void Start()
    {
        _toOpen = GetComponentInParent<ElevatorDoor>();
        _proximityBox = GetComponent<BoxCollider>();
    }

    private void Update()
    {
        // Reset every frame and set again on any match, so the flag never lingers after the object
        // leaves.
        _toOpen.IsOpening = false;
        // The half-size is scaled to world size, and Abs below keeps the extents positive under
        // negative scale.
        var scaledExtents = Vector3.Scale(_proximityBox.size / 2, transform.lossyScale);
        foreach
        (
            Collider col in Physics.OverlapBox
            (
                transform.TransformPoint(_proximityBox.center),
                new Vector3
                (
                    Mathf.Abs(scaledExtents.x),
                    Mathf.Abs(scaledExtents.y),
                    Mathf.Abs(scaledExtents.z)
                ),
                transform.rotation
            )
        )
        {
            if (col.GetComponentInParent<MechTasks>() != null)
            {
                _toOpen.IsOpening = true;
            }
        }
    }
}

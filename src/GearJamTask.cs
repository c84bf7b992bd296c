/*
 * Models a jam repair: on arising, the listed rotators stop and the server spawns a grabbable jam;
 * the first grab completes the task and re-enables them. While the task is active, the leg or arm
 * filter for the configured side returns the first value it saw, so that limb stays frozen.
 */
using UnityEngine;

public class GearJamTask : RepairTask
{
    // Private members

    [SerializeField] ConstantRotation[]     _jammedRotators;
    /// <summary>
    /// Chooses which filter jams: true freezes a leg angle and false freezes an arm axis, while
    /// _jammingLeft picks the side.
    /// </summary>
    [SerializeField] bool                   _jammingLegs;
    [SerializeField] bool                   _jammingLeft;
    [SerializeField] GameObject             _jamPrefab;

    TrackingGrabbable   _trackedJam;

    float?              _previousAngle;
    Vector2?            _previousAxis;



    // Hooks

    protected override void OnTaskArose()
    {
        foreach (ConstantRotation jammedRotator in _jammedRotators)
        {
            jammedRotator.enabled = false;
        }

        // Clearing both stored values lets the first filtered input of this arising become the
        // frozen one.
        _previousAngle = null;
        _previousAxis = null;

        // Create a jam that the player has to grab
        if (IsServer) 
        {
            _trackedJam = Instantiate(_jamPrefab, transform.position, transform.rotation).GetComponent<TrackingGrabbable>();
            _trackedJam.NetworkObject.Spawn();
        }
    }

    /// <summary>
    /// Only the server assigns _trackedJam, and the IsServer test comes first in the condition so
    /// clients never read it.
    /// </summary>
    void Update()
    {
        // Repair is complete once the jam is held
        if (IsServer && IsProblematic && _trackedJam.HasBeenGrabbed)
        {
            CompleteTaskRPC();
        }
    }

    protected override void OnTaskCompleted()
    {
        foreach (ConstantRotation jammedRotator in _jammedRotators)
        {
            jammedRotator.enabled = true;
        }
    }

    public override float ApplyLegFiltering(float angle, bool left)
    {
        if (_jammingLegs && left == _jammingLeft) 
        {
            // Example: a first call with 30 stores 30, and a later 45 returns 30 until the next
            // arising resets it.
            if (_previousAngle == null)
            {
                _previousAngle = angle;
            }
            else
            {
                angle = _previousAngle.Value;
            }
        }

        return angle;
    }

    public override Vector2 ApplyArmFiltering(Vector2 axis, bool left)
    {
        if (!_jammingLegs && left == _jammingLeft) 
        {
            if (_previousAxis == null) 
            {
                _previousAxis = axis;
            }
            else
            {
                axis = _previousAxis.Value;
            }
        }

        return axis;
    }
}

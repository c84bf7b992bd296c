/*
 * Makes the mech replace a part. On arising, the server spawns a copy of the part and the repaired
 * visual is hidden. Once that copy has been grabbed, let go and then enters this trigger, it is
 * destroyed and the task completes, which shows the visual again. While the task is active, leg
 * angles are frozen.
 */
using UnityEngine;

public class ItemReplaceTask : RepairTask
{
    // Private members

    [SerializeField] GameObject         _whenRepaired;
    [SerializeField] TrackingGrabbable  _toReplace;

    TrackingGrabbable                   _replaceInstance;
    float?                              _previousAngle;


    protected override void OnTaskArose()
    {
        // Spawn the item that we need grabbed and replaced
        if (IsServer)
        {
            _replaceInstance = Instantiate(_toReplace.gameObject, transform.position, transform.rotation).GetComponent<TrackingGrabbable>();
            _replaceInstance.NetworkObject.Spawn();
        }
        
        _whenRepaired.SetActive(false);
        _previousAngle = null;
    }

    /// <summary>
    /// Completion needs the spawned copy itself, grabbed at least once and not held when it enters
    /// the trigger.
    /// </summary>
    void OnTriggerEnter(Collider entered)
    {
        // Is a part fit into our door hole after being dropped!?
        if (IsServer && _replaceInstance != null && entered.gameObject == _replaceInstance.gameObject && _replaceInstance.HasBeenGrabbed && _replaceInstance.GrabbedBy == null)
        {
            Destroy(_replaceInstance.gameObject);

            _replaceInstance = null;
            CompleteTaskRPC();
        }
    }

    protected override void OnTaskCompleted()
    {
        _whenRepaired.SetActive(true);
    }

    public override float ApplyLegFiltering(float angle, bool left)
    {
        // Preventilate all movement
        if (_previousAngle == null)
        {
            // One stored value serves both legs, so whichever leg is filtered first fixes the
            // angle returned for both.
            _previousAngle = angle;
        }
        else
        {
            angle = _previousAngle.Value;
        }
        return angle;
    }
}

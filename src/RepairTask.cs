using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Base for every breakdown. Subclasses react through the hooks and reshape player input through
/// the filtering methods.
/// </summary>
public abstract class RepairTask : NetworkBehaviour
{
    // Public hooks

    public System.Action<RepairTask>    OnTaskStateChange;

    // Info for the player about this task when listed

    [field: SerializeField] public string        ListedName { get; private set; }
    [field: SerializeField] public string        ListedLocation { get; private set; }
    [field: SerializeField] public string        ListedCaption { get; private set; }
    [field: SerializeField] public string[]      ListedInstructions { get; private set; }
    [field: SerializeField] public bool[]        ListedRequirements { get; private set; }

    // Joinability identification (task of each type, joined separately)
    [field: Space(6f)]
    [field: SerializeField] public string        Identifier { get; private set; }

    // Public members

    public bool                  IsProblematic { get; private set; }

    /// <summary>
    /// Only the server may invoke this, and it runs on every peer, including the server. The flag
    /// is set before the hook so the hook sees the task as active.
    /// </summary>
    [Rpc(SendTo.Everyone, InvokePermission = RpcInvokePermission.Server)]
    public void ActivateTaskRPC()
    {
        // Activate this task
        IsProblematic = true;
        OnTaskArose();
        // Listeners are notified after the hook, so they see its effects.
        OnTaskStateChange?.Invoke(this);
    }

    /// <summary>
    /// Same ordering as activation, with the flag cleared before OnTaskCompleted.
    /// </summary>
    [Rpc(SendTo.Everyone, InvokePermission = RpcInvokePermission.Server)]
    public void CompleteTaskRPC()
    {
        // Complete this task
        IsProblematic = false;
        OnTaskCompleted();
        OnTaskStateChange?.Invoke(this);
    }

    // Protected hooks

    protected virtual void OnTaskArose() { /* Nop */ }
    protected virtual void OnTaskCompleted() { /* Nop */ }



    // Public interface

    public virtual Vector2 ApplyArmFiltering(Vector2 axis, bool left) { return axis; }
    /// <summary>
    /// By default, input passes through unchanged. MechTasks calls these only while IsProblematic
    /// is true.
    /// </summary>
    public virtual float ApplyLegFiltering(float angle, bool left) { return angle; }
}

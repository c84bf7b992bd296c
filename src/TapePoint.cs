/*
 * Base for one-time tape targets. Start caches the collider. The RPC runs on every peer, disables
 * the collider, marks the point taped and calls the subclass's OnTaped.
 */
using Unity.Netcode;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public abstract class TapePoint : NetworkBehaviour
{
    public bool HasBeenTaped { get; protected set; }
    protected Collider TapeCollider { get; private set; }
    protected abstract void OnTaped();

    /// <summary>
    /// Subclasses overriding Start must call this, or HandleTapedRPC finds TapeCollider unset.
    /// </summary>
    protected virtual void Start()
    {
        TapeCollider = GetComponent<Collider>();
    }

    [Rpc(SendTo.Everyone)]
    public void HandleTapedRPC()
    {
        TapeCollider.enabled = false; //Lock player taping after the first time
        HasBeenTaped = true;
        OnTaped();
    }
}

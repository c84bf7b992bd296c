/*
 * Server polls the listed power cables each frame and, once all report disconnected, sends one RPC
 * that finishes the drop on every peer and toggles the listed behaviours.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;

public class CableDropTrigger : NetworkBehaviour
{
  [SerializeField]
  private PowerCable[] _requiresDrop;
  [SerializeField]
  private Behaviour[] _toEnable;
  [SerializeField]
  private Behaviour[] _toDisable;


  private void Start()
  {
    // Clients keep this disabled and act only when the RPC arrives.
    enabled = IsServer;
  }

  private void Update()
  {
    if (_requiresDrop.All(cable => cable.HasDisconnected))
    {
      // Disabled before sending so the RPC goes out once; an empty cable list passes All and fires
      // on the first frame.
      enabled = false;
      CablesDroppedRPC();
    }
  }

  [Rpc(SendTo.Everyone, InvokePermission = RpcInvokePermission.Server)]
  private void CablesDroppedRPC()
  {
    foreach (var cable in _requiresDrop)
    {
      if (!cable.HasDisconnected)
        cable.DisconnectCable();
    }

    foreach (var script in _toEnable)
    {
      script.enabled = true;
    }
    foreach (var script in _toDisable)
    {
      script.enabled = false;
    }
  }
}

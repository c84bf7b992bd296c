/*
 * Stays ungrabbable until the server sees a whacking wrench hit it, then every peer marks it loose
 * and plays its particles.
 */
using Unity.Netcode;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class DislodgeGrabbable : TrackingGrabbable
{
  private bool _hasBeenDislodged = false;
  public override bool CanBeGrabbed => base.CanBeGrabbed && _hasBeenDislodged;


  private void OnCollisionEnter(Collision collision)
  {
    if (IsServer && !_hasBeenDislodged)
    {
      // Searches the struck object and its children, so the wrench script need not sit on the
      // collider itself.
      var wrench = collision.transform.GetComponentInChildren<TaskWrench>();
      if (wrench != null && wrench.IsWhacking)
      {
        DislodgedRPC();
      }
    }
  }

  [Rpc(SendTo.Everyone, InvokePermission = RpcInvokePermission.Server)]
  private void DislodgedRPC()
  {
    _hasBeenDislodged = true;
    GetComponent<ParticleSystem>().Play();
  }
}

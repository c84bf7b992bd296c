/*
 * Configurable physics grabbable that records whether it has ever been grabbed.
 */
using UnityEngine;

public class TrackingGrabbable : PhysicsConfigGrabbable
{
  public bool HasBeenGrabbed { get; private set; } = false;


  public override void OnGrab()
  {
    HasBeenGrabbed = true;
  }
}

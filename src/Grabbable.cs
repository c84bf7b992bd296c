/*
 * Abstract base for anything a hand can hold: subclasses supply the grip pose and finger curls and
 * override grab, drop and use hooks, which do nothing by default.
 */
using Unity.Netcode;
using UnityEngine;

public abstract class Grabbable : NetworkBehaviour
{
  public GrabHand GrabbedBy { get; set; }
  public abstract Vector3 GrabAnchor { get; }
  public abstract Quaternion GrabRotation { get; }
  public abstract Vector4 FingerRotations { get; }
  public virtual bool CanBeGrabbed => GrabbedBy == null;


  public virtual void OnGrabLocal() { }

  public virtual void OnGrab() { }

  public virtual void OnDrop(bool confirmed) { }

  public virtual void OnUse() { }

  public virtual void OnStopUse() { }
}

/*
 * Base for rigidbody objects that can be held or pocketed: grabbing makes the body kinematic and
 * gravity-free and, for the local holder, stops it colliding with their own player; dropping
 * restores both, and pocketed objects cannot be grabbed.
 */
using Unity.Netcode;
using UnityEngine;

[RequireComponent(typeof(Rigidbody), typeof(DesyncNetworkTransform))]
public abstract class PhysicsGrabbable : Grabbable
{
  public override bool CanBeGrabbed => GrabbedBy == null && !IsPocketed;
  protected Rigidbody Rigidbody { get; private set; }
  protected Collider[] Colliders { get; private set; }
  protected DesyncNetworkTransform NetTransform { get; private set; }
  public bool IsPocketed { get; set; }
  public abstract Vector3 PocketAnchor { get; }
  public abstract Quaternion PocketRotation { get; }
  public abstract Vector3 PocketFingers { get; }


  private void Start()
  {
    Rigidbody = GetComponent<Rigidbody>();
    // Includes child colliders so every part of a compound item is ignored.
    Colliders = GetComponentsInChildren<Collider>();
    NetTransform = GetComponent<DesyncNetworkTransform>();
  }

  public override void OnGrabLocal()
  {
    // Only the holder's own machine ignores collisions between the item and its player collider,
    // undone by the matching loop in OnDrop.
    if (GrabbedBy.IsLocalPlayer)
    {
      foreach (var collider in Colliders)
      {
        Physics.IgnoreCollision(PlayerComponents.LocalComponents.GetComponent<Collider>(), collider, true);
      }
    }

    Rigidbody.useGravity = false;
    Rigidbody.isKinematic = true;

    if (!IsServer)
      NetTransform.AllowDesync();
  }

  public override void OnDrop(bool _)
  {
    if (GrabbedBy.IsLocalPlayer)
    {
      foreach (var collider in Colliders)
      {
        Physics.IgnoreCollision(PlayerComponents.LocalComponents.GetComponent<Collider>(), collider, false);
      }
    }

    Rigidbody.useGravity = true;
    Rigidbody.isKinematic = false;

    if (IsServer)
      NetTransform.Interpolate = false;
  }
}

/*
 * Test cube with fixed grip and pocket poses; holding use shows a reach gesture, and releasing it
 * returns to hold and, on the server, spawns a copy at the cube's pose.
 */
using Unity.Netcode;
using UnityEngine;

public class PickupCube : PhysicsGrabbable
{
  public override Vector3 GrabAnchor => new(0.0f, 0.0f, 0.85f);
  public override Quaternion GrabRotation => Quaternion.identity;
  public override Vector4 FingerRotations => new(65, 65, 65, 65);

  public override Vector3 PocketAnchor => new(0.0f, 0.0f, 1.675f);
  public override Quaternion PocketRotation => Quaternion.identity;
  public override Vector3 PocketFingers => Vector3.zero;

  [SerializeField]
  private GameObject _spawned;


  public override void OnStopUse()
  {
    GrabbedBy.GestureSystem.CurrentGesture = GestureTarget.Gesture.Hold;

    if (IsServer)
    {
      GameObject spawn = Instantiate(_spawned, transform.position, transform.rotation);
      spawn.GetComponent<NetworkObject>().Spawn();
      // The copy gets this cube's prefab reference, so copies can spawn further copies.
      spawn.GetComponent<PickupCube>()._spawned = _spawned;
    }
  }

  public override void OnUse()
  {
    GrabbedBy.GestureSystem.CurrentGesture = GestureTarget.Gesture.Reach;
  }
}

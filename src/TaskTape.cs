/*
 * Holding use aims and plays a random tape sound; on release the holder's machine raycasts from
 * the camera and asks the server to spawn tape at the hit, snapping to a tape point when one is
 * struck.
 */
using Unity.Netcode;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class TaskTape : PhysicsConfigGrabbable
{
  [Space(8)]
  [SerializeField]
  private GameObject _tapePrefab;
  [SerializeField]
  private AudioSource _tapeAudio;
  [SerializeField]
  private AudioClip[] _tapeClips;


  public override void OnUse()
  {
    GrabbedBy.GestureSystem.CurrentGesture = GestureTarget.Gesture.Aim;

    _tapeAudio.clip = ArrayRandom.PickRandom(_tapeClips);
    _tapeAudio.Play();
  }

  public override void OnStopUse()
  {
    GrabbedBy.GestureSystem.CurrentGesture = GestureTarget.Gesture.Hold;

    // The ray reaches 12 units and skips both player layers, so no player body blocks it.
    if (GrabbedBy.IsLocalPlayer && Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out RaycastHit hit, 12.0f, ~LayerMask.GetMask("Player", "OtherPlayer")))
    {
      if (hit.transform.TryGetComponent(out TapePoint tapePoint))
      {
        tapePoint.HandleTapedRPC();
        FinishTapingRPC(tapePoint.transform.position, tapePoint.transform.rotation * Quaternion.Euler(0.0f, 180.0f, 0.0f));
      }
      else
      {
        // The 0.01 offset along the normal lifts the tape off the surface; LookRotation(-normal)
        // points its forward into the surface.
        FinishTapingRPC(hit.point + hit.normal * 0.01f, Quaternion.LookRotation(-hit.normal));
      }
    }

    // Taping ends with the release, whether or not it hit.
    _tapeAudio.Stop();
  }

  [Rpc(SendTo.Server)]
  private void FinishTapingRPC(Vector3 pos, Quaternion rot)
  {
    GameObject tape = Instantiate(_tapePrefab, pos, rot);
    tape.GetComponent<NetworkObject>().Spawn();
  }
}

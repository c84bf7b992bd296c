/*
 * Swings open while held and closes when released: each physics step eases its local rotation, and
 * an optional doorknob's, toward the open pose or back to identity.
 */
using UnityEngine;

public class OpenableGrabbable : ConfigGrabbable
{
  [Space(8)]
  [SerializeField]
  private float _rotateSpeed;
  [SerializeField]
  private Quaternion _openRotation;
  [SerializeField]
  private Transform _doorknob;
  [SerializeField]
  private Quaternion _doorknobOpenRotation;


  private void FixedUpdate()
  {
    // The gap left after one second is 1/_rotateSpeed of the start, independent of the physics
    // step size.
    float rate = 1.0f - Mathf.Pow(1.0f / _rotateSpeed, Time.fixedDeltaTime);
    if (GrabbedBy != null)
    {
      transform.localRotation = Quaternion.Lerp(transform.localRotation, _openRotation, rate);
      if (_doorknob != null)
      {
        _doorknob.localRotation = Quaternion.Lerp(_doorknob.localRotation, _doorknobOpenRotation, rate);
      }
    }
    else
    {
      // The closed pose is identity, so the door must rest at zero local rotation.
      transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.identity, rate);

      if (_doorknob != null)
      {
        _doorknob.localRotation = Quaternion.Lerp(_doorknob.localRotation, Quaternion.identity, rate);
      }
    }
  }
}

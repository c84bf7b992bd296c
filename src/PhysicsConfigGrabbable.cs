/*
 * Physics grabbable whose grip and pocket poses come straight from inspector fields, so each
 * prefab can set its hold without a subclass.
 */
using UnityEngine;

public class PhysicsConfigGrabbable : PhysicsGrabbable
{
  [SerializeField]
  private Vector3 _configAnchor;
  [SerializeField]
  private Quaternion _configRotation;
  [SerializeField]
  private Vector4 _configFingers;

  [SerializeField]
  private Vector3 _configPocketAnchor;
  [SerializeField]
  private Quaternion _configPocketRotation;
  /// <summary>
  /// Pocket fingers hold three curls as a Vector3, unlike the four-component grab fingers.
  /// </summary>
  [SerializeField]
  private Vector3 _configPocketFingers;


  public override Vector3 GrabAnchor => _configAnchor;
  public override Quaternion GrabRotation => _configRotation;
  public override Vector4 FingerRotations => _configFingers;

  public override Vector3 PocketAnchor => _configPocketAnchor;
  public override Quaternion PocketRotation => _configPocketRotation;
  public override Vector3 PocketFingers => _configPocketFingers;
}

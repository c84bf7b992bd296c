/*
 * Use starts a one-second whack that pushes the holder's rigidbody forward with decaying force;
 * IsWhacking stays true until the timer runs out.
 */
using UnityEngine;

public class TaskWrench : PhysicsConfigGrabbable
{
  private Rigidbody _whackPhysics;
  public bool IsWhacking => _whackDecline > 0.0f;
  private float _whackDecline;
  [SerializeField]
  private float _whackForce;


  public override void OnGrab()
  {
    _whackPhysics = GrabbedBy.GetComponent<Rigidbody>();
  }
  
  private void FixedUpdate()
  {
    if (GrabbedBy != null && _whackDecline > 0.0f)
    {
      // Force scales with remaining time, e.g. force 50 starts at 50 and fades linearly to zero
      // over 50 steps of 0.02 s.
      _whackPhysics.AddForce(GrabbedBy.transform.forward * _whackForce * _whackDecline);
      _whackDecline -= Time.fixedDeltaTime;
    }
  }

  public override void OnUse()
  {
    GrabbedBy.GestureSystem.CurrentGesture = GestureTarget.Gesture.Aim;
    if (!IsWhacking)
    {
      _whackDecline = 1.0f;
    }
  }

  public override void OnStopUse()
  {
    GrabbedBy.GestureSystem.CurrentGesture = GestureTarget.Gesture.Hold;
  }
}

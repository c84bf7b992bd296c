/*
 * Oil can that plays its pour particles with an aim gesture while use is held, stopping both on
 * release.
 */
using UnityEngine;

public class TaskOilCan : PhysicsConfigGrabbable
{
  [SerializeField]
  private ParticleSystem _pourParticles;


  public override void OnUse()
  {
    _pourParticles.Play();
    GrabbedBy.GestureSystem.CurrentGesture = GestureTarget.Gesture.Aim;
  }

  public override void OnStopUse()
  {
    _pourParticles.Stop();
    GrabbedBy.GestureSystem.CurrentGesture = GestureTarget.Gesture.Hold;
  }
}

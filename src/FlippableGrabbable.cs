/*
 * Each release of use toggles a flipped state and reports it through an event; every physics step
 * eases the local rotation toward the open or rest pose.
 */
using UnityEngine;
using UnityEngine.Events;

public class FlippableGrabbable : ConfigGrabbable
{
  [field: SerializeField]
  protected bool IsFlipped { get; private set; }
  [Space(8)]
  [SerializeField]
  private float _rotateSpeed;
  [SerializeField]
  private Quaternion _openRotation;
  [SerializeField]
  private UnityEvent<bool> _toTrigger;


  public override void OnStopUse()
  {
    IsFlipped = !IsFlipped;
    _toTrigger.Invoke(IsFlipped);
  }

  private void FixedUpdate()
  {
    // Frame-rate independent easing: the gap left after one second is 1/_rotateSpeed of the start,
    // e.g. speed 10 with 0.02 s steps gives rate ≈ 0.045.
    float rate = 1.0f - Mathf.Pow(1.0f / _rotateSpeed, Time.fixedDeltaTime);
    if (IsFlipped)
    {
      transform.localRotation = Quaternion.Lerp(transform.localRotation, _openRotation, rate);
    }
    else
    {
      transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.identity, rate);
    }
  }
}

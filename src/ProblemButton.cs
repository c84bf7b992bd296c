using UnityEngine;

public class ProblemButton : ConfigGrabbable
{
  [SerializeField]
  private float _pressDistance;
  [SerializeField]
  private float _pressSpeed;

  private Vector3 _originalPosition;

  [SerializeField]
  private RepairTask _problemCaused;


  private void Start()
  {
    // Rest position is captured once in the parent's space, so it follows a moving mount, and
    // the press offsets from it along the button's up.
    _originalPosition = transform.localPosition;
  }

  public override void OnGrab()
  {
    // Grabbing only enables the task. Nothing here disables it again.
    _problemCaused.enabled = true;
  }

  private void FixedUpdate()
  {
    if (GrabbedBy != null)
    {
      transform.localPosition = Vector3.Lerp(transform.localPosition, _originalPosition - transform.localRotation * Vector3.up * _pressDistance, 1.0f - Mathf.Pow(1.0f / _pressSpeed, Time.fixedDeltaTime));
    }
    else
    {
      transform.localPosition = Vector3.Lerp(transform.localPosition, _originalPosition, 1.0f - Mathf.Pow(1.0f / _pressSpeed, Time.fixedDeltaTime));
    }
  }
}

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
    // Rest position is captured once in world space, and the press offsets from it along
    // transform.up.
    _originalPosition = transform.position;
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
      transform.position = Vector3.Lerp(transform.position, _originalPosition - transform.up * _pressDistance, 1.0f - Mathf.Pow(1.0f / _pressSpeed, Time.fixedDeltaTime));
    }
    else
    {
      transform.position = Vector3.Lerp(transform.position, _originalPosition, 1.0f - Mathf.Pow(1.0f / _pressSpeed, Time.fixedDeltaTime));
    }
  }
}

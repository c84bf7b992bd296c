/*
 * Spins the object about its local axis at _rotateSpeed degrees per second, scaled by frame time
 * so the rate is independent of frame rate.
 */
using UnityEngine;

public class ConstantRotation : MonoBehaviour
{
    [SerializeField]
    private float _rotateSpeed;
    [SerializeField]
    private Vector3 _rotateAxis;
    void Update()
    {
        // Add rotation every frame with time
        transform.localRotation *= Quaternion.AngleAxis(_rotateSpeed * Time.deltaTime, _rotateAxis);
    }
}

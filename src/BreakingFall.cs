/*
 * Tips an object over around its X axis along a power curve of elapsed time. It spawns the smash
 * effect once, near the end of the tip, and destroys the object when the tilt reaches the break
 * angle.
 */
using UnityEngine;

public class BreakingFall : MonoBehaviour
{
    private float _fallTime;
    [SerializeField] private float _fallSpeed, _fallAcceleration;
    [SerializeField] private float _breakRotation;

    private bool _hasSmashed;
    [SerializeField] private GameObject _smashEffect;

    void Update()
    {
        _fallTime += Time.deltaTime;
        float fallRotation = Mathf.Pow(_fallTime, _fallAcceleration) * _fallSpeed;
        if (fallRotation < _breakRotation)
        {
            transform.rotation = Quaternion.Euler(fallRotation, 0, 0);
        }
        else
        {
            Destroy(gameObject);
        }

        // This fires from 5 degrees before the break angle, and the flag limits it to a single
        // spawn.
        if (fallRotation > _breakRotation - 5 && !_hasSmashed)
        {
            Instantiate(_smashEffect, transform.position, transform.rotation);
            _hasSmashed = true;
        }
    }
}

/*
 * Disables its collider while the main camera belongs to a player and enables it otherwise. It
 * re-evaluates only on frames where Camera.main becomes a different camera.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class IntangibleToPlayer : MonoBehaviour
{
    private Camera _currentMain;
    private Collider _intangibleCollider;

    private void Start()
    {
        _intangibleCollider = GetComponent<Collider>();
    }

    private void Update()
    {
        if (_currentMain != Camera.main)
        {
            _currentMain = Camera.main;
            _intangibleCollider.enabled = _currentMain.GetComponentInParent<PlayerComponents>() == null;
        }
    }
}

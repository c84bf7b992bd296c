/*
 * Switches the hand collider by line of sight to the player. An enabled collider stays on only
 * while a ray toward the player root, within _detectionMax, first hits the Player layer. A
 * disabled collider comes back once no non-Player collider lies within 0.05 of the hand.
 */
using UnityEngine;

/// <summary>
/// To be attached to the hand/bigfinger pair
/// Keeps hand parented only to player until detached
/// </summary>
[RequireComponent(typeof(Collider))]
public class HandReturn : MonoBehaviour
{
    private Collider _handCollider;
    private PlayerComponents _componentSet;

    [SerializeField] private float _detectionMax;

    private void Start()
    {
        _handCollider = GetComponent<Collider>();
        _componentSet = GetComponentInParent<PlayerComponents>();
    }

    private void Update()
    {
        if (_handCollider.enabled)
        {
            _handCollider.enabled = Physics.Raycast(transform.position, _componentSet.transform.position - transform.position, out RaycastHit hit, _detectionMax) && hit.transform.gameObject.layer == LayerMask.NameToLayer("Player");
        }
        else
        {
            // Waiting for open space keeps the collider from re-enabling inside scenery.
            _handCollider.enabled = !Physics.CheckSphere(transform.position, 0.05f, ~LayerMask.GetMask("Player"));
        }
    }
}

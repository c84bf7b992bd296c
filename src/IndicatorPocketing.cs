/*
 * Watches the local player's pocket accesses and ignores those from the grapple. It shows its
 * indicators once, on the first retrieval or on a store that directly follows another store.
 * Disabling itself also removes the handler.
 */
using UnityEngine;

public class IndicatorPocketing : IndicatorChanger
{
    private bool _isAnotherStored;
    private void Start()
    {
        PlayerItems objectSystem = PlayerComponents.LocalComponents.ItemSystem;
        objectSystem.OnAccessPocket += OnAccessPocket;
    }

    private void OnDisable()
    {
        PlayerItems objectSystem = PlayerComponents.LocalComponents.ItemSystem;
        objectSystem.OnAccessPocket -= OnAccessPocket;
    }

    private void OnAccessPocket(bool storing, bool fromGrapple)
    {
        if (!fromGrapple)
        {
            if (!storing || (storing && _isAnotherStored))
            {
                ShowIndicators();
                enabled = false;
            }
            _isAnotherStored = storing;
        }
    }
}

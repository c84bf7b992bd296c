/*
 * Drives the ControlsIndicators from grab events. Grabbing while unflipped shows the grab hints,
 * and ending a use while flipped shows the flip hints. Dropping while flipped clears the flip
 * hints, but only if they are still on screen.
 */
using UnityEngine;

public class IndicatingFlippableGrabbable : FlippableGrabbable
{
    [Space(8)]
    [SerializeField]
    private ControlsIndicators _toIndicate;
    [SerializeField]
    private ControlsIndicators.Indicators _grabIndication;
    [SerializeField]
    private ControlsIndicators.Indicators _flipIndication;

    public override void OnGrab()
    {
        if (!IsFlipped)
        {
            _toIndicate.ShowNewIndicators(_grabIndication);
        }
    }

    public override void OnDrop(bool confirmed)
    {
        if (IsFlipped)
        {
            _toIndicate.ClearIndicators(_flipIndication);
        }
    }

    public override void OnStopUse()
    {
        base.OnStopUse();
        if (IsFlipped)
        {
            _toIndicate.ShowNewIndicators(_flipIndication);
        }
    }
}

/*
 * Shows the opened-state hints on the first grab only, because _hasBeenOpened is set after every
 * grab.
 */
using UnityEngine;

public class IndicatingOpenableGrabbable : OpenableGrabbable
{
    [Space(8)]
    [SerializeField]
    private ControlsIndicators _toIndicate;
    [SerializeField]
    private ControlsIndicators.Indicators _openedIndication;

    private bool _hasBeenOpened;

    public override void OnGrab()
    {
        if (!_hasBeenOpened)
        {
            _toIndicate.ShowNewIndicators(_openedIndication);
        }

        _hasBeenOpened = true;
    }
}

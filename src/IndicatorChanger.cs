/*
 * Base for hint triggers: it holds a target ControlsIndicators and one Indicators set, and
 * ShowIndicators pushes that set as non-important.
 */
using UnityEngine;

public class IndicatorChanger : MonoBehaviour
{
    [SerializeField]
    private ControlsIndicators _toIndicate;
    [SerializeField]
    private ControlsIndicators.Indicators _indicate;

    protected void ShowIndicators()
    {
        _toIndicate.ShowNewIndicators(_indicate);
    }
}

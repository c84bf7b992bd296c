/*
 * Shows its indicators when this component is destroyed, including on unload.
 */
using UnityEngine;

public class IndicatorOnDestroyed : IndicatorChanger
{
    private void OnDestroy()
    {
        ShowIndicators();
    }
}

/*
 * Polls the target's own active flag (activeSelf, which ignores parents) and shows its indicators
 * on the first frame it is set.
 */
using UnityEngine;

public class IndicatorOnActivate : IndicatorChanger
{
    [SerializeField]
    private GameObject _needsActivation;

    private void Update()
    {
        if (_needsActivation.activeSelf)
        {
            ShowIndicators();
            enabled = false;
        }
    }
}

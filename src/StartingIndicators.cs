/*
 * Shows its indicators once, when the component starts.
 */
using UnityEngine;

public class StartingIndicators : IndicatorChanger
{
    void Start()
    {
        ShowIndicators();
    }
}

/*
 * Shows its indicators once, on the first frame in which every listed object compares equal to
 * null (destroyed), then stops updating.
 */
using System.Linq;
using UnityEngine;

public class IndicatorAllDestroyed : IndicatorChanger
{
    [SerializeField]
    private GameObject[] _needDestroyed;

    private void Update()
    {
        if (_needDestroyed.All((needed) => needed == null))
        {
            ShowIndicators();
            enabled = false;
        }
    }
}

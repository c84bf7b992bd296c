/*
 * Re-checks only when Camera.main changes. If at that moment every listed object is destroyed and
 * the new camera sits under a PlayerComponents, it shows its indicators and disables itself;
 * otherwise it waits for the next change.
 */
using System.Linq;
using UnityEngine;

public class IndicatorDestroyedDisconnect : IndicatorChanger
{
    [SerializeField]
    private GameObject[] _needDestroyed;

    private Camera _currentMain;

    private void Update()
    {
        if (_currentMain != Camera.main)
        {
            _currentMain = Camera.main;
            if
            (
                _needDestroyed.All((needed) => needed == null) &&
                _currentMain.GetComponentInParent<PlayerComponents>() != null
            )
            {
                ShowIndicators();
                enabled = false;
            }
        }
    }
}

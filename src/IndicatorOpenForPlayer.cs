/*
 * On each change of Camera.main, shows its indicators once if the elevator door is opening and the
 * new camera belongs to a player; otherwise it waits for the next change.
 */
using UnityEngine;

public class IndicatorOpenForPlayer : IndicatorChanger
{
    [SerializeField]
    private ElevatorDoor _openForPlayer;

    private Camera _currentMain;

    private void Update()
    {
        if (_currentMain != Camera.main)
        {
            _currentMain = Camera.main;
            if (_openForPlayer.IsOpening && _currentMain.GetComponentInParent<PlayerComponents>() != null)
            {
                ShowIndicators();
                enabled = false;
            }
        }
    }
}

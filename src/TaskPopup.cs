/*
 * Slides a problem banner and its message in when any task becomes problematic, holds them, then
 * slides them out. One timer drives all three phases: it is set to minus the slide-in duration,
 * counts up to zero while sliding in, holds until the pause duration, then eases out.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Displays the task popup for when a task status changes.
/// </summary>
public class TaskPopup : MonoBehaviour {
    [SerializeField]
    private MechTasks _tasksSource;

    [SerializeField]
    private RectTransform _problemSlideIn;
    private float _slideInEnd;

    [SerializeField]
    private float _slideInDuration;

    [SerializeField]
    private float _slidePauseDuration;

    /// <summary>
    /// Push towards destination within this amount of time.
    /// </summary>
    [SerializeField]
    private float _slideOutDuration;

    private float _slideInTime;

    [SerializeField]
    private TMP_Text _problemMessage;
    private RectTransform _problemMessageRect;

    private void Start() {
        _slideInEnd = _problemSlideIn.anchoredPosition.x;
        // Starting at a hundred slide-in durations puts the timer in the slide-out phase, so the
        // banner stays off position until the first problem.
        _slideInTime = _slideInDuration * 100;
        _problemMessageRect = _problemMessage.GetComponent<RectTransform>();

        foreach (RepairTask task in _tasksSource.Problems) {
            task.OnTaskStateChange += OnTaskStateChange;
        }
    }

    private void OnDestroy() {
        foreach (RepairTask task in _tasksSource.Problems) {
            task.OnTaskStateChange -= OnTaskStateChange;
        }
    }

    private void Update() {
        _slideInTime += Time.deltaTime;
        // The slide-in eases quadratically: with duration 0.5 and end x 200, time -0.5 gives x 0,
        // time -0.25 gives 150, and time 0 gives 200.
        if (_slideInTime < 0) {
            _problemSlideIn.anchoredPosition = new Vector2(
                -(_slideInTime * _slideInTime) * _slideInEnd / (_slideInDuration * _slideInDuration) +
                _slideInEnd,
                _problemSlideIn.anchoredPosition.y
            );

            // The message starts left of zero by its width times the duration; width 100 and
            // duration 0.5 start it at -50, and it reaches 0 at time 0.
            _problemMessageRect.anchoredPosition = new Vector2(
                -(
                    Mathf.Pow(
                        _slideInTime,
                        2
                    ) * _problemMessageRect.sizeDelta.x
                ) / _slideInDuration,
                _problemMessageRect.anchoredPosition.y
            );
        } else if (_slideInTime > _slidePauseDuration) {
            // The slide-out uses the time since the pause ended, squared; the banner is back at x
            // 0 after one slide-out duration and keeps moving past it.
            float slideProg = (_slideInTime - _slidePauseDuration) * (_slideInTime - _slidePauseDuration);
            _problemSlideIn.anchoredPosition = new Vector2(
                -slideProg * _slideInEnd / (_slideOutDuration * _slideOutDuration) +
                _slideInEnd,
                _problemSlideIn.anchoredPosition.y
            );

            _problemMessageRect.anchoredPosition = new Vector2(
                (
                    -slideProg * _problemMessageRect.sizeDelta.x
                ) / _slideOutDuration,
                _problemMessageRect.anchoredPosition.y
            );
        } else {
            _problemSlideIn.anchoredPosition = new Vector2(
                _slideInEnd,
                _problemSlideIn.anchoredPosition.y
            );

            _problemMessageRect.anchoredPosition = new Vector2(
                0,
                _problemMessageRect.anchoredPosition.y
            );
        }
    }

    private void OnTaskStateChange(RepairTask changing) {
        if (changing.IsProblematic) {
            _slideInTime = -_slideInDuration;
            _problemMessage.text = changing.ListedName;
        }
    }
}

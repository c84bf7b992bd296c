using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// On a scroll rect, moves the view by a percentage on button press.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class ScrollMover: MonoBehaviour {
    private ScrollRect _toIncrement;
    [SerializeField, Range(0f, 1f)]
    private float _incrementPercent;

    private void Start() {
        _toIncrement = GetComponent<ScrollRect>();
    }

    /// <summary>
    /// In a ScrollRect, 1 is the top and 0 the bottom, so Increment scrolls up by a fraction of the
    /// full range.
    /// </summary>
    public void Increment() {
        _toIncrement.verticalNormalizedPosition += _incrementPercent;
    }

    public void Decrement() {
        _toIncrement.verticalNormalizedPosition -= _incrementPercent;
    }
}

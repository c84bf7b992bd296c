/*
 * After a wait, scales a UI rect down, moves it from its original position toward that position
 * divided by the multiple, and fades every child Graphic from a start color to a fade color; each
 * enable resets it and restarts the timer.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(RectTransform))]
public class ShrinkFade: MonoBehaviour {
    private RectTransform _shrinkRect;
    private Vector2 _originalPosition;
    [SerializeField]
    private float _shrinkMultiple;
    [SerializeField, Space(5)]
    private float _waitTime;
    private float _timeWaited;
    [SerializeField]
    private float _transitionTime;
    [SerializeField, Space(5)]
    private Color _startColor;
    [SerializeField]
    private Color _fadeColor;
    private Graphic[] _toFade;
    
    private void OnEnable() {
        // Components and the original position are cached only on the first enable, so later
        // enables restore the first captured position rather than wherever the rect ended up.
        if (_shrinkRect == null) {
            _shrinkRect = GetComponent<RectTransform>();
            _originalPosition = _shrinkRect.anchoredPosition;
            _toFade = GetComponentsInChildren<Graphic>();
        }
        _timeWaited = 0;
        _shrinkRect.anchoredPosition = _originalPosition;
        _shrinkRect.localScale = Vector3.one;
        foreach (Graphic defaultGraphics in _toFade) {
            defaultGraphics.color = _startColor;
        }
    }

    private void Update() {
        _timeWaited += Time.deltaTime;
        if (_timeWaited > _waitTime) {
            float lerpValue = (_timeWaited - _waitTime) / _transitionTime;
            _shrinkRect.anchoredPosition = Vector2.Lerp(
                _originalPosition,
                _originalPosition / _shrinkMultiple,
                lerpValue
            );
            // Only the scale clamps its progress explicitly; with a multiple of 3 the scale ends
            // at 1 / (1 + 3) = 0.25.
            _shrinkRect.localScale = Vector3.one / (1 + _shrinkMultiple * Mathf.Clamp01(lerpValue));
            foreach (Graphic defaultGraphics in _toFade) {
                defaultGraphics.color = Color.Lerp(
                    _startColor,
                    _fadeColor,
                    lerpValue
                );
            }
        }
    }
}

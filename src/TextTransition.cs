/*
 * Animates a wipe between two texts. Each frame the new text's mask grows and the old text's mask
 * shrinks by the same amount, so together they always span the box size captured in Start.
 * Transition moves the current string into the old text, sets the new one, resets both masks and
 * restarts the timer, and Update then plays the wipe over _transitionTime seconds. A bar follows
 * the moving edge, growing and then shrinking. _shiftVertically picks the axis for all of this.
 */
using TMPro;
using UnityEngine;

public class TextTransition : MonoBehaviour
{
    [SerializeField] private TMP_Text _newText, _oldText;
    [SerializeField] private RectTransform _newTextMask, _oldTextMask;

    private float _textBoxSize;

    [SerializeField] private RectTransform _transitionBar;
    private float _transitionBarMaxSize;

    [SerializeField] private float _transitionTime;
    private float _timeTransitioning;

    [SerializeField] private bool _shiftVertically;

    /// <summary>Gets the current text in the TextBox.</summary>
    public string Current
    {
        get { return _newText.text; }
    }

    // Start is called before the first frame update
    void Start()
    {
        // The new mask's starting size on the chosen axis becomes the full box size that both
        // masks share during every wipe.
        _textBoxSize = _shiftVertically ? _newTextMask.sizeDelta.y : _newTextMask.sizeDelta.x;
        // The bar's configured length is kept as its peak. The bar then starts at zero length, so
        // it stays hidden until a transition runs.
        _transitionBarMaxSize = _shiftVertically ? _transitionBar.sizeDelta.y : _transitionBar.sizeDelta.x;
        _transitionBar.sizeDelta = _shiftVertically
                ? new Vector2(_newTextMask.sizeDelta.x, 0)
                : new Vector2(0, _newTextMask.sizeDelta.y);
    }

    // Update is called once per frame
    void Update()
    {
        // The clamp keeps the fraction at or below 1, so the masks and bar settle in their end
        // state once a wipe finishes.
        _timeTransitioning = Mathf.Min(_timeTransitioning + Time.deltaTime, _transitionTime);
        float relativePercentage = _timeTransitioning / _transitionTime;
        if (_shiftVertically)
        {
            _newTextMask.sizeDelta = new Vector2(_newTextMask.sizeDelta.x, _textBoxSize * relativePercentage);
            _oldTextMask.sizeDelta = new Vector2(_oldTextMask.sizeDelta.x, _textBoxSize - _newTextMask.sizeDelta.y);
            // 4p(1-p) is 0 at the start and end and 1 at the midpoint. For example, p = 0.25 gives
            // 0.75 of the peak length.
            _transitionBar.sizeDelta = new Vector2(9, _transitionBarMaxSize * (-relativePercentage * relativePercentage + relativePercentage) * 4);
            // The bar moves down with the lower edge of the growing new-text mask.
            _transitionBar.anchoredPosition = new Vector2(0, -_textBoxSize * relativePercentage);
        }
        else
        {
            _newTextMask.sizeDelta = new Vector2(_textBoxSize * relativePercentage, _newTextMask.sizeDelta.y);
            _oldTextMask.sizeDelta = new Vector2(_textBoxSize - _newTextMask.sizeDelta.x, _oldTextMask.sizeDelta.y);
            _transitionBar.sizeDelta = new Vector2(_transitionBarMaxSize * (-relativePercentage * relativePercentage + relativePercentage) * 4, 0);
            // The sign flips when the bar is anchored away from the left, so it still moves with
            // the edge of the new text.
            _transitionBar.anchoredPosition = new Vector2(_textBoxSize * relativePercentage * (_transitionBar.anchorMin.x > 0 ? -1 : 1), 0);
        }
    }

    /// <summary>Initiates a transition to the new text.</summary>
    /// <param name="transitionTo">The string to transition to.</param>
    public void Transition(string transitionTo)
    {
        // Repeating the current text does nothing, and so does swapping one blank or whitespace
        // string for another.
        if (transitionTo != _newText.text && (!string.IsNullOrWhiteSpace(transitionTo) || !string.IsNullOrWhiteSpace(_newText.text)))
        {
            // The masks are reset at once, so the new text stays hidden until Update starts
            // revealing it.
            _timeTransitioning = 0;
            _oldText.text = _newText.text;
            _newText.text = transitionTo;
            if (_shiftVertically)
            {
                _newTextMask.sizeDelta = new Vector2(_newTextMask.sizeDelta.x, 0);
                _oldTextMask.sizeDelta = new Vector2(_oldTextMask.sizeDelta.x, _textBoxSize);
            }
            else
            {
                _newTextMask.sizeDelta = new Vector2(0, _newTextMask.sizeDelta.y);
                _oldTextMask.sizeDelta = new Vector2(_textBoxSize, _oldTextMask.sizeDelta.y);
            }
        }
    }
}

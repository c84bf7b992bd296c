/*
 * Animates four sliding door panels, two per side, along their local x axis between open and
 * closed offsets. Start records the closed offsets from the panels' scene positions and then snaps
 * every panel open. Each frame, Update moves every panel toward the limit that IsOpening selects,
 * at _openSpeed units per second, and clamps it at that limit. IsOpen is rebuilt each frame: it is
 * true while opening, and while closing it stays true until all four panels reach their closed
 * limits in the same frame.
 */
using UnityEngine;

public class ElevatorDoor : MonoBehaviour
{
    [SerializeField] private Transform _leftOuter;
    
    [SerializeField] private Transform _leftInner;
    
    [SerializeField] private Transform _rightOuter;
    
    [SerializeField] private Transform _rightInner;

    [SerializeField] private float _outerOpen;
    /// <summary>
    /// Read in Start from the left outer panel; the right outer panel uses the negated value.
    /// </summary>
    private float _outerClose;

    [SerializeField] private float _innerOpen;
    /// <summary>
    /// Read in Start from the right inner panel; the left inner panel uses the negated value.
    /// </summary>
    private float _innerClose;
    
    public bool IsOpen { get; private set; } = true;
    /// <summary>
    /// Set by outside code to choose the direction; Update reads it each frame, so a change takes
    /// effect on the next frame.
    /// </summary>
    public bool IsOpening { get; set; } = true;
    
    [SerializeField] private float _openSpeed;

    void Start()
    {
        _innerClose = _rightInner.localPosition.x;
        _outerClose = _leftOuter.localPosition.x;
        
        // These assignments keep only an x offset, so any y or z local offset on the panels
        // becomes zero.
        _leftOuter.localPosition = Vector3.right * _outerOpen;
        _leftInner.localPosition = Vector3.left * _innerOpen;
        _rightOuter.localPosition = Vector3.left * _outerOpen;
        _rightInner.localPosition = Vector3.right * _innerOpen;
    }

    void Update()
    {
        // Reset every frame; the closing branch below turns it back to true for any panel not yet
        // at its limit.
        IsOpen = IsOpening;
        
        if (IsOpening)
        {
            // Each step is deltaTime times speed, e.g. 0.02 s at speed 2 moves 0.04 units; any
            // overshoot is clamped back to the limit.
            _leftOuter.localPosition += Vector3.right * (Time.deltaTime * _openSpeed);
            if (_leftOuter.localPosition.x > _outerOpen)
            {
                _leftOuter.localPosition = Vector3.right * _outerOpen;
            }
            
            _leftInner.localPosition += Vector3.right * (Time.deltaTime * _openSpeed);
            // The left inner panel opens to the negative offset, while the left outer panel opens
            // to the positive one.
            if (_leftInner.localPosition.x > -_innerOpen)
            {
                _leftInner.localPosition = Vector3.left * _innerOpen;
            }
            
            _rightOuter.localPosition += Vector3.left * (Time.deltaTime * _openSpeed);
            if (_rightOuter.localPosition.x < -_outerOpen)
            {
                _rightOuter.localPosition = Vector3.left * _outerOpen;
            }
            
            _rightInner.localPosition += Vector3.left * (Time.deltaTime * _openSpeed);
            if (_rightInner.localPosition.x < _innerOpen)
            {
                _rightInner.localPosition = Vector3.right * _innerOpen;
            }
        }
        else
        {
            _leftOuter.localPosition += Vector3.left * (Time.deltaTime * _openSpeed);
            // A panel that reaches its limit leaves IsOpen unchanged, while one still moving sets
            // it true, so IsOpen is false only on a frame where every panel clamps.
            if (_leftOuter.localPosition.x < _outerClose)
            {
                _leftOuter.localPosition = Vector3.right * _outerClose;
            }
            else
            {
                IsOpen = true;
            }
            
            _leftInner.localPosition += Vector3.left * (Time.deltaTime * _openSpeed);
            if (_leftInner.localPosition.x < -_innerClose)
            {
                _leftInner.localPosition = Vector3.left * _innerClose;
            }
            else
            {
                IsOpen = true;
            }
            
            _rightOuter.localPosition += Vector3.right * (Time.deltaTime * _openSpeed);
            if (_rightOuter.localPosition.x > -_outerClose)
            {
                _rightOuter.localPosition = Vector3.left * _outerClose;
            }
            else
            {
                IsOpen = true;
            }
            
            _rightInner.localPosition += Vector3.right * (Time.deltaTime * _openSpeed);
            if (_rightInner.localPosition.x > _innerClose)
            {
                _rightInner.localPosition = Vector3.right * _innerClose;
            }
            else
            {
                IsOpen = true;
            }
        }
    }
}

using UnityEngine;

public class Elevator : MonoBehaviour
{
    [SerializeField]
    private ElevatorDoor _door;

    /// <summary>
    /// Bottom of travel, even when starting at the top.
    /// </summary>
    private float _startHeight;

    [SerializeField]
    private float _riseHeight;
    [SerializeField]
    private float _riseTime;

    [SerializeField]
    private bool _startAtTop;

    private bool _isGoingUp;
    /// <summary>
    /// True at start, so the door opens and nothing moves until the direction changes.
    /// </summary>
    private bool _hasArrived = true;

    public bool IsGoingUp
    {
        get { return _isGoingUp; }
        set
        {
            // Only a change of direction starts travel. Setting the same value again does nothing.
            if (_isGoingUp != value)
            {
                _hasArrived = false;
            }
            _isGoingUp = value;
        }
    }
    /// <summary>
    /// Travel happens only after the door has fully closed.
    /// </summary>
    public bool IsMoving => _hasArrived == false && _door.IsOpen == false;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // Teleport to top if starting there
        _startHeight = transform.position.y;
        if (_startAtTop)
        {
            // Sets the field rather than the property, so starting at the top does not trigger
            // travel.
            _isGoingUp = true;
            transform.position += Vector3.up * _riseHeight;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Openen / closing door
        _door.IsOpening = _hasArrived;
        // The door opens whenever the elevator has arrived and closes while it travels.
        if (IsMoving)
        {
            // Speed is _riseHeight/_riseTime per second. For example, 6 units in 3 s moves 2 units
            // per second.
            if (IsGoingUp)
            {
                // Move upwards, check if "over-moved"
                transform.position += Vector3.up * (_riseHeight * Time.deltaTime / _riseTime);
                // Clamps the last frame's overshoot to the end height.
                if (transform.position.y > _startHeight + _riseHeight)
                {
                    _hasArrived = true;
                    transform.position = new Vector3(transform.position.x, _startHeight + _riseHeight, transform.position.z);
                }
            }
            else
            {
                // Move downwards, check if "over-moved"
                transform.position += Vector3.down * (_riseHeight * Time.deltaTime / _riseTime);
                if (transform.position.y < _startHeight)
                {
                    _hasArrived = true;
                    transform.position = new Vector3(transform.position.x, _startHeight, transform.position.z);
                }
            }
        }
    }
}

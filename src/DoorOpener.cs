using Unity.Netcode;
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class DoorOpener : NetworkBehaviour
{
    [SerializeField] private Transform _leftSide;
    [SerializeField] private Transform _rightSide;
    [SerializeField] private DoorOpener _airlock;

    private SphereCollider _detectionSphere;

    [SerializeField] private SphereCollider
        _externalSphere; // If there's an external sphere to allow passage even at an airlock.

    public NetworkVariable<bool> IsOpen { get; private set; } = new(false); // Are we fully open?

    [SerializeField] private float _openDistance;
    [SerializeField] private float _openDepth;
    [SerializeField] private float _openSpeed;

    private float _openProgress;

    private bool _hasOpener; // Does this sphere have something to open it?

    /// <summary>
    /// Server-written by default; clients only read it and move the leaves from it.
    /// </summary>
    private NetworkVariable<bool>
        _isOpening = new(false); // Who are we currently opening/closing? All players rely on _isOpening (set by Host).

    private void Start()
    {
        _detectionSphere = GetComponent<SphereCollider>();
    }

    private void FixedUpdate()
    {
        // Only the server decides whether a player is near and whether the door may open.
        if (IsServer)
        {
            _hasOpener = false;
            var players = GameObject.FindGameObjectsWithTag("Player");
            foreach (var player in players)
            {
                // A player counts if inside the detection sphere or inside the optional external
                // sphere.
                if (!(Vector3.Distance(player.transform.position,
                          transform.TransformPoint(_detectionSphere.center)) <= _detectionSphere.radius ||
                      _externalSphere != null && Vector3.Distance(player.transform.position,
                          _externalSphere.transform.TransformPoint(_externalSphere.center)) <=
                      _externalSphere.radius)) continue;
                _hasOpener = true;
                break;
            }

            // The door stays shut while its paired airlock door is open. With a player near,
            // neither branch runs, so _isOpening keeps its last value. Progress moves below, from
            // _isOpening, as on every peer.
            if ((_airlock == null || !_airlock.IsOpen.Value) && _hasOpener)
            {
                // Set true as soon as opening starts. It is cleared only when progress reaches 0
                // with no player near.
                IsOpen.Value = true;
                _isOpening.Value = true;
            }
            else if (!_hasOpener)
            {
                _isOpening.Value = false;
            }
        }

        if (_isOpening.Value)
        {
            _openProgress += Time.fixedDeltaTime * _openSpeed;
        }
        else
        {
            _openProgress -= Time.fixedDeltaTime * _openSpeed;
        }

        // Clamped to [0,1]. Without other changes, a full open or close takes 1/_openSpeed
        // seconds, e.g. 0.5 s at speed 2.
        _openProgress = Mathf.Clamp01(_openProgress);
        if (_openProgress == 0)
        {
            _leftSide.localPosition = _rightSide.localPosition = Vector3.zero;
            if (IsServer && !_hasOpener) IsOpen.Value = false;
            return;
        }

        // First half pushes both leaves forward up to _openDepth, e.g. depth 0.2 at progress 0.25
        // gives 0.1. Second half slides them apart, e.g. _openDistance 1 at 0.75 puts the leaves
        // at x = -0.5 and +0.5.
        if (_openProgress < .5) // Back away from the middle
            _leftSide.localPosition = _rightSide.localPosition = _openDepth * _openProgress * 2 * Vector3.forward;
        else if (_openProgress < 1f) // Begin moving away from the middle
        {
            _leftSide.localPosition = new Vector3(-_openDistance * (_openProgress - .5f) * 2, 0, _openDepth);
            _rightSide.localPosition = new Vector3(-_leftSide.localPosition.x, 0, _openDepth);
        }
        else // Fully apart
        {
            _leftSide.localPosition = new Vector3(-_openDistance, 0, _openDepth);
            _rightSide.localPosition = new Vector3(_openDistance, 0, _openDepth);
        }
    }
}

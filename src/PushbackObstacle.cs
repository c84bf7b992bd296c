/*
 * An unintended break, or any break while _canBeDestroyed is off, spawns a networked copy from
 * _respawnPrefab at this spot and returns "pushback"; intended breaks of a destroyable obstacle
 * return null.
 */
using UnityEngine;

public class PushbackObstacle : Obstacle
{
    [SerializeField]
    private Transform _toPush;
    [SerializeField]
    private Vector3 _pushPos;
    [SerializeField]
    private float _pushbackSpeed;

    [SerializeField]
    private bool _canBeDestroyed = true;

    private bool _isPushing;

    [SerializeField]
    private GameObject _respawnPrefab;

    protected override string HandleBreaking(bool byFist, bool intended)
    {
        if (!intended || !_canBeDestroyed)
        {
            var respawn = Instantiate
            (
                _respawnPrefab,
                transform.position,
                transform.rotation
            );
            // The target and position are copied onto the copy before Spawn, while _pushbackSpeed
            // and _canBeDestroyed come from the prefab.
            PushbackObstacle respawnObject = respawn.GetComponent<PushbackObstacle>();
            respawnObject._respawnPrefab = _respawnPrefab;
            respawnObject._toPush = _toPush;
            respawnObject._pushPos = _pushPos;
            respawnObject._isPushing = true;
            respawnObject.NetworkObject.Spawn(false);
            return "pushback";
        }

        return null;
    }

    private void Update()
    {
        if (_isPushing)
        {
            // Frame-rate-independent easing: each second, the remaining distance shrinks to
            // 1/_pushbackSpeed of itself, so a speed of 10 leaves a tenth after one second.
            // Pushing stops within 0.2 units.
            _toPush.position = Vector3.Lerp(_toPush.position, _pushPos, 1.0f - Mathf.Pow(1.0f / _pushbackSpeed, Time.deltaTime));
            _isPushing = (Vector3.Distance(_toPush.position, _pushPos) > 0.2f);
        }
    }
}

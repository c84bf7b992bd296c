using Unity.Mathematics;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;

/// <summary>
/// A network transform which can opt-out of transform effects.
/// </summary>
public class DesyncNetworkTransform : NetworkTransform
{
    /// <summary>
    /// Guards the restore so it runs only after AllowDesync has cleared the flags.
    /// </summary>
    private bool _isDesynchronized;
    private bool3 _syncPositions;
    private bool3 _syncRotations;
    private bool3 _syncScales;

    /// <summary>
    /// Undo the desynchronization.
    /// </summary>
    protected override void OnNetworkTransformStateUpdated(ref NetworkTransformState oldState, ref NetworkTransformState newState)
    {
        // Flags are restored only once a state arrives with interpolation off.
        if (_isDesynchronized && !newState.UseInterpolation)
        {
            _isDesynchronized = false;
            SyncPositionX = _syncPositions.x;
            SyncPositionY = _syncPositions.y;
            SyncPositionZ = _syncPositions.z;
            SyncRotAngleX = _syncRotations.x;
            SyncRotAngleY = _syncRotations.y;
            SyncRotAngleZ = _syncRotations.z;
            SyncScaleX = _syncScales.x;
            SyncScaleY = _syncScales.y;
            SyncScaleZ = _syncScales.z;
        }
    }

    /// <summary>
    /// Enable interpolation overrides.
    /// </summary>
    protected override void OnAuthorityPushTransformState(ref NetworkTransformState networkTransformState) 
    {
        // Every authority push switches interpolation back on.
        Interpolate = true;
    }

    /// <summary>
    /// Desynchronize.
    /// </summary>
    public void AllowDesync()
    {
        // We have to wait until after we push the desync, otherwise the client webs on a difference in lerp speed.
        _isDesynchronized = true;

        // The previous flags are saved so the restore brings back exactly the axes that were
        // synced. Calling this twice before a restore saves the already-cleared flags, so every
        // axis stays off afterwards.
        _syncPositions.x = SyncPositionX;
        _syncPositions.y = SyncPositionY;
        _syncPositions.z = SyncPositionZ;
        SyncPositionX = false;
        SyncPositionY = false;
        SyncPositionZ = false;

        _syncRotations.x = SyncRotAngleX;
        _syncRotations.y = SyncRotAngleY;
        _syncRotations.z = SyncRotAngleZ;
        SyncRotAngleX = false;
        SyncRotAngleY = false;
        SyncRotAngleZ = false;

        _syncScales.x = SyncScaleX;
        _syncScales.y = SyncScaleY;
        _syncScales.z = SyncScaleZ;
        SyncScaleX = false;
        SyncScaleY = false;
        SyncScaleZ = false;
    }
}

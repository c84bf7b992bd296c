using UnityEngine;

/// <summary>
/// A grabbable object which is configured in-engine, being configurable values as
/// opposed to overrideable properties.
/// </summary>
public class ConfigGrabbable : Grabbable
{
    /// <summary>
    /// The grab anchor for this grabbable.
    /// </summary>
    [SerializeField] private Vector3 _configAnchor;

    /// <summary>
    /// The grab anchor for this grabbable.
    /// </summary>
    public override Vector3 GrabAnchor => _configAnchor;

    /// <summary>
    /// The grab rotation for this grabbable.
    /// </summary>
    [SerializeField] private Quaternion _configRotation;

    /// <summary>
    /// The grab rotation for this grabbable.
    /// </summary>
    public override Quaternion GrabRotation => _configRotation;

    /// <summary>
    /// The finger rotations when grabbing this object.
    /// </summary>
    [SerializeField] private Vector4 _configFingers;

    /// <summary>
    /// The finger rotations when grabbing this object.
    /// </summary>
    public override Vector4 FingerRotations => _configFingers;
}

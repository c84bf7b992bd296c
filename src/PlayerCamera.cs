/*
 * Drives a first-person look for a networked player. The input callbacks and Update add to yaw and
 * pitch in _lookRotation, and the local owner aims its camera from it and sends it to the other
 * copies. FixedUpdate on every copy then bends the head and torso to match. The callbacks are
 * subscribed only in Bind, so no look input is read until Bind runs, and Unbind reverses it.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
public class PlayerCamera : NetworkBehaviour
{
    /// <summary>
    /// x is yaw and y is pitch, in degrees. y is kept within -85 to 85 and negated when it becomes
    /// an Euler pitch, so a positive y looks up.
    /// </summary>
    private Vector2 _lookRotation;
    [SerializeField]
    private Transform _playerCamera;
    [SerializeField]
    private MeshRenderer[] _hiddenMeshes;
    [SerializeField]
    private InputActionReference _deltaInput;
    [SerializeField]
    private InputActionReference _directionInput;
    private Vector2 _lastLook;
    [SerializeField]
    private float _deltaSensitivity;
    [SerializeField]
    private float _lookSensitivity;
    //Bending the spine in half

    [SerializeField]
    private Transform _head;
    [SerializeField]
    private Transform _torso;
    [SerializeField]
    private Transform _upperHalf;
    [SerializeField]
    private float _headMaxBend;
    private void Start()
    {
        if (IsLocalPlayer)
        {
            _playerCamera.gameObject.SetActive(true);

            // ShadowsOnly hides the local player's own body from its camera while the body still
            // casts shadows.
            foreach (MeshRenderer mesh in _hiddenMeshes)
            {
                mesh.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
            }
        }
    }
    private void OnDisable()
    {
        if (IsLocalPlayer)
            Unbind();
    }
    public void Bind()
    {
        _deltaInput.action.Enable();
        _deltaInput.action.performed += OnLookDelta;

        _directionInput.action.Enable();
        _directionInput.action.performed += OnLook;
        _directionInput.action.canceled += OnStopLook;

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        // The player camera is activated after this, so it ends up active even if Camera.main
        // returned it.
        if (Camera.main != null) Camera.main.gameObject.SetActive(false);
        _playerCamera.gameObject.SetActive(true);
    }
    public void Unbind()
    {
        _deltaInput.action.Disable();
        _deltaInput.action.performed -= OnLookDelta;

        _directionInput.action.Disable();
        _directionInput.action.performed -= OnLook;
        _directionInput.action.canceled -= OnStopLook;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
    void Update()
    {
        if (IsLocalPlayer)
        {
            // Direction input is a rate. With sensitivity 90 and a held value of (1, 0), yaw grows
            // by 90 degrees per second whatever the frame rate.
            _lookRotation += (_lookSensitivity * Time.deltaTime) * _lastLook;
            _lookRotation.y = Mathf.Clamp(_lookRotation.y, -85, 85);
            _playerCamera.rotation = Quaternion.Euler(-_lookRotation.y, _lookRotation.x, 0);


            // This is sent on every frame while the direction is held, so the other copies follow
            // continuous turning.
            if (_lastLook != Vector2.zero)
            {
                ChangeRotationRPC(_lookRotation);
            }
        }

    }
    private void FixedUpdate()
    {
        // Pitch is split so the head takes up to _headMaxBend and the torso takes the rest, and
        // their pitches add up to -y. With _headMaxBend 30 and y 50, the head gets -30 and the
        // torso gets -20.
        if (Mathf.Abs(_lookRotation.y) < _headMaxBend)
        {
            _head.localRotation = Quaternion.Euler(-_lookRotation.y, 0, 0);
            _upperHalf.rotation = Quaternion.Euler(0, _lookRotation.x, 0);
            _torso.localRotation = Quaternion.identity;
        }
        else if (_lookRotation.y < 0)
        {
            _head.localRotation = Quaternion.Euler(_headMaxBend, 0, 0);
            _upperHalf.rotation = Quaternion.Euler(0, _lookRotation.x, 0);
            _torso.localRotation = Quaternion.Euler(-_lookRotation.y - _headMaxBend, 0, 0);
        }
        else
        {
            _head.localRotation = Quaternion.Euler(-_headMaxBend, 0, 0);
            _upperHalf.rotation = Quaternion.Euler(0, _lookRotation.x, 0);
            _torso.localRotation = Quaternion.Euler(-_lookRotation.y + _headMaxBend, 0, 0);
        }

        if (IsLocalPlayer)
        {
            _playerCamera.rotation = Quaternion.Euler(-_lookRotation.y, _lookRotation.x, 0);
        }
    }
    /// <summary>
    /// Runs on every copy except the owner, and only the owner may send it. On those copies the
    /// value is used only by FixedUpdate's body posing.
    /// </summary>
    [Rpc(SendTo.NotOwner, InvokePermission = RpcInvokePermission.Owner)]
    public void ChangeRotationRPC(Vector2 rot)
    {
        _lookRotation = rot;
    }
    private void OnLook(InputAction.CallbackContext lookState)
    {
        _lastLook = lookState.ReadValue<Vector2>();
    }
    private void OnStopLook(InputAction.CallbackContext _)
    {
        _lastLook = Vector2.zero;
    }
    private void OnLookDelta(InputAction.CallbackContext lookState)
    {
        // A delta is applied as it is, not scaled by Time.deltaTime the way the direction input is
        // in Update.
        Vector2 delta = lookState.ReadValue<Vector2>();
        // Pitch is clamped here too, so the copies are sent the clamped value.
        _lookRotation += _deltaSensitivity * delta;
        _lookRotation.y = Mathf.Clamp(_lookRotation.y, -85, 85);

        if (delta != Vector2.zero)
        {
            ChangeRotationRPC(_lookRotation);
        }
    }
}

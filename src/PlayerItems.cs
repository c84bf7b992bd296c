/*
 * Stores grabbed items in two pocket arms, trying the requested side first and the other side
 * second. Items pocketed with simultaneous set are flagged per side, and when movement switches
 * out of swinging those flagged pockets are emptied again. OnAccessPocket is raised with true on
 * pocketing and false on retrieval, along with the simultaneous flag.
 */
using System;
using Unity.Netcode;
using UnityEngine;
public class PlayerItems : NetworkBehaviour
{
    private PlayerComponents _componentSet;
    [SerializeField]
    private PocketArm _leftPocket;
    [SerializeField]
    private PocketArm _rightPocket;
    private bool _autoGrabbedLeft;
    private bool _autoGrabbedRight;
    public Action<bool, bool> OnAccessPocket
    {
        get;
        set;
    }
    private void Start()
    {
        _componentSet = GetComponentInParent<PlayerComponents>();
        _componentSet.Movement.OnSwitched += OnSwitchMovement;
    }
    private void OnDisable()
    {
        _componentSet.Movement.OnSwitched -= OnSwitchMovement;
    }
    public bool TryPocketItem(bool isLeft, PhysicsGrabbable pocketing, bool simultaneous = false)
    {
        // If the requested pocket is full, the other pocket is used only when it is empty and, for
        // a simultaneous pocket, only when that side's hand holds nothing. For example, isLeft
        // with the left pocket full and the right hand grabbing returns false.
        if (!(isLeft ? _leftPocket : _rightPocket).HasPocketed)
        {
            (isLeft ? _leftPocket : _rightPocket).PocketItem(pocketing);

            if (isLeft) _autoGrabbedLeft = simultaneous;
            else _autoGrabbedRight = simultaneous;
        }
        else if (!(isLeft ? _rightPocket : _leftPocket).HasPocketed && !(simultaneous && (isLeft ? _componentSet.RightHand : _componentSet.LeftHand).IsGrabbed))
        {
            (isLeft ? _rightPocket : _leftPocket).PocketItem(pocketing);

            if (isLeft) _autoGrabbedRight = simultaneous;
            else _autoGrabbedLeft = simultaneous;
        }
        else return false;

        OnAccessPocket?.Invoke(true, simultaneous);
        return true;
    }
    public bool TryRetrieveItem(bool isLeft, out PhysicsGrabbable retrieving)
    {
        if ((isLeft ? _leftPocket : _rightPocket).HasPocketed)
            retrieving = (isLeft ? _leftPocket : _rightPocket).RetrieveItem();

        else if ((isLeft ? _rightPocket : _leftPocket).HasPocketed)
            retrieving = (isLeft ? _rightPocket : _leftPocket).RetrieveItem();

        else
        {
            retrieving = null;
            return false;
        }

        OnAccessPocket?.Invoke(false, false);
        return true;
    }
    private void OnSwitchMovement()
    {
        // Runs after each local switch and each synced one. Leaving swing mode empties only the
        // auto-grabbed pockets and then clears both flags.
        if (!_componentSet.Movement.IsSwinging)
        {
            if (_autoGrabbedLeft)
                _leftPocket.RetrieveItem();

            if (_autoGrabbedRight)
                _rightPocket.RetrieveItem();

            _autoGrabbedLeft = false;
            _autoGrabbedRight = false;
        }
    }
}

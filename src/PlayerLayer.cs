/*
 * On the local player only, puts the object and every descendant, inactive ones included, on the
 * Player layer, which PlayerMovement's ground checks ignore.
 */
using Unity.Netcode;
using UnityEngine;

public class PlayerLayer : NetworkBehaviour
{
    private void Start()
    {
        if (IsLocalPlayer)
        {
            foreach (Transform child in GetComponentsInChildren<Transform>(true))
            {
                child.gameObject.layer = LayerMask.NameToLayer("Player");
            }
        }
    }
}

/*
 * Calls ActivateTaskRPC on the linked RepairTask once, at Start.
 */
using UnityEngine;

public class TaskStartsActive : MonoBehaviour
{
    [SerializeField]
    private RepairTask _startsActive;
    void Start()
    {
        _startsActive.ActivateTaskRPC();
    }
}

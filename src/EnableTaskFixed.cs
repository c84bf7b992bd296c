/*
 * Keeps a behaviour enabled exactly while the watched RepairTask is not problematic. It updates
 * only when the task reports a change while this component is enabled.
 */
using UnityEngine;

public class EnableTaskFixed : MonoBehaviour
{
    [SerializeField]
    private Behaviour _toEnable;
    [SerializeField]
    private RepairTask _needsFixing;

    private void OnEnable()
    {
        _needsFixing.OnTaskStateChange += OnTaskStateChange;
    }

    private void OnDisable()
    {
        _needsFixing.OnTaskStateChange -= OnTaskStateChange;
    }

    private void OnTaskStateChange(RepairTask changing)
    {
        _toEnable.enabled = !changing.IsProblematic;
    }
}

using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Leaks need the pressure task on the same object to drive drip or flow state.
/// </summary>
[RequireComponent(typeof(LowPressureTask))]
public class PipeLeakTask : RepairTask
{
    // Private members

    [SerializeField] CapsuleCollider[]      _leakyPipes;
    [SerializeField] GameObject             _leakPrefab;
    [SerializeField] Vector3                _leakDirectionBias;

    List<PipeLeakTapePoint>                 _leakSites = new List<PipeLeakTapePoint>();

    LowPressureTask                         _pressureTask;



    // Hooks

    void Start()
    {
        _pressureTask = GetComponent<LowPressureTask>();
    }

    protected override void OnTaskArose()
    {
        // Spawn a few leakpoints at tubes
        if (IsServer) 
        {
            // Leaks taped and destroyed since an earlier arising leave the list.
            _leakSites.RemoveAll(leakSite => leakSite == null);

            // Random.Range(1, 4) gives 1 to 3, and the loop counts down to 0 inclusive, so 2 to 4
            // leaks spawn.
            for (int i = Random.Range(1, 4); i >= 0; i--)
            {
                CapsuleCollider parentPipe = _leakyPipes.PickRandom();

                PipeLeakTapePoint leak = Instantiate(_leakPrefab, parentPipe.transform).GetComponent<PipeLeakTapePoint>();
                // Random horizontal offset within the pipe radius, plus the bias converted into
                // the leak's local space.
                Vector3 leakOnPipe = new Vector3(Random.Range(-parentPipe.radius, parentPipe.radius), 0, Random.Range(-parentPipe.radius, parentPipe.radius)) + leak.transform.InverseTransformVector(_leakDirectionBias);

                // The offset is normalised to a direction, shifted along the pipe within ±(height / 2
                // − radius), height being the capsule's full length, then snapped onto the
                // collider's bounds.
                leak.transform.position = parentPipe.ClosestPointOnBounds(parentPipe.transform.TransformPoint(leakOnPipe.normalized + Vector3.up * 
                    Random.Range(-parentPipe.height / 2 + parentPipe.radius, parentPipe.height / 2 - parentPipe.radius)));
                // Faces the leak outward, horizontally, from the pipe's axis.
                leak.transform.localRotation = Quaternion.LookRotation(new Vector3(leak.transform.localPosition.x, 0, leak.transform.localPosition.z));
                
                leak.NetworkObject.Spawn();
                // The server sets each leak's state directly. Clients receive the same state
                // through LinkLeaksRPC.
                leak.ChangePressureState(_pressureTask.IsProblematic);

                _leakSites.Add(leak);
            }

            // Synchronize the leaks across the network to ensure each player sees the same thing
            LinkLeaksRPC(_leakSites.Select(leakRef => (NetworkBehaviourReference)leakRef).ToArray(), _pressureTask.IsProblematic);

            // Arising leaks ensure low pressure is active, but it is never activated twice.
            if (!_pressureTask.IsProblematic)
            {
                _pressureTask.ActivateTaskRPC();
            }
        }
    }

    /// <summary>
    /// Runs only on clients, since the server already built the list while spawning.
    /// </summary>
    [Rpc(SendTo.NotServer, InvokePermission = RpcInvokePermission.Server)]
    void LinkLeaksRPC(NetworkBehaviourReference[] leaks, bool toLow)
    {
        // Replaces the client's list with the server's leaks, in the same order.
        _leakSites = leaks.Select(leakRef => (PipeLeakTapePoint)leakRef).ToList();

        foreach (PipeLeakTapePoint leak in _leakSites)
        {
            leak.ChangePressureState(toLow);
        }
    }

    public void PressureChanged(bool toLow)
    
    {
        // Update leaks
        foreach (PipeLeakTapePoint leakPoint in _leakSites)
        {
            // Taped leaks destroy themselves, so entries can be null here.
            if (leakPoint != null) 
            {
                leakPoint.ChangePressureState(toLow);
            }
        }

        if (IsServer)
        {
            // Are we repaired from the leaks?
            if (!toLow && (!IsProblematic || !_leakSites.Any(leakSite => leakSite != null && !leakSite.HasBeenTaped)))
            {
                _pressureTask.CompleteTaskRPC();
                CompleteTaskRPC();
            }

            // Low pressure returns while any leak task needs it, without reactivating an already
            // active task.
            if (toLow && !_pressureTask.IsProblematic)
            { 
                _pressureTask.ActivateTaskRPC(); 
            }
        }
    }
}

/*
 * Holds the mech's repair tasks, starts a random idle task with a given identifier, and passes arm
 * and leg input through each active task's filter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

public class MechTasks : NetworkBehaviour
{
    // Private members

    [SerializeField] List<RepairTask>        _problems = new List<RepairTask>();



    // Public interface

    public void RegisterTask(string identify)
    {
        // Rejected candidates are removed from this copy, so the loop ends within one pass; if no
        // task is idle with a matching identifier, nothing starts.
        List<RepairTask> idleTasks = _problems.ToList();

        // Start a random task based on identity that is not already active
        while (idleTasks.Count > 0)
        {
            int taskId = Random.Range(0, idleTasks.Count);

            if (!idleTasks[taskId].IsProblematic && idleTasks[taskId].Identifier == identify)
            {
                idleTasks[taskId].ActivateTaskRPC();
                break;
            }

            idleTasks.RemoveAt(taskId);
        }
    }

    public IList<RepairTask> Problems { get { return _problems.AsReadOnly(); } }

    public Vector2 FilterArm(Vector2 axis, bool left)
    {
        // Filters chain in list order, with each active task receiving the previous task's output.
        foreach (RepairTask problem in _problems)
        {
            if (problem.IsProblematic)
            {
                axis = problem.ApplyArmFiltering(axis, left);
            }
        }
        return axis;
    }

    public float FilterLeg(float angle, bool left)
    {
        foreach (RepairTask problem in _problems)
        {
            if (problem.IsProblematic)
            {
                angle = problem.ApplyLegFiltering(angle, left);
            }
        }
        return angle;
    }
}

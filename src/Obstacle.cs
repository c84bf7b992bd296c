using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// The base class for an obstacle that a mech can walk into, which may break.
/// </summary>
public abstract class Obstacle : NetworkBehaviour
{
    [field: SerializeField] protected GameObject DestroyedPrefab { get; private set; }

    public bool TaskAvoided { get; private set; }
    /// <summary>
    /// Set by Break, so a breaker that touches it again before the deferred destroy leaves it.
    /// </summary>
    public bool IsBroken { get; private set; }
    public System.Action<bool> OnBroken { get; set; }

    /// <summary>
    /// Runs on every peer through the breaker's RPC. Destroy is deferred to the end of the frame,
    /// so the rest of this method still runs.
    /// </summary>
    public void Break(ObstacleBreaker brokenBy)
    {
        IsBroken = true;
        if (DestroyedPrefab != null)
        {
            Instantiate(DestroyedPrefab, transform.position, DestroyedPrefab.transform.rotation);
        }
        Destroy(gameObject);

        // GetOption is random on each peer, but only the server's pick is registered.
        string breakageTask = HandleBreaking(brokenBy.IsFist, brokenBy.IsBreaking);
        // Only null counts as avoided; an empty string yields false yet registers nothing.
        TaskAvoided = breakageTask == null;

        // Server only, so the task is added once even though Break runs everywhere. The breaker
        // needs a MechTasks above it.
        if (!string.IsNullOrEmpty(breakageTask) && IsServer)
        {
            brokenBy.GetComponentInParent<MechTasks>().RegisterTask(breakageTask);
        }

        OnBroken?.Invoke(TaskAvoided);
    }

    /// <summary>
    /// Return null when breaking adds no task.
    /// </summary>
    protected abstract System.String HandleBreaking(bool byFist, bool intended);

    [System.Serializable]
    protected class WeightedProblemSet
    {
        [System.Serializable]
        private class WeightedProblem
        {
            [field: SerializeField] public string TaskIdentifier { get; private set; }
            [field: SerializeField] public float Weight { get; private set; }
        }

        /// <summary>
        /// A list of the possible problems given the situation
        /// </summary>
        [SerializeField] private List<WeightedProblem> _options = new List<WeightedProblem>();

        public string GetOption()
        {
            // Random.Range includes both ends. An empty list throws below; all-zero weights return
            // the first option.
            float chosenWeight = UnityEngine.Random.Range(0f, _options.Sum(option => option.Weight));

            //Sort through all of our pain causing options
            foreach (WeightedProblem problemWeight in _options)
            {
                //Reduce the chosen weight by this options weight
                if (chosenWeight > problemWeight.Weight)
                {
                    // A roll equal to a weight picks that option, e.g. weights 1 and 3 with a roll
                    // of 2.5 skip the first (1.5 left) and pick the second.
                    chosenWeight -= problemWeight.Weight;
                    continue;
                }
                else
                {
                    //Success! This is our problem
                    return problemWeight.TaskIdentifier;
                }
            }

            //This should never happen
            throw new System.IndexOutOfRangeException("Somehow the chosen problem weight was outside of the max ranges");
        }
    }
}

using UnityEngine;

/// <summary>
/// An obstacle that breaks, and may trip you up
/// </summary>
public class RockObstacle : Obstacle
{
    [SerializeField] private WeightedProblemSet _possibleProblems = new WeightedProblemSet();

    protected override string HandleBreaking(bool byFist, bool intended)
    {
        // Any accidental contact, fist or leg, rolls a problem.
        if (!intended)
        {
            return _possibleProblems.GetOption();
        }

        return null;
    }
}

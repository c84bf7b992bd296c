using UnityEngine;

/// <summary>
/// An obstacle that breaks, but may add serious complications depending on how its broken
/// </summary>
public class TreeObstacle : Obstacle
{
    [SerializeField] private WeightedProblemSet _possibleLegProblems = new WeightedProblemSet();
    [SerializeField] private WeightedProblemSet _possibleArmProblems = new WeightedProblemSet();

    protected override string HandleBreaking(bool byFist, bool intended)
    {
        //They tripped into a tree
        if (!byFist)
        {
            return _possibleLegProblems.GetOption();
        }
        else
        {
            //They punched at a tree, and missed
            if (!intended)
            {
                return _possibleArmProblems.GetOption();
            }
            //They punched at a tree, and hit it properly
            else
            {
                return null;
            }
        }
    }
}

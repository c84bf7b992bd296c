/*
 * Weakens the mech while pressure is low. Each leg's movement per call is shortened by a fixed
 * step toward its last output, and a negative arm y is pulled toward zero.
 */
using UnityEngine;

public class LowPressureTask : RepairTask
{
    // Private members

    [SerializeField] float          _speedReduction;
    [SerializeField] float          _chargeReduction;

    // Per leg dependent
    float                           _previousAngleLeft;
    float                           _previousAngleRight;



    // Hooks

    public override float ApplyLegFiltering(float angle, bool left)
    {
        // Underpressurize the legs from turning backwards
        float previousAngle = left ? _previousAngleLeft : _previousAngleRight;

        // Example: a fixedDeltaTime of 0.02 and a _speedReduction of 50 give a step of 1. From a
        // previous value of 10, an input of 13 gives 12 and an input of 8 gives 9, while 10.5
        // would overshoot past 10, so 10 is returned.
        float negator = Time.fixedDeltaTime * _speedReduction * (angle > previousAngle ? 1 : -1);

        // Clip to previous angle
        if ((angle - previousAngle > 0f) != (angle - previousAngle - negator > 0f))
        {
            return previousAngle;
        }

        if (left)
        { 
            _previousAngleLeft = angle - negator; 
        } 
        else 
        { 
            _previousAngleRight = angle - negator; 
        }

        return angle - negator;
    }

    public override Vector2 ApplyArmFiltering(Vector2 axis, bool left)
    {
        // Cannot close up past the point of injection
        if (axis.y < 0f)
        {
            // Example: with a step of 0.2, a y of −0.5 becomes −0.3 and a y of −0.1 clamps to 0.
            float closedAmt = axis.y + Time.fixedDeltaTime * _chargeReduction;
            if (closedAmt > 0f)
            {
                return new Vector2(axis.x, 0f);
            }
            else
            {
                return new Vector2(axis.x, closedAmt);
            }
        }

        return axis;
    }
}

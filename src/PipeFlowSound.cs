using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps this object at the "Flowing"-tagged transform nearest the main camera, spreading the
/// search over several frames.
/// </summary>
public class PipeFlowSound : MonoBehaviour
{
    // Private members

    Transform[]                 _flowing;
    int                         _currentProcessing;

    [SerializeField] int        _processPerFrame;



    // Monobehaviour

    void Start()
    {
        // Retrieve all things that are flowing in the world
        _flowing = (from flowingObject in GameObject.FindGameObjectsWithTag("Flowing") select flowingObject.transform).ToArray();
    }

    void Update()
    {
        // Find the closest audio source to the user
        Vector3 bestSource = transform.position;
        // Starting from our own position means the object only moves when a candidate is closer.
        float closestSqrDistance = (Camera.main.transform.position - transform.position).sqrMagnitude;

        // Only _processPerFrame candidates are checked each frame. With 10 flowing objects and 2
        // per frame, a full sweep takes 5 frames.
        for (int i = 0; i < _processPerFrame; i++)
        {
            // Move through every object to find the best one
            _currentProcessing++;

            // Wraps the cursor so the next frame continues where this one stopped.
            if (_currentProcessing >= _flowing.Length)
            {
                _currentProcessing = 0;
            }

            float sqrDistance = (Camera.main.transform.position - _flowing[_currentProcessing].position).sqrMagnitude;

            if (sqrDistance < closestSqrDistance) 
            {
                closestSqrDistance = sqrDistance;
                bestSource = _flowing[_currentProcessing].position;
            }
        }

        // Make this script's object match the best object
        transform.position = bestSource;
    }
}

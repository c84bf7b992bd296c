/*
 * Counts time from the first frame it updates. Once _timeTillTangible is reached, it turns on the
 * MeshRenderer and Collider, and it repeats that on every later frame.
 */
using UnityEngine;

public class IntangiblePeriod : MonoBehaviour
{
    [SerializeField]
    private float _timeTillTangible;

    private float _intangibleTime;

    private void Update()
    {
        _intangibleTime += Time.deltaTime;
        if (_intangibleTime >= _timeTillTangible)
        {
            GetComponent<MeshRenderer>().enabled = true;
            GetComponent<Collider>().enabled = true;
        }
    }
}

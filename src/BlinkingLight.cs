/*
 * Switches the attached Light and a renderer's material between a blink and an unblink pair,
 * flipping each time the accumulated time passes _timeBetweenBlinks. Disabling the component
 * restores the unblink pair, so the light never stays stuck in its blinked state.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class BlinkingLight : MonoBehaviour
{
    private Light _toBlink;
    [SerializeField]
    private MeshRenderer _blinkEmissive;

    [SerializeField]
    [Space(6)]
    private Color _unblinkColor;
    [SerializeField]
    private Material _unblinkMaterial;

    [SerializeField]
    private Color _blinkColor;
    [SerializeField]
    private Material _blinkMaterial;

    [Space(6)]
    [SerializeField]
    private float _timeBetweenBlinks;

    private float _blinkTime;

    private bool _isBlinked;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        _toBlink = GetComponent<Light>();
    }

    // Update is called once per frame
    void Update()
    {
        _blinkTime += Time.deltaTime;
        if (_blinkTime > _timeBetweenBlinks)
        {
            // Subtracting keeps the overshoot: with interval 0.5 and 0.52 accumulated, 0.02
            // carries into the next period, so the rhythm does not drift with frame length. At
            // most one toggle happens per frame.
            _blinkTime -= _timeBetweenBlinks;
            _isBlinked = !_isBlinked;
            if (_isBlinked)
            {
                _toBlink.color = _blinkColor;
                // Assigning sharedMaterial swaps the asset itself and does not create a
                // per-renderer material copy.
                _blinkEmissive.sharedMaterial = _blinkMaterial;
            }
            else
            {
                _toBlink.color = _unblinkColor;
                _blinkEmissive.sharedMaterial = _unblinkMaterial;
            }
        }
    }
    // When bethod is disabled, unblink
    private void OnDisable()
    {
        _toBlink.color = _unblinkColor;
        _blinkEmissive.sharedMaterial = _unblinkMaterial;
    }
}

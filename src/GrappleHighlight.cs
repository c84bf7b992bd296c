/*
 * Animates the grapple reticle every fixed step. The icon spins at _rotationSpeed degrees per
 * second; it grows toward full size while the local player is swinging and shrinks toward zero
 * otherwise. While swinging, a ray and then a sphere cast decide whether something is in reach. A
 * hit tints both icons and moves the parent crosshair onto the hit point; a miss centres the
 * crosshair in the no-target colour.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class GrappleHighlight : MonoBehaviour
{
    Image _grappleIcon;
    Image _crosshairIcon;
    [SerializeField] float _rotationSpeed;
    [SerializeField] float _shrinkSpeed;
    [SerializeField] Color _targetColor;
    [SerializeField] Color _noTargetColor;
    RectTransform _screenRect;

    [SerializeField] float _grappleDistance;
    [SerializeField] float _grappleRadius;

    [SerializeField] float _resolutionMultiplier;

    void Start()
    {
        _grappleIcon = GetComponent<Image>();
        // The crosshair is the Image on the parent object.
        _crosshairIcon = transform.parent.GetComponent<Image>();
        _screenRect = _grappleIcon.canvas.GetComponent<RectTransform>();
    }

    void FixedUpdate()
    {
        // This is the fraction of the remaining gap closed per fixed step, so the speed doesn't
        // depend on the step rate. With _shrinkSpeed 10 and a 0.02 s step, rate ≈ 0.045, and 10% of
        // the gap remains after one second.
        float rate = 1 - Mathf.Pow(1 / _shrinkSpeed, Time.fixedDeltaTime);
        transform.Rotate(0, 0, _rotationSpeed * Time.fixedDeltaTime);
        if (Camera.main != null && PlayerComponents.LocalComponents.Movement.IsSwinging)
        {
            _grappleIcon.rectTransform.localScale = Vector3.one * Mathf.Lerp(_grappleIcon.rectTransform.localScale.x, 1, rate);

            // The thin ray is tried first, so precise aim gives the exact point; the wider sphere
            // cast runs only if the ray misses.
            if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out RaycastHit hit, _grappleDistance, ~LayerMask.GetMask("Player"))
                || Physics.SphereCast(Camera.main.transform.position, _grappleRadius, Camera.main.transform.forward, out hit, _grappleDistance, ~LayerMask.GetMask("Player")))
            {
                _grappleIcon.color = _targetColor;
                _crosshairIcon.color = _targetColor;

                // The viewport point runs 0 to 1 across the screen, and scaling by the canvas size
                // turns it into canvas units. For example, (0.5,0.5) on a 1920×1080 canvas gives
                // (960,540), the same centre that sizeDelta / 2 gives below.
                _crosshairIcon.rectTransform.anchoredPosition = Vector2.Scale(Camera.main.WorldToViewportPoint(hit.point), _screenRect.sizeDelta);
            }
            else
            {
                _grappleIcon.color = _noTargetColor;
                _crosshairIcon.color = _noTargetColor;

                _crosshairIcon.rectTransform.anchoredPosition = _screenRect.sizeDelta / 2;
            }
        }
        else
        {
            // When not swinging, the icons stay in the target colour and the crosshair is centred.
            _grappleIcon.color = _targetColor;
            _crosshairIcon.color = _targetColor;

            _crosshairIcon.rectTransform.anchoredPosition = _screenRect.sizeDelta / 2;

            _grappleIcon.rectTransform.localScale = Vector3.one * Mathf.Lerp(_grappleIcon.rectTransform.localScale.x, 0, rate);
        }
    }
}

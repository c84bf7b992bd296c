/*
 * Places a UI marker over a world Transform inside its parent rect. When the target is off screen,
 * the marker is pinned to the rect's edge and rotated toward it. Each frame the target is
 * projected to viewport coordinates and clamped into the rect, inset by _margin. The marker is
 * then lifted by half its height or turned to point at the unclamped spot. With no target it is
 * hidden by scaling it to zero.
 */
using UnityEngine;

public class FocusIndicator : MonoBehaviour
{
    private RectTransform _encompassingRect;
    private RectTransform _thisRect;
    [SerializeField]
    private float _margin;
    public Transform ToFocus { get; set; }

    private void Start()
    {
        _encompassingRect = transform.parent.GetComponent<RectTransform>();
        _thisRect = GetComponent<RectTransform>();
    }

    private void Update()
    {
        if (ToFocus == null)
        {
            _thisRect.localScale = Vector3.zero;
            return;
        }
        else
        {
            _thisRect.localScale = Vector3.one;
        }

        var posOnScreen = Camera.main.WorldToViewportPoint(ToFocus.position);
        // Negative z means the target is behind the camera, where the projection is mirrored. Yaw
        // relative to the camera picks the left edge (above 180°) or the right edge, and y is
        // flipped.
        if (posOnScreen.z < 0)
        {
            if
            (
                (Quaternion.Inverse(Camera.main.transform.rotation) *
                Quaternion.LookRotation(ToFocus.position - Camera.main.transform.position)).eulerAngles.y > 180
            )
            {
                posOnScreen.x = 0;
            }
            else
            {
                posOnScreen.x = 1;
            }
            posOnScreen.y = -posOnScreen.y;
        }

        // For example, width 1000, _margin 100 and x 1.3 clamp to 1 and give 1*900+50 = 950.
        _thisRect.anchoredPosition = new Vector2
        (
            Mathf.Clamp01(posOnScreen.x) * (_encompassingRect.rect.width - _margin) + _margin / 2,
            Mathf.Clamp01(posOnScreen.y) * (_encompassingRect.rect.height - _margin) + _margin / 2
        );

        if
        (
            posOnScreen.x <= 1 &&
            posOnScreen.x >= 0 &&
            posOnScreen.y <= 1 &&
            posOnScreen.y >= 0
        )
        {
            _thisRect.localRotation = Quaternion.identity;
            _thisRect.anchoredPosition += Vector2.up * _thisRect.sizeDelta.y / 2;
        }
        else
        {
            // Angle from the clamped marker position to the unclamped target in rect units, offset
            // by 90°.
            _thisRect.localRotation = Quaternion.Euler
            (
                0,
                0,
                (
                    Mathf.Atan2
                    (
                        posOnScreen.y * _encompassingRect.rect.height - _thisRect.anchoredPosition.y,
                        posOnScreen.x * _encompassingRect.rect.width - _thisRect.anchoredPosition.x
                    ) * Mathf.Rad2Deg
                ) + 90
            );
        }
    }
}

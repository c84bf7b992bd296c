using UnityEngine;

/// <summary>
/// Takes a camera render texture and resizes it based on a resolution up- and downscale. Also messes with the camera
/// aspect ratio to make pixels an exact rectangle.
/// </summary>
public class PixelResolution: MonoBehaviour {
    private RectTransform _screenRect;
    [SerializeField]
    private RenderTexture _pixelEffect;
    [SerializeField]
    private float _resolutionDivisor;

    private void Start() {
        _screenRect = GetComponent<RectTransform>();
    }

    private void Update() {
        if (Camera.main != null) {
            // Rounding up keeps at least one pixel for any non-zero size. For example, 1920x1080
            // with divisor 4 gives 480x270, and 1921 gives 481.
            int newWidth = Mathf.CeilToInt(_screenRect.sizeDelta.x / _resolutionDivisor);
            int newHeight = Mathf.CeilToInt(_screenRect.sizeDelta.y / _resolutionDivisor);
            // Runs only on a size change. The aspect follows the rect so texture pixels map to
            // exact screen rectangles. The texture is released before resizing because a created
            // RenderTexture cannot change size.
            if (_pixelEffect.width != newWidth || _pixelEffect.height != newHeight) {
                Camera.main.aspect = _screenRect.sizeDelta.x / _screenRect.sizeDelta.y;
                _pixelEffect.DiscardContents();
                _pixelEffect.Release();
                _pixelEffect.width = newWidth;
                _pixelEffect.height = newHeight;
            }
        }
    }

    /// <summary>
    /// Shrinks the shared texture asset to 1x1 so it does not keep the large size.
    /// </summary>
    private void OnDisable() {
        _pixelEffect.DiscardContents();
        _pixelEffect.Release();
        _pixelEffect.width = 1;
        _pixelEffect.height = 1;
    }
}

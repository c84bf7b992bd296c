/*
 * Gives each window its own camera view. At start it clones the material and render texture, so
 * each instance draws its own image. Each frame it matches the window camera to the main camera's
 * aspect, offset and rotation, then moves the window camera's near plane out to the window.
 */
using UnityEngine;

public class MechWindow : MonoBehaviour
{
    [SerializeField] private Material _windowMat;
    private Material _copiedWindowMat;
    [SerializeField] private RenderTexture _windowRenderTex;
    private RenderTexture _copiedRenderTex;
    [SerializeField] private Camera _windowCam;
    [Space(6)]
    [SerializeField] private Vector3 _windowNormal;
    [SerializeField] private float _windowRadius;

    void Start()
    {
        _copiedWindowMat = new(_windowMat);
        // Assigning the copy as the shared material leaves the original asset and other windows
        // untouched.
        GetComponent<MeshRenderer>().sharedMaterial = _copiedWindowMat;

        _copiedRenderTex = new(_windowRenderTex);
        _copiedWindowMat.mainTexture = _copiedRenderTex;

        _windowCam.targetTexture = _copiedRenderTex;
    }

    void OnDestroy()
    {
        // The copies belong to this window alone, so they go with it.
        Destroy(_copiedWindowMat);
        Destroy(_copiedRenderTex);
    }

    void Update()
    {
        if (Camera.main != null)
        {
            _windowCam.aspect = Camera.main.aspect;
            _windowCam.transform.SetLocalPositionAndRotation(Camera.main.transform.position - transform.position, Camera.main.transform.rotation);

            // This is 1 when the view runs along the window surface and 0 when it faces the window
            // head-on.
            float windowDotMain = 1 - Mathf.Abs(Vector3.Dot(Camera.main.transform.forward, _windowNormal));
            
            // The near plane sits at the window's view depth, minus that share of the radius,
            // scaled by the parent's x scale, with a floor of 0.01.
            _windowCam.nearClipPlane = Mathf.Max(0.01f, (Camera.main.WorldToViewportPoint(transform.position).z - (_windowRadius * windowDotMain)) * _windowCam.transform.parent.localScale.x);
        }
    }
}

/*
 * Whenever Camera.main changes, this turns off the UI object that was showing and turns on the UI
 * paired with the new camera. A camera with no pair gets _defaultUI instead.
 */
using UnityEngine;

public class CameraUIManager : MonoBehaviour
{
    [SerializeField] CameraCorrespondance[] _cameraUISets;
    [SerializeField] GameObject _defaultUI;

    Camera _currentMain;
    GameObject _currentUI;

    void Update()
    {
        // Comparing against the cached camera means the switch runs once for each change, not
        // every frame.
        if (_currentMain != Camera.main)
        {
            _currentMain = Camera.main;

            foreach (CameraCorrespondance set in _cameraUISets)
            {
                if (set.Cam == _currentMain)
                {
                    if (_currentUI != null)
                    {
                        _currentUI.SetActive(false);
                    }
                    _currentUI = set.UI;
                    _currentUI.SetActive(true);

                    // The return skips the default fallback below, and if a camera is listed
                    // twice, its first pair wins.
                    return;
                }
            }

            if (_currentUI != null)
            {
                _currentUI.SetActive(false);
            }
            _currentUI = _defaultUI;
            _currentUI.SetActive(true);
        }
    }

    [System.Serializable]
    struct CameraCorrespondance
    {
        [field: SerializeField] public Camera Cam { get; private set; }
        [field: SerializeField] public GameObject UI { get; private set; }
    }
}

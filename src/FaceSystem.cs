/*
 * Shows a face by instantiating a prefab under this object, and reverts to the default face once a
 * timed face runs out. The owning player's own copy is deactivated.
 */
using Unity.Netcode;
using UnityEngine;

public class FaceSystem : NetworkBehaviour
{
    private GameObject _currentFace;
    private float _duration;
    private GameObject _defaultFace;
    private bool _showingDefault;

    private void Start()
    {
        if (IsLocalPlayer)
            gameObject.SetActive(false);
    }

    private void Update()
    {
        // A face shown with a finite time counts down here. The reverting call sets an infinite
        // duration, so it fires only once per timed face.
        _duration -= Time.deltaTime;
        if (!_showingDefault && _duration <= 0)
        {
            ShowNewFace(_defaultFace, float.PositiveInfinity);
        }
    }

    public void ShowNewFace(GameObject newFace, float time = float.PositiveInfinity)
    {
        // The old instance is destroyed first, so only one face object exists at a time.
        Destroy(_currentFace);
        _currentFace = Instantiate(newFace, transform);
        _duration = time;
        _showingDefault = false;
    }

    public void ShowDefaultFace()
    {
        _showingDefault = true;
        ShowNewFace(_defaultFace, float.PositiveInfinity);
    }

    public void SetDefaultFace(GameObject newDefault)
    {
        _defaultFace = newDefault;
        ShowDefaultFace();
    }
}

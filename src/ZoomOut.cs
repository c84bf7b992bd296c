/*
 * Each time the object is enabled, eases it from _zoomFrom, facing away from its end position, to
 * its starting local pose over _zoomTime seconds.
 */
using UnityEngine;

public class ZoomOut : MonoBehaviour
{
    [SerializeField] private Vector3 _zoomFrom;
    private Vector3 _zoomTo;
    private Quaternion _zoomToRot;
    [SerializeField] private float _zoomTime;
    private float _zoomProgress;

    private void Start()
    {
        // The end pose is whatever local pose the object has at Start.
        _zoomTo = transform.localPosition;
        _zoomToRot = transform.localRotation;
    }

    private void OnEnable()
    {
        _zoomProgress = 0;
    }

    private void Update()
    {
        _zoomProgress += Time.deltaTime / _zoomTime;
        if (_zoomProgress > 1)
        {
            _zoomProgress = 1;
        }
        // Equals 3p² − 2p³, a smoothstep curve. It gives 0 at p=0, 0.5 at p=0.5 and 1 at p=1, so
        // motion eases in and out.
        var percentage = (1.5f - _zoomProgress) * _zoomProgress * _zoomProgress * 2;

        transform.localPosition = Vector3.Lerp(_zoomFrom, _zoomTo, percentage);
        transform.localRotation = Quaternion.Lerp(Quaternion.LookRotation(_zoomFrom - _zoomTo), _zoomToRot,
            percentage);
    }
}

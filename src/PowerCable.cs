using UnityEngine;

[RequireComponent(typeof(LineRenderer), typeof(SpringJoint))]
public class PowerCable : MonoBehaviour
{
    private LineRenderer _cableLine;

    [SerializeField] private Transform _connectedTo;
    [SerializeField] private Vector3 _connectedRelative;

    //How rigid the cable is. The larger this is, the sparser the cable appears line line distance inreases.
    [SerializeField] private float _rigidity;
    [SerializeField] private float _ropeLength;
    public bool HasDisconnected { get; private set; }

    [Space(6)]
    [SerializeField] private GameObject _disconnectionPrefab;
    [SerializeField] private float _disconnectForce;

    private void Start()
    {
        _cableLine = GetComponent<LineRenderer>();
    }

    private void Update()
    {
        //Move line ends
        Vector3 connectedAbsolute = _connectedTo.TransformPoint(_connectedRelative);
        // The ends follow this body and the connected point.
        _cableLine.SetPosition(0, transform.position);
        _cableLine.SetPosition(_cableLine.positionCount - 1, connectedAbsolute);

        // This distance drives both the sag and the snap.
        float bodyDistance = Vector3.Distance(transform.position, connectedAbsolute);

        //Update line positions to get the saggy
        for (int linePoint = 1; linePoint < _cableLine.positionCount - 1; linePoint++)
        {
            //Components of basic lerp
            float lerpPercent = (float)linePoint / (_cableLine.positionCount - 1);

            //FIRST: the basic lerp
            //SECOND: Add downwards sag
            _cableLine.SetPosition(linePoint, Vector3.Lerp(transform.position, connectedAbsolute, lerpPercent) - Vector3.down * SagAtProgress(lerpPercent, Mathf.Min(_ropeLength, bodyDistance)));
        }

        // Snaps once when stretched past its length; HasDisconnected stops repeats.
        if (!HasDisconnected && bodyDistance > _ropeLength)
        {
            DisconnectCable(connectedAbsolute);
        }
    }

    public void DisconnectCable()
    {
        DisconnectCable(_connectedTo.TransformPoint(_connectedRelative));
    }

    private void DisconnectCable(Vector3 fromPos)
    {
        GameObject disconnectObject = Instantiate(_disconnectionPrefab, fromPos, Quaternion.identity);
        Rigidbody disconnectRb = disconnectObject.GetComponent<Rigidbody>();

        // Launches the fragment back toward this body along the cable.
        disconnectRb.linearVelocity = (fromPos - transform.position).normalized * -_disconnectForce;
        // The spring and the line now follow the fragment instead of the old anchor.
        GetComponent<SpringJoint>().connectedBody = disconnectRb;

        _connectedTo = disconnectObject.transform;
        _connectedRelative = Vector3.zero;
        HasDisconnected = true;
    }

    /// <summary>
    /// Returns the sag offset when at the given progress (0=beginning, 1=end) and when subtended by the specified space
    /// </summary>
    private float SagAtProgress(float progressPercent, float space)
    {
        // The scale is 0 when taut and 1 when the ends meet. For example, L 4, space 2, rigidity 4
        // and progress 0.5 give 0.5 × (1 − 1.543 − 1) ≈ −0.77.
        return (_ropeLength - space) / _ropeLength * ((HyperbolicCosine(_ropeLength * (2 * progressPercent - 1) / _rigidity) - HyperbolicCosine(_ropeLength / _rigidity)) - 1);
    }

    private float HyperbolicCosine(float x)
    {
        return (Mathf.Exp(x) + Mathf.Exp(-x)) / 2;
    }
}

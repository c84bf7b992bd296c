/*
 * Poses a leg's thigh, calf and foot every frame from its LegPhysics state, then runs the sibling
 * LegOscillator once the pose is set.
 */
using UnityEngine;

[RequireComponent(typeof(LegPhysics))]
[RequireComponent(typeof(LegOscillator))]
public class LegDisplay : MonoBehaviour
{
    private MechLegs _legsRoot;

    private LegPhysics _physics;

    private LegOscillator _oscillator;

    [SerializeField] private Transform _thigh;
    [SerializeField] private Transform _calf;
    [SerializeField] private Transform _foot;
    
    [SerializeField] private float _thighLength;
    [SerializeField] private float _calfLength;

    [SerializeField, Range(0, 1)] private float _conformPercent;
    [SerializeField, Range(0, 1)] private float _bentConformPercent;

    void Start()
    {
        _legsRoot = GetComponentInParent<MechLegs>();
        _physics = GetComponent<LegPhysics>();
        _oscillator = GetComponent<LegOscillator>();
    }

    void Update()
    {
        // The thigh follows the physics angle directly; the calf and foot ease toward their
        // targets.
        _thigh.localRotation = Quaternion.Euler(_physics.Angle, 0, 0);
        
        Quaternion wantedCalfRotation;
        if(_physics.KneeBent)
        {
            wantedCalfRotation = Quaternion.Euler(120f, 0, 0);
        }
        else if(_physics.Angle > -_physics.UngroundThreshold || _physics.IsKicking)
        {
            wantedCalfRotation = Quaternion.identity;
        }
        else
        {
            // Once the leg swings back past the unground threshold, the calf cancels the thigh
            // angle, e.g. an angle of -40 gives a calf rotation of +40.
            wantedCalfRotation = Quaternion.Euler(-_physics.Angle, 0, 0);
        }
        
        // Using 1 - p^deltaTime keeps the easing independent of frame rate: p is the share of the
        // remaining gap left after one second, so 0 snaps and 1 never moves. For example, p of
        // 0.01 at 0.016 s gives about 0.07 per frame.
        _calf.localRotation = Quaternion.Lerp(_calf.localRotation, wantedCalfRotation, 1 - Mathf.Pow(_physics.KneeBent ? _bentConformPercent : _conformPercent, Time.deltaTime));

        if(!_physics.KneeBent)
        {
            // The target is the inverse of the combined calf and thigh rotation, so the foot
            // cancels the leg's tilt.
            _foot.localRotation = Quaternion.Lerp(_foot.localRotation, Quaternion.identity * Quaternion.Inverse(_calf.localRotation * _thigh.localRotation), 1 - Mathf.Pow(_conformPercent, Time.deltaTime));
        }
        else
        {
            _foot.localRotation = Quaternion.Lerp(_foot.localRotation, Quaternion.identity, 1 - Mathf.Pow(_bentConformPercent, Time.deltaTime));
        }
        
        // Called here rather than from its own Update, so it runs after the rotations above are
        // assigned.
        _oscillator.OrderedUpdate();
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// (Path) Sets the color of a graphic on enable, then moves on the its next path if it has one.
/// </summary>
[RequireComponent(typeof(Graphic))]
public class ChangeColor: BehaviourPath {
    [SerializeField]
    private Color _changeTo;

    /// <summary>
    /// Applies the colour and advances within the same enable, so this step takes no frames.
    /// </summary>
    private void OnEnable() {
        GetComponent<Graphic>().color = _changeTo;
        NextPath();
    }
}

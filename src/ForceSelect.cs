/*
 * On the first Update after each enable, this makes its own selectable the EventSystem's
 * selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Selectable))]
public class ForceSelect : MonoBehaviour
{
    bool _hasForced;

    void OnDisable()
    {
        _hasForced = false;
    }

    void Update()
    {
        if (!_hasForced)
        {
            if (EventSystem.current.currentSelectedGameObject == gameObject)
            {
                // Clearing first means the selection is set again even when this object already
                // has it.
                EventSystem.current.SetSelectedGameObject(null);
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
            _hasForced = true;
        }
    }
}

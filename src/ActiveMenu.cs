/*
 * A menu that is shown and hidden by an input action. Start subscribes to the action and hides the
 * menu, and each press flips whether it is active. The static _currentMenu lets opening this menu
 * close whichever other menu is open. Opening unbinds the current bind cluster and closing binds
 * it again.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ActiveMenu : MonoBehaviour
{
    [SerializeField] InputActionReference _toggleInput;

    protected static ActiveMenu _currentMenu;

    protected virtual void Start()
    {
        _toggleInput.action.Enable();
        _toggleInput.action.performed += OnToggleShown;

        // The subscription lasts while the object is inactive, so the action can still show the
        // menu again.
        gameObject.SetActive(false);
    }

    protected virtual void OnDestroy()
    {
        _toggleInput.action.Disable();
        _toggleInput.action.performed -= OnToggleShown;
    }

    void OnToggleShown(InputAction.CallbackContext _)
    {
        gameObject.SetActive(!gameObject.activeSelf);

        if (gameObject.activeSelf)
        {
            if (_currentMenu != null && _currentMenu != this && _currentMenu.gameObject.activeSelf)
            {
                _currentMenu.OnToggleShown(new InputAction.CallbackContext());
            }
            _currentMenu = this;
            // This runs after the previous menu closes, and that close calls BindAll, so the
            // bindings still end up unbound.
            IBindCluster.CurrentBound.UnbindAll();
        }
        else
        {
            IBindCluster.CurrentBound.BindAll();
        }
    }
}

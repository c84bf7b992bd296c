/*
 * On bind, deactivates the current main camera and activates this one; unbinding does nothing.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class MechCamera : MonoBehaviour
{
    public void Bind()
    {
        if (Camera.main != null)
        {
            Camera.main.gameObject.SetActive(false);
        }

        gameObject.SetActive(true);
    }

    public void Unbind()
    {

    }
}

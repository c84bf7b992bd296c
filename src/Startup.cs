/*
 * Loads the Title scene as soon as this startup scene begins.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Startup : MonoBehaviour
{
    private void Start()
    {
        SceneManager.LoadScene("Title");
    }
}

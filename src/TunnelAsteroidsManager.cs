/*
 * Keeps a static reference to the instance whose Awake ran last, and switches the Asteroids
 * object's active state on and off.
 */
using UnityEngine;

/// <summary>Shows or hides the tunnel's asteroids.</summary>
public class TunnelAsteroidsManager : MonoBehaviour
{
    public static TunnelAsteroidsManager instance;

    public GameObject Asteroids;

    private void Awake()
    {
        instance = this;
    }

    public void ToggleAsteroids()
    {
        // activeSelf reads the object's own flag and ignores its parents.
        Asteroids.SetActive(!Asteroids.activeSelf);
    }
}

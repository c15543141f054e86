using UnityEngine;

/// <summary>The menu scene's two tunnel objects.</summary>
public class UIManagerMenu : MonoBehaviour
{
    public static UIManagerMenu instance;

    public GameObject AdvancedTunnel, SimpleTunnel;

    private void Awake()
    {
        instance = this;
    }
}

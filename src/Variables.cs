using UnityEngine;

/// <summary>The tunnel's current settings: which flow shows, its speed and its rotation.</summary>
public class Variables : MonoBehaviour
{
    public static Variables instance;

    public bool AdvancedFlowIsEnabled = true;
    public float ScrollingSpeed = 1f;
    public float Rotation = 0f;

    private void Awake()
    {
        instance = this;
    }
}

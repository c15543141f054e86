/*
 * Swaps two lights each frame to follow Variables.AdvancedFlowIsEnabled. The activeSelf checks let
 * it act only while the other mode's light is still on.
 */
using UnityEngine;


public class LightManager : MonoBehaviour
{
    public GameObject AdvancedFlowLight, BasicFlowLight;

    void Update()
    {
        if (Variables.instance.AdvancedFlowIsEnabled && BasicFlowLight.activeSelf)
        {
            AdvancedFlowLight.SetActive(true);
            BasicFlowLight.SetActive(false);
        }

        else if (!Variables.instance.AdvancedFlowIsEnabled && AdvancedFlowLight.activeSelf)
        {
            AdvancedFlowLight.SetActive(false);
            BasicFlowLight.SetActive(true);
        }
    }
}

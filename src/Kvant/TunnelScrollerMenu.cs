/*
 * Animates the menu's background tunnel each frame from the shared Variables settings. With
 * advanced flow on, it lowers the Tunnel offset by ScrollingSpeed per second and sets the
 * ConstantMotion rotation velocity to minus Rotation. Otherwise it moves the simple tunnel along
 * -z by ScrollingSpeed per second and turns it about z by -Rotation degrees per second.
 */
using UnityEngine;

namespace Kvant
{
    public class TunnelScrollerMenu : MonoBehaviour
    {
        void Update()
        {
            if(Variables.instance.AdvancedFlowIsEnabled)
            {
                UIManagerMenu.instance.AdvancedTunnel.GetComponent<Tunnel>().offset -= Variables.instance.ScrollingSpeed*Time.deltaTime;
                UIManagerMenu.instance.AdvancedTunnel.GetComponent<Reaktion.ConstantMotion>().rotation.velocity = -Variables.instance.Rotation;
            }

            else
            {
                UIManagerMenu.instance.SimpleTunnel.transform.position = new Vector3(
                    UIManagerMenu.instance.SimpleTunnel.transform.position.x,
                    UIManagerMenu.instance.SimpleTunnel.transform.position.y,
                    UIManagerMenu.instance.SimpleTunnel.transform.position.z - Variables.instance.ScrollingSpeed*Time.deltaTime);
                UIManagerMenu.instance.SimpleTunnel.transform.eulerAngles -= Vector3.forward*Variables.instance.Rotation*Time.deltaTime;
            }
        }
    }
}

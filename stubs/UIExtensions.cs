// Stand-in for the Unity UI Extensions library's UILineRenderer and VRInputModule: plain, no rendering.
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    // A line through Points (in the graphic's rect); it only keeps them.
    public class UILineRenderer : MaskableGraphic
    {
        public Vector2[] Points { get; set; } = new Vector2[0];
    }

    // Raises pointer enter, exit and submit on the UI object the VR cursor touches.
    public class VRInputModule : UIBehaviour
    {
        public static Vector3 cursorPosition;

        public static void PointerEnter(GameObject target) => ExecuteEvents.Execute(target, new PointerEventData(), ExecuteEvents.pointerEnterHandler);
        public static void PointerExit(GameObject target) => ExecuteEvents.Execute(target, new PointerEventData(), ExecuteEvents.pointerExitHandler);
        public static void PointerSubmit(GameObject target) => ExecuteEvents.Execute(target, new PointerEventData(), ExecuteEvents.submitHandler);
    }
}

using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("UI/Extensions/VR Cursor")]
    public class VRCursor : MonoBehaviour
    {
        public float xSens; //the mouse sensivity for the x axis (left to right)
        public float ySens; //the mouse sensivity for the y axis (up and down)

        Collider currentCollider; //the current collider in contact with the cursor

        private void Update()
        {
            //mouse X axis movement
            Vector3 position = new Vector3();
            // Position is the mouse pixel position times the sensitivity, so xSens is world units
            // per pixel: x 400 with xSens 0.01 gives 4.
            position.x = Input.mousePosition.x * xSens;
            position.y = Input.mousePosition.y * ySens - 1f; //-1f is to convert ySens from screen space to world space
            // Keeping z keeps the cursor on its own depth plane.
            position.z = transform.position.z;
            transform.position = position;

            //update the static global pointer space for the VRInputModule so it can tell pointer events were they should go to
            VRInputModule.cursorPosition = transform.position;

            //if the user clicks while the cursor is in contact with an object
            if (Input.GetMouseButtonDown(0) && currentCollider)
            {
                // Fires only on the frame the button goes down, and only while a collider is
                // stored.
                VRInputModule.PointerSubmit(currentCollider.gameObject);
            }
        }

        //when the cursor touches a collider
        private void OnTriggerEnter(Collider other)
        {
            // Trigger callbacks need a Rigidbody on one of the two objects.
            VRInputModule.PointerEnter(other.gameObject);
            currentCollider = other;
        }

        //when the cursor ends contact with a collider
        private void OnTriggerExit(Collider other)
        {
            VRInputModule.PointerExit(other.gameObject);
            if (currentCollider == other)
                currentCollider = null;
        }
    }
}

/*
 * Keeps this RectTransform turned 90 degrees about Z. It is sized to its parent's rect with width
 * and height swapped, scaled by the canvas scale factor. References are found in Start and checked
 * again in every Update, which also runs in edit mode.
 */
using UnityEngine;

namespace LorreNix.MovingPanel
{
    [ExecuteInEditMode]
    public class MP_ButtonTextFitter : MonoBehaviour
    {
        Canvas parent_canvas;
        RectTransform parent_rectTransform;
        RectTransform rectTransform;
        
        /// <summary>
        /// Walks up recursively from the given transform, itself included, to the first Canvas;
        /// returns null past the root.
        /// </summary>
        private Canvas GetCanvasInParents(Transform parent)
        {
            if (parent == null)
                return null;

            Canvas canvas = parent.GetComponent<Canvas>();
            if (canvas != null)
                return canvas;

            return GetCanvasInParents(parent.parent);
        }

        void Start()
        {
            if (parent_rectTransform == null)
            {
                if (transform.parent != null)
                    parent_rectTransform = transform.parent.GetComponent<RectTransform>();
            }

            if (rectTransform == null)
                rectTransform = GetComponent<RectTransform>();

            if (parent_canvas == null)
                parent_canvas = GetCanvasInParents(transform);
        }

        private void Update()
        {
            // Comparing against transform.parent catches a reparented object and picks up the new
            // parent's RectTransform.
            if (parent_rectTransform == null || parent_rectTransform != transform.parent)
            {
                if (transform.parent != null)
                    parent_rectTransform = transform.parent.GetComponent<RectTransform>();
            }

            if (rectTransform == null)
                rectTransform = GetComponent<RectTransform>();

            if (parent_canvas == null)
                parent_canvas = GetCanvasInParents(transform);

            if (parent_canvas && parent_rectTransform && rectTransform)
            {
                rectTransform.localEulerAngles = Vector3.forward * 90;

                // Example: a parent rect of 200 by 50 with scale factor 1.5 gives a sizeDelta of
                // (75, 300).
                rectTransform.sizeDelta = new Vector2(parent_rectTransform.rect.height, parent_rectTransform.rect.width) * parent_canvas.scaleFactor;
            }
        }
    }
}

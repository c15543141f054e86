using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// An ojecte that will allow to use the size of children objects to resize its own size based on the vertical layout choice.
    /// This is build to allow grouping multiple children under a optimized script, not like for example a layout plus a content size fitter.
    /// </summary>
    public class OptimizedVerticalLayoutGroup : OptimizedLayoutGroup
    {
        #region MAIN_INTERNAL

        [Header("Vertical Layout Group")]
        /// <summary>
        /// The padding to add around the child layout groups.
        /// </summary>
        public RectOffset padding;
        /// <summary>
        /// The spacing to use between layout elements on vertical axis.
        /// </summary>
        public int spacing;
        /// <summary>
        /// How the elements should be aligned on the X axis.
        /// </summary>
        public TextAnchor childAlignment;
        /// <summary>
        /// Should the layout set the widths of the child elements to take up the maximum available within the padded area?
        /// </summary>
        public bool childControlWidth = true;
        /// <summary>
        /// Should the layout set the heights of the child elements to take up the maximum available within the padded area?
        /// </summary>
        public bool childControlHeight;
        /// <summary>
        /// If child width are independant.
        /// </summary>
        public bool childFroceExpandWidth = true;
        /// <summary>
        /// If child height are independant.
        /// </summary>
        public bool childFroceExpandHeight = true;

        /// <summary>
        /// Instance of the related vertical layout group.
        /// </summary>
        private VerticalLayoutGroup verticalLayoutGroup;

        #endregion

        /// <summary>
        /// Initialisation of variables when the ojetc is created.
        /// </summary>
        protected override void _Refresh_Instanciations()
        {
            // The base call adds the ContentSizeFitter, and the vertical layout is then created
            // alongside it.
            base._Refresh_Instanciations();
            // Removes a leftover layout before adding, since only one layout group may exist per
            // object.
            if (verticalLayoutGroup)
                DestroyImmediate(verticalLayoutGroup);

            // The layout is rebuilt from the inspector fields on every refresh.
            verticalLayoutGroup = gameObject.AddComponent<VerticalLayoutGroup>();

            verticalLayoutGroup.padding = padding;
            verticalLayoutGroup.spacing = spacing;
            verticalLayoutGroup.childAlignment = childAlignment;
            verticalLayoutGroup.childControlWidth = childControlWidth;
            verticalLayoutGroup.childControlHeight = childControlHeight;
            // The field names are misspelled but map directly onto the Unity force-expand
            // properties.
            verticalLayoutGroup.childForceExpandWidth = childFroceExpandWidth;
            verticalLayoutGroup.childForceExpandHeight = childFroceExpandHeight;
        }
        /// <summary>
        /// Destroy the component on Destruction.
        /// </summary>
        protected override void _Refresh_Destructions()
        {
            // The base fitter is removed first, then the vertical layout itself.
            base._Refresh_Destructions();
            // Falls back to GetComponent so a layout added in the editor or left over is also
            // cleared.
            if (!verticalLayoutGroup)
                verticalLayoutGroup = GetComponent<VerticalLayoutGroup>();

            if (verticalLayoutGroup)
                DestroyImmediate(verticalLayoutGroup);
        }
    }
}

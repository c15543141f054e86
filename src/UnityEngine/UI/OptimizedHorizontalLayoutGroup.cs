using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// An ojecte that will allow to use the size of children objects to resize its own size based on the horizontal layout choice.
    /// This is build to allow grouping multiple children under a optimized script, not like for example a layout plus a content size fitter.
    /// </summary>
    public class OptimizedHorizontalLayoutGroup : OptimizedLayoutGroup
    {
        #region MAIN_INTERNAL

        [Header("Horizontal Layout Group")]
        /// <summary>
        /// The padding to add around the child layout groups.
        /// </summary>
        public RectOffset padding;
        /// <summary>
        /// The spacing to use between layout elements on horizontal axis.
        /// </summary>
        public int spacing;
        /// <summary>
        /// How the elements should be aligned on the Y axis.
        /// </summary>
        public TextAnchor childAlignment;
        /// <summary>
        /// Should the layout set the heights of the child elements to take up the maximum available within the padded area?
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
        /// Instance of the related horizontal layout group.
        /// </summary>
        protected HorizontalLayoutGroup horizontalLayoutGroup;

        #endregion

        /// <summary>
        /// Initialisation of variables when the ojetc is created.
        /// </summary>
        protected override void _Refresh_Instanciations()
        {
            // The base call adds the ContentSizeFitter, and the horizontal layout is then created
            // alongside it.
            base._Refresh_Instanciations();
            // Removes a leftover layout before adding, since Unity allows only one layout group
            // per object.
            if (horizontalLayoutGroup)
                DestroyImmediate(horizontalLayoutGroup);

            // The layout is rebuilt from the inspector fields on every refresh.
            horizontalLayoutGroup = gameObject.AddComponent<HorizontalLayoutGroup>();

            horizontalLayoutGroup.padding = padding;
            horizontalLayoutGroup.spacing = spacing;
            horizontalLayoutGroup.childAlignment = childAlignment;
            horizontalLayoutGroup.childControlWidth = childControlWidth;
            horizontalLayoutGroup.childControlHeight = childControlHeight;
            // The field names are misspelled but map directly onto the Unity force-expand
            // properties.
            horizontalLayoutGroup.childForceExpandWidth = childFroceExpandWidth;
            horizontalLayoutGroup.childForceExpandHeight = childFroceExpandHeight;
        }
        /// <summary>
        /// Destroy the component on Destruction.
        /// </summary>
        protected override void _Refresh_Destructions()
        {
            // No GetComponent lookup is done here, so a HorizontalLayoutGroup added in the editor
            // is not found by this step.
            base._Refresh_Destructions();
            // DestroyImmediate is called even when the field is null.
            DestroyImmediate(horizontalLayoutGroup);
        }
    }
}

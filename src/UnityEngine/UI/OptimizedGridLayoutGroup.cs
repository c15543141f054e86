using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// An ojecte that will allow to use the size of children objects to resize its own size based on the Grid layout choice.
    /// This is build to allow grouping multiple children under a optimized script, not like for example a layout plus a content size fitter.
    /// </summary>
    public class OptimizedGridLayoutGroup : OptimizedLayoutGroup
    {
        [Header("Grid Layout Group")]
        /// <summary>
        /// The padding to add around the child layout groups.
        /// </summary>
        public RectOffset padding;
        /// <summary>
        /// The size to use for each cell in the grid.
        /// </summary>
        public Vector2 cellSize = new Vector2(100, 100);
        /// <summary>
        /// The spacing to use between layout elements in the grid on both axes.
        /// </summary>
        public Vector2 spacing = Vector2.zero;
        /// <summary>
        /// The corner where elements should be placed.
        /// </summary>
        public GridLayoutGroup.Corner startCorner = GridLayoutGroup.Corner.UpperLeft;
        /// <summary>
        /// Order of grid elements placed.
        /// </summary>
        public GridLayoutGroup.Axis startAxis = GridLayoutGroup.Axis.Horizontal;
        /// <summary>
        /// How elements will be aligned if they don't fill up a whole cell.
        /// </summary>
        public TextAnchor childAlignment = TextAnchor.UpperLeft;
        /// <summary>
        /// The constraint to apply to the number of cells on the grid.
        /// </summary>
        public GridLayoutGroup.Constraint constraint = GridLayoutGroup.Constraint.Flexible;
        /// <summary>
        /// Instance of the related grid layout group.
        /// </summary>
        private GridLayoutGroup gridLayoutGroup;

        /// <summary>
        /// Called between two frames for refresh properties.
        /// </summary>
        protected override void _Refresh_Instanciations()
        {
            // The base call adds the ContentSizeFitter first; the grid is then added beside it on
            // the same object.
            base._Refresh_Instanciations();

            // A new GridLayoutGroup is added on every refresh, because the previous one was
            // destroyed in the destruction step.
            gridLayoutGroup = gameObject.AddComponent<GridLayoutGroup>();

            // A null padding is passed through as is.
            gridLayoutGroup.padding = padding;
            gridLayoutGroup.cellSize = cellSize;
            gridLayoutGroup.spacing = spacing;
            gridLayoutGroup.startCorner = startCorner;
            gridLayoutGroup.startAxis = startAxis;
            gridLayoutGroup.childAlignment = childAlignment;
            gridLayoutGroup.constraint = constraint;
        }
        /// <summary>
        /// Called to destroy previous components.
        /// </summary>
        protected override void _Refresh_Destructions()
        {
            // Unlike the vertical variant, there is no GetComponent fallback here, so only the
            // grid tracked in the field gets removed.
            base._Refresh_Destructions();

            // The field check skips destroying when no grid was created or it was already
            // destroyed.
            if (gridLayoutGroup)
                DestroyImmediate(gridLayoutGroup);
        }
    }
}

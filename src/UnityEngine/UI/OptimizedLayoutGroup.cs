using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// An ojecte that will allow to use the size of children objects to resize its own size based on the layout choice (vertival, horizontal or grid).
    /// This is build to allow grouping multiple children under a optimized script, not like for example a layout plus a content size fitter.
    /// </summary>
    public abstract class OptimizedLayoutGroup : MonoBehaviour
    {
        #region UNITY_INTERNALS

        /// <summary>
        /// Initialize asynchronous call start an wait end of frame event.
        /// </summary>
        protected virtual void OnEnable()
        {
            // A coroutine is used because a Start returning IEnumerator is not rerun by Unity on
            // re-enable.
            StartCoroutine(Start());
        }
        /// <summary>
        /// Call initiation as Enumerator. Wait end of frame before calling new initiation.
        /// </summary>
        protected IEnumerator Start()
        {
            // The layout is refreshed immediately and again after the frame ends, so sizes that
            // settle during the first layout pass are picked up.
            Refresh();
            yield return new WaitForEndOfFrame();
            Refresh();
        }
        /// <summary>
        /// Function called when we need to check for new changes. Called every frame, but just once (at the last update frame).
        /// </summary>
        protected void LateUpdate()
        {
            // Polls every frame, but only compares child IDs and active flags; the components are
            // rebuilt only when a change is found.
            if (NeedARefresh())
                Refresh();
        }

        #endregion

        [Header("Content Size Fitter")]
        /// <summary>
        /// Horizontal fit mode for content size fitter form default size.
        /// </summary>
        public ContentSizeFitter.FitMode horizontalFit;
        /// <summary>
        /// Vertical fit mode for content size fitter form default size.
        /// </summary>
        public ContentSizeFitter.FitMode verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        /// <summary>
        /// Instance of the running refresh coroutine.
        /// </summary>
        protected Coroutine runningCoroutine;
        /// <summary>
        /// Instance of the related content size fitter.
        /// </summary>
        protected ContentSizeFitter contentSizeFitter;

        [Header("Modification Detection")]
        /// <summary>
        /// Boolean that allow optimized to call it's parents optimization's refresh when refreshing its value.
        /// </summary>
        public bool callParentsOnRefresh = true;
        /// <summary>
        /// Also use change detection on child count.
        /// </summary>
        public bool childCountChanged = true;
        /// <summary>
        /// Also use change detection on child ID list.
        /// </summary>
        public bool childIDChanged = true;
        /// <summary>
        /// Also use change detection on child activation states.
        /// </summary>
        public bool childActivationStateChanged = true;
        /// <summary>
        /// This list contain the ID of child and last activation state to detect change in hierarchy.
        /// </summary>
        protected List<KeyValuePair<int,bool>> childIDAndActivations = new List<KeyValuePair<int, bool>>();

        #region MAIN_INTERNAL

        /// <summary>
        /// Check for changes. Return true if a change is detected, that will lead to refresh child layout.
        /// </summary>
        protected virtual bool NeedARefresh()
        {
            // A count mismatch is checked first; with that check off, a child gone from the end
            // still counts as a change, so the loops below never index past transform.childCount.
            if(childCountChanged && childIDAndActivations.Count != transform.childCount)
                return true;
            if ((childIDChanged || childActivationStateChanged) && childIDAndActivations.Count > transform.childCount)
                return true;

            // With both checks enabled, one pass compares the ID and the active state per child.
            if (childIDChanged && childActivationStateChanged)
            {
                for (int iChild = 0; iChild < childIDAndActivations.Count; iChild++)
                {
                    if (childIDAndActivations[iChild].Key != transform.GetChild(iChild).gameObject.GetInstanceID())
                        return true;
                    else if (childIDAndActivations[iChild].Value != transform.GetChild(iChild).gameObject.activeSelf)
                        return true;
                }
            }
            else if (childIDChanged)
            {
                for (int iChild = 0; iChild < childIDAndActivations.Count; iChild++)
                {
                    if (childIDAndActivations[iChild].Key != transform.GetChild(iChild).gameObject.GetInstanceID())
                        return true;
                }
            }
            else if (childActivationStateChanged)
            {
                for (int iChild = 0; iChild < childIDAndActivations.Count; iChild++)
                {
                    if (childIDAndActivations[iChild].Value != transform.GetChild(iChild).gameObject.activeSelf)
                        return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Called to stop coroutine refreshing, detroy all dependancies anc clean data.
        /// </summary>
        protected void StopRefreshCoroutine()
        {
            // The coroutine is stopped before components are destroyed, so a half-finished refresh
            // cannot rebuild them afterwards.
            if (runningCoroutine != null)
                StopCoroutine(runningCoroutine);

            _Refresh_Destructions();
        }
        /// <summary>
        /// Launch running coroutine from the refresh call.
        /// </summary>
        public void Refresh()
        {
            // StartCoroutine throws on an inactive object, so inactive groups are skipped;
            // OnEnable refreshes them later.
            if (gameObject.activeInHierarchy)
            {
                if(runningCoroutine != null)
                    StopRefreshCoroutine();
                
                runningCoroutine = StartCoroutine(_Refresh());
            }
        }
        /// <summary>
        /// Call all environment refreshing to update optimized component properties.
        /// </summary>
        protected IEnumerator _Refresh()
        {
            // The snapshot is taken before the rebuild, so changes made during the refresh trigger
            // another one.
            childIDAndActivations.Clear();
            for (int iChild = 0; iChild < transform.childCount; iChild++)
                childIDAndActivations.Add(new KeyValuePair<int, bool>(transform.GetChild(iChild).gameObject.GetInstanceID(), transform.GetChild(iChild).gameObject.activeSelf));

            // Components are destroyed and re-added every time, so the layout and size-fitter
            // settings always match the current inspector fields.
            _Refresh_Destructions();
            _Refresh_Instanciations();
            // One frame lets the layout and fitter components size the rect; they are then removed
            // so they do not keep recalculating.
            yield return new WaitForEndOfFrame();
            _Refresh_Destructions();
            // Parents are refreshed only after this size is final, so they measure the new size.
            _RefreshParents();

            runningCoroutine = null;

            yield return null;
        }
        /// <summary>
        /// Optional override to call optimized in child hierarchy to update the content size fitter of parent file hierarchy.
        /// </summary>
        protected virtual void _RefreshParents()
        {
            if (callParentsOnRefresh && transform.parent != null)
            {
                // The search starts at the parent so this group does not find itself.
                OptimizedLayoutGroup parentLayoutGroup = transform.parent.GetComponentInParent<OptimizedLayoutGroup>();

                if (parentLayoutGroup)
                    parentLayoutGroup.Refresh();

            }
        }
        /// <summary>
        /// Called between two frames for refresh properties.
        /// </summary>
        protected virtual void _Refresh_Instanciations()
        {
            // The snapshot is repeated here because overrides may call this step on its own.
            childIDAndActivations.Clear();
            for (int iChild = 0; iChild < transform.childCount; iChild++)
                childIDAndActivations.Add(new KeyValuePair<int, bool>(transform.GetChild(iChild).gameObject.GetInstanceID(), transform.GetChild(iChild).gameObject.activeSelf));

            // Adds a fresh fitter. The prior destruction step keeps at most one on the object.
            contentSizeFitter = gameObject.AddComponent<ContentSizeFitter>();

            contentSizeFitter.horizontalFit = horizontalFit;
            contentSizeFitter.verticalFit = verticalFit;
        }
        /// <summary>
        /// Called to destroy previous components.
        /// </summary>
        protected virtual void _Refresh_Destructions()
        {
            // Also finds a fitter added in the editor or left from an interrupted refresh.
            if (!contentSizeFitter)
                contentSizeFitter = GetComponent<ContentSizeFitter>();

            if (contentSizeFitter)
                DestroyImmediate(contentSizeFitter);
        }

        #endregion
    }
}

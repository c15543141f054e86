/*
 * Shows the MotionVRPlus_Manager connection state by switching four indicator objects on or off
 * every frame. A retry button restarts the manager's search, and the button is visible only when
 * the manager's usage is Optionnal.
 */
using LorreNix;
using UnityEngine;
using UnityEngine.UI;

namespace Solvira.Device.Platform.Internal.UI
{
    /// <summary>
    /// State of Motion VR Plus. Init -> Searching -> Connected; ConnectionLost ; Disconnected.
    /// </summary>
    public class Atom_MotionVRPlusState : MonoBehaviour
    {
        public GameObject Connected;
        public GameObject Searching;
        public GameObject Disconnected;
        public GameObject Initialization;

        public Button RetryButton;

        private void Start()
        {
            // Assigning a new click event drops any listeners set in the Inspector, so the retry
            // action becomes the button's only handler.
            RetryButton.onClick = new Button.ButtonClickedEvent();
            RetryButton.onClick.AddListener(() =>
            {
                RestartResearch();
            });
            // Running Update once here sets the indicators before the first frame is drawn.
            Update();
        }
        private void Update()
        {
            Connected.SetActive(MotionVRPlus_Manager.GetState() == State.Running);
            // A lost connection is shown as searching, not as a separate indicator.
            Searching.SetActive(MotionVRPlus_Manager.GetState() == State.Searching || MotionVRPlus_Manager.GetState() == State.ConnectionLost);
            Initialization.SetActive(MotionVRPlus_Manager.GetState() == State.Initialization);
            // Disconnected is the fallback for any state that turned on none of the other three.
            // It reads their activeSelf values, so it must run after the three lines above.
            Disconnected.SetActive(!Connected.activeSelf && !Searching.activeSelf && !Initialization.activeSelf);


            RetryButton.gameObject.SetActive(MotionVRPlus_Manager.Instance.usage == Usage.Optionnal);
        }

        public void RestartResearch()
        {
            MotionVRPlus_Manager.RestartResearch();
        }
    }
}

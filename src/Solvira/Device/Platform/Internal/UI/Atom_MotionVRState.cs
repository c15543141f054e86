/*
 * Shows the MotionVR_Manager connection state by switching four indicator objects on or off every
 * frame. A retry button restarts the manager's search, and the button is visible only when the
 * manager's usage is Optionnal.
 */
using UnityEngine;
using UnityEngine.UI;
using LorreNix;

namespace Solvira.Device.Platform.Internal.UI
{
    /// <summary>
    /// State of Motion VR. Init -> Start -> Connected; ConnectionLost ; Disconnected. Displays the state.
    /// </summary>
    public class Atom_MotionVRState : MonoBehaviour
    {
        public GameObject Connected;
        public GameObject Searching;
        public GameObject Disconnected;
        public GameObject Initialization;

        public Button RetryButton;

        private void Start()
        {
            // Replacing the click event drops any listeners set in the Inspector, leaving the
            // retry action as the only handler.
            RetryButton.onClick = new Button.ButtonClickedEvent();
            RetryButton.onClick.AddListener(() =>
            {
                RestartResearch();
            });
            // Running Update once sets the indicators before the first frame.
            Update();
        }
        private void Update()
        {
            Connected.SetActive(MotionVR_Manager.GetState() == State.Running);
            // A lost connection is shown as searching.
            Searching.SetActive(MotionVR_Manager.GetState() == State.Searching || MotionVR_Manager.GetState() == State.ConnectionLost);
            Initialization.SetActive(MotionVR_Manager.GetState() == State.Initialization);
            // Disconnected covers every other state. It reads the three objects set above, so the
            // order of these lines matters.
            Disconnected.SetActive(!Connected.activeSelf && !Searching.activeSelf && !Initialization.activeSelf);


            RetryButton.gameObject.SetActive(MotionVR_Manager.Instance.usage == Usage.Optionnal);
        }

        public void RestartResearch()
        {
            MotionVR_Manager.RestartResearch();
        }
    }
}

/*
 * Shows the StaticVR_Manager connection state by switching four indicator objects on or off every
 * frame. A retry button restarts the manager's search, and the button is visible only when the
 * manager's usage is Optionnal.
 */
using UnityEngine;
using UnityEngine.UI;
using LorreNix;

namespace Solvira.Device.Platform.Internal.UI
{
    /// <summary>
    /// State of the StaticVR. Start -> Searching -> Connected; ConnectionLost ; Disconnected.
    /// </summary>
    public class Atom_StaticVRState : MonoBehaviour
    {
        public GameObject Connected;
        public GameObject Searching;
        public GameObject Disconnected;
        public GameObject Initialization;

        public Button RetryButton;

        private void Start()
        {
            // Replacing the click event drops any Inspector-set listeners, leaving the retry
            // action as the only handler.
            RetryButton.onClick = new Button.ButtonClickedEvent();
            RetryButton.onClick.AddListener(()=>
            {
                RestartResearch();
            });
            // Running Update once sets the indicators before the first frame.
            Update();
        }
        private void Update()
        {
            Connected.SetActive(StaticVR_Manager.GetState() == State.Running);
            // A lost connection is shown as searching.
            Searching.SetActive(StaticVR_Manager.GetState() == State.Searching || StaticVR_Manager.GetState() == State.ConnectionLost);
            Initialization.SetActive(StaticVR_Manager.GetState() == State.Initialization);
            // Disconnected covers every other state. It depends on the three objects set above, so
            // it must stay last.
            Disconnected.SetActive(!Connected.activeSelf && !Searching.activeSelf && !Initialization.activeSelf);


            RetryButton.gameObject.SetActive(StaticVR_Manager.Instance.usage == Usage.Optionnal);
        }

        public void RestartResearch()
        {
            StaticVR_Manager.RestartResearch();
        }
    }
}

/*
 * Two buttons start and stop analysis recording. Each frame only the button matching the recording
 * state is shown, with a blinking indicator while recording. Start replaces both click events,
 * dropping any listeners set in the inspector, and calls Update once so the first frame already
 * shows the right state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solvira.Device.Platform.Internal.UI
{
    public class Atom_Analysis : MonoBehaviour
    {
        public Button StartButton;
        public Button StopButton;

        public GameObject RecordingFeedback;

        private void Start()
        {
            StartButton.onClick = new Button.ButtonClickedEvent();
            StartButton.onClick.AddListener(() =>
            {
                StartRecording();
            });

            StopButton.onClick = new Button.ButtonClickedEvent();
            StopButton.onClick.AddListener(() =>
            {
                StopRecording();
            });

            Update();
        }

        private void Update()
        {
            StartButton.gameObject.SetActive(Analysis.Analysis_Manager.GetState() != Analysis.Analysis_Manager.State.Recording);
            StopButton.gameObject.SetActive(Analysis.Analysis_Manager.GetState() == Analysis.Analysis_Manager.State.Recording);

            // Time.time % 2 above 0.5 shows the indicator for 1.5 s of every 2 s. For example, it
            // is hidden at t = 0.3 and visible at t = 1.2.
            RecordingFeedback.SetActive(StopButton.gameObject.activeSelf && Time.time % 2f > 0.5f);
        }

        public void StartRecording() { Analysis.Analysis_Manager.StartRecording();                                                            }
        public void StopRecording() { Analysis.Analysis_Manager.StopRecording();                                                             }
    }
}

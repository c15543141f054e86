/*
 * Shows a frames-per-second readout whose child objects are toggled by a key; Update starts one
 * refresh coroutine, which every half real second writes the rounded rate into the text, colored
 * against a 90 target.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace LorreNix.FPSCounter
{

    public class FPSCounterPanel : MonoBehaviour
    {
        public KeyCode showHidePanel = KeyCode.F;
        public Text TextValue;
        private bool _currentState;
        private Coroutine C_UpdateValue;


        private void Start()
        {
            // _currentState starts false, so every child is hidden until the key is first pressed.
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(_currentState);
            }
        }

        void Update()
        {
            // The null check keeps a single refresh loop running.
            if (C_UpdateValue == null)
                C_UpdateValue = StartCoroutine(_UpdateValue());

            if (Input.GetKeyDown(showHidePanel))
            {
                _currentState = !_currentState;
                foreach (Transform child in transform)
                {
                    child.gameObject.SetActive(_currentState);
                }

            }
        }

        IEnumerator _UpdateValue()
        {
            float FPS = 0f;
            float TargetFPS = 90f;
            while (true)
            {

                FPS = 1.0f / Time.smoothDeltaTime;
                Color color;
                // Worked example: 45 FPS gives factor 0 (orange), 90 gives 1 (green); Color.Lerp
                // clamps, so above 90 stays green.
                if (FPS >= 0.5f * TargetFPS)
                    color = Color.Lerp(new Color(1f, 0.5f, 0f), Color.green, 2f * (FPS / TargetFPS - 0.5f));
                else
                    color = Color.Lerp(Color.red, new Color(1f, 0.5f, 0f), 2f * (FPS / TargetFPS));
                TextValue.text = "<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + FPS.ToString("F0") + "</color>";
                // Real-time waiting keeps refreshing even when Time.timeScale is zero.
                yield return new WaitForSecondsRealtime(.5f);
            }
        }
    }
}

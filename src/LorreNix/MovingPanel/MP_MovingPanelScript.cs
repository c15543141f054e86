/*
 * Slides Panel_main between anchoredPosition zero (open) and minus its sizeDelta (closed), and
 * shows the matching indicator object. ToggleOpening ignores calls while a slide runs. The opened
 * flag and images change only when the slide ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LorreNix.MovingPanel
{
    public class MP_MovingPanelScript : MonoBehaviour
    {
        public RectTransform Panel_main;
        public GameObject Image_opened;
        public GameObject Image_closed;

        public bool opened = true;
        Coroutine c_MovePanel;

        public void Start()
        {
            Image_opened.SetActive(opened);
            Image_closed.SetActive(!opened);

            Panel_main.anchoredPosition = opened ? Vector2.zero : -Panel_main.sizeDelta;
        }

        public void ToggleOpening()
        {
            if(c_MovePanel == null)
                c_MovePanel = StartCoroutine(_MovePanel(!opened));
        }

        IEnumerator _MovePanel(bool opening)
        {
            float time = 0;
            Vector2 from = !opening ? Vector2.zero : -Panel_main.sizeDelta;
            Vector2 to = !opening ? -Panel_main.sizeDelta : Vector2.zero;

            while(time < 1)
            {
                // Five units per second give a slide of about 0.2 s, roughly 12 frames at 60 fps.
                // Vector2.Lerp clamps t to 1, so the last step lands exactly on the target.
                time += Time.deltaTime * 5;
                Panel_main.anchoredPosition = Vector2.Lerp(from, to, time);
                yield return new WaitForEndOfFrame();
            }

            Image_opened.SetActive(opening);
            Image_closed.SetActive(!opening);
            opened = opening;

            // Clearing the handle lets ToggleOpening start the next slide.
            c_MovePanel = null;
        }
    }
}

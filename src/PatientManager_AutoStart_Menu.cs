/*
 * Auto-starts a menu when the process runs with "--gpv3" or the debug toggle is set, clicking the
 * configured start buttons itself after a few frames. Awake shows the attached Image and hooks
 * listeners that set _startTriggered; Start hides the Image again unless auto-start applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PatientManager_AutoStart_Menu : MonoBehaviour
{
    /// <summary>
    /// Static, so the flag is shared by every instance and kept across scene loads.
    /// </summary>
    private static bool arg_gpv3 = false;
    public bool SkipMenuEnabled = true;
    public int WaitFrameCount = 3;

    public bool debug_simulateGPv3Args;
    public List<Button> startButtonList = new List<Button>();
    public Button startButton;
    private Image _autoStartImage;

    private bool _startTriggered;
    private int _frameCount;

    private void Awake ()
    {
        _autoStartImage = GetComponent <Image> ();
        if (_autoStartImage != null)
        {
            _autoStartImage.enabled = true;
        }

        if (startButton)
        {
            startButton.onClick.AddListener (() =>
            {
                _startTriggered = true;
            });
        }

        foreach (var item in startButtonList)
        {
            if (item != null && item.gameObject.activeInHierarchy)
            {
                item.onClick.AddListener (() =>
                {
                    _startTriggered = true;
                });
            }
        }
    }
    private void Start()
    {
        arg_gpv3 = debug_simulateGPv3Args || Environment.GetCommandLineArgs().ToList().Contains("--gpv3");

        if (arg_gpv3 && SkipMenuEnabled)
        {

            Debug.Log("Skip menu required.");
        }
        else
        {
            if (_autoStartImage != null)
            {
                _autoStartImage.enabled = false;
            }
        }

    }

    private void Update()
    {
        // Repeats every frame until a listener hooked in Awake sets _startTriggered.
        if (!_startTriggered && arg_gpv3 && SkipMenuEnabled)
        {
            // With WaitFrameCount 3, the first three Updates only count and the fourth clicks.
            if (_frameCount >= WaitFrameCount)
            {
                Debug.Log("[GPV3] Menu : AutoStart triggered");

                if (startButton != null && startButton.gameObject.activeInHierarchy)
                {
                    startButton.onClick.Invoke();
                }

                foreach (var item in startButtonList)
                {
                    if (item != null && item.gameObject.activeInHierarchy)
                    {
                        item.onClick.Invoke();
                    }
                }
            }
            else
            {
                _frameCount++;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/** \brief Unblocking Input is a version of the "Input" class (http://docs.unity3d.com/ScriptReference/Input.html)
 * but if another input is being accessed, this input will not get blocked.
 * It's useful if you need to continue getting input when the UI is in use, but
 * also need to prevent inputs from being active in other parts of the game.
 * This is because UI input will block all other activity when "EventSystem.current.IsPointerOverGameObject"
 * Also has extra "Is..Pressed" methods (like "IsControlPressed()") that check if the control, shift, or alt key is being pushed.
 * A slight potential improvement to the class would be to optimise it for performance,
 * however the saving may be negligible since the class is only designed to sample a small number of keys per frame. */
namespace LorreNix
{
    public class UnblockingInput
    {
        /// <summary>
        /// Set by every constructor and shared by all instances.
        /// </summary>
        private static int s_keycodeCount = 0;
        private static readonly KeyCode[] s_keycodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));

        private long lastUpdateFrame = 0;
        private List<KeyCode> pressed = new List<KeyCode>();
        private List<KeyCode> pressedPrevious = new List<KeyCode>();
        
        public UnblockingInput()
        {
            // Update runs here so the first state is captured at construction. The first
            // GetKeyDown afterwards compares against that state.
            s_keycodeCount = Enum.GetValues(typeof(KeyCode)).Length;      
            Update();
        }

        private void Update()
        {
            // Cache the info so that it only has to be retrieved once per frame.
            if (lastUpdateFrame != Time.frameCount)
            {
                // A copy, not the same reference. If both fields pointed at one list, GetKeyDown
                // and GetKeyUp could never be true.
                pressedPrevious = new List<KeyCode>(pressed);

                for (int i = 0; i < s_keycodeCount; i++)
                {
                    KeyCode key = s_keycodes[i];

                    // Reads Input.GetKey directly, so the UI holding the pointer does not hide key
                    // state from this class.
                    if (Input.GetKey(key))
                    {
                        // The Contains checks keep each key at most once in the list.
                        if (!pressed.Contains(key))
                            pressed.Add(key);
                    }
                    else
                    {
                        if (pressed.Contains(key))
                            pressed.Remove(key);
                    }
                }
                lastUpdateFrame = Time.frameCount;
            }
        }

        public bool GetKeyDown(KeyCode keyCode)
        {
            Update();
            return (pressed.Contains(keyCode) && (!pressedPrevious.Contains(keyCode)));
        }

        public bool GetKey(KeyCode keyCode)
        {
            Update();
            return (pressed.Contains(keyCode));
        }

        public bool GetKeyUp(KeyCode keyCode)
        {
            Update();
            return ((!pressed.Contains(keyCode)) && (pressedPrevious.Contains(keyCode)));
        }

        public bool IsControlPressed()
        {
            Update();
            return (GetKey(KeyCode.LeftControl) || GetKey(KeyCode.RightControl));
        }

        public bool IsShiftPressed()
        {
            Update();
            return (GetKey(KeyCode.LeftShift) || GetKey(KeyCode.RightShift));
        }

        public bool IsAltPressed()
        {
            Update();
            return (GetKey(KeyCode.LeftAlt) || GetKey(KeyCode.RightAlt));
        }
    }
}

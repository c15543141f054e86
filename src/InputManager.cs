/*
 * Polls keyboard and gamepad every frame and turns each input into a call on another component.
 * Recentering goes to ResetViewScript. Speed and rotation reversal go to the TunnelManager
 * singleton and asteroids to the TunnelAsteroidsManager singleton. Play/pause, opacity, direction,
 * speed and rotation go to UIManagerTunnel. Press actions use GetKeyDown and fire once per press,
 * while held keys, triggers and stick axes act every frame they stay past a threshold, with slider
 * changes scaled by Time.deltaTime so their rates are per second.
 */
using UnityEngine;

public class InputManager : MonoBehaviour 
{
    public ResetView ResetViewScript;

    private Vector2 controllerLeftJoystick;
    private float controllerLeftJoystickAngle;

    private float controllerRightJoystickHorizontal;

    private void Update() 
    {
         //JOYSTICKS
        controllerLeftJoystick.x = Input.GetAxis("Horizontal");
        controllerLeftJoystick.y = Input.GetAxis("Vertical");
        // Atan2 takes x first, so the angle is measured clockwise from stick-up in degrees: up is
        // 0, right is atan2(1,0) = 90, left is -90 and down is 180. The direction checks below
        // rely on this -180 to 180 range.
        controllerLeftJoystickAngle = Mathf.Rad2Deg * Mathf.Atan2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")); 
        if (controllerLeftJoystick.magnitude > .8f)
            Debug.Log(controllerLeftJoystickAngle);

        controllerRightJoystickHorizontal = Input.GetAxis("RightHorizontal");

        //RESET RECENTER (c)
        if (Input.GetKeyDown(KeyCode.C) || Input.GetKeyDown(KeyCode.JoystickButton7)) 
        {
            // The coroutine is started on this component, so it runs under InputManager's lifetime
            // rather than ResetView's.
            StartCoroutine(ResetViewScript.CallRecenter());
        }
        
        //Reset Speed (r)
        if (Input.GetKeyDown(KeyCode.R) || Input.GetKeyDown(KeyCode.JoystickButton0)) 
        {
            StartCoroutine(TunnelManager.instance.ReverseSpeed());
        }

        //Reset Rotation (e)
        if (Input.GetKeyDown(KeyCode.E) || Input.GetKeyDown(KeyCode.JoystickButton2)) 
        {
            StartCoroutine(TunnelManager.instance.ReverseRotation());
        }

        //Asteroids (q)
        if (Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.JoystickButton1)) 
        {
            TunnelAsteroidsManager.instance.ToggleAsteroids();
        }

        //PLAY-PAUSE (Space)
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.JoystickButton6)) 
        {
            UIManagerTunnel.instance.SwitchPlayPause();
        }

        //OPACITY (Keypad + and -)
        if (Input.GetKey(KeyCode.KeypadPlus) || controllerRightJoystickHorizontal > .8f)
            UIManagerTunnel.instance.OpacitySlider.SetValue(Mathf.Clamp(UIManagerTunnel.instance.OpacitySlider.GetValue() + Time.deltaTime, UIManagerTunnel.instance.OpacitySlider.GetMinValue(), UIManagerTunnel.instance.OpacitySlider.GetMaxValue()));
        // Plus and minus change opacity by 1 per second while held, clamped to the slider's range,
        // so holding both cancels out.
        if (Input.GetKey(KeyCode.KeypadMinus) || controllerRightJoystickHorizontal < -.8f)
            UIManagerTunnel.instance.OpacitySlider.SetValue(Mathf.Clamp(UIManagerTunnel.instance.OpacitySlider.GetValue() - Time.deltaTime, UIManagerTunnel.instance.OpacitySlider.GetMinValue(), UIManagerTunnel.instance.OpacitySlider.GetMaxValue()));

        //DIRECTION (Keypad numbers)
        if (Input.GetKeyDown(KeyCode.Keypad1) || (controllerLeftJoystick.magnitude  > .8f && IsBetween(controllerLeftJoystickAngle, -90 , -180)))
            UIManagerTunnel.instance.OnDirectionButtonClick(UIManagerTunnel.instance.DirectionButtons[6]);
        // DirectionButtons follows the keypad layout row by row: keys 7-8-9 give 0-2, 4-5-6 give
        // 3-5 and 1-2-3 give 6-8. Stick diagonals use open ranges from IsBetween, so -135 falls in
        // (-180, -90) for index 6. Cardinals need the exact angle, which occurs only when the
        // other axis reads zero. Stick input and button 8 repeat every frame while held.
        if (Input.GetKeyDown(KeyCode.Keypad2) || (controllerLeftJoystick.magnitude > .8f && controllerLeftJoystickAngle == 180))
            UIManagerTunnel.instance.OnDirectionButtonClick(UIManagerTunnel.instance.DirectionButtons[7]);
        if (Input.GetKeyDown(KeyCode.Keypad3) || (controllerLeftJoystick.magnitude  > .8f && IsBetween(controllerLeftJoystickAngle, 90 , 180)))
            UIManagerTunnel.instance.OnDirectionButtonClick(UIManagerTunnel.instance.DirectionButtons[8]);
        if (Input.GetKeyDown(KeyCode.Keypad4) || (controllerLeftJoystick.magnitude > .8f && controllerLeftJoystickAngle == -90))
            UIManagerTunnel.instance.OnDirectionButtonClick(UIManagerTunnel.instance.DirectionButtons[3]);
        if (Input.GetKeyDown(KeyCode.Keypad5) || Input.GetKey(KeyCode.JoystickButton8))
            UIManagerTunnel.instance.OnDirectionButtonClick(UIManagerTunnel.instance.DirectionButtons[4]);
        if (Input.GetKeyDown(KeyCode.Keypad6) || (controllerLeftJoystick.magnitude > .8f && controllerLeftJoystickAngle == 90))
            UIManagerTunnel.instance.OnDirectionButtonClick(UIManagerTunnel.instance.DirectionButtons[5]);
        if (Input.GetKeyDown(KeyCode.Keypad7) || (controllerLeftJoystick.magnitude  > .8f && IsBetween(controllerLeftJoystickAngle, 0 , -90)))
            UIManagerTunnel.instance.OnDirectionButtonClick(UIManagerTunnel.instance.DirectionButtons[0]);
        if (Input.GetKeyDown(KeyCode.Keypad8) || (controllerLeftJoystick.magnitude > .8f && controllerLeftJoystickAngle == 0))
            UIManagerTunnel.instance.OnDirectionButtonClick(UIManagerTunnel.instance.DirectionButtons[1]);
        if (Input.GetKeyDown(KeyCode.Keypad9) || (controllerLeftJoystick.magnitude  > .8f && IsBetween(controllerLeftJoystickAngle, 0 , 90)))
            UIManagerTunnel.instance.OnDirectionButtonClick(UIManagerTunnel.instance.DirectionButtons[2]);
           

        //SPEED (Targets Arrows)
        if (Input.GetKey(KeyCode.UpArrow) || Input.GetAxis("DPAD_Vertical") > 0.5f)
            IncrementSlider(UIManagerTunnel.instance.SpeedSlider, 6);
        // Speed changes at 6 units per second for up/down and at 24 for left/right or the shoulder
        // buttons.
        if (Input.GetKey(KeyCode.DownArrow) || Input.GetAxis("DPAD_Vertical") < -0.5f)
            IncrementSlider(UIManagerTunnel.instance.SpeedSlider, -6);
        if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.JoystickButton4))
           IncrementSlider(UIManagerTunnel.instance.SpeedSlider, -24);
        if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.JoystickButton5))
            IncrementSlider(UIManagerTunnel.instance.SpeedSlider, 24);

        //ROTATION (jkui)
        if (Input.GetKey(KeyCode.J) || Input.GetAxis("DPAD_Horizontal") < -0.5f)
            IncrementSlider(UIManagerTunnel.instance.RotationSlider, -6);
        // Rotation uses the same 6 and 24 rates, with the triggers as the fast pair.
        if (Input.GetKey(KeyCode.K) || Input.GetAxis("DPAD_Horizontal") > 0.5f)
            IncrementSlider(UIManagerTunnel.instance.RotationSlider, 6);
        if (Input.GetKey(KeyCode.U) || Input.GetAxis("TriggerLeft") > .5f)
            IncrementSlider(UIManagerTunnel.instance.RotationSlider, -24);
        if (Input.GetKey(KeyCode.I) || Input.GetAxis("TriggerRight") > .5f)
            IncrementSlider(UIManagerTunnel.instance.RotationSlider, 24); 
    }

    /// <summary>
    /// The test excludes both ends and ignores bound order: IsBetween(-135, -90, -180) is true,
    /// while -90 itself is false.
    /// </summary>
    public bool IsBetween(float testValue, float bound1, float bound2)
    {
        return testValue > Mathf.Min(bound1, bound2) && testValue < Mathf.Max(bound1, bound2);
    }
    
    private void IncrementSlider(LorreNix.Parameters.SliderBlock sliderBlock, float speedModifier) 
    {
        // The step is speedModifier times frame time, so at 60 fps a modifier of 6 adds about 0.1
        // per frame. The clamp keeps the value inside the slider's current min and max.
        sliderBlock.SetValue(Mathf.Clamp(sliderBlock.GetValue() + speedModifier*Time.deltaTime, sliderBlock.GetMinValue(), sliderBlock.GetMaxValue()));
    }

}

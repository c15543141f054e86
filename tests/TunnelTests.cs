/*
 * Exercises the tunnel scene and its menu by building the scene anew for each test and advancing
 * the engine host one frame at a time with a fixed time step. Input is simulated by holding and
 * releasing keys or setting axes on the host. Results are read either from component state or from
 * the text dumps of Program.Show and Program.ShowTunnel, which Screens joins for substring checks.
 * Dispose resets the host and restores the 1920 by 1080 screen, because one test narrows it. Many
 * tests first press the start button and run one frame so the tunnel is running.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The tunnel scene and the menu as the example builds them, driven a frame at a time.
public class TunnelTests : IDisposable
{
    readonly Scene scene;

    public TunnelTests()
    {
        EngineHost.Reset();
        // The scene is also stored in Program.Scene, so the static helpers Show, ShowTunnel and
        // CursorContacts act on this test's scene; one frame then runs before any test body.
        scene = Program.Scene = Scene.Build(new string[0]);
        Frames(1);
    }
    public void Dispose() { EngineHost.Reset(); Screen.width = 1920; Screen.height = 1080; }

    /// <summary>
    /// The default step is 1/60 s, so 60 frames make one simulated second; the frame-rate test
    /// passes other steps.
    /// </summary>
    static void Frames(int n, float dt = 1 / 60f) { for (int i = 0; i < n; i++) EngineHost.Frame(dt); }
    void StartTunnel() { scene.startButton.Press(); Frames(1); }
    static string Screens() => Program.Show() + Program.ShowTunnel();

    [Theory]
    [InlineData("C", 0, 1, "head: position (0, 0, 0), yaw 0")]
    [InlineData("R", 0, 1, "speed -1,")]
    [InlineData("E", 0, 1, "rotation -10,")]
    [InlineData("Q", 0, 1, "asteroids off")]
    [InlineData("Space", 0, 1, "time scale 0")]
    [InlineData("KeypadMinus", 0, 30, "OpacitySlider = 0.5 ")]
    [InlineData("KeypadPlus", 0, 30, "OpacitySlider = 1 ")]
    [InlineData("Keypad1", 0, 1, "DownLeftButton [button, disabled]")]
    [InlineData("UpArrow", 0, 30, "speed 4,")]
    [InlineData("RightArrow", 0, 60, "speed 10,")]
    [InlineData("LeftArrow", 0, 60, "speed -10,")]
    [InlineData("J", 0, 30, "rotation 7,")]
    [InlineData("Horizontal", -1, 1, "LeftButton [button, disabled]")]
    [InlineData("TriggerRight", 1, 30, "rotation 22,")]
    public void EachInputDoesItsJobOnTheTunnel(string input, float axis, int frames, string expected)
    {
        StartTunnel();
        // Seventy frames run after start before any input is applied; the camera is then moved and
        // turned away from the origin, so the C row can check that it is recentred.
        Frames(70);
        scene.mainCamera.transform.localPosition = new Vector3(0.3f, 1.5f, 0.2f);
        scene.mainCamera.transform.localEulerAngles = new Vector3(0, 45, 0);
        // Inputs that parse as a KeyCode are held as keys; the others, Horizontal and
        // TriggerRight, are set as axes to the given value and reset to 0 afterwards. For example,
        // holding UpArrow for 30 frames must show speed 4 after 61 more frames.
        bool key = Enum.TryParse(input, out KeyCode k);
        if (key) EngineHost.HoldKey(k); else EngineHost.SetAxis(input, axis);
        Frames(frames);
        if (key) EngineHost.ReleaseKey(k); else EngineHost.SetAxis(input, 0);
        Frames(61);
        Assert.Contains(expected, Screens());
    }

    [Fact]
    public void ASecondReversalDuringTheFirstTurnsItBack()
    {
        StartTunnel();
        Frames(70);
        // Two presses of R, 30 frames apart, put the second reversal inside the first; 40 frames
        // later the speed must read 1 rather than the -1 that a single R gives.
        for (int i = 0; i < 2; i++) { EngineHost.PressKey(KeyCode.R); Frames(30); }
        Frames(40);
        Assert.Contains("speed 1,", Screens());
    }

    [Theory]
    [InlineData(-135, -90, -180, true)]
    [InlineData(-90, -90, -180, false)]
    [InlineData(100, 0, 90, false)]
    public void IsBetweenIsOpenInEitherBoundOrder(float value, float bound1, float bound2, bool expected)
    {
        // The rows check that the bounds work in either order and that the endpoints are excluded:
        // -135 lies between -90 and -180, -90 itself does not, and 100 lies outside 0..90.
        Assert.Equal(expected, scene.inputManager.IsBetween(value, bound1, bound2));
    }

    [Fact]
    public void MenuLightsAndTunnelsFollowTheFlowAndTheViewIsRecentredAtStart()
    {
        Frames(60);
        // Before any toggle, the advanced tunnel has offset -1 and z rotation 350, and the
        // basic-flow light is off.
        Assert.Equal(-1f, scene.uiMenu.AdvancedTunnel.GetComponent<Kvant.Tunnel>().offset, 1);
        Assert.Equal(350f, scene.uiMenu.AdvancedTunnel.transform.eulerAngles.z, 0);
        Assert.False(scene.lightManager.BasicFlowLight.activeSelf);

        // Pressing the advanced-flow toggle must turn the basic light on and the advanced light
        // off, and place the simple tunnel at z -1 with the same 350 rotation.
        scene.menu.transform.Find("MenuCanvas/AdvancedFlowToggle").GetComponent<Toggle>().Press();
        Frames(60);
        Assert.True(scene.lightManager.BasicFlowLight.activeSelf);
        Assert.False(scene.lightManager.AdvancedFlowLight.activeSelf);
        Assert.Equal(-1f, scene.uiMenu.SimpleTunnel.transform.position.z, 1);
        Assert.Equal(350f, scene.uiMenu.SimpleTunnel.transform.eulerAngles.z, 0);

        StartTunnel();
        // Starting the tunnel must reset the head pose to the origin with yaw 0.
        Assert.Contains("head: position (0, 0, 0), yaw 0", Program.ShowTunnel());
    }

    [Theory]
    [InlineData(0, -5, "0.25..0.5", null)]
    [InlineData(0, 5, null, "0.5..0.75")]
    [InlineData(0, 0, null, null)]
    [InlineData(20, 5, "0.75..1", null)]
    public void OffsetSliderDrawsItsFillFromTheOffsetToTheValue(float offset, float value, string left, string right)
    {
        StartTunnel();
        var block = (OffsetSliderBlock)scene.uiTunnel.SpeedSlider;
        block.offsetValue = offset;
        // The fill runs from the offset to the value. With offset 0, value -5 shows the left fill
        // over 0.25..0.5, value 5 shows the right fill over 0.5..0.75, and value 0 shows neither.
        // With offset 20, value 5 puts the left fill at 0.75..1.
        block.slider.value = value;
        // An inactive fill counts as null, so the tuple also checks which side is hidden.
        string Span(RectTransform fill) => fill.gameObject.activeSelf ? $"{fill.anchorMin.x}..{fill.anchorMax.x}" : null;
        Assert.Equal((left, right), (Span(block.leftFill), Span(block.rightFill)));
    }

    [Theory]
    [InlineData(1 / 90f, "<color=#00FF00>90</color>")]
    [InlineData(1 / 60f, "<color=#AAAA00>60</color>")]
    [InlineData(1 / 30f, "<color=#FF5500>30</color>")]
    public void FKeyShowsTheFrameRateInItsColour(float dt, string expected)
    {
        StartTunnel();
        Assert.False(scene.fpsCounter.TextValue.gameObject.activeSelf);
        EngineHost.PressKey(KeyCode.F);
        // 95 frames at a fixed step give a steady reading; the text must show 1/dt, wrapped in a
        // different colour tag for 90, 60 and 30.
        Frames(95, dt);
        Assert.True(scene.fpsCounter.TextValue.gameObject.activeSelf);
        Assert.Equal(expected, scene.fpsCounter.TextValue.text);
    }

    [Fact]
    public void LayoutAndTextHelpersDoTheirJobs()
    {
        var start = scene.startButton.transform.Find("Text");
        LocalizationManager.CurrentLanguage = "French";
        // The text is localized while French is current; switching back to English afterwards must
        // not change the text already set.
        start.GetComponent<LorreNix.LocalLocalizationManager.LocalLocalizationComponent>().Localize();
        LocalizationManager.CurrentLanguage = "English";
        Assert.Equal("Démarrer", start.GetComponent<Text>().text);

        // With the screen narrowed to 960 for one frame, the menu title's font must be limited to
        // 20; Dispose puts the width back.
        Screen.width = 960;
        Frames(1);
        Assert.Contains("Menu/MenuCanvas/Title: font up to 20 Normal", Program.ShowTunnel());
        StartTunnel();
        // Twenty frames after the open/close button is pressed, the panel must be closed at -400
        // and show only the closed image, with the button label turned 90 degrees.
        scene.movingPanel.transform.Find("OpenCloseButton").GetComponent<Button>().Press();
        Frames(20);
        var screen = Screens();
        Assert.Contains("MovingPanel/Image_closed", screen);
        Assert.DoesNotContain("MovingPanel/Image_opened", screen);
        Assert.Contains("moving panel at -400", screen);
        Assert.Contains("OpenCloseButton/Text: font up to 12 Bold, 200x40 turned 90", screen);
        Assert.Contains("SpeedSlider/Label: font up to 7 Normal", screen);
        // The frame-rate counter must be the last child of its parent.
        Assert.Equal(scene.fpsCounter.transform.parent.childCount - 1, scene.fpsCounter.transform.GetSiblingIndex());
    }

    /// <summary>
    /// Counts calls to _Refresh_Instanciations, so a test can tell whether a frame caused a
    /// refresh.
    /// </summary>
    class Group : OptimizedVerticalLayoutGroup
    {
        public int refreshes;
        protected override void _Refresh_Instanciations() { base._Refresh_Instanciations(); refreshes++; }
    }

    [Theory]
    [InlineData("none", true, true, false)]
    [InlineData("add", true, true, true)]
    [InlineData("reorder", true, true, true)]
    [InlineData("reorder", false, true, false)]
    [InlineData("deactivate", true, true, true)]
    [InlineData("deactivate", true, false, false)]
    [InlineData("remove", true, true, true)] // the count check switched off
    [InlineData("remove", true, false, true)]
    [InlineData("remove", false, true, true)]
    public void LayoutGroupRefreshesWhenItsChildrenChange(string change, bool ids, bool activations, bool expected)
    {
        var g = new GameObject("Group");
        var group = g.AddComponent<Group>();
        // These flags control which child changes trigger a refresh: with ids off a reorder causes
        // none, and with activations off deactivating a child causes none.
        group.childIDChanged = ids; group.childActivationStateChanged = activations;
        var a = new GameObject("A").transform; a.SetParent(g.transform);
        var b = new GameObject("B").transform; b.SetParent(g.transform);
        // Two frames run before the baseline count is taken, so only the change below can add to
        // it.
        Frames(2);
        int refreshes = group.refreshes;
        if (change == "add") new GameObject("C").transform.SetParent(g.transform);
        if (change == "reorder") a.SetAsLastSibling();
        if (change == "deactivate") a.gameObject.SetActive(false);
        // With childCountChanged off, removing a child still causes a refresh in every row, even
        // with ids or activations off.
        if (change == "remove") { group.childCountChanged = false; b.SetParent(null); }
        Frames(1);
        // A detected change must cause exactly one refresh and any other case none; the group must
        // also not have added a VerticalLayoutGroup or ContentSizeFitter to its object.
        Assert.Equal(expected ? refreshes + 1 : refreshes, group.refreshes);
        Assert.Null(g.GetComponent<VerticalLayoutGroup>());
        Assert.Null(g.GetComponent<ContentSizeFitter>());
    }

    [Fact]
    public void VRCursorFollowsTheMouseAndClicksTheButtonItTouches()
    {
        StartTunnel();
        var upLeft = scene.uiTunnel.DirectionButtons[0];
        // Mouse position (100, 300) must put the VR cursor at world (1, 2, 0) over the up-left
        // button; each pointer check follows a CursorContacts call made after the frame.
        EngineHost.SetMousePosition(new Vector3(100, 300, 0));
        Frames(1);
        Program.CursorContacts();
        Assert.Equal(new Vector3(1, 2, 0), scene.vrCursor.transform.position);
        Assert.True(upLeft.isPointerInside);
        EngineHost.PressKey(KeyCode.Mouse0);
        Frames(1);
        // A click on the touched button must leave it not interactable.
        Assert.False(upLeft.interactable);
        // Moving the mouse to (200, 200) must take the contact away from the up-left button and
        // onto DirectionButtons[4].
        EngineHost.SetMousePosition(new Vector3(200, 200, 0));
        Frames(1);
        Program.CursorContacts();
        Assert.False(upLeft.isPointerInside);
        Assert.True(scene.uiTunnel.DirectionButtons[4].isPointerInside);
    }
}

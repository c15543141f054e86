/*
 * Builds in code the device managers, the device canvas with its atoms and report, and the menu
 * and tunnel scenes, then hands the result to Program. Build runs its builders in a set order.
 * BuildReport needs the canvas from BuildCanvas, and BuildTunnel places the camera made by
 * BuildDevices. The start button's listener reads the tunnel field only when it is clicked, so the
 * menu can be built before the tunnel. Obj records every object in built, and that list later
 * drives activation; the public fields are what the commands and Show read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.EventSystems;
using Solvira.Device.Platform.Internal;
using Solvira.Device.Platform.Internal.StaticVR;
using Solvira.Device.Platform.Internal.MotionVR;
using Solvira.Device.Platform.Internal.MotionVRPlus;
using Solvira.Device.Platform.Internal.Analysis;
using Solvira.Device.Platform.Internal.UI;
using LorreNix.Parameters;
using LorreNix.FPSCounter;
using LorreNix.MovingPanel;
using LorreNix.Formatting;

/// <summary>
/// The objects the project's scenes hold, built in code as a scene loads them: each object is
/// created inactive, gets its components and their fields set as the inspector sets them, and is
/// activated afterwards, parents first. The menu is shown first; its start button "loads" the
/// tunnel (the menu goes inactive, the tunnel active). Managers, the device canvas and the main
/// camera stay for the whole run.
/// </summary>
public class Scene
{
    /// <summary>
    /// Device managers and drivers, set by BuildDevices. The three managers share one usage when
    /// --usage is given.
    /// </summary>
    public StaticVR_Manager staticVR;
    public MotionVR_Manager motionVR;
    public MotionVRPlus_Manager motionVRPlus;
    public ForcePlateDevice_KFORCEPlates plates;
    public DynamicPlatformDevice_MotionVR platform;
    public DynamicPlatformDevice_MotionSystem motionSystem;
    public DynamicSurgeDevice_MotionVRPlus surge;
    public DevicesActivation devicesActivation;
    public Analysis_Manager analysis;

    /// <summary>
    /// The device canvas and its atoms, filled by BuildCanvas and BuildReport.
    /// </summary>
    public GameObject canvas;
    public Atom_StaticVRState staticVRState;
    public Atom_StaticVRSettings staticVRSettings;
    public Atom_StaticVRFeedback staticVRFeedback;
    public Atom_MotionVRState motionVRState;
    public Atom_MotionVRSettings motionVRSettings;
    public Atom_MotionVRGlobalAmplitude motionVRGlobalAmplitude;
    public Atom_MotionVRPlusState motionVRPlusState;
    public Atom_Analysis analysisAtom;
    public Atom_PosturographicReport report;

    /// <summary>
    /// The menu scene's objects, filled by BuildMenu.
    /// </summary>
    public GameObject menu;
    public PatientManager_AutoStart_Menu autoStart;
    public Button startButton;
    public UIManagerMenu uiMenu;
    public Kvant.TunnelScrollerMenu tunnelScroller;
    public Variables variables;
    public LightManager lightManager;

    /// <summary>
    /// The tunnel scene's objects, filled by BuildTunnel. They stay inactive in the hierarchy until
    /// the start button activates the tunnel root.
    /// </summary>
    public GameObject tunnel;
    public UIManagerTunnel uiTunnel;
    public TunnelManager tunnelManager;
    public TunnelAsteroidsManager asteroids;
    public InputManager inputManager;
    public ResetView resetView;
    public FPSCounterPanel fpsCounter;
    public MP_MovingPanelScript movingPanel;
    public FormatManager formatManager;
    public VRCursor vrCursor;
    public EventSystem eventSystem;

    /// <summary>
    /// Made by BuildDevices under the camera rig and given its starting pose by BuildTunnel.
    /// </summary>
    public Camera mainCamera;

    /// <summary>
    /// Every object made through Obj, in creation order, so each parent comes before its children.
    /// </summary>
    readonly List<GameObject> built = new List<GameObject>();

    /// <summary>Builds the scene; "--usage Needed|Optionnal|Disabled|Simulator" sets the three managers' usage.</summary>
    public static Scene Build(string[] args)
    {
        var s = new Scene();
        // The tare file's fixed Windows path (DeviceSettings) is relative on this machine: its
        // folder is made in the working directory.
        System.IO.Directory.CreateDirectory("C:/Solvira/Settings");
        // --usage counts only when a value follows it. When it is absent, or is the last argument,
        // usage stays null and the managers keep their own usage. For example, "--usage simulator"
        // gives Usage.Simulator, and an unknown name throws, so Build fails.
        int u = Array.IndexOf(args, "--usage");
        Usage? usage = u >= 0 && u + 1 < args.Length ? (Usage)Enum.Parse(typeof(Usage), args[u + 1], true) : (Usage?)null;
        // Devices come first, because BuildTunnel uses their camera. The canvas comes before the
        // report, which is placed on it.
        s.BuildDevices(usage);
        s.BuildCanvas();
        s.BuildReport();
        s.BuildMenu();
        s.BuildTunnel();
        // Activating in creation order turns parents on before their children. The tunnel's
        // children are also set active, but they stay inactive in the hierarchy until the root is.
        foreach (var g in s.built)
            if (g != s.tunnel) g.SetActive(true);
        return s;
    }

    // A new object, inactive until Build ends; ui objects get a RectTransform.
    GameObject Obj(string name, GameObject parent = null, bool ui = true)
    {
        var g = new GameObject(name);
        // Inactive from the start, so Unity runs no Awake or OnEnable on the components added next
        // until their fields are set and Build activates the object.
        g.SetActive(false);
        // Adding a RectTransform replaces the plain Transform, so UI layout and rects work on this
        // object.
        if (ui) g.AddComponent<RectTransform>();
        // worldPositionStays false keeps the local position, rotation and scale that are set later
        // relative to the parent.
        if (parent != null) g.transform.SetParent(parent.transform, false);
        built.Add(g);
        return g;
    }
    /// <summary>
    /// Creates the object through Obj, so it is recorded and starts inactive, then adds one
    /// component and returns it.
    /// </summary>
    T Add<T>(string name, GameObject parent, bool ui = true) where T : Component => Obj(name, parent, ui).AddComponent<T>();
    Text Label(string name, GameObject parent, string text)
    {
        var t = Add<Text>(name, parent);
        t.text = text;
        return t;
    }
    Slider Slider(string name, GameObject parent, float min, float max, float value)
    {
        var s = Add<Slider>(name, parent);
        // The range is set before the value because a Slider clamps its value. Setting 100 first
        // under the default 0..1 range would leave 1 instead of 100.
        s.minValue = min; s.maxValue = max; s.value = value;
        return s;
    }

    void BuildDevices(Usage? usage)
    {
        // Not a UI object, so it keeps a plain Transform.
        var managers = Obj("Managers", null, false);

        var g = Obj("StaticVR_Manager", managers, false);
        // The KFORCE plates driver, with its model settings filled in directly.
        plates = g.AddComponent<ForcePlateDevice_KFORCEPlates>();
        // Two plates 0.2 m wide and 0.4 m deep, side by side, the right one 0.3 m to the right.
        plates._platformModelSettings = new ForcePlateDevice_Base.PlatformSetting { platformSize = new Vector2(0.2f, 0.4f), platformSpace = new Vector2(0.3f, 0) };
        // The same plates driver fills all three slots, so whichever device the settings select,
        // StaticVR reads these plates.
        staticVR = g.AddComponent<StaticVR_Manager>();
        // Indexed by ForcePlateDevice: NONE, KFORCE_PLATES, MOTIONVR_PLATES.
        staticVR.forcePlateDevices.AddRange(new ForcePlateDevice_Base[] { plates, plates, plates });

        g = Obj("MotionVR_Manager", managers, false);
        platform = g.AddComponent<DynamicPlatformDevice_MotionVR>();
        motionSystem = g.AddComponent<DynamicPlatformDevice_MotionSystem>();
        // Both platform drivers sit on the manager's own object. The list below decides which one
        // each device choice reaches.
        motionVR = g.AddComponent<MotionVR_Manager>();
        // Indexed by DynamicPlatformDevice: NONE, MOTIONVR, MOTIONVRPLUS, MOTIONSYSTEM.
        motionVR.dynamicPlatformDevices.AddRange(new DynamicPlatformDevice_Base[] { platform, platform, platform, motionSystem });

        g = Obj("MotionVRPlus_Manager", managers, false);
        surge = g.AddComponent<DynamicSurgeDevice_MotionVRPlus>();
        motionVRPlus = g.AddComponent<MotionVRPlus_Manager>();
        // The surge driver is given directly to the manager rather than through a list.
        motionVRPlus.surgeDevice = surge;

        // One value is set on all three managers at once, and only when --usage was parsed.
        if (usage is Usage value)
            staticVR.usage = motionVR.usage = motionVRPlus.usage = value;

        devicesActivation = Add<DevicesActivation>("DevicesActivation", managers, false);
        // Both sit under Managers with no UI, so they stay for the whole run with the device
        // canvas.
        analysis = Add<Analysis_Manager>("Analysis_Manager", managers, false);

        var rig = Obj("CameraRig", null, false);
        mainCamera = Add<Camera>("Main Camera", rig, false);
        // The MainCamera tag lets Camera.main find this camera.
        mainCamera.gameObject.tag = "MainCamera";
    }

    // The state atoms share their layout: four state labels and a retry button.
    void States(GameObject atom, out GameObject connected, out GameObject searching, out GameObject disconnected, out GameObject initialization, out Button retry)
    {
        connected = Label("Connected", atom, "Connected").gameObject;
        searching = Label("Searching", atom, "Searching...").gameObject;
        disconnected = Label("Disconnected", atom, "Disconnected").gameObject;
        initialization = Label("Initialization", atom, "Initialization...").gameObject;
        // The retry button is made last and carries no listener of its own here.
        retry = Add<Button>("RetryButton", atom);
    }

    void BuildCanvas()
    {
        canvas = Obj("Canvas");
        canvas.AddComponent<Canvas>();
        // new RectOffset() is a padding of zero on every side.
        canvas.AddComponent<OptimizedVerticalLayoutGroup>().padding = new RectOffset();

        staticVRState = Add<Atom_StaticVRState>("Atom_StaticVRState", canvas);
        var a = staticVRState;
        // The out parameters write straight into the atom's public fields, so each state atom gets
        // its own four labels and button.
        States(a.gameObject, out a.Connected, out a.Searching, out a.Disconnected, out a.Initialization, out a.RetryButton);

        staticVRSettings = Add<Atom_StaticVRSettings>("Atom_StaticVRSettings", canvas);
        // Starts empty; the text is left for the atom to fill.
        staticVRSettings.SensitivityText = Label("SensitivityText", staticVRSettings.gameObject, "");
        // Percent: the atom clamps the sensitivity to 0.1..3.
        staticVRSettings.Sensitivity = Slider("Sensitivity", staticVRSettings.gameObject, 10, 300, 100);

        // The feedback atom's background, weight text, three cursors and tare button are all its
        // direct children.
        var f = staticVRFeedback = Add<Atom_StaticVRFeedback>("Atom_StaticVRFeedback", canvas);
        f.Background = Add<Image>("Background", f.gameObject);
        f.WeightText = Label("WeightText", f.gameObject, "");
        f.cursorGlobal = Add<RectTransform>("cursorGlobal", f.gameObject);
        f.cursorLeft = Add<RectTransform>("cursorLeft", f.gameObject);
        f.cursorRight = Add<RectTransform>("cursorRight", f.gameObject);
        f.TareButton = Add<Button>("TareButton", f.gameObject);

        motionVRState = Add<Atom_MotionVRState>("Atom_MotionVRState", canvas);
        var m = motionVRState;
        States(m.gameObject, out m.Connected, out m.Searching, out m.Disconnected, out m.Initialization, out m.RetryButton);

        var s = motionVRSettings = Add<Atom_MotionVRSettings>("Atom_MotionVRSettings", canvas);
        var o = s.gameObject;
        s.Cursor = Add<RectTransform>("Cursor", o);
        s.AllFactorsFeedback = Add<UILineRenderer>("AllFactorsFeedback", o);
        // Each of the six sides gets an empty label and a slider of 0..1 starting at 0.25.
        s.RearText = Label("RearText", o, ""); s.RearSlider = Slider("RearSlider", o, 0, 1, 0.25f);
        s.FrontText = Label("FrontText", o, ""); s.FrontSlider = Slider("FrontSlider", o, 0, 1, 0.25f);
        s.LeftText = Label("LeftText", o, ""); s.LeftSlider = Slider("LeftSlider", o, 0, 1, 0.25f);
        s.RightText = Label("RightText", o, ""); s.RightSlider = Slider("RightSlider", o, 0, 1, 0.25f);
        s.BottomText = Label("BottomText", o, ""); s.BottomSlider = Slider("BottomSlider", o, 0, 1, 0.25f);
        s.TopText = Label("TopText", o, ""); s.TopSlider = Slider("TopSlider", o, 0, 1, 0.25f);
        s.ManualControlToggle = Add<Toggle>("ManualControlToggle", o);
        s.FlexibleModeToggle = Add<Toggle>("FlexibleModeToggle", o);
        // A plain container for the smoothness controls, so they can be shown or hidden together.
        s.FlexibleModeSettings = Obj("FlexibleModeSettings", o);
        s.FlexibleModeSmoothnessText = Label("FlexibleModeSmoothnessText", s.FlexibleModeSettings, "");
        s.FlexibleModeSmoothnessSlider = Slider("FlexibleModeSmoothnessSlider", s.FlexibleModeSettings, 0, 1, 0);
        // Adds the slider's fill, an Image on a "Fill Area" child of the smoothness slider.
        Add<Image>("Fill", Obj("Fill Area", s.FlexibleModeSmoothnessSlider.gameObject));

        var ga = motionVRGlobalAmplitude = Add<Atom_MotionVRGlobalAmplitude>("Atom_MotionVRGlobalAmplitude", canvas);
        ga.AmplitudeText = Label("AmplitudeText", ga.gameObject, "");
        ga.Amplitude = Slider("Amplitude", ga.gameObject, 0, 1, 0.25f);
        // A Handle Slide Area, Handle and HandleLightMode image nested under the amplitude slider.
        Add<Image>("HandleLightMode", Obj("Handle", Obj("Handle Slide Area", ga.Amplitude.gameObject)));
        ga.Presets = new Button[5];
        // The preset names step by 25: Preset0, Preset25, Preset50, Preset75 and Preset100 for i
        // from 0 to 4.
        for (int i = 0; i < 5; i++) ga.Presets[i] = Add<Button>("Preset" + i * 25, ga.gameObject);

        var p = motionVRPlusState = Add<Atom_MotionVRPlusState>("Atom_MotionVRPlusState", canvas);
        // The surge state atom gets the same layout as the other two state atoms.
        States(p.gameObject, out p.Connected, out p.Searching, out p.Disconnected, out p.Initialization, out p.RetryButton);

        analysisAtom = Add<Atom_Analysis>("Atom_Analysis", canvas);
        analysisAtom.StartButton = Add<Button>("StartButton", analysisAtom.gameObject);
        analysisAtom.StopButton = Add<Button>("StopButton", analysisAtom.gameObject);
        // Only the feedback label's object is kept, not its Text.
        analysisAtom.RecordingFeedback = Label("RecordingFeedback", analysisAtom.gameObject, "Recording").gameObject;
    }

    // The report, filled and read back by its cameras when a result is exported.
    void BuildReport()
    {
        // The report is placed on the device canvas, so BuildCanvas must run first.
        var r = report = Add<Atom_PosturographicReport>("Atom_PosturographicReport", canvas);
        var o = r.gameObject;
        r.reportCameras = new Camera[2];
        for (int i = 0; i < 2; i++)
        {
            r.reportCameras[i] = Add<Camera>("ReportCamera" + (i + 1), o, false);
            // Each report camera renders into its own 1050×1485 texture with a 24-bit depth
            // buffer, not to the screen.
            r.reportCameras[i].targetTexture = new RenderTexture(1050, 1485, 24);
        }
        r.RecordData = Label("RecordData", o, "");
        r.FrequencyGraph = Add<UILineRenderer>("FrequencyGraph", o);
        r.VerticalAxisLabels = new Text[9];
        // Nine empty labels, VerticalAxisLabel0 to VerticalAxisLabel8.
        for (int i = 0; i < 9; i++) r.VerticalAxisLabels[i] = Label("VerticalAxisLabel" + i, o, "");
        r.DataText = Label("DataText", o, "");
        r.StatokinesigramGraph = Add<UILineRenderer>("StatokinesigramGraph", o);
        r.StatokinesigramElipseGraph = Add<UILineRenderer>("StatokinesigramElipseGraph", o);
        r.FrequencyGraphImage = Add<RawImage>("FrequencyGraphImage", o);
        r.StatokinesigramGraphImage = Add<RawImage>("StatokinesigramGraphImage", o);
        // Three raw images with no texture yet, so Show lists them as "image none" until a texture
        // is set.
        r.StatokinesigramEllipseGraphImage = Add<RawImage>("StatokinesigramEllipseGraphImage", o);
    }

    void BuildMenu()
    {
        menu = Obj("Menu", null, false);
        variables = Add<Variables>("Variables", menu, false);
        // Starts at 10, the same as the rotation slider's value in BuildTunnel.
        variables.Rotation = 10;
        uiMenu = Add<UIManagerMenu>("UIManagerMenu", menu, false);
        uiMenu.AdvancedTunnel = Obj("AdvancedTunnel", menu, false);
        // The advanced tunnel carries both the tunnel component and a constant motion; ShowTunnel
        // reads its offset and z angle.
        uiMenu.AdvancedTunnel.AddComponent<Kvant.Tunnel>();
        uiMenu.AdvancedTunnel.AddComponent<Reaktion.ConstantMotion>();
        uiMenu.SimpleTunnel = Obj("SimpleTunnel", menu, false);
        tunnelScroller = Add<Kvant.TunnelScrollerMenu>("TunnelScroller", menu, false);
        lightManager = Add<LightManager>("LightManager", menu, false);
        lightManager.AdvancedFlowLight = Obj("AdvancedFlowLight", menu, false);
        // Plain objects that the light manager switches; ShowTunnel reports whether they are on.
        lightManager.BasicFlowLight = Obj("BasicFlowLight", menu, false);

        var ui = Obj("MenuCanvas", menu);
        ui.AddComponent<Canvas>();
        var title = Label("Title", ui, "Tunnel");
        // The title's font size, which ShowTunnel then reports through its maximum resize size.
        title.fontSize = 40;
        title.gameObject.AddComponent<TextManualFormatting>();
        startButton = Add<Button>("StartButton", ui);
        var startText = Label("Text", startButton.gameObject, "Start").gameObject.AddComponent<LorreNix.LocalLocalizationManager.LocalLocalizationComponent>();
        // The English and French texts for the localization component on the start label.
        startText.EN = "Start"; startText.FR = "Démarrer";
        // The inspector's listener: load the tunnel scene.
        startButton.onClick.AddListener(() => { menu.SetActive(false); tunnel.SetActive(true); });
        // Covers the menu while it is skipped (--gpv3).
        autoStart = Add<PatientManager_AutoStart_Menu>("AutoStart", ui);
        // The image is added disabled, and Show skips disabled behaviours, so it is not listed.
        autoStart.gameObject.AddComponent<Image>().enabled = false;
        // The auto-start is wired to the same button the user clicks, so it goes through the same
        // listener.
        autoStart.startButton = startButton;
        // The flow the menu's tunnel shows.
        var flow = Add<Toggle>("AdvancedFlowToggle", ui);
        // isOn is set before the listener is added, so this first value does not reach Variables
        // through it.
        flow.isOn = true;
        // Each later change of the toggle sets the advanced flow flag on Variables.
        flow.onValueChanged.AddListener(on => variables.AdvancedFlowIsEnabled = on);
    }

    void BuildTunnel()
    {
        tunnel = Obj("Tunnel", null, false);
        tunnelManager = Add<TunnelManager>("TunnelManager", tunnel, false);
        asteroids = Add<TunnelAsteroidsManager>("TunnelAsteroidsManager", tunnel, false);
        asteroids.Asteroids = Obj("Asteroids", tunnel, false);
        resetView = Add<ResetView>("ResetView", tunnel, false);
        inputManager = Add<InputManager>("InputManager", tunnel, false);
        // The input manager is wired to the reset view on the same tunnel root.
        inputManager.ResetViewScript = resetView;
        formatManager = Add<FormatManager>("FormatManager", tunnel, false);
        formatManager.formatTypes.Add(new Format { formatName = "Title", fontSize = 24, fontStyle = FontStyle.Bold });
        // The format index follows the order of this list: 0 is "Title", used by the open button's
        // text, and 1 is "Text", used by the slider labels.
        formatManager.formatTypes.Add(new Format { formatName = "Text", fontSize = 14 });
        eventSystem = Add<EventSystem>("EventSystem", tunnel, false);
        // The VR input module sits on the same object as the event system.
        eventSystem.gameObject.AddComponent<VRInputModule>();
        vrCursor = Add<VRCursor>("VRCursor", tunnel, false);
        // The same sensitivity, 0.01, is used on both axes.
        vrCursor.xSens = vrCursor.ySens = 0.01f;
        // The headset's tracked pose in the camera rig as the tunnel starts (the VR runtime's part).
        mainCamera.transform.localPosition = new Vector3(0.2f, 1.2f, -0.1f);
        // The yaw is 30 degrees, and pitch and roll are 0.
        mainCamera.transform.localEulerAngles = new Vector3(0, 30, 0);

        // A world-space canvas, 100 units a metre.
        var ui = Obj("TunnelCanvas", tunnel);
        ui.AddComponent<Canvas>();
        // A scale of 0.01 makes 100 canvas units one metre, so 200 units are 2 m.
        ui.transform.localScale = Vector3.one * 0.01f;
        uiTunnel = ui.AddComponent<UIManagerTunnel>();
        var controls = Add<OptimizedVerticalLayoutGroup>("Controls", ui).gameObject;
        uiTunnel.OpacitySlider = SliderBlock<SliderBlock>("OpacitySlider", controls, 0, 1, 1, "Opacity");
        uiTunnel.SpeedSlider = SliderBlock<OffsetSliderBlock>("SpeedSlider", controls, -10, 10, 1, "Speed");
        // Speed starts at 1 in -10..10, and rotation at 10 in -90..90.
        uiTunnel.RotationSlider = SliderBlock<OffsetSliderBlock>("RotationSlider", controls, -90, 90, 10, "Rotation");
        // Laid out by the grid as the keypad, 7 8 9 / 4 5 6 / 1 2 3, centred at (2, 1) m; the VR
        // cursor's trigger hits their colliders.
        var directions = Add<OptimizedGridLayoutGroup>("Directions", ui).gameObject;
        // (200, 100) canvas units are (2, 1) m at this scale.
        directions.transform.localPosition = new Vector3(200, 100, 0);
        foreach (var name in new[] { "UpLeft", "Up", "UpRight", "Left", "Center", "Right", "DownLeft", "Down", "DownRight" })
        {
            var b = Add<Button>(name + "Button", directions);
            int i = uiTunnel.DirectionButtons.Count;
            // i is the count before adding, 0 to 8, giving x = (i % 3 - 1) × 100 and y = (1 - i /
            // 3) × 100. UpLeft (i = 0) lands at (-100, 100), Center (i = 4) at (0, 0), and
            // DownRight (i = 8) at (100, -100).
            b.transform.localPosition = new Vector3((i % 3 - 1) * 100, (1 - i / 3) * 100, 0);
            // A collider is needed so that CursorContacts can hit this button.
            b.gameObject.AddComponent<Collider>();
            // The list order matches the names' order, so DirectionButtons[i] is the i-th name.
            uiTunnel.DirectionButtons.Add(b);
        }
        var bar = Add<OptimizedHorizontalLayoutGroup>("Buttons", ui).gameObject;
        var playPause = Add<Button>("PlayPauseButton", bar);
        // These two listeners are wired here rather than by the UI managers.
        playPause.onClick.AddListener(uiTunnel.SwitchPlayPause);
        var asteroidsButton = Add<Button>("AsteroidsButton", bar);
        asteroidsButton.onClick.AddListener(asteroids.ToggleAsteroids);

        fpsCounter = Add<FPSCounterPanel>("FPSCounterPanel", ui);
        fpsCounter.TextValue = Label("Value", fpsCounter.gameObject, "");
        // With lastIndex set, SetSiblingIndex is given the FPS panel's placement.
        fpsCounter.gameObject.AddComponent<SetSiblingIndex>().lastIndex = true;

        movingPanel = Add<MP_MovingPanelScript>("MovingPanel", ui);
        movingPanel.Panel_main = Add<RectTransform>("Panel_main", movingPanel.gameObject);
        // The main panel is 400 units wide, and ShowTunnel reports its anchored x.
        movingPanel.Panel_main.sizeDelta = new Vector2(400, 0);
        movingPanel.Image_opened = Add<Image>("Image_opened", movingPanel.gameObject).gameObject;
        movingPanel.Image_closed = Add<Image>("Image_closed", movingPanel.gameObject).gameObject;
        var open = Add<Button>("OpenCloseButton", movingPanel.gameObject);
        // Clicking the open and close button runs ToggleOpening on the moving panel.
        open.onClick.AddListener(movingPanel.ToggleOpening);
        ((RectTransform)open.transform).sizeDelta = new Vector2(40, 200);
        var openText = Label("Text", open.gameObject, "Controls").gameObject;
        openText.AddComponent<MP_ButtonTextFitter>();
        // Uses format 0, the "Title" format in FormatManager's list.
        openText.AddComponent<TextAutoFormatting>().formatIndex = 0;
    }

    // A slider with its block on the same object, a label that follows the format and, for an
    // offset block, its two fills.
    T SliderBlock<T>(string name, GameObject parent, float min, float max, float value, string label) where T : SliderBlock
    {
        // The block sits on the slider's own object, with the slider's range and value already
        // set.
        var s = Slider(name, parent, min, max, value);
        var b = s.gameObject.AddComponent<T>();
        b.slider = s;
        if (b is OffsetSliderBlock o)
        {
            o.leftFill = (RectTransform)Add<Image>("LeftFill", s.gameObject).transform;
            // The two fills are Images under the slider, stored as RectTransforms; ShowTunnel
            // reads their anchors.
            o.rightFill = (RectTransform)Add<Image>("RightFill", s.gameObject).transform;
            // As the inspector's OnValidate leaves them: both fills meet at the offset.
            o.offsetValue = 0;
        }
        // Uses format 1, the "Text" format in FormatManager's list.
        Label("Label", s.gameObject, label).gameObject.AddComponent<TextAutoFormatting>().formatIndex = 1;
        return b;
    }
}

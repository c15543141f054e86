// The tunnel scene's share of the host: the headset's tracking, the window size, the physics of
// the VR cursor, and the 3D objects that `show` adds to the screen (see the README's command list).
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using LorreNix.Parameters;

static partial class Program
{
    /// <summary>
    /// The collider the VR cursor was inside at the last CursorContacts. Comparing against it by
    /// reference sends exit and enter only on a change.
    /// </summary>
    static Collider touched;

    /// <summary>
    /// Runs once from Main, after Program's own table exists, so the existing "show" can be
    /// wrapped.
    /// </summary>
    static partial void AddTunnelCommands()
    {
        Commands["head"] = a =>
        {
            var head = Scene.mainCamera.transform;
            head.localPosition = new Vector3(Number(a[1]), Number(a[2]), Number(a[3]));
            // Pitch and roll are reset to 0, and only a[4] sets the yaw in degrees. a[1] to a[3]
            // are the local position in the camera rig.
            head.localEulerAngles = new Vector3(0, Number(a[4]), 0);
        };
        Commands["screen"] = a => { Screen.width = int.Parse(a[1]); Screen.height = int.Parse(a[2]); };
        // One frame runs between moving the mouse and checking contacts, so the check reads the
        // cursor's position after that frame.
        Commands["vrcursor"] = a => { EngineHost.SetMousePosition(new Vector3(Number(a[1]), Number(a[2]), 0)); Frame(); CursorContacts(); };
        // The old "show" is captured before it is replaced. The new command prints the UI listing
        // first and the tunnel part after it. Capturing must happen only once; running this method
        // again would nest the wrappers.
        var show = Commands["show"];
        Commands["show"] = a => { show(a); Console.Write(ShowTunnel()); };
    }

    /// <summary>
    /// The physics engine's part for the VR cursor's trigger: it touches the active collider whose
    /// rect holds the cursor (in x and y), and gets OnTriggerExit/OnTriggerEnter when that changes.
    /// </summary>
    public static void CursorContacts()
    {
        Vector3 p = Scene.vrCursor.transform.position;
        Collider hit = null;
        void Walk(Transform t)
        {
            // activeSelf rather than activeInHierarchy is checked, and returning here skips the
            // whole subtree of an inactive object.
            if (!t.gameObject.activeSelf) return;
            // Only objects that have both a Collider and a RectTransform can be touched.
            if (t.GetComponent<Collider>() is Collider c && t is RectTransform r)
            {
                // The rect's two corners are taken to world space. Only x and y are compared, so z
                // is ignored; for example, corners (1, 0.5) and (1.5, 1) hold a cursor at (1.2,
                // 0.7).
                Vector3 min = r.TransformPoint(new Vector3(r.rect.x, r.rect.y, 0)), max = r.TransformPoint(new Vector3(r.rect.x + r.rect.width, r.rect.y + r.rect.height, 0));
                // Later matches overwrite earlier ones. The last hit in depth-first order, across
                // the roots in order, is the one touched.
                if (p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y) hit = c;
            }
            foreach (Transform child in t) Walk(child);
        }
        foreach (var root in EngineHost.Roots) Walk(root.transform);
        // The same collider, or none again, sends nothing, so staying inside one rect gives a
        // single enter.
        if (hit == touched) return;
        if (touched) Send("OnTriggerExit", touched);
        // Exit is sent before enter. Unity's bool conversion treats a destroyed collider as false,
        // so no exit goes to it.
        if (hit) Send("OnTriggerEnter", hit);
        touched = hit;
    }
    static void Send(string message, Collider other)
    {
        // Calls the named method on every MonoBehaviour of the cursor that has one, public or not.
        // Behaviours without it are skipped by the ?. operator, and the method must accept the
        // single Collider argument.
        foreach (var b in Scene.vrCursor.GetComponents<MonoBehaviour>())
            b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, new object[] { other });
    }

    /// <summary>What the tunnel scene shows beyond the UI controls: the flow, lights, asteroids, tunnels, head, fills, panel and fonts.</summary>
    public static string ShowTunnel()
    {
        var s = Scene;
        var v = Variables.instance;
        // Prints with the invariant culture and at most three decimals, for example 1.23456 as
        // "1.235" and 2 as "2".
        string F(float x) => x.ToString("0.###", CultureInfo.InvariantCulture);
        string V(Vector3 x) => $"({F(x.x)}, {F(x.y)}, {F(x.z)})";
        string On(GameObject g) => g.activeInHierarchy ? "on" : "off";
        string Fill(SliderBlock block)
        {
            // The cast holds only for an OffsetSliderBlock, which is how Scene builds both the
            // speed and the rotation sliders.
            var b = (OffsetSliderBlock)block;
            // When both fills are active, the left one is reported.
            var fill = b.leftFill.gameObject.activeInHierarchy ? b.leftFill : b.rightFill.gameObject.activeInHierarchy ? b.rightFill : null;
            return fill == null ? "none" : $"{(fill == b.leftFill ? "left" : "right")} {F(fill.anchorMin.x)}..{F(fill.anchorMax.x)}";
        }
        var head = s.mainCamera.transform;
        var text = new StringBuilder($"flow: {(v.AdvancedFlowIsEnabled ? "advanced" : "simple")}, speed {F(v.ScrollingSpeed)}, rotation {F(v.Rotation)}, time scale {F(Time.timeScale)}\n");
        // The menu part is added only while the menu is active, and the tunnel part only while the
        // tunnel is active, so exactly one of them shows in normal play.
        if (s.menu.activeInHierarchy)
            text.AppendLine($"lights: advanced {On(s.lightManager.AdvancedFlowLight)}, basic {On(s.lightManager.BasicFlowLight)}; advanced tunnel: offset {F(s.uiMenu.AdvancedTunnel.GetComponent<Kvant.Tunnel>().offset)}, angle {F(s.uiMenu.AdvancedTunnel.transform.eulerAngles.z)}; simple tunnel: z {F(s.uiMenu.SimpleTunnel.transform.position.z)}, angle {F(s.uiMenu.SimpleTunnel.transform.eulerAngles.z)}");
        if (s.tunnel.activeInHierarchy)
            text.AppendLine($"asteroids {On(s.asteroids.Asteroids)}; head: position {V(head.position)}, yaw {F(head.eulerAngles.y)}; vr cursor {V(s.vrCursor.transform.position)}")
                .AppendLine($"fills: speed {Fill(s.uiTunnel.SpeedSlider)}, rotation {Fill(s.uiTunnel.RotationSlider)}; moving panel at {F(s.movingPanel.Panel_main.anchoredPosition.x)}");
        // The first path segment picks the menu or the tunnel root, and Find resolves the rest.
        // Each path must exist, or the lookup throws.
        foreach (var path in new[] { "Menu/MenuCanvas/Title", "Tunnel/TunnelCanvas/MovingPanel/OpenCloseButton/Text", "Tunnel/TunnelCanvas/Controls/SpeedSlider/Label" })
        {
            var parts = path.Split(new[] { '/' }, 2);
            var t = (parts[0] == "Menu" ? s.menu : s.tunnel).transform.Find(parts[1]).GetComponent<Text>();
            var r = (RectTransform)t.transform;
            // Labels that are inactive in the hierarchy are left out, so the menu title disappears
            // once the tunnel loads.
            if (t.gameObject.activeInHierarchy)
                text.AppendLine($"{path}: font up to {t.resizeTextMaxSize} {t.fontStyle}, {F(r.sizeDelta.x)}x{F(r.sizeDelta.y)} turned {F(r.localEulerAngles.z)}");
        }
        return text.ToString();
    }
}

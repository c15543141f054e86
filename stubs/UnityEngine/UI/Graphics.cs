// Stand-in for the Unity engine's UI graphics (Canvas, Text, Image, RawImage): they keep their
// state and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft }

    public class RectOffset { }

    public sealed class Canvas : Behaviour
    {
        /// <summary>
        /// Always 1 and read-only here. Unity lets scaleFactor be set, and a CanvasScaler changes
        /// it.
        /// </summary>
        public float scaleFactor { get; } = 1;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = new Color(1, 1, 1, 1);
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string text_ = "";
        public virtual string text { get => text_; set => text_ = value ?? ""; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
    }

    public class Image : MaskableGraphic { }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}

/*
 * Small Unity helpers: the With methods return a copy of a Color or Color32 with one channel
 * replaced, FindDeepChild searches a transform hierarchy by name, and SolviraColor exposes a fixed
 * palette whose getters build a new Color on each access.
 */
using UnityEngine;

//extension methods are amazing. They allow you to add additional functionality to exisiting types (Even sealed classes and structs).
//As an example: This script allows us to do the following:
//Color32 blue = new Color32(123, 123, 255, 255);
//Color32 newBlue = blue.WithB(100);
public static class ColorExtensionMethods
{
    /// <summary>
    /// Color channels are floats, usually 0 to 1, while the Color32 overloads below take bytes 0 to
    /// 255. So WithA(0.5f) on a Color and WithA(128) on a Color32 give about the same opacity.
    /// </summary>
    public static Color WithR(this Color c, float r)
    {
        return new Color(r, c.g, c.b, c.a);
    }

    public static Color WithG(this Color c, float g)
    {
        return new Color(c.r, g, c.b, c.a);
    }

    public static Color WithB(this Color c, float b)
    {
        return new Color(c.r, c.g, b, c.a);
    }

    public static Color WithA(this Color c, float a)
    {
        return new Color(c.r, c.g, c.b, a);
    }

    public static Color32 WithR(this Color32 c, byte r)
    {
        return new Color32(r, c.g, c.b, c.a);
    }

    public static Color32 WithG(this Color32 c, byte g)
    {
        return new Color32(c.r, g, c.b, c.a);
    }

    public static Color32 WithB(this Color32 c, byte b)
    {
        return new Color32(c.r, c.g, b, c.a);
    }

    public static Color32 WithA(this Color32 c, byte a)
    {
        return new Color32(c.r, c.g, c.b, a);
    }
}

public static class TransformExtensionMethods
{
    /// <summary>
    /// The search is depth-first and pre-order: each child is compared before its own subtree is
    /// searched, so a match deep under an earlier sibling wins over a later direct child. The name
    /// comparison is exact and case-sensitive, and null is returned if nothing matches.
    /// </summary>
    public static Transform FindDeepChild(this Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name)
                return child;
            var result = child.FindDeepChild(name);
            if (result != null)
                return result;
        }

        return null;
    }
}

namespace LorreNix
{
    public class SolviraColor
    {
        /// <summary>
        /// The three-argument Color constructor sets alpha to 1, so every palette color is opaque.
        /// </summary>
        public static Color Blue
        {
            get { return new Color(0.121f, 0.643f, 0.87f); }
        }

        public static Color Orange
        {
            get { return new Color(0.925f, 0.392f, 0.101f); }
        }

        public static Color DarkGrey
        {
            get { return new Color(0.25f, 0.25f, 0.258f); }
        }

        public static Color Grey
        {
            get { return new Color(0.725f, 0.725f, 0.725f); }
        }

        public static Color LightGrey
        {
            get { return new Color(0.874f, 0.882f, 0.886f); }
        }

        public static Color LightBlue
        {
            get { return new Color(0.301f, 0.556f, 0.054f); }
        }

        public static Color ClearBlue
        {
            get { return new Color(0.952f, 0.96f, 0.972f); }
        }

        public static Color Red
        {
            get { return new Color(0.819f, 0.184f, 0.164f); }
        }
    }
}

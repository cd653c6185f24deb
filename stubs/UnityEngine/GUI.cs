// A stand-in for Unity, which can't be had here: its immediate-mode GUI. Nothing is rendered;
// each control drawn adds a line to the frame's screen record, and a control that the host
// asked to click (see Engine) answers as if it was clicked.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; }

        public static void Label(Rect position, string text) => Label(position, text, skin.label);
        public static void Label(Rect position, string text, GUIStyle style) => Engine.record.Add("label " + Plain(text));
        public static bool Button(Rect position, string text, GUIStyle style) => Clicked("button ", text);

        public static bool Toggle(Rect position, bool value, string text)
        {
            string plain = Plain(text);
            if (Taken(plain)) value = !value;
            Engine.record.Add((value ? "toggle [x] " : "toggle [ ] ") + plain);
            return value;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            Request r = Engine.Pending;
            if (r != null && r.Value != null && ++Engine.slidersSeen == r.N)
            {
                value = Math.Max(leftValue, Math.Min(rightValue, r.Value.Value));
                r.Taken = true;
                Engine.Pending = null;
            }
            Engine.record.Add("slider " + value.ToString("0.00", CultureInfo.InvariantCulture));
            return value;
        }

        public static void DrawTexture(Rect position, Texture image) => Engine.record.Add($"texture {image.width}x{image.height}");
        /// <summary>
        /// Does nothing here; in Unity a group makes later positions relative to it and clips
        /// controls to it.
        /// </summary>
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }

        /// <summary>The text without its rich-text tags, line breaks as spaces, trimmed.</summary>
        internal static string Plain(string text) =>
            Regex.Replace(text ?? "", "</?(b|size|color)(=[^>]*)?>", "").Replace("\n", " ").Trim();

        internal static bool Clicked(string kind, string text)
        {
            string plain = Plain(text);
            Engine.record.Add(kind + plain);
            return Taken(plain);
        }

        /// <summary>True for the N-th button or toggle with the pending click's text.</summary>
        static bool Taken(string text)
        {
            Request r = Engine.Pending;
            if (r == null || r.Value != null || r.Text != text || ++Engine.buttonsSeen != r.N) return false;
            r.Taken = true;
            Engine.Pending = null;
            return true;
        }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// Does nothing here; in Unity it changes GUI.matrix so that controls drawn afterwards are
        /// rotated about the pivot.
        /// </summary>
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        /// <summary>
        /// Hands back the position it was given, while Unity returns the new position after the
        /// user scrolls.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition) => scrollPosition;
        public static void EndScrollView() { }
        public static void BeginVertical(string style) { }
        public static void EndVertical() { }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void Label(string text) => GUI.Label(default, text);
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Clicked("button ", text);
        /// <summary>
        /// The size is ignored here; in Unity these options fix a control's width or height in the
        /// layout.
        /// </summary>
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
    }

    public class GUILayoutOption { }

    public class GUISkin
    {
        public GUIStyle button = new GUIStyle(), label = new GUIStyle();
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool richText;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active);
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; richText = other.richText;
        }

        static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { background = s.background, textColor = s.textColor };
    }
}

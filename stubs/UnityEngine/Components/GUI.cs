// Stand-in for Unity's immediate-mode GUI (Unity engine): GUI, GUILayout, GUILayoutOption, GUIStyle, GUIContent, GUISkin,
// TextEditor (with the clipboard it copies to) and Font. Nothing is drawn and nothing is clicked: buttons report not
// pressed, fields, sliders and toolbars hand back the value they are given.
namespace UnityEngine
{
    public class GUIContent
    {
        public string text { get; set; }
        public GUIContent(string text) { this.text = text ?? ""; }
    }

    public sealed class GUIStyle
    {
        public string name { get; set; } = "";
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle horizontalSlider { get; set; } = new GUIStyle { name = "horizontalslider" };
        public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle { name = "horizontalsliderthumb" };
    }

    public sealed class GUILayoutOption
    {
        internal readonly float width;
        internal GUILayoutOption(float width) { this.width = width; }
    }

    public sealed class Font : Object { }

    public class TextEditor
    {
        // The system clipboard of the stand-in.
        internal static string clipboard = "";
        bool m_Selected;

        public string text { get; set; } = "";
        // Focusing selects all the text, as Unity's editor does, so Copy then takes all of it.
        public void OnFocus() { m_Selected = true; }
        public void OnLostFocus() { m_Selected = false; }
        public void Copy() { if (m_Selected && !string.IsNullOrEmpty(text)) clipboard = text; }
    }

    public static class GUI
    {
        static GUISkin m_Skin;
        public static GUISkin skin { get { return m_Skin ?? (m_Skin = new GUISkin()); } set { m_Skin = value; } }

        public static void Label(Rect position, string text) { }
        public static bool Button(Rect position, string text) { return false; }
        public static int Toolbar(Rect position, int selected, string[] texts) { return selected; }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb) { return value; }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(width); }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static string TextField(string text, params GUILayoutOption[] options) { return text; }
        public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
        public static int SelectionGrid(int selected, GUIContent[] content, int xCount, params GUILayoutOption[] options) { return selected; }
    }
}

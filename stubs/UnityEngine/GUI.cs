// Stand-in for Unity's engine: the immediate-mode GUI. Nothing is drawn; GUI.color, matrix and skin hold what is set,
// and no button is ever pressed.

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        // About 0.6 em a character, one line high.
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 13f;
            return new Vector2((content.text ?? "").Length * size * 0.6f, size * 1.2f);
        }
        public string name = "";
        public TextAnchor alignment;
        public int fontSize;
        public FontStyle fontStyle;
        public Font font;
        public GUIStyle() { }
        /// <summary>
        /// Copies name, alignment, font size, font style and font only, so normal starts as a fresh
        /// state; Unity's copy constructor copies the states too.
        /// </summary>
        public GUIStyle(GUIStyle other) { name = other.name; alignment = other.alignment; fontSize = other.fontSize; fontStyle = other.fontStyle; font = other.font; }
    }

    public class GUISkin : Object
    {
        public GUIStyle[] customStyles = new GUIStyle[0];
        public GUIStyle label = new GUIStyle { name = "label" };
        public GUIStyle GetStyle(string styleName)
        {
            foreach (GUIStyle s in customStyles) if (s.name == styleName) return s;
            Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return new GUIStyle { name = styleName };
        }
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        static readonly GUISkin defaultSkin = new GUISkin();
        static GUISkin current = defaultSkin;
        // Setting no skin gives back the default skin, as in Unity.
        public static GUISkin skin { get { return current; } set { current = value ?? defaultSkin; } }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static bool Button(Rect position, string text, GUIStyle style) { return false; }
        public static bool Button(Rect position, Texture image, GUIStyle style) { return false; }
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// Only logs the name; Unity writes a PNG of the screen to that file.
        /// </summary>
        public static void CaptureScreenshot(string filename) { Debug.Log("CaptureScreenshot: " + filename); }
    }
}

// Stand-in for Unity's immediate-mode GUI (not Unity itself): nothing is drawn. Each frame the
// calls are recorded as numbered elements, and a Button, Toggle, TextField or HorizontalSlider
// answers from what the host handed in for its number in the frame before.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUIElement
    {
        public int index;
        public string kind;
        public string text;
    }

    public class GUIStyleState
    {
        public Texture2D background;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUISkin
    {
        public GUIStyle box = new GUIStyle();
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
    }

    public static class GUI
    {
        public static GUISkin skin = new GUISkin();
        static List<GUIElement> building = new List<GUIElement>();
        static readonly Dictionary<int, object> answers = new Dictionary<int, object>();
        static Dictionary<int, object> current = new Dictionary<int, object>();

        /// <summary>The elements of the last finished frame, in the order they were drawn.</summary>
        public static IReadOnlyList<GUIElement> elements { get; private set; } = new List<GUIElement>();

        /// <summary>Hands in a click (Button, Toggle), a text (TextField) or a value (HorizontalSlider) for element n.</summary>
        public static void Answer(int index, object value) => answers[index] = value;

        internal static void BeginFrame()
        {
            building = new List<GUIElement>();
            current = new Dictionary<int, object>(answers);
            answers.Clear();
        }

        internal static void EndFrame() => elements = building;

        static object Record(string kind, Rect rect, string text)
        {
            int index = building.Count;
            building.Add(new GUIElement { index = index, kind = kind, text = text ?? "" });
            return current.TryGetValue(index, out object answer) ? answer : null;
        }

        public static void Label(Rect position, string text) => Record("Label", position, text);

        public static void Box(Rect position, GUIContent content) { }

        public static bool Button(Rect position, string text) => Record("Button", position, text) != null;

        public static bool Toggle(Rect position, bool value, string text) =>
            Record("Toggle" + (value ? "[on]" : "[off]"), position, text) != null ? !value : value;

        public static string TextField(Rect position, string text) => Record("TextField", position, text) as string ?? text;

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) =>
            Record("HorizontalSlider", position, value.ToString("0.###")) is float f ? Mathf.Clamp(f, leftValue, rightValue) : value;
    }
}

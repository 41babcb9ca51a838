// Stand-in for the Unity engine (not Unity itself): the values, utilities and built-in components
// that the scripts in src/ use. Nothing is drawn and no sound is played.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        internal static Vector3 Unscale(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
        public static Color clear => new Color(0, 0, 0, 0);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Bounds
    {
        public Vector3 size;
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Clamp(int v, int min, int max) => Math.Clamp(v, min, max);
        public static float Clamp(float v, float min, float max) => Math.Clamp(v, min, max);
        public static float Clamp01(float v) => Math.Clamp(v, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
        /// <summary>
        /// NextDouble stays below one, so max itself is never returned, whereas Unity's float Range
        /// can return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static float value => (float)random.NextDouble();
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public enum KeyCode { None, Space, F5, F8 }

    /// <summary>Keys are handed in by the host, each for one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static void PressKey(KeyCode key) => down.Add(key);
        /// <summary>
        /// GetKey answers exactly as GetKeyDown here: it is true only in the frame a key was handed
        /// in by PressKey, whereas Unity's GetKey stays true every frame the key is held.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => down.Contains(key);
        internal static void EndFrame() => down.Clear();
    }

    public static class Screen
    {
        /// <summary>
        /// These values are fixed at 1280 by 720 unless code changes them, while Unity reports the
        /// size of the real window.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
    }

    public static class Application
    {
        public static bool runInBackground;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("ERROR: " + message);
        public static void LogException(Exception e) => Console.Error.WriteLine("EXCEPTION: " + e);
        public static void LogWarningFormat(string format, params object[] args) => Console.Error.WriteLine(string.Format(format, args));
    }

    /// <summary>Kept in a JSON file, by default PlayerPrefs.json in the working folder, written on each change.</summary>
    public static class PlayerPrefs
    {
        public static string path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "PlayerPrefs.json";
        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != path)
                {
                    loadedFrom = path;
                    values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                }
                return values;
            }
        }

        static string Get(string key) => Values.TryGetValue(key, out string v) ? v : null;
        static void Set(string key, string value)
        {
            if (Get(key) == value) return;
            Values[key] = value;
            Save();
        }

        public static string GetString(string key, string defaultValue = "") => Get(key) ?? defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(Get(key), out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Save() => File.WriteAllText(path, JsonSerializer.Serialize(Values));
    }

    public class Texture2D : Object
    {
        readonly Color[] pixels;
        readonly int width;
        public Texture2D(int width, int height) { this.width = width; pixels = new Color[width * height]; }
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public void Apply() { }
    }

    public sealed class Sprite : Object { }

    public class Camera : Behaviour
    {
        public Color backgroundColor;
        /// <summary>
        /// This returns the first Camera that Engine.Components yields, with no check of tag or
        /// enabled state, whereas Unity's Camera.main looks for an enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => Engine.Components<Camera>().FirstOrDefault();
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        /// <summary>
        /// Every renderer except MeshRenderer reports bounds of size zero here, a SpriteRenderer
        /// included, whereas Unity gives the size of what is drawn.
        /// </summary>
        public virtual Bounds bounds => new Bounds();
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    /// <summary>Measures the TextMesh beside it: half a character size wide a letter, one high a line.</summary>
    public sealed class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                TextMesh mesh = GetComponent<TextMesh>();
                string[] lines = (mesh?.text ?? "").Split('\n');
                Vector3 scale = transform.lossyScale;
                float size = mesh?.characterSize ?? 1f;
                return new Bounds { size = new Vector3(lines.Max(l => l.Length) * size * 0.5f * scale.x, lines.Length * size * scale.y, 0) };
            }
        }
    }

    public sealed class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public float characterSize = 1f;
        internal override void OnAdded() { if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>(); }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public List<Keyframe> keys = new List<Keyframe>();
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) => this.keys.AddRange(keys);
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        /// <summary>
        /// Keys are joined by straight lines and no tangents are kept, while Unity interpolates
        /// with each key's tangents; a curve from Linear agrees with Unity, e.g. Linear(0,0,2,10)
        /// at time 0.5 gives Lerp(0,10,0.25) = 2.5.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys.Count == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Count; i++)
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            return keys[keys.Count - 1].value;
        }
    }

    public sealed class AudioClip : Object
    {
        /// <summary>The file's bytes; no sound is made of them.</summary>
        public byte[] data;
    }

    public enum AudioType { UNKNOWN, MPEG, OGGVORBIS, WAV }

    /// <summary>Keeps the state of playback; no sound is made.</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play only sets isPlaying, to true when a clip is set, and it stays true until Pause,
        /// whereas Unity clears isPlaying when a non-looping clip ends.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Pause() => isPlaying = false;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The scene is loaded at the end of the frame: the old objects go, and the host builds the new ones.</summary>
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}

namespace UnityEngine.UI
{
    /// <summary>Only here so that the namespace exists; the scripts draw with GUI.</summary>
    public sealed class Text : Component { }
}

// Stand-in for the Unity engine's services: time, application, screen, input, log, PlayerPrefs
// (kept in a file), Resources (the data files beside the program), JsonUtility, audio, and the
// value types the scripts use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>Each frame advances game time by one step of the target frame rate.</summary>
        public static float deltaTime { get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60); } }
    }

    /// <summary>
    /// These enums hold only some of Unity's members and number them from zero, so their int values
    /// can differ from Unity's: in Unity, KeyCode.Escape is 27 and TextAnchor.MiddleCenter is 4.
    /// </summary>
    public enum SystemLanguage { English, Russian }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ScreenOrientation { Portrait, LandscapeLeft }
    public enum KeyCode { None, Escape, Return, Space }
    public enum TextAnchor { UpperLeft, UpperCenter, MiddleCenter }

    public static class Application
    {
        public static string version = Environment.GetEnvironmentVariable("UNITY_APP_VERSION") ?? "1.0";
        /// <summary>
        /// Fixed at English unless a script assigns it; in Unity this is a read-only property taken
        /// from the device.
        /// </summary>
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        /// <summary>The device's network state; UNITY_NETWORK=unreachable sets it off.</summary>
        public static NetworkReachability internetReachability =
            Environment.GetEnvironmentVariable("UNITY_NETWORK") == "unreachable" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        static int frameRate = -1;
        public static int targetFrameRate
        {
            get { return frameRate; }
            // Each change is written to the log here, which Unity does not do.
            set { if (frameRate != value) Debug.Log("targetFrameRate = " + value); frameRate = value; }
        }
        public static void Quit() { PlayerLoop.output.WriteLine("Application.Quit"); PlayerLoop.quit = true; }
        public static string identifier = "com.studio.durak";
        /// <summary>
        /// Writes the address to the output instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) { PlayerLoop.output.WriteLine("[url] " + url); }
    }

    public static class Screen
    {
        static ScreenOrientation current = ScreenOrientation.Portrait;
        public static int width { get { return current == ScreenOrientation.Portrait ? 720 : 1280; } }
        public static int height { get { return current == ScreenOrientation.Portrait ? 1280 : 720; } }
        public static float dpi { get { return 320; } }
        public static int sleepTimeout;
        public static ScreenOrientation orientation { get { return current; } set { current = value; } }
    }

    public static class QualitySettings { public static int vSyncCount; }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return PlayerLoop.keysDown.Contains(key); }
    }

    public static class Debug
    {
        public static TextWriter log = Console.Error;
        public static void Log(object message) { log.WriteLine(message); }
        public static void LogError(object message) { log.WriteLine("ERROR " + message); }
        public static void LogException(Exception e) { log.WriteLine("EXCEPTION " + e); }
    }

    /// <summary>Kept in the JSON file named by UNITY_PLAYERPREFS (default PlayerPrefs.json).</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        public static string path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? "PlayerPrefs.json";

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(path) && new FileInfo(path).Length > 0
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                        : new Dictionary<string, JsonElement>();
                return values;
            }
        }
        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            // Every set writes the whole file at once, whereas Unity keeps changes in memory until
            // Save is called or the application quits.
            Save();
        }
        public static void Save() { File.WriteAllText(path, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true })); }
        /// <summary>Forgets what was read, so the file is read again (a new start of the program).</summary>
        public static void Reload() { values = null; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0)
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
        public override string ToString() { return text; }
    }

    /// <summary>Loads the data files in the Resources folder beside the program.</summary>
    public static class Resources
    {
        /// <summary>
        /// The type is ignored: any file comes back as a TextAsset of its text, so Load&lt;T&gt;
        /// with another T throws an InvalidCastException where Unity returns null.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            // A missing Resources folder makes Directory.GetFiles throw, where Unity's Load
            // returns null.
            string file = Directory.GetFiles(dir, path + ".*").FirstOrDefault();
            return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = path };
        }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
    }

    /// <summary>Unity's JSON: public and [SerializeField] fields, nested classes, arrays and lists,
    /// enums as numbers; no properties.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) { var sb = new StringBuilder(); Write(obj, sb); return sb.ToString(); }
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            using (JsonDocument doc = JsonDocument.Parse(json)) return Read(doc.RootElement, type);
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            // GetFields with NonPublic leaves out private fields declared in base classes, so a
            // private [SerializeField] field of a base class is skipped, which Unity does
            // serialize.
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && !f.IsNotSerialized && Supported(f.FieldType));
        }

        /// <summary>
        /// Any class is accepted here; Unity serializes a field of a custom class type only when
        /// that class is marked [Serializable].
        /// </summary>
        static bool Supported(Type t)
        {
            if (t == typeof(object) || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t)) return false;
            if (t.IsArray) return Supported(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Supported(t.GetGenericArguments()[0]);
            return true;
        }

        static void Write(object value, StringBuilder sb)
        {
            switch (value)
            {
                case null: sb.Append("null"); return;
                case string s: sb.Append(JsonSerializer.Serialize(s)); return;
                case bool b: sb.Append(b ? "true" : "false"); return;
                case Enum e: sb.Append(Convert.ToInt64(e)); return;
                case float f: sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); return;
                case double d: sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case IConvertible c when value.GetType().IsPrimitive: sb.Append(c.ToString(CultureInfo.InvariantCulture)); return;
                case IList list:
                    sb.Append('[');
                    for (int i = 0; i < list.Count; i++) { if (i > 0) sb.Append(','); Write(list[i], sb); }
                    sb.Append(']');
                    return;
            }
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in Fields(value.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                sb.Append('"').Append(f.Name).Append("\":");
                Write(f.GetValue(value), sb);
            }
            sb.Append('}');
        }

        static object Read(JsonElement e, Type type)
        {
            if (e.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (type == typeof(bool)) return e.GetBoolean();
            if (type.IsEnum) return Enum.ToObject(type, e.GetInt64());
            if (type.IsPrimitive) return Convert.ChangeType(e.GetDouble(), type, CultureInfo.InvariantCulture);
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                var items = e.EnumerateArray().Select(i => Read(i, element)).ToList();
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                return array;
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement i in e.EnumerateArray()) list.Add(Read(i, type.GetGenericArguments()[0]));
                return list;
            }
            object obj = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            foreach (FieldInfo f in Fields(type))
                if (e.TryGetProperty(f.Name, out JsonElement v)) f.SetValue(obj, Read(v, f.FieldType));
            return obj;
        }
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        /// <summary>
        /// Plays nothing, unlike Unity: it only writes a line with the game object's name and
        /// AudioListener.volume times volume.
        /// </summary>
        public void Play() { PlayerLoop.output.WriteLine(string.Format(CultureInfo.InvariantCulture, "[sound] {0} at volume {1:0.0}", name, AudioListener.volume * volume)); }
    }
    public static class AudioListener { public static float volume = 1; }

    public class Texture2D : Object { public Texture2D(int width, int height) { } }
    public class Sprite : Object
    {
        /// <summary>
        /// Ignores texture, rect and pivot and returns an empty sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite(); }
    }

    public class GUIStyleState { public Color textColor; }
    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }
    public static class GUI
    {
        /// <summary>
        /// Only records the text, ignoring position and style, and draws nothing, unlike Unity.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { if (PlayerLoop.guiLabels != null) PlayerLoop.guiLabels.Add(text); }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) { return random.Next(min, max); }
        /// <summary>
        /// NextDouble stays below 1, so max is never returned, whereas Unity's float Range includes
        /// max.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180);
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Math.Clamp(t, 0, 1); }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color black { get { return new Color(0, 0, 0, 1); } }
        public static Color clear { get { return new Color(0, 0, 0, 0); } }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
        public Vector2 size { get { return new Vector2(width, height); } }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public static Vector2 one { get { return new Vector2(1, 1); } }
        public static Vector2 Scale(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0})", x, y); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 1e-10f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object o) { return o is Vector3 v && this == v; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode(); }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Math.Clamp(t, 0, 1); return a + (b - a) * t; }
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 velocity, float smoothTime)
        {
            return SmoothDamp(current, target, ref velocity, smoothTime, float.PositiveInfinity);
        }
        /// <summary>Critically damped spring towards target, at most maxSpeed a second.</summary>
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 velocity, float smoothTime, float maxSpeed)
        {
            float dt = Time.deltaTime;
            smoothTime = Math.Max(0.0001f, smoothTime);
            float omega = 2f / smoothTime, x = omega * dt;
            float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            Vector3 change = current - target, originalTo = target;
            float maxChange = maxSpeed * smoothTime, length = (float)Math.Sqrt(change.sqrMagnitude);
            if (length > maxChange) change = change * (maxChange / length);
            target = current - change;
            Vector3 temp = (velocity + change * omega) * dt;
            velocity = (velocity - temp * omega) * exp;
            Vector3 result = target + (change + temp) * exp;
            Vector3 a = originalTo - current, b = result - originalTo;
            if (a.x * b.x + a.y * b.y + a.z * b.z > 0) { result = originalTo; velocity = Vector3.zero; }
            return result;
        }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0}, {2:0.0})", x, y, z); }
    }

    /// <summary>Kept as Euler angles in degrees: the scripts only turn cards about single axes.</summary>
    public struct Quaternion
    {
        Vector3 euler;
        public static Quaternion identity { get { return new Quaternion(); } }
        public Vector3 eulerAngles { get { return euler; } }
        static float Norm(float a) { a %= 360; return a < 0 ? a + 360 : a; }
        public static Quaternion Euler(float x, float y, float z) { return new Quaternion { euler = new Vector3(Norm(x), Norm(y), Norm(z)) }; }
        public static Quaternion Euler(Vector3 v) { return Euler(v.x, v.y, v.z); }
        static float Toward(float from, float to, float step)
        {
            float delta = Norm(to - from);
            if (delta > 180) delta -= 360;
            return Math.Abs(delta) <= step ? to : from + Math.Sign(delta) * step;
        }
        /// <summary>
        /// Each axis steps by up to maxDegreesDelta on its own, so a turn about two axes can move
        /// further than the limit in all; Unity turns along the shortest arc by at most
        /// maxDegreesDelta.
        /// </summary>
        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            return Euler(Toward(from.euler.x, to.euler.x, maxDegreesDelta), Toward(from.euler.y, to.euler.y, maxDegreesDelta), Toward(from.euler.z, to.euler.z, maxDegreesDelta));
        }
        /// <summary>
        /// Compares Euler angles, so one rotation written two ways, such as Euler(180, 0, 0) and
        /// Euler(0, 180, 180), is unequal here but equal in Unity.
        /// </summary>
        public static bool operator ==(Quaternion a, Quaternion b) { return a.euler == b.euler; }
        public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }
        public override bool Equals(object o) { return o is Quaternion q && this == q; }
        public override int GetHashCode() { return euler.GetHashCode(); }
    }
}

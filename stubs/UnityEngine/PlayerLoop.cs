// Stand-in for the Unity player: runs the scene's lifecycle (Awake, OnEnable, Start, Update, OnGUI,
// coroutines, Invoke, Destroy) on frames of fixed game time, and stands in for the screen, mouse and
// keyboard by reading typed commands and printing what a person would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static bool isLoaded;
        internal static bool quit;
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static List<string> guiLabels;
        public static TextWriter output = Console.Out;

        internal class Invocation
        {
            internal string method;
            internal float time, repeat;
            internal Invocation(string method, float time, float repeat) { this.method = method; this.time = time; this.repeat = repeat; }
        }

        /// <summary>Unloads everything, as a new start of the player does.</summary>
        public static void Reset()
        {
            foreach (GameObject go in AllObjects().ToList()) go.destroyed = true;
            behaviours.Clear();
            created.Clear();
            destroyQueue.Clear();
            keysDown.Clear();
            isLoaded = quit = false;
            PlayerPrefs.Reload();
        }

        /// <summary>Keeps a game object out of the scene, as a prefab asset is.</summary>
        public static GameObject MakePrefab(GameObject go) { go.isAsset = true; return go; }

        /// <summary>Loads the scene built in code: Awake and OnEnable for every active object.</summary>
        public static void LoadScene()
        {
            isLoaded = true;
            foreach (GameObject root in Roots()) Awaken(root);
        }

        static IEnumerable<GameObject> Roots()
        {
            return AllObjects().Where(go => go.transform.parent == null && go.inScene).ToList();
        }

        static readonly List<WeakReference<GameObject>> created = new List<WeakReference<GameObject>>();
        internal static void Register(GameObject go) { created.Add(new WeakReference<GameObject>(go)); }
        static IEnumerable<GameObject> AllObjects()
        {
            foreach (var w in created) if (w.TryGetTarget(out GameObject go) && !go.destroyed) yield return go;
        }

        internal static void Awaken(GameObject go)
        {
            if (!isLoaded || !go.inScene || !go.activeInHierarchy) return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList()) Wake(b);
            foreach (Transform child in go.transform) Awaken(child.gameObject);
        }

        internal static void Track(MonoBehaviour b) { if (!behaviours.Contains(b)) behaviours.Add(b); }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.gameObject.activeInHierarchy || b.destroyed) return;
            if (!behaviours.Contains(b)) behaviours.Add(b);
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabled && b.gameObject.activeInHierarchy && !b.destroyed) Call(b, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (!isLoaded || !go.inScene) return;
            if (nowActive) { Awaken(go); return; }
            // A deactivated object's coroutines stop, as in Unity.
            foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                b.StopAllCoroutines();
                if (b.awoken && b.enabled) Call(b, "OnDisable");
            }
        }

        internal static void Call(MonoBehaviour b, string name)
        {
            MethodInfo m = Find(b.GetType(), name);
            if (m == null) return;
            // The return value is dropped, so a Start declared as IEnumerator only creates its
            // enumerator and its body never runs, while Unity runs such a Start as a coroutine.
            try { m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            MethodInfo m = null;
            for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }

        /// <summary>One frame: Start, Update, coroutines, Invoke, then the Destroy calls of the frame.</summary>
        public static void Frame()
        {
            Time.frameCount++;
            // Each frame advances game time by exactly Time.deltaTime, whatever the wall clock
            // does, while Unity's frames take the real time that has passed; PlayRealTime only
            // paces these frames to the clock.
            Time.time += Time.deltaTime;
            NetworkPump?.Invoke();
            var live = behaviours.Where(b => !b.destroyed && b.isActiveAndEnabled).ToList();
            foreach (var b in live) if (!b.started && !b.destroyed) { b.started = true; Call(b, "Start"); }
            foreach (var b in live) if (b.started && !b.destroyed && b.isActiveAndEnabled) Call(b, "Update");
            foreach (var b in behaviours.ToList())
            {
                if (b.destroyed) continue;
                foreach (var c in b.coroutines.ToList()) if (!c.done && c.Ready()) c.Step();
                foreach (var i in b.invokes.ToList())
                {
                    if (Time.time < i.time - 1e-4f || !b.invokes.Contains(i)) continue;
                    if (i.repeat < 0) b.invokes.Remove(i); else i.time += i.repeat;
                    MethodInfo m = b.GetType().GetMethod(i.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    try { m.Invoke(b, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                }
            }
            keysDown.Clear();
            foreach (Object o in destroyQueue.ToList()) DestroyNow(o);
            destroyQueue.Clear();
            behaviours.RemoveAll(b => b.destroyed);
        }

        internal static Action NetworkPump;

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyNow(c);
                if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
                go.destroyed = true;
                return;
            }
            if (o is MonoBehaviour b && b.awoken)
            {
                if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnDisable");
                Call(b, "OnDestroy");
            }
            if (o is MonoBehaviour mb) { mb.coroutines.Clear(); mb.invokes.Clear(); }
            if (o is Component comp && !(o is Transform)) comp.gameObject.components.Remove(comp);
            o.destroyed = true;
        }

        public static void Run(float seconds)
        {
            float until = Time.time + seconds;
            while (Time.time < until - 1e-4f && !quit) Frame();
        }

        // ------------------------------------------------------------------
        // The screen, the mouse and the keyboard
        // ------------------------------------------------------------------

        /// <summary>Reads commands until quit or Application.Quit; the README lists them.</summary>
        public static void Play(TextReader input)
        {
            if (!isLoaded) LoadScene();
            Run(1);
            PrintScreen();
            string line;
            while (!quit && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "" || line.StartsWith("#")) continue;
                output.WriteLine("> " + line);
                try { Execute(line); }
                catch (Exception e) { output.WriteLine("! " + e.Message); }
            }
        }

        /// <summary>
        /// For a server: frames run on the clock, and commands are read beside them; `wait` only
        /// lets the clock run. Ends on quit or Application.Quit, not at the end of the input.
        /// </summary>
        public static void PlayRealTime(TextReader input)
        {
            if (!isLoaded) LoadScene();
            var lines = new System.Collections.Concurrent.ConcurrentQueue<string>();
            new System.Threading.Thread(() => { string l; while ((l = input.ReadLine()) != null) lines.Enqueue(l); }) { IsBackground = true }.Start();
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double busyUntil = 0;
            while (!quit)
            {
                Frame();
                while (!quit && clock.Elapsed.TotalSeconds >= busyUntil && lines.TryDequeue(out string line))
                {
                    line = line.Trim();
                    if (line == "" || line.StartsWith("#")) continue;
                    output.WriteLine("> " + line);
                    if (line.StartsWith("wait ")) { busyUntil = clock.Elapsed.TotalSeconds + double.Parse(line.Substring(5), CultureInfo.InvariantCulture); continue; }
                    try { Execute(line); } catch (Exception e) { output.WriteLine("! " + e.Message); }
                }
                double next = Time.frameCount * (double)Time.deltaTime - clock.Elapsed.TotalSeconds;
                if (next > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(next));
            }
        }

        public static void Execute(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string command = words[0];
            switch (command)
            {
                case "screen": PrintScreen(); return;
                case "quit": quit = true; return;
                case "wait": Run(float.Parse(words[1], CultureInfo.InvariantCulture)); return;
                case "key": keysDown.Add((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); Frame(); Frame(); return;
            }
            GameObject target = FindObject(words[1]);
            if (target == null) throw new ArgumentException("no active object " + words[1]);
            if (command == "click") Click(target);
            else if (command == "type") TypeText(target, string.Join(" ", words.Skip(2)));
            else if (command == "choose") target.GetComponentInChildren<Dropdown>().value = int.Parse(words[2]);
            else if (command == "drag") Drag(target, new Vector2(float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture)));
            else throw new ArgumentException("unknown command " + command);
            Frame();
            Frame();
        }

        public static GameObject FindObject(string key)
        {
            var active = AllObjects().Where(go => go.inScene && go.activeInHierarchy).ToList();
            if (key.StartsWith("#")) return active.FirstOrDefault(go => "#" + go.screenId == key);
            return active.FirstOrDefault(go => PathOf(go) == key)
                ?? active.FirstOrDefault(go => PathOf(go).EndsWith("/" + key) || go.name == key);
        }

        static string PathOf(GameObject go)
        {
            return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
        }

        static bool BlocksRaycasts(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && !g.blocksRaycasts) return false;
            }
            return true;
        }

        static void Execute<T>(GameObject go, Action<T> handler) where T : class
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                T[] handlers = t.gameObject.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();
                if (handlers.Length == 0) continue;
                foreach (T h in handlers) handler(h);
                return;
            }
        }

        public static void Click(GameObject go)
        {
            if (!BlocksRaycasts(go)) throw new InvalidOperationException(go.name + " does not take clicks");
            var data = new PointerEventData(null) { position = go.transform.position, pressPosition = go.transform.position };
            // No OnPointerUp is sent between down and click, unlike Unity's event system, and no
            // raycast picks the object, so the named object receives the events even where
            // something else covers it.
            Execute<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            Execute<IPointerClickHandler>(go, h => h.OnPointerClick(data));
        }

        public static void Drag(GameObject go, Vector2 point)
        {
            var data = new PointerEventData(null) { position = go.transform.position, pressPosition = go.transform.position };
            Execute<IBeginDragHandler>(go, h => h.OnBeginDrag(data));
            data.position = point;
            for (int i = 0; i < 30; i++) { Execute<IDragHandler>(go, h => h.OnDrag(data)); Frame(); }
            Execute<IEndDragHandler>(go, h => h.OnEndDrag(data));
        }

        static void TypeText(GameObject go, string text)
        {
            InputField field = go.GetComponentInChildren<InputField>();
            field.text = text;
            field.onEndEdit.Invoke(text);
        }

        public static void PrintScreen()
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "== screen {0}x{1} {2}, time {3:0.00}s ==", Screen.width, Screen.height, Screen.orientation, Time.time));
            foreach (GameObject root in Roots()) Print(root, 0, sb);
            guiLabels = new List<string>();
            // OnGUI runs only while the screen is printed, once per print, while Unity calls it at
            // least once every frame.
            foreach (var b in behaviours.Where(b => !b.destroyed && b.isActiveAndEnabled).ToList()) Call(b, "OnGUI");
            foreach (string label in guiLabels) sb.AppendLine("[gui] " + label);
            guiLabels = null;
            output.Write(sb.ToString());
            output.Flush();
        }

        static void Print(GameObject go, int depth, StringBuilder sb, string prefix = null)
        {
            if (!go.activeSelf) return;
            var parts = new List<string>();
            foreach (Component c in go.components)
            {
                if (c is Text text && text.enabled && text.text != "") parts.Add("\"" + text.text.Replace("\n", "\\n") + "\"");
                else if (c is Image image && image.overrideSprite != null && image.color.a > 0) parts.Add("[" + image.overrideSprite.name + "]");
                else if (c is Button button) parts.Add(button.interactable ? "<button>" : "<button off>");
                else if (c is Toggle toggle) parts.Add(toggle.isOn ? "<x>" : "< >");
                else if (c is InputField field) parts.Add("<input \"" + field.text + "\">");
                else if (c is Dropdown dd) parts.Add("<choose " + dd.value + ": " + string.Join(" | ", dd.options.Select(o => o.text)) + ">");
                else if (c is CanvasGroup g && g.alpha == 0) parts.Add("(transparent)");
            }
            string line = (prefix ?? "") + go.name;
            // An object that shows nothing itself and holds one object is printed on that one's
            // line, with the id of the last.
            if (parts.Count == 0 && go.transform.childCount == 1 && go.transform.GetChild(0).gameObject.activeSelf)
            {
                Print(go.transform.GetChild(0).gameObject, depth, sb, line + "/");
                return;
            }
            sb.Append(' ', depth * 2).Append('#').Append(go.screenId).Append(' ').Append(line);
            if (parts.Count > 0) sb.Append(' ').Append(string.Join(" ", parts));
            sb.AppendLine();
            foreach (Transform child in go.transform) Print(child.gameObject, depth + 1, sb);
        }
    }
}

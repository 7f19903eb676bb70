// Stand-in for the Unity engine: objects, game objects, components, transforms and behaviours.
// Only the members that the project's scripts call; lifecycle calls are made by PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal readonly int instanceId = ++lastId;
        [NonSerialized] string objectName = "";
        static int lastId;

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public int GetInstanceID() { return instanceId; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o) { return o is Object u ? this == u : (o == null && IsNull(this)); }
        public override int GetHashCode() { return instanceId; }
        public override string ToString() { return name; }

        public static void Destroy(Object o) { if (!IsNull(o)) PlayerLoop.destroyQueue.Add(o); }
        /// <summary>
        /// Does nothing in this stub, while Unity keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a game object or a component can be copied here: any other Object, such as a
            // ScriptableObject, fails this cast with an InvalidCastException, while Unity copies
            // it.
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = Cloner.Clone(source, map);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            PlayerLoop.Awaken(copy);
            return (T)map[original];
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute { public string menuName; }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal readonly int screenId = ++lastScreenId;
        static int lastScreenId;
        bool active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            PlayerLoop.Register(this);
            // Every game object gets a RectTransform as its transform here, UI or not, so a cast
            // of transform to RectTransform succeeds where Unity would fail for a plain new
            // GameObject, which gets a Transform.
            var t = new RectTransform();
            t.gameObject = this;
            components.Add(t);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        internal bool inScene { get { return !transform.root.gameObject.isAsset && !destroyed; } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) PlayerLoop.ActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b && inScene && activeInHierarchy && PlayerLoop.isLoaded) PlayerLoop.Wake(b);
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.ToArray();
        }
        // The object asked is searched even when its parent is hidden; below it, hidden objects
        // are passed over unless includeInactive.
        static void Collect<T>(GameObject go, List<T> list, bool includeInactive)
        {
            list.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform)
                if (includeInactive || child.gameObject.activeSelf) Collect(child.gameObject, list, includeInactive);
        }
        /// <summary>
        /// Parents are searched whether active or not here; Unity's GetComponentInParent without
        /// includeInactive returns components only from active game objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;
        public GameObject gameObject { get { return owner; } internal set { owner = value; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }
        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform) return;
            bool was = gameObject.activeInHierarchy, wasInScene = gameObject.inScene;
            Vector3 world = position;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            // Only the position is kept in world space here; Unity also keeps the world rotation
            // and scale when worldPositionStays is true.
            if (worldPositionStays) position = world;
            if (!wasInScene) return;
            if (was != gameObject.activeInHierarchy) PlayerLoop.ActivationChanged(gameObject, !was);
        }
        public void SetAsLastSibling() { if (parentTransform != null) { parentTransform.children.Remove(this); parentTransform.children.Add(this); } }
        public void SetAsFirstSibling() { if (parentTransform != null) { parentTransform.children.Remove(this); parentTransform.children.Insert(0, this); } }
        public int GetSiblingIndex() { return parentTransform == null ? 0 : parentTransform.children.IndexOf(this); }

        public Vector3 position
        {
            // World position is the parent's position plus localPosition, with the parents'
            // rotation and scale ignored; Unity applies them, so a local (1, 0, 0) under a parent
            // at the origin with scale 2 is x 1 here but x 2 in Unity.
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }
        /// <summary>
        /// Gets and sets the local rotation, whereas Unity's rotation is the world rotation,
        /// combined with every parent's.
        /// </summary>
        public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }
        public Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); } }
        /// <summary>
        /// Only the world position is subtracted; Unity also undoes rotation and scale, so the
        /// result differs under any turned or scaled transform.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 point) { return point - position; }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);
        /// <summary>
        /// The anchored position is the local position itself here, with anchors and the parent's
        /// size ignored; in Unity it is measured from the anchor reference point, so the two agree
        /// only when the anchors meet at the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
        /// <summary>
        /// The size is sizeDelta alone here, and offsetMin and offsetMax below follow the same
        /// rule; in Unity sizeDelta is added to the span between the anchors, so with anchors apart
        /// Unity gives other values.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
    }

    public class Behaviour : Component
    {
        [NonSerialized] bool isEnabled = true;
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour b && gameObject.inScene && gameObject.activeInHierarchy && b.awoken)
                    PlayerLoop.Call(b, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled { get { return isEnabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        [NonSerialized] internal readonly List<PlayerLoop.Invocation> invokes = new List<PlayerLoop.Invocation>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // As Unity: an inactive object starts no coroutine.
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            PlayerLoop.Track(this);
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in coroutines.Where(c => c.routine == routine).ToList()) c.Stop(); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToList()) c.Stop(); }

        public void Invoke(string methodName, float time) { PlayerLoop.Track(this); invokes.Add(new PlayerLoop.Invocation(methodName, Time.time + time, -1)); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { PlayerLoop.Track(this); invokes.Add(new PlayerLoop.Invocation(methodName, Time.time + time, repeatRate)); }
        public void CancelInvoke() { invokes.Clear(); }
        public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.method == methodName); }
        public bool IsInvoking(string methodName) { return invokes.Any(i => i.method == methodName); }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object; Unity also calls the new ScriptableObject's Awake and
        /// OnEnable, which this call does not do.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject { return Activator.CreateInstance<T>(); }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// True at once in this base class, while in Unity isDone stays false until the operation
        /// has finished.
        /// </summary>
        public virtual bool isDone { get { return true; } }
        // Game time runs faster than the clock, so a frame waits for the network to answer.
        internal virtual void WaitForCompletion() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        object waitingOn;
        float resumeTime;
        int resumeFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal void Stop() { done = true; owner.coroutines.Remove(this); }

        internal bool Ready()
        {
            if (waitingOn is Coroutine c) return c.done;
            if (waitingOn is AsyncOperation op) { op.WaitForCompletion(); return op.isDone; }
            if (waitingOn is WaitForSeconds) return Time.time >= resumeTime - 1e-4f;
            return Time.frameCount >= resumeFrame;
        }

        internal void Step()
        {
            if (done) return;
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { Stop(); return; }
            object current = routine.Current;
            waitingOn = current;
            resumeFrame = Time.frameCount + 1;
            if (current is WaitForSeconds w) resumeTime = Time.time + w.seconds;
            else if (current is IEnumerator nested) waitingOn = owner.StartCoroutine(nested);
        }
    }

    // Copies a game object tree as Instantiate does: serialized fields are copied, links into the
    // copied tree point into the copy, events lose their runtime listeners.
    static class Cloner
    {
        internal static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
        {
            var copies = new List<(Component from, Component to)>();
            GameObject root = CloneTree(source, null, map, copies);
            foreach (var (from, to) in copies) CopyFields(from, to, map);
            return root;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> copies)
        {
            var go = new GameObject(source.name);
            map[source] = go;
            if (!source.activeSelf) go.SetActive(false);
            map[source.transform] = go.transform;
            copies.Add((source.transform, go.transform));
            foreach (Component c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType());
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                copies.Add((c, copy));
            }
            if (parent != null) { go.transform.parentTransform = parent; parent.children.Add(go.transform); }
            foreach (Transform child in source.transform) CloneTree(child.gameObject, go.transform, map, copies);
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            if (value is Events.UnityEventBase) return Activator.CreateInstance(value.GetType());
            if (value is Array a)
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            // Any other object, such as an instance of a plain serializable class, is shared by
            // the original and the copy; Unity gives the copy its own instance of such a field.
            return value;
        }
    }
}

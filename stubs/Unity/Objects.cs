// Stand-in for the Unity engine (not Unity itself): objects, components and the frame loop that
// the scripts in src/ run in. Awake and OnEnable run when a component is added to a scene object,
// Start before its first Update, then Update and OnGUI every frame, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name = "";
        internal bool destroyed;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            GameObject copy = Engine.Clone(source, null);
            return original is Component ? (T)(Object)copy.GetComponent(original.GetType()) : (T)(Object)copy;
        }

        public static void Destroy(Object obj, float delay = 0f) => Engine.Destroy(obj, delay);
        public static void DontDestroyOnLoad(Object obj) => (obj is Component c ? c.gameObject : (GameObject)obj).keepOnLoad = true;
        public static T FindObjectOfType<T>() where T : Object => Engine.Components<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true, inScene, keepOnLoad;
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name = "GameObject") : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            transform = AddComponent<Transform>();
            if (inScene) Engine.objects.Add(this);
        }

        /// <summary>An object that is not in the scene, as a prefab asset is.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name, false);
        public bool isPrefabAsset => !inScene;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            if (!inScene) return;
            // Unlike Unity, which sends OnDisable only to enabled behaviours on objects that were
            // active in the hierarchy, this stub hands every Behaviour under the object to
            // Engine.Enable when activated, or calls OnDisable on each when deactivated, whatever
            // its own enabled flag or its children's active flags.
            foreach (Behaviour b in transform.AllInHierarchy().SelectMany(g => g.components).OfType<Behaviour>())
                if (value) Engine.Enable(b); else Engine.Call(b, "OnDisable");
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            component.name = name;
            Engine.FillSerializable(component);
            components.Add(component);
            component.OnAdded();
            if (inScene) Engine.Awaken(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
            {
                MethodInfo method = Engine.FindMethod(b.GetType(), methodName);
                if (method == null) continue;
                method.Invoke(b, method.GetParameters().Length == 0 ? null : new[] { value });
                received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        internal virtual void OnAdded() { }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        internal bool started;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (!gameObject.inScene || !gameObject.activeInHierarchy) return;
                if (value) Engine.Enable(this); else Engine.Call(this, "OnDisable");
            }
        }

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public static void print(object message) => Debug.Log(message);
    }

    public sealed class Coroutine
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        float waitUntil;
        internal bool done;

        internal Coroutine(IEnumerator routine) => stack.Push(routine);

        internal void Step()
        {
            if (Time.time < waitUntil) return;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (top is CustomYieldInstruction wait && wait.keepWaiting) return;
                if (!top.MoveNext()) { stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds w: waitUntil = Time.time + w.seconds; return;
                    case IEnumerator nested: stack.Push(nested); break;
                    default: return;
                }
            }
            done = true;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// Setting the parent here leaves localPosition unchanged, so the world position moves with
        /// the new parent, whereas Unity's parent setter keeps the world position and recomputes
        /// the local one.
        /// </summary>
        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
            }
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        /// <summary>
        /// With no rotation in this stub, the world position is the parent's position plus the
        /// local position scaled by the parent's lossyScale, while Unity also applies the parents'
        /// rotations.
        /// </summary>
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);
            set => localPosition = parent == null ? value : Vector3.Unscale(value - parent.position, parent.lossyScale);
        }

        internal IEnumerable<GameObject> AllInHierarchy() =>
            new[] { gameObject }.Concat(children.SelectMany(c => c.AllInHierarchy()));
    }
}

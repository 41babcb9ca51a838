// Stand-in for the Unity engine (not Unity itself): the player loop that a host drives one frame at
// a time, Instantiate's cloning, Destroy, scene loading and the main thread's queue.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object target, float at)> destroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly MainThreadContext context = new MainThreadContext();
        static readonly HashSet<Behaviour> awoken = new HashSet<Behaviour>();
        static string pendingScene;

        /// <summary>Builds the objects of the scene named, as a scene file would; set by the host.</summary>
        public static Action<string> sceneBuilder;

        public static IEnumerable<T> Components<T>() =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToList();

        /// <summary>Runs one frame: queued main-thread work, Start, Update, coroutines, OnGUI, destroys, scene loads.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            context.RunPending();

            List<MonoBehaviour> behaviours = Components<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in behaviours)
                if (!b.started && b.isActiveAndEnabled && !b.destroyed) { b.started = true; Call(b, "Start"); }
            foreach (MonoBehaviour b in behaviours)
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Call(b, "Update");
            foreach (MonoBehaviour b in behaviours)
            {
                foreach (Coroutine c in b.coroutines.ToList()) if (!b.destroyed) Guard(c.Step);
                b.coroutines.RemoveAll(c => c.done);
            }

            GUI.BeginFrame();
            foreach (MonoBehaviour b in Components<MonoBehaviour>())
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Call(b, "OnGUI");
            GUI.EndFrame();
            Input.EndFrame();

            foreach (var d in destroys.Where(d => d.at <= Time.time).ToList())
            {
                destroys.Remove(d);
                DestroyNow(d.target);
            }

            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                foreach (GameObject o in objects.Where(o => !o.keepOnLoad && o.transform.parent == null).ToList()) DestroyNow(o);
                sceneBuilder?.Invoke(scene);
            }
        }

        /// <summary>Removes every object, as a fresh start of the player does.</summary>
        public static void Reset()
        {
            foreach (GameObject o in objects.ToList()) DestroyNow(o);
            destroys.Clear();
            pendingScene = null;
            context.RunPending();
        }

        internal static void LoadScene(string sceneName) => pendingScene = sceneName;

        internal static void Awaken(Component component)
        {
            if (component is Behaviour b && component.gameObject.activeInHierarchy) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            if (awoken.Add(b)) Call(b, "Awake");
            if (b.enabled && !b.destroyed) Call(b, "OnEnable");
        }

        internal static void Destroy(Object target, float delay)
        {
            if (target is null) return;
            destroys.Add((target, Time.time + Math.Max(delay, 0f)));
        }

        static void DestroyNow(Object target)
        {
            if (target.destroyed) return;
            if (target is GameObject go)
            {
                go.destroyed = true;
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyNow(c);
                go.transform.parent = null;
                objects.Remove(go);
            }
            else if (target is Component c)
            {
                if (c is Behaviour b && c.gameObject.activeInHierarchy && b.enabled && awoken.Contains(b)) Call(b, "OnDisable");
                if (c is Behaviour a && awoken.Remove(a)) Call(a, "OnDestroy");
                if (c is Transform && !c.gameObject.destroyed) { DestroyNow(c.gameObject); return; }
            }
            target.destroyed = true;
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            return methods[(type, name)] = found;
        }

        internal static void Call(object target, string name)
        {
            MethodInfo method = FindMethod(target.GetType(), name);
            // A Start, Update or other message written as an IEnumerator is only called here, so
            // its body never runs, while Unity runs an IEnumerator Start as a coroutine.
            if (method != null && method.GetParameters().Length == 0) Guard(() => method.Invoke(target, null));
        }

        /// <summary>An exception in a script is logged and the frame goes on, as in Unity.</summary>
        static void Guard(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        static bool IsSerializableClass(Type t) =>
            t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
            && t.GetConstructor(Type.EmptyTypes) != null;

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) yield return f;
        }

        /// <summary>As Unity's serializer does, null strings, lists and [Serializable] fields are filled.</summary>
        internal static void FillSerializable(object target)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                object value = f.GetValue(target);
                // Unity also gives a null serialized array field an empty array, but here only
                // strings, List<T> and [Serializable] classes are filled.
                if (value == null)
                {
                    if (f.FieldType == typeof(string)) f.SetValue(target, "");
                    else if (IsSerializableClass(f.FieldType) || (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
                        f.SetValue(target, value = Activator.CreateInstance(f.FieldType));
                }
                if (value != null && IsSerializableClass(value.GetType())) FillSerializable(value);
            }
        }

        internal static GameObject Clone(GameObject source, Transform parent)
        {
            var map = new Dictionary<object, object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject root = CloneTree(source, parent, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                if (from is Behaviour fb) ((Behaviour)to).enabledField = fb.enabledField;
                foreach (FieldInfo f in SerializedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
            foreach (GameObject o in root.transform.AllInHierarchy())
            {
                o.inScene = true;
                objects.Add(o);
            }
            foreach (GameObject o in root.transform.AllInHierarchy().ToList())
                foreach (Component c in o.components.ToList()) Awaken(c);
            return root;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name, false) { activeSelf = source.activeSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.parent = parent;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.gameObject = copy;
                clone.name = copy.name;
                copy.components.Add(clone);
                map[c] = clone;
                pairs.Add((c, clone));
            }
            foreach (Transform child in source.transform.children) CloneTree(child.gameObject, copy.transform, map, pairs);
            return copy;
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object) return map.TryGetValue(value, out object mapped) ? mapped : value;
            if (value is IList list && value.GetType().GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            // A field holding an object of a class without [Serializable] keeps the very same
            // reference in the clone here, while Unity does not serialize such a field, so its
            // Instantiate leaves the clone's field at what the clone's constructor set.
            if (!IsSerializableClass(value.GetType())) return value;
            object result = Activator.CreateInstance(value.GetType());
            foreach (FieldInfo f in SerializedFields(value.GetType())) f.SetValue(result, CopyValue(f.GetValue(value), map));
            return result;
        }

        /// <summary>Work posted from other threads (awaits, network readers) runs here, on the main thread.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            /// <summary>
            /// Send only queues the work and returns at once here, while Unity's main-thread
            /// context runs it directly when called on the main thread and otherwise waits until it
            /// has run.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => Post(d, state);
            public override SynchronizationContext CreateCopy() => this;

            public void RunPending()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--) Guard(() => item.Item1(item.Item2));
            }
        }
    }
}

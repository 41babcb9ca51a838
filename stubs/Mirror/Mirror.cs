// Stand-in for the Mirror networking library (not Mirror itself): one process acting as the host,
// so a [Command] runs where it is called and a SyncList is the same list for every player.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute { }

    public class SyncList<T> : IList<T>, IList
    {
        readonly List<T> items = new List<T>();
        public int Count => items.Count;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public void Add(T item) => items.Add(item);
        public void RemoveAt(int index) => items.RemoveAt(index);
        public void Clear() => items.Clear();
        public bool Contains(T item) => items.Contains(item);
        public int IndexOf(T item) => items.IndexOf(item);
        public void Insert(int index, T item) => items.Insert(index, item);
        public bool Remove(T item) => items.Remove(item);
        public void CopyTo(T[] array, int index) => items.CopyTo(array, index);
        public bool IsReadOnly => false;
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
        object IList.this[int index] { get => items[index]; set => items[index] = (T)value; }
        int IList.Add(object value) { items.Add((T)value); return items.Count - 1; }
        bool IList.Contains(object value) => items.Contains((T)value);
        int IList.IndexOf(object value) => items.IndexOf((T)value);
        void IList.Insert(int index, object value) => items.Insert(index, (T)value);
        void IList.Remove(object value) => items.Remove((T)value);
        bool IList.IsFixedSize => false;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
        void ICollection.CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isLocalPlayer { get; internal set; }
        public uint netId { get; internal set; }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        void OnDestroy() { if (netId != 0) OnStopClient(); }
    }

    public static class NetworkServer
    {
        static uint nextNetId = 1;

        /// <summary>Spawns an object that another connection owns: it gets a net id and starts as a client.</summary>
        public static void Spawn(GameObject obj) => Spawn(obj, false);

        internal static void Spawn(GameObject obj, bool local)
        {
            uint id = nextNetId++;
            foreach (NetworkBehaviour behaviour in obj.GetComponents<NetworkBehaviour>())
            {
                behaviour.netId = id;
                behaviour.isLocalPlayer = local;
                behaviour.OnStartClient();
            }
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public GameObject playerPrefab;

        /// <summary>Starts the server and its local client, whose player is spawned from playerPrefab.</summary>
        public virtual void StartHost()
        {
            if (playerPrefab != null) NetworkServer.Spawn(Instantiate(playerPrefab), true);
        }
    }
}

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

    public class SyncList<T> : IEnumerable<T>
    {
        readonly List<T> items = new List<T>();
        public int Count => items.Count;
        public T this[int index] => items[index];
        public void Add(T item) => items.Add(item);
        public void RemoveAt(int index) => items.RemoveAt(index);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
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

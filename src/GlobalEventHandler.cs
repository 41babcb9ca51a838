using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands each event to every registered RegisterForGlobalEvents object.
/// </summary>
public class GlobalEventHandler : MonoBehaviour
{
    public static GlobalEventHandler instance;

    public List<GameObject> listeners = new List<GameObject>();

    void Awake()
    {
        instance = this;
    }

    public void AddListener(GameObject listener)
    {
        if (!listeners.Contains(listener))
        {
            listeners.Add(listener);
        }
    }

    /// <summary>
    /// The event is "name" or "name:values"; destroyed listeners are dropped.
    /// </summary>
    public void FireEvent(string eventId)
    {
        listeners.RemoveAll(listener => listener == null);
        foreach (GameObject listener in listeners.ToArray())
        {
            foreach (RegisterForGlobalEvents register in listener.GetComponents<RegisterForGlobalEvents>())
            {
                register.OnGlobalEvent(eventId);
            }
        }
    }
}

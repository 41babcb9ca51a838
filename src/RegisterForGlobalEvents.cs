/*
 * Registers its GameObject with GlobalEventHandler, retrying each frame until the handler exists,
 * and then reacts to event strings of the form "call:arg:arg". OnGlobalEvent matches the part
 * before the first colon against responders, which enable a behaviour or activate a tween. It also
 * matches objects, which receive SendMessage with the remaining parts as the argument.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TimedEvent
{
    public string eventId;
    public float delay = 0.0f;
    public float liveTime = 0.0f;
}

public class RegisterForGlobalEvents : MonoBehaviour
{
    public List<GlobalListenerPair> responders = new List<GlobalListenerPair>();
    public List<GlobalListenerObjectRef> objects = new List<GlobalListenerObjectRef>();
    /// <summary>
    /// Cleared after the first successful AddListener, so registration happens once.
    /// </summary>
    bool shouldAttemptRegister = true;

    public bool GetShouldAttemptToRegister()
        {
            return shouldAttemptRegister;
        }

    GameObject _gameObject;

    void Awake()
    {
        _gameObject = gameObject;
    }

    void Start()
    {
        AttemptToRegister();
    }

    void Update()
    {
        AttemptToRegister();
    }

    void AttemptToRegister()
    {
        if (GlobalEventHandler.instance != null && shouldAttemptRegister)
        {
            
            GlobalEventHandler.instance.AddListener(gameObject);
            shouldAttemptRegister = false;
        }
    }

    public void OnGlobalEvent(string eventId)
    {
        // Example: "score:10:x" gives call "score" and argument "10:x". Empty pieces between
        // colons are dropped, so "score::10" passes "10".
        string[] parts = eventId.Split(new string[] {":"}, System.StringSplitOptions.RemoveEmptyEntries);
        foreach (GlobalListenerPair behaviourPair in responders)
        {
            if (behaviourPair.call == parts[0])
            {
                // TweenAnimation responders are activated; any other behaviour is simply enabled.
                if (behaviourPair.behaviour is TweenAnimation)
                {
                    ((TweenAnimation)behaviourPair.behaviour).Activate();
                }
                else
                {
                    behaviourPair.behaviour.enabled = true;
                }
                
            }
            
        }

        foreach(GlobalListenerObjectRef objRef in objects)
        {
            if (objRef.call == parts[0])
            {
                // A missing target falls back to this GameObject and an empty function name falls
                // back to the call name. Targets without that method are ignored.
                GameObject obj = objRef.obj != null ? objRef.obj : _gameObject;
                string functionName = objRef.functionName != "" ? objRef.functionName : objRef.call;
                if (parts.Length > 1)
                {
                    string values = "";
                    for (int i = 1; i < parts.Length; i++)
                    {
                        values += parts[i];
                        if (i < parts.Length - 1)
                        {
                            values += ":";
                        }
                    }
                    obj.SendMessage(functionName, values, SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    obj.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}

[System.Serializable]
public class GlobalListenerPair
{
    public string call;
    public MonoBehaviour behaviour;
}

[System.Serializable]
public class GlobalListenerObjectRef
{
    public string call;
    public string functionName;
    public GameObject obj;
}

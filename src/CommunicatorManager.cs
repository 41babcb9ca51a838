using UnityEngine;

/// <summary>
/// Lives in the first scene and survives scene loads, so every screen can read the version.
/// </summary>
public class CommunicatorManager : MonoBehaviour
{
    public static CommunicatorManager instance;

    // Dot-separated numbers; FileWrangler picks the background colour from them.
    public string versionId = "0.12.0";

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }
}

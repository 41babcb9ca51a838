using UnityEngine;

/// <summary>
/// A music file and its loaded clip. An empty name stands for no clip.
/// </summary>
[System.Serializable]
public class AudioClipListing
{
    public string name = "";
    public string path = "";
    public AudioClip clip;
}

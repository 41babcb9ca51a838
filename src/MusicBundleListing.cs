using System.Collections.Generic;

/// <summary>
/// The tracks of one music folder, and its optional ending track.
/// </summary>
[System.Serializable]
public class MusicBundleListing
{
    public string name = "";
    public List<AudioClipListing> audioClips = new List<AudioClipListing>();
    public AudioClipListing endingClip = new AudioClipListing();

    public void AddClip(AudioClipListing listing)
    {
        audioClips.Add(listing);
    }

    public int TrackCount()
    {
        return audioClips.Count;
    }
}

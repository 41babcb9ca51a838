/// <summary>
/// The music line ("!!") of the progress file, and the one-shot flags drawn from its changes.
/// </summary>
[System.Serializable]
public class MusicOutputState
{
    public bool shouldUseExternalMusic;
    public int loadState;
    public int deathCount;
    public int updateCheckNumber;
    public bool rushIsComplete;

    public bool shouldFadeOut;
    public bool shouldBumpTrack;
}

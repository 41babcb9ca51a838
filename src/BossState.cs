using UnityEngine;

/// <summary>
/// One boss of the rush: its ids, its progress from the mod, and its saved times.
/// </summary>
[System.Serializable]
public class BossState
{
    public string name = "";
    public int gameId;
    public int zoneId;
    public int actId;

    public bool isIncluded;
    public bool isFocused;
    public bool isComplete;
    public bool hasBegun;
    public int elapsedFrames;
    public int spawnedIndex;
    public int completedIndex;

    // The best time ever logged for this boss alone, and its split in the best whole run; 0 is none.
    public int bestFrames;
    public int framesInBestRun;

    public AudioClipListing audioClip = new AudioClipListing();

    /// <summary>
    /// Frames behind the best run's split; below zero is ahead.
    /// </summary>
    public int ComparisonToSplit()
    {
        return elapsedFrames - framesInBestRun;
    }

    /// <summary>
    /// The difference with the best run's split, written as StateTracker writes the run's
    /// difference; empty while there is no best run.
    /// </summary>
    public string SplitDifference()
    {
        if (framesInBestRun == 0)
        {
            return "";
        }
        int frames = ComparisonToSplit();
        float seconds = frames / 60f;
        string sign = frames >= 0 ? "+" : "-";
        if (Mathf.Abs(seconds) < AppConstants.MAX_SECONDS_BEHIND_ACT_TO_HIDE)
        {
            return sign + "0.0";
        }
        if (Mathf.Abs(seconds) < AppConstants.MAX_SECONDS_BEHIND_ACT_TO_SHOW_TENTH)
        {
            return sign + Mathf.Abs(seconds).ToString("0.0");
        }
        if (Mathf.Abs(seconds) > AppConstants.MAX_SECONDS_BEHIND_ACT_TO_SHOW_SECONDS)
        {
            return sign + MathExtra.TimeInMinutesAndSeconds(Mathf.Abs(seconds));
        }
        return sign + Mathf.Abs(Mathf.RoundToInt(seconds));
    }

    /// <summary>
    /// Gold for a split faster than any before it, else red when behind the best run and green
    /// when level or ahead.
    /// </summary>
    public Color SplitColour()
    {
        if (bestFrames > 0 && elapsedFrames < bestFrames)
        {
            return new Color(1.0f, 0.84f, 0.0f);
        }
        return ComparisonToSplit() > 0 ? Color.red : Color.green;
    }
}

/// <summary>
/// Limits, in seconds, for how a difference with a record is written.
/// </summary>
public static class AppConstants
{
    // Below this a difference is shown as +0.0 or -0.0.
    public const float MAX_SECONDS_BEHIND_ACT_TO_HIDE = 0.05f;

    // Below this a difference is shown with tenths of a second.
    public const float MAX_SECONDS_BEHIND_ACT_TO_SHOW_TENTH = 10f;

    // Above this a difference is shown as minutes and seconds.
    public const float MAX_SECONDS_BEHIND_ACT_TO_SHOW_SECONDS = 60f;
}

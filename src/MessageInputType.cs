/// <summary>
/// What makes a hack fire. The GUI's toggle j sets the value j.
/// </summary>
public enum MessageInputType
{
    NONE,
    ON_RING,
    ON_ANY_INPUT,
    ON_SHARED_PREFIX,
    ON_SPECIFIC_MESSAGE
}

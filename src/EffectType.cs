/// <summary>
/// What a hack does when it fires.
/// </summary>
public enum EffectType
{
    SEND_TO_EMU,
    SHUFFLE_HACKS
}

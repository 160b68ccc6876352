/// <summary>
/// Enumerates preference keys; its single member has the implicit value 0.
/// </summary>
public enum PrefsEnum
{
    AlphaEmailEntered
}

/// <summary>
/// Colour keys for gallery assets; Unlock is the only member.
/// </summary>
public enum AssetsSetColor
{
    Unlock,
}

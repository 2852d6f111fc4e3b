// The kind of item that sits on a dot.
public enum OnDotExtensionType
{
    Lighting,
    Orb,
    Pre_Ring,
    Multy
}

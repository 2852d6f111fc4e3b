// The values the pre-win window counts up to (set by ResultManager on a win).
internal class WindowsManagerData
{
    /// <summary>
    /// WINDOW_PREWIN counts from zero up to these values; the names title its two counters.
    /// </summary>
    internal Dint FirstValue;
    internal string FirstValueName;
    internal Dint SecondValue;
    internal string SecondValueName;
}

// When a MainManager predicate action checks its exit predicate.
public enum CheckType
{
    /// <summary>
    /// Implicit values 0 to 3; reordering changes any cast or stored value.
    /// </summary>
    Before,
    After,
    Both,
    DoubleCheck
}

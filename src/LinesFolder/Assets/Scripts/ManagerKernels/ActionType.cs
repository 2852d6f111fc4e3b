// Kind of a MainManager predicate action (decides what breaks it).
public enum ActionType
{
    /// <summary>
    /// Implicit values 0 and 1; reordering changes any cast or stored value.
    /// </summary>
    Abstract,
    INPUT_EVENT
}

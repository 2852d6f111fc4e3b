// What an adventure level limits (MapParamsStruct.goalBack).
public enum GoalBack
{
    Moves,
    Time,
    Dots
}

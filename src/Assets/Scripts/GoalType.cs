// A level goal; the first five follow the goal drop-down (GoalManager.StringToGoal casts its index).
public enum GoalType
{
    Score,
    Time,
    Supply,
    Destroy,
    Cleaning,
    ItemCollect,
    None
}

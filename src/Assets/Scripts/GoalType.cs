// A level goal; the five goals follow the goal drop-down (GoalManager.StringToGoal casts its index). ItemCollect is the
// supply of items, and a map with no goal of its own (None) plays for score.
public enum GoalType
{
    Score,
    Time,
    Supply,
    Destroy,
    Cleaning,
    ItemCollect = Supply,
    None = Score
}

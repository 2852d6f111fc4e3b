// What MapGenerator.GenerateMap builds a new map from: size, goal, goal value, difficulty and skin.
struct MapCreateParams
{
    internal int Width;
    internal int Height;
    internal GoalType[] goal;
    internal int[] goalValue;
    internal Difficult diffucult;
    internal string MapSkinName;
}

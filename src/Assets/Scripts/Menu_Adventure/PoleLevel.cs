// One adventure level: its map (as a saved map file's text), goal, back-goal limit, star limits and tutorial video.
using System;
using System.Linq;

[Serializable]
class PoleLevel
{
    public string mapFile;
    public GoalType goal;
    public int goalValue;
    public GoalBack goalBack;
    public int goalBackValue;
    public int goalBackVal;
    public int goalBackValBest = -1;
    public bool OverrideDifficult;
    public DifficultStruct difficult;
    public string VideoTutor;

    internal Map GenerateMap()
    {
        // Each call decodes a new map from the stored text.
        Map map = (Map)mapFile.DESERIALIZE_SINGLE(ScriptExtensions.Compress.CoderAndCompress);
        // Uses this level's own difficulty when OverrideDifficult is set. Otherwise it uses the
        // difficulty of the first pole whose Maps list holds this exact instance; First throws if
        // no pole holds it.
        DifficultStruct dif = OverrideDifficult ? difficult : StaticField<Menu_ADVENTURE>.get.Maps.poles.First(p => p.Maps.Contains(this)).Difficult;
        MapParamsStruct param = map.MapParamsStruct;
        param.goal = new[] { goal };
        param.goalValue = new[] { goalValue };
        param.goalBack = goalBack;
        param.goalBackValue = new Protection.intCS(goalBackValue);
        param.CurrentDifficult = (DifficultStruct)dif.Clone();
        map.MapParamsStruct = param;
        return map;
    }
}

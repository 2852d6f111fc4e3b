/*
 * A serializable snapshot of the map-setup choices: skin name, optional bonus set, difficulty,
 * goal, the size and goal-value indices, and FS_mapUnique. The constructor fills it with a
 * field-by-field copy from the session's menu state.
 */
using System;

[Serializable]
internal struct MapConfigData
{
    public string FS_skinName;
    public MapBonus? FSMapBonus;
    public Difficult FS_Difficul;
    public GoalType FS_Goal;
    public int FS_SizeIndexX, FS_SizeIndexY;
    public int FS_GoalValIndex;
    public string FS_mapUnique;

    internal MapConfigData(SessionManager.MenuStatesStrcut menustate)
    {
        FS_skinName = menustate.FS_skinName;
        FSMapBonus = menustate.FSMapBonus;
        FS_Difficul = menustate.FS_Difficul;
        FS_Goal = menustate.FS_Goal;
        FS_SizeIndexX = menustate.FS_SizeIndexX;
        FS_SizeIndexY = menustate.FS_SizeIndexY;
        FS_GoalValIndex = menustate.FS_GoalValIndex;
        FS_mapUnique = menustate.FS_mapUnique;
    }
}

// One adventure pole: its levels, the difficulty they share, how many uncompleted levels are open and its money bonus.
using System;
using System.Collections.Generic;

[Serializable]
class PoleData
{
    public string PoleName;
    public DifficultStruct Difficult;
    public int UncompletedLevels;
    public int MoneyBonus;
    public List<PoleLevel> Maps = new List<PoleLevel>();

    internal int GetMoneyBonus()
    {
        return MoneyBonus;
    }
}

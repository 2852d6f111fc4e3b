// One tournament stage: its index and its rounds.
using System;

[Serializable] internal class STAGE_DATA
{
    /// <summary>
    /// Kept with the stage, independent of its array position.
    /// </summary>
    public int StageIndex;
    public ROUND_DATA[] round_data;
}

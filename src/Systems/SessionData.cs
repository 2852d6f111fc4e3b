/*
 * Holds the settings for one play, plus per-player arrays that are read through
 * currentPlayerIndex. It derives from EventArgs so it can be sent with events. Clone gives fresh
 * copies of the arrays, the grid and the map, and writes the recorded bonus values into the copied
 * map's bonus parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// this is full session data for any play
/// </summary>
internal class SessionData : EventArgs, ICloneable
{
    /// <summary>
    /// Index used by every per-player accessor, so it must stay within the bounds of PlayerNames,
    /// PlayersDotSkin and PlayerRotation.
    /// </summary>
    internal int currentPlayerIndex = 0;

    internal string[] PlayerNames = new[] { string.Empty };
    internal int[] PlayersDotSkin = new[] { 3 };
    internal byte[] PlayerRotation = new byte[1];
    internal int PlayersCount = 1;
    internal int Round = -1;

    internal GameType gameType;
    internal SessionType sessionType;
    internal Difficult TimeChallangeDiff = Difficult.Normal;

    internal SessionManager.SessionDotBoxLevelData SerializableDotBoxLevelData;
    internal Map map;
    internal SessionManager.SessionLevelSnapShot SnapShot;

    public int DotsCount = -1;
    public bool allowLost = true;
    public float DotsScaleDivider = 1f;

    internal int[,] precacheGrid;

    internal Dictionary<string, int> bonuses;

    public bool finalRound;

    internal Protection.intCS
        starLimitVal, starBestVal;

    public string videoTuts;
    internal string addParams;

    public string GetPlayerName => PlayerNames[currentPlayerIndex];
    public int GetDotSkin => PlayersDotSkin[currentPlayerIndex];

    public int GePlayerRotation => PlayerRotation[currentPlayerIndex];

    /// <summary>
    /// Reads from GameManager's reference map list, not from the map field of this object.
    /// </summary>
    internal Map ref_Map => GameManager.get.currentGameReferenceMap[currentPlayerIndex];

    public object Clone()
    {
        // MemberwiseClone shares reference fields, so the lines below replace the ones the copy
        // needs as its own.
        SessionData copy = (SessionData)MemberwiseClone();

        copy.starLimitVal = starLimitVal;
        copy.starBestVal = starBestVal;

        copy.PlayerNames = PlayerNames.ToArray();
        copy.PlayersDotSkin = PlayersDotSkin.ToArray();
        copy.PlayerRotation = PlayerRotation.ToArray();

        if (precacheGrid != null)
        {
            // Cloning an int[,] copies its values, so changes to the copy's grid don't reach this
            // grid.
            copy.precacheGrid = (int[,])this.precacheGrid.Clone();
        }
        else
        {
            copy.precacheGrid = null;
        }


        // map is dereferenced without a check, so Clone needs a non-null map.
        copy.map = this.map.CloneWithSameID();
        if (bonuses != null)
        {
            // Each value is read, changed and assigned back, and mapParams is then written back,
            // so the changed bonuses reach copy.map.
            var mapParams = copy.map.MapParamsStruct;
            var values = mapParams.mapBonus;
            foreach (var bonus in bonuses)
            {
                var cv = values.list[bonus.Key];
                cv.CurrentValue = bonus.Value;
                values.list[bonus.Key] = cv;
            }

            mapParams.mapBonus
                = values;

            copy.map.MapParamsStruct = mapParams;
        }

        // The bonuses are already applied to the copied map, so the copy doesn't keep them.
        copy.bonuses = null;

        return copy;
    }
}

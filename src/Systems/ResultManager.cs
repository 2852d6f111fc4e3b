/*
 * Handles a win by choosing the win window that fits the session type, filling WindowsManager's
 * current data with two result values, and saving the session. It then starts a short countdown
 * that Update runs down before it calls SHOW_PREWIN. AwakeManual subscribes the two handlers.
 * OnWin sets the timer to 1 second and raises TakeControl, and OnSessionClose clears TakeControl
 * so any pending countdown is dropped.
 */
using System;
using System.Linq;
using UnityEngine;

internal class ResultManager : StaticField<ResultManager>
{
    internal bool TakeControl;

    private void AwakeManual()
    {
        EventsManager.get.OtherEvents.OnWin += OnWin;
        EventsManager.get.OtherEvents.OnSessionClose += OnSessionClose;
    }

    private void OnSessionClose(object sender, EventArgs eventArgs)
    {
        TakeControl = false;
        time = 2 * 1f;
    }

    private float time;
    private void OnWin(object sender, EventArgs eventArgs)
    {
        time = 1 * 1f;
        // The sender must be a GameAbstract, or this cast throws InvalidCastException.
        var winner = (GameAbstract)sender;
        switch (winner.currentSession.sessionType)
        {
            case SessionType.Adventure:
                // First throws InvalidOperationException if no window of the wanted type is in the
                // list.
                WindowsManager.get.WIN.currentWin =
                    WindowsManager.get.WIN.WIN_Windows.First(w => w is WIN_A);
                break;
            case SessionType.FreeStyle:
            case SessionType.Tournament:
                WindowsManager.get.WIN.currentWin =
                    WindowsManager.get.WIN.WIN_Windows.First(w => winner.currentSession.PlayersCount == 1 ? w is WIN_F : w is WIN_M);
                break;
            case SessionType.TimeChallange:
                WindowsManager.get.WIN.currentWin =
                    WindowsManager.get.WIN.WIN_Windows.First(w => w is WIN_T);
                break;
            default:
                // Any other session type throws before any window is shown or any data is set.
                throw new ArgumentOutOfRangeException();
        }


        //show win menu

        foreach (var w in WindowsManager.get.WIN.WIN_Windows)
        {
            w.gameObject.SetActive(false);
        }

        WindowsManager.get.WIN.currentWin.gameObject.SetActive(true);

        WindowsManager.get.WIN.currentWin.SetValues(winner);

        // A new data object for each win keeps values from an earlier result from carrying over.
        WindowsManager.get.currentData = new WindowsManagerData();
        if (WindowsManager.get.WIN.currentWin is WIN_M) // MULTI
        {
            // Only the first goal in the map's goal list decides which values are shown.
            var goalType = winner.currentSession.ref_Map.MapParamsStruct.goal[0];

            Dint firstValue = GoalManager.get.MP_1V(winner, goalType);

            // For time goals, the first value is replaced with the game time truncated to whole
            // seconds.
            if (goalType == GoalType.Time) firstValue.Set(TextManager.get.TIME_TEXT,
                (int)winner.GameTime, true, true);

            WindowsManager.get.currentData.FirstValue = firstValue;
            WindowsManager.get.currentData.FirstValueName = firstValue.ValueName;
            Dint secondValue = GoalManager.get.MP_2V(winner, goalType);

            WindowsManager.get.currentData.SecondValue = secondValue;
            WindowsManager.get.currentData.SecondValueName = secondValue.ValueName;
        }
        else
        {
            //get record
            var goalType = winner.currentSession.ref_Map.MapParamsStruct.goal[0];
            WindowsManager.get.currentData.FirstValue = GoalManager.get.REC_1V(winner, goalType);
            WindowsManager.get.currentData.FirstValueName = GoalManager.get.REC_1V(winner, goalType).ValueName;
            WindowsManager.get.currentData.SecondValue = GoalManager.get.REC_2V(winner, goalType);
            WindowsManager.get.currentData.SecondValueName = GoalManager.get.REC_2V(winner, goalType).ValueName;
        }

        SessionManager.get.WriteCurrentSession(winner);

        // Starts the Update countdown from the 1 second set at the top of OnWin.
        TakeControl = true;
    }


    private void Update()
    {

        if (TakeControl)
        {
            time -= Time.deltaTime;
            // At 60 fps the 1-second timer goes below zero after about 60 frames. TakeControl is
            // cleared first, so SHOW_PREWIN is called only once.
            if (time < 0)
            {
                TakeControl = false;
                WindowsManager.get.SHOW_PREWIN();
            }
        }
    }
}

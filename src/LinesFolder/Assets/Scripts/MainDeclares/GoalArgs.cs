/*
 * Event data for a goal: its type, time, score, moves and player id, with one shared static
 * instance.
 */
using System;

class GoalArgs : EventArgs
{
    internal GoalType goal;
    internal int time;
    internal int score;
    internal int moves;
    internal int playerId;
    internal static GoalArgs Args = new GoalArgs();
}

// Cleaning goal layouts, one per goal value: how far each cleaning cell spreads and how thick.
using System;
using UnityEngine;

[Serializable]
internal class GoalCleaning
{
    [SerializeField] internal GoalCleaningArray[] list = new GoalCleaningArray[0];
}

// One cleaning layout: offsets around a cleaning cell and the extra layers each offset gets.
using System;
using UnityEngine;

[Serializable]
internal class GoalCleaningArray
{
    [SerializeField] internal VectorI[] CleaningExpansionVectors = new VectorI[0];
    [SerializeField] internal int[] CleaningExpansionMulty = new int[0];
}

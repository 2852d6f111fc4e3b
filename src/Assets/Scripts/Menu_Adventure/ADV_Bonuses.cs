// The shop items a completed pole unlocks once its lowest level rating reaches the needed stars.
using System;
using UnityEngine;

class ADV_Bonuses : ScriptableObject
{
    [Serializable]
    internal struct BonusItem
    {
        public string PoleName;
        public int starsNeed;
        public string StoreName;
    }

    public BonusItem[] bonusesItem = new BonusItem[0];
}

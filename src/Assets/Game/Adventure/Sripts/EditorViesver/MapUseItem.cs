// An item found at a completed pole once it has enough stars; a need on the map may ask for it.
using System.Reflection;
using UnityEngine;

namespace Assets.Adventure.Sripts {
    internal class MapUseItem : MonoBehaviour {
        public int starNeed;
        public string ItemID;
        public Sprite showSprite;
        internal string selectPole;

        internal string GetName {
            get {
                // Reads a TextManager field named "ITEM_" plus the ID by reflection. When no such
                // field exists, the raw ID is returned.
                FieldInfo info = typeof(TextManager).GetField("ITEM_" + ItemID);
                return info == null ? ItemID : (string)info.GetValue(StaticField<TextManager>.get);
            }
        }
    }
}

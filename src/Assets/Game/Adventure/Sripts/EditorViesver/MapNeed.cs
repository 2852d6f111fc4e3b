using UnityEngine;

namespace Assets.Adventure.Sripts {
    internal class MapNeed : MapItem {
        public NeedType type;//a pole; b shop
        public NeedItem itemType;//for shop
        public int itemCount = 1;
        public string ItemNameID;//for a pole
        public GameObject[] LockUnlock;//0-lock state; 1-unlock state

        internal override void SetComplete(bool value) {
            // The lock visual shows until the node is complete, then the unlock visual replaces
            // it.
            LockUnlock[0].SetActive(!value);
            LockUnlock[1].SetActive(value);//включен, если (true)
            base.SetComplete(value);
        }

        internal override void Refresh() {
            base.Refresh();
        }
    }
}

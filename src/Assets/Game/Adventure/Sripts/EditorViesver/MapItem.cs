/*
 * A node on the adventure map that works out how it and the ways leading out of it are shown.
 * AwakeManual must run first: it saves the starting colours of ChangeColorObjects, collects the
 * MapUseItem children and adds this node to the mapItems of each door's blockWay. SetComplete and
 * Refresh set the IsCompleted and IsAllow flags. ApplyChanges then turns on an allowed node and
 * sets each outgoing way and next node to hidden, red or green. The red and green flags it writes
 * on neighbouring nodes persist, and later calls and those neighbours' Refresh read them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Adventure.Sripts {
    [ExecuteInEditMode]
    internal abstract class MapItem : MonoBehaviour, ICULLER {
        /// <summary>
        /// Paired by index with NextItems: ApplyChanges treats NextWays[i] as the way leading to
        /// NextItems[i], so both arrays need the same length.
        /// </summary>
        [SerializeField]
        internal NextWays[] NextWays;
        [SerializeField]
        internal MapItem[] NextItems;

        private bool m_ACTIVE;
        /// <summary>
        /// Setting ACTIVE stores the flag and switches the GameObject to match; the getter returns
        /// the stored flag, not activeSelf.
        /// </summary>
        public bool ACTIVE {
            set {
                m_ACTIVE = value;
                gameObject.SetActive(value);
            }
            get { return m_ACTIVE; }
        }//инкапsyляция

        public MapUseItem[] mapUseItems;//effect nodes

        public RectTransform thisRect;
        public AnimatorRandomStart animator;
        public OprtimizeButtons button;
        public MapDoor[] mapDoors;//ссылка на выход из лабиринта(через блоки)

        internal bool IsCompleted;
        internal bool IsAllow;
        /// <summary>
        /// Written by a neighbouring node's ApplyChanges. Once either is set, a hidden node is no
        /// longer switched off, and green stops red from being applied.
        /// </summary>
        internal bool green;
        internal bool red;
        /// <summary>
        /// Starting colours of ChangeColorObjects, filled in AwakeManual; SetColor() restores from
        /// it, so it needs AwakeManual to have run.
        /// </summary>
        private Color[] resColors;

        public GameObject HiglightObject;
        [SerializeField]
        internal Image[] ChangeColorObjects;//0-ков иконка; 1-фон иконки(кружка); 2-начало дороги; 3-конец дороги, кружка
        [SerializeField]
        internal bool isHidden = false;

        UnityEngine.GameObject ICULLER.gameObject { get { return this.gameObject; } }

        internal void AwakeManual() {
            resColors = new Color[ChangeColorObjects.Length];
            for (int i = 0; i < resColors.Length; i++) {
                resColors[i] = ChangeColorObjects[i].color;
            }

            mapUseItems = GetComponentsInChildren<MapUseItem>(true);

            foreach(var door in this.mapDoors) { //запись родительского блока в список его выходов
                if(door.blockWay.mapItems == null) { door.blockWay.mapItems = new MapItem[0]; }
                ArrayUtility.Add(ref door.blockWay.mapItems, this);
            }
        }

        internal virtual void SetComplete(bool value) {
            this.IsCompleted = value;
            this.IsAllow = value;
        }


        internal virtual void Refresh() {
            // Only a node that a neighbour marked green, and that is not yet allowed, is promoted
            // here and redrawn.
            if(green && !IsAllow) {
                IsAllow = true;
                ApplyChanges();
            }
        }
         


        internal void ApplyChanges() {
            if(this is MapPole) {
                var mpole = this as MapPole;
                mpole.levelName.gameObject.SetActive(IsAllow);
                if(IsAllow) {
                    mpole.levelName.text = StaticField<Menu_ADVENTURE>.get.LevelsWindow.GetPoleNameText(this.name);
                }
            }

            if(IsAllow) {//прозрачно если небыло просмотрено
                ACTIVE = true;//turn on if not hidden
                for(int i = 0; i < this.NextWays.Length; i++) {
                    int stars = StaticField<Menu_ADVENTURE>.get.GetMinStars(this.name);
                    // Lock and need nodes test every way as if three stars were earned.
                    if(this is MapNeed || this is MapLock) { stars = 3; }
                    // A way is eroded while this node is not completed or the way rejects the star
                    // count.
                    bool ErodedWay = !IsCompleted || !NextWays[i].GetAllow(stars);
                    bool HidWay = ErodedWay && NextItems[i].isHidden;
                    // A hidden next node stays off only until a neighbour has already marked it
                    // red or green.
                    if(HidWay) {//turn off if way has hidden objects
                        if(!NextItems[i].red && !NextItems[i].green) {
                            NextWays[i].ACTIVE = false;
                            NextItems[i].ACTIVE = false;
                        }
                    } else {
                        NextWays[i].ACTIVE = true;
                        NextWays[i].SetLock(NextWays[i].Awaliable);
                        // The next node is shown only when its way is available.
                        NextItems[i].ACTIVE = NextWays[i].Awaliable;

                        if(ErodedWay) {
                            // Green wins: a node already reached by an open way is never repainted
                            // red.
                            if(!NextItems[i].green) {
                                NextItems[i].red = true;
                                NextWays[i].SetColor(false);
                                NextItems[i].SetColor(Color.red);
                            }
                        } else {
                            if(NextWays[i].Awaliable) {
                                NextItems[i].green = true;
                            }
                            NextWays[i].SetColor(true);
                            NextItems[i].SetColor();
                        }
                    }
                }
            }
            // Nodes that are reachable but not yet completed animate at full speed; all others run
            // at half speed.
            animator.animator.speed = (green && !IsCompleted) ? 1 : .5f;
        }

        internal void SetColor() {
            for(int i = 0; i < ChangeColorObjects.Length; i++) {
                ChangeColorObjects[i].color = resColors[i];
            }
        }

        internal void SetColor(Color color) {
            foreach(Image i in ChangeColorObjects) {
                i.color = color;
            }
        }

        internal virtual void SetStars(bool starFlash) { }
    }
}

/*
 * Runs the adventure map menu. It loads and saves per-pole progress through SessionManager under
 * "ADV": best stars per level, completion, skip counts, pending money and refunds. Sinc turns a
 * finished level into stars, experience, shop unlocks and money. RefrasheStates rebuilds which map
 * items are unlocked, complete and highlighted from that data, and Update does nothing until it
 * has run once. Drags register per-touch actions with MainManager that feed SetMapDrag, which
 * keeps targetAnchor near an unlocked item and inside the map bounds. Update eases the map toward
 * targetAnchor, applies release inertia, fades the blur, culls items outside the mask and pays out
 * rewards queued by Sinc once AllowShowers holds.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using Assets.Adventure.Sripts;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using Protection;
using Assets.Online;
using static ScriptExtensions;

/// <summary>
/// Code inside reaches itself through instance. All saved progress lives in the single ADV_data
/// struct field data, so nested ADV_itemsData values are copies that must be written back into the
/// dictionary to persist.
/// </summary>
class Menu_ADVENTURE:SubMenu<Menu_ADVENTURE>
    {
        #region Serialize
        /// <summary>
        /// Picks the music zone from the characters after the first nine of a pole name. For
        /// example, "EGY_POLE_Q" leaves "Q" and gives EGY_METROPOLIS, and "EGY_POLE_Es" leaves "Es"
        /// and gives EGY_CANYON. Names of nine characters or fewer fall back to EGY.
        /// </summary>
        static MusicType GetMusicType(string name)
        {
            if(name.Length<=9)return MusicType.EGY;
            string middle=name.Substring(9,name.Length-9);

            if(middle.StartsWith("Q")||middle.StartsWith("P"))
                return MusicType.EGY_METROPOLIS;
            else if(middle.StartsWith("W")||middle.StartsWith("Es")||middle.StartsWith("X"))
                return MusicType.EGY_CANYON;
            else
                return MusicType.EGY;
        }
        /// <summary>
        /// When false, SetMapDrag treats every drag position as in range, so the map pans freely up
        /// to its bounds instead of being held within DIST of an unlocked item.
        /// </summary>
        [SerializeField]bool lockDisatance=true;
        [SerializeField]
        ADV_Bonuses advV_Bonuses;
        public RectMask2D mask;
        public RectTransform[] additionalMovers;

        public ADV_UPPER upper;

        public LEVELSUP LVLUP;

        /// <summary>
        /// IDs of map use items made visible by the last RefrasheStates; cleared and rebuilt on
        /// each refresh and read by ItemAllow.
        /// </summary>
        List<string> ItemsID=new List<string>();

        /// <summary>
        /// Set by Sinc to whether the finished run beat the level's previous best star count.
        /// </summary>
        internal bool playStarParts;
        /// <summary>
        /// Pole completion experience waiting to be shown; Update opens getexp with it once
        /// AllowShowers holds, then clears it.
        /// </summary>
        int? showEXP;
        /// <summary>
        /// Displayed experience derived as raw/1.45+2000. The first read seeds raw to -2900, which
        /// maps to 0. Every award adds amount*1.45, so the displayed value rises by exactly that
        /// amount, e.g. adding 100*1.45 moves it from 0 to 100.
        /// </summary>
        internal int EXP
        {
            get
            {
                if(!data.EXPinit)
                {
                    data.EXP=-2900;
                    data.EXPinit=true;
                }
                return (int)Math.Round((data.EXP/1.45)+2000);
            }
        }
        void PlayEXPparts()
        {

        }
        void PlayStar()
        {
            upper.StarParts.Play();
        }
        internal void PlayMoneyParts()
        {
            upper.MoneyParts.Play();
        }

        /// <summary>
        /// IDs starting with "MONEYMONEY" are money rewards built by Sinc and use the first extra
        /// shop sprite; other IDs are looked up in Store.
        /// </summary>
        internal Sprite GetStoreSprite(string ID)
        {
            if(ID.StartsWith("MONEYMONEY"))
                return shopSpritesAdd[0];
            else
                return Store.instance.GetSprite(ID);
        }
        /// <summary>
        /// For money rewards the ten-character prefix is cut off, so "MONEYMONEY50" shows as "+50".
        /// </summary>
        internal string GetStoreName(string ID)
        {
            if(ID.StartsWith("MONEYMONEY"))
                return "+"+ID.Substring(10);
            else
                return Store.instance.GetName(ID);
        }
        /// <summary>
        /// Grants experience only when text is "ASD" and mlt is at most 10. The base of 100 is
        /// scaled by mlt unless mlt is the -1 default, e.g. mlt 2.5 gives 250. The raw value is
        /// seeded as in EXP before adding exp*1.45.
        /// </summary>
        internal void ExpText10(string text,float mlt=-1f)
        {
            if(text!="ASD" || mlt>10f)return;
            int exp=100;
            if(mlt!=-1f)
                exp=Mathf.RoundToInt(exp*mlt);
            if(!data.EXPinit)
            {
                data.EXP=-2900;
                data.EXPinit=true;
            }
            data.EXP+=exp * 1.45;
        }
        #endregion

        #region UnitySerialize
        /// <summary>
        /// Pole definitions; Awake fills Maps._GetPole from Maps.poles keyed by PoleName.
        /// </summary>
        [SerializeField]
        internal ScriptableMaps Maps;

        public ADV_LevelsWindow LevelsWindow;
        /// <summary>
        /// All MapItem children, inactive ones included, gathered in AwakeManual. Most name lookups
        /// on it use First and so throw when no item has the name.
        /// </summary>
        MapItem[] mapItems;
        _2dxFX_Blur[] blurs;
        
        #endregion
        #region Extensions
        /// <summary>
        /// Progress for one pole. completedLevels maps level index to best star count,
        /// completeCount mirrors its size, and minStar is the star tier used for bonus thresholds.
        /// As a struct, a copy read from the dictionary must be stored back for changes to
        /// IsComplete, completeCount or minStar to persist, while completedLevels is shared by
        /// reference.
        /// </summary>
        [Serializable]
        struct ADV_itemsData
        {
            [SerializeField]
            internal Dictionary<int,int> completedLevels;
            [SerializeField]
            internal int completeCount;
            [SerializeField]
            internal bool IsComplete;
            [SerializeField]
            internal int minStar;
        }

        /// <summary>
        /// Whole saved adventure state. skip holds per-pole skip counts capped at 3 by SetSkip,
        /// showSkip counts used skips awaiting a refund, and tempAM holds money bonuses awaiting
        /// payout in Update.
        /// </summary>
        [Serializable]
        struct ADV_data
        {
            [SerializeField]
            internal Dictionary<string,int> skip;
            [SerializeField]
            internal bool EXPinit;
            [SerializeField]
            internal double EXP;
            [SerializeField]
            internal List<string> ItemsID;
            [SerializeField]
            internal intCS stounCount;
            [SerializeField]
            internal Dictionary<string,ADV_itemsData> completedItems;

            [SerializeField]
            internal string lastPoleSelect;

            [SerializeField]internal int showSkip;

            [SerializeField]internal intCS tempAM;


            /// <summary>
            /// False for a pole with no record at all.
            /// </summary>
            internal bool IsComplete(string key)
            {
                if(!completedItems.ContainsKey(key))return false;
                return completedItems[key].IsComplete;
            }

        }
        /// <summary>
        /// Rebuilds the pole lookup from scratch. Clearing first keeps a repeated Awake from
        /// hitting Dictionary.Add's duplicate-key exception, though two poles sharing a PoleName
        /// still throw.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            Maps._GetPole.Clear();
            foreach(var m in Maps.poles)
            {
                Maps._GetPole.Add(m.PoleName,m);
            }
        }
        /// <summary>
        /// Loads data if needed, hides the windows and collects map items. It then wires input: a
        /// press on the map background starts Drag, and each item's button opens the level window
        /// for the pole named like the item's GameObject.
        /// </summary>
        void AwakeManual()
        {
            if(!wasInit)
                InitData();
            getexp.gameObject.SetActive(false);
            MapDrag.PlaySound=false;
            MapDrag.OnDown+=Drag;
            mask.enabled=true;
            VictoryWindow.gameObject.SetActive(false);
            LevelsWindow.gameObject.SetActive(false);
            mapItems=GetComponentsInChildren<MapItem>(true);
            blurs=new _2dxFX_Blur[0];
            foreach(var b in blurs)
            {
                b.Blur=0;
            }
            foreach(var item in mapItems)
            {
                string polename=item.name;
                // Per-item counter captured by the closures below. Each new press increments it,
                // so the previous press's pending action sees a mismatch and stops.
                int touchID=0;
                item.button.onDownHandler.OnDown+=(sender,args)=>
                {
                    int oldTouch=++touchID;
                    var touch=MainManager.instance.GetMyTouch(args.eventData.pointerId);
                    MainManager.instance.AddPredAction(null,ActionType.INPUT_EVENT,
                        ()=>touch.phase==TouchPhase.Ended || oldTouch!=touchID,
                        ()=>
                        {
                            // If the held finger leaves the item's button, the press becomes a map
                            // drag. Bumping touchID ends this action, and the button's own touchID
                            // is advanced too.
                            if(!item.button.onDownHandler.Contains(touch.position))
                            {
                                touchID++;
                                item.button.touchID++;
                                Drag(null,OnDownHandlerArgs.GetArgs(args.eventData));
                            }
                        },
                        null,
                        ()=>{},
                    CheckType.Before);
                };
                item.button.methods.AddListener(()=>CallLevelWindow(polename));
            }
        }
        #endregion
        [HideInInspector]
        public GETEXP getexp;
        ADV_data data;
        bool wasInit=false;

        internal Dictionary<string,int> MapIDtoLevelIndex=new Dictionary<string,int>();
     
        #region Manage
        /// <summary>
        /// Reads the saved struct. When the stored value is missing or not an ADV_data, the as-cast
        /// yields null and a fresh state with an empty completedItems is used; skip stays null
        /// until SetSkip creates it.
        /// </summary>
        void InitData()
        {
            wasInit=true;
            var s=SessionManager.instance.GetData("ADV",Compress.CoderAndCompress) as ADV_data?;
            data=s??new ADV_data(){
                completedItems=new Dictionary<string,ADV_itemsData>()
            };
        }

        
        /// <summary>
        /// Copies the PlayerPrefs "ADV" string into the "ADVback" slot only when that slot holds
        /// the "ERR" marker; otherwise it calls EDITOR_erase and leaves the slot unchanged.
        /// </summary>
        internal void SaveData()
        {
            if((string)SessionManager.instance.GetData("ADVback",Compress.CoderAndCompress)!="ERR")
            {
                SoundManager.instance.EDITOR_erase();
                return;
            }
            SessionManager.instance.SetData("ADVback",PlayerPrefs.GetString("ADV"),Compress.CoderAndCompress);
        }
        /// <summary>
        /// Acts only when the backup slot does not hold "ERR". It deletes the "ADV" PlayerPrefs key
        /// and reloads, so data becomes whatever InitData then finds.
        /// </summary>
        internal void ClearData()
        {
            if((string)SessionManager.instance.GetData("ADVback",Compress.CoderAndCompress)=="ERR")
            {
                SoundManager.instance.EDITOR_erase();
                return;
            }
            PlayerPrefs.DeleteKey("ADV");
            PlayerPrefs.Save();
            InitData();
        }
        /// <summary>
        /// Restores "ADV" from the backup slot, then marks the slot "ERR" so the same backup is not
        /// restored twice, and reloads data.
        /// </summary>
        internal void LoadData()
        {
            if((string)SessionManager.instance.GetData("ADVback",Compress.CoderAndCompress)=="ERR")
            {
                SoundManager.instance.EDITOR_erase();
                return;
            }
            PlayerPrefs.SetString("ADV",(string)SessionManager.instance.GetData("ADVback",Compress.CoderAndCompress));
            PlayerPrefs.Save();
            SessionManager.instance.SetData("ADVback","ERR",Compress.CoderAndCompress);
            InitData();
        }
        

        internal int GetSkip(string pole)
        {
            if(data.skip==null)return 0;
            if(!data.skip.ContainsKey(pole))return 0;
            return data.skip[pole];
        }
        /// <summary>
        /// Adds one skip for the pole, capped at 3 so a fourth call leaves it at 3, and saves
        /// immediately.
        /// </summary>
        internal void SetSkip(string pole)
        {
            if(data.skip==null)data.skip=new Dictionary<string,int>();
            if(!data.skip.ContainsKey(pole))
                data.skip.Add(pole,0);
            if(data.skip[pole]<3)data.skip[pole]++;
            SessionManager.instance.SetData("ADV",data,Compress.CoderAndCompress);
        }
        
        /// <summary>
        /// Records a finished level. aggregate is read as three 3-character groups, each equal to
        /// "969" earning one star, and displayName must be "pole#level". It adds scores/10
        /// experience and updates the pole's best stars and completion. It refunds skips, grants
        /// completion experience, bonus skins and money, then saves and returns the reward IDs for
        /// display. haveMoreBonus reports whether a bonus for this pole still needs more stars.
        /// </summary>
        public string[] Sinc(string aggregate,intCS scores,string displayName,out bool haveMoreBonus)
        {
            bool[] success=new bool[]{false,false,false};
            
            for(int ast=0;ast<3;ast++)
            {
                success[ast]=aggregate.Substring(ast*3,3)=="969";
            }

            // Throws when displayName has no '#' or a non-numeric level part.
            string pole=displayName.Split('#')[0];
            int lvl=Int32.Parse(displayName.Split('#')[1]);

            int starCount=success.Count(s=>s);

            // Best stars before this run, read before the record is updated so the comparison sees
            // the old value.
            int wasStars=instance.GetStars(pole,lvl);

            haveMoreBonus=false;
            {
                // E.g. scores of 1234 give 123 experience, stored as 123*1.45.
                int exp=(int)scores/10;
                if(!data.EXPinit)
                {
                    data.EXP=-2900;
                    data.EXPinit=true;
                }

                data.EXP+=exp * 1.45;

                if(exp!=0)
                {
                    PlayEXPparts();
                }
            }
            
            if(starCount>wasStars)
                PlayStar();

            playStarParts=starCount>wasStars;


            if(!data.completedItems.ContainsKey(pole))
            {
                data.completedItems.Add(pole,new ADV_itemsData(){completedLevels=new Dictionary<int,int>(),IsComplete=false,completeCount=0,minStar=0});
            }
            
            var poleData=data.completedItems[pole];

            // minStar before this run; bonuses whose threshold lies between it and the new minStar
            // are the newly earned ones.
            var wasPoleStars=poleData.minStar;
            //SHOW_SKIP
            if(!poleData.completedLevels.ContainsKey(lvl) && lvl!=Maps.GetPole(pole).Maps.Count-1 && GetSkip(pole)>0)
            {
                if( (lvl<poleData.completedLevels.Count-1 + GetSkip(pole) && !poleData.IsComplete) ||
                     poleData.IsComplete)
                {
                    data.showSkip++;
                    data.skip[pole]=Math.Max(0,data.skip[pole]-1);
                }
            }

            // Keeps the best star count per level; a worse replay never lowers it.
            if(!poleData.completedLevels.ContainsKey(lvl))
            {
                poleData.completedLevels.Add(lvl,starCount);
            }
        else
            poleData.completedLevels[lvl]=Math.Max(poleData.completedLevels[lvl],starCount);

            poleData.completeCount=poleData.completedLevels.Count;

            bool GotMoney=false;

            // Completion is decided once: the pole becomes complete when its last level index is
            // finished. Rewards then follow the level count, e.g. 6 levels falls in the below-9
            // tier and gives 250 shown experience.
            if(!poleData.IsComplete)
            {
                poleData.minStar=0;
                poleData.IsComplete=lvl==Maps.GetPole(pole).Maps.Count-1;
                if(poleData.IsComplete)
                {
                    if(Maps.GetPole(pole).Maps.Count<5)
                    {
                        data.EXP+=100*1.45;
                        showEXP=100;
                    }
                    else if(Maps.GetPole(pole).Maps.Count<9)
                    {
                        data.EXP+=100*2.5*1.45;
                        showEXP=250;
                    }
                    else
                    {
                        data.EXP+=200*2.5*1.45;
                        showEXP=500;
                    }
               
                    // Finds the map item for the pole (throws if none) and sets each of its doors
                    // to play the opening animation.
                    var item=mapItems.First(m=>m.name==pole);

                    foreach(var mapd in item.mapDoors)
                    {
                        mapd.PlayAnimation=true;
                    }

                    data.completedItems[pole]=poleData;
                    // minStar is the lowest best star count, but becomes 1 whenever some level
                    // index has no record.
                    poleData.minStar=poleData.completedLevels.Values.Min();
                    if(poleData.completedLevels.Count!=Maps.GetPole(pole).Maps.Count)
                        poleData.minStar=1;
                    if(Maps.GetPole(pole).GetMoneyBonus()!=0)
                    {
                        GotMoney=true;
                    }
                }
            }
        else
        {
            // For an already complete pole, minStar is recomputed by the same rule, so replays can
            // raise it.
            data.completedItems[pole]=poleData;

            poleData.minStar=poleData.completedLevels.Values.Min();
            if(poleData.completedLevels.Count!=Maps.GetPole(pole).Maps.Count)
                poleData.minStar=1;
        }
            // Writes the struct copy back; without this the changes to completeCount, IsComplete
            // and minStar would be lost.
            data.completedItems[pole]=poleData;
            string[] Skins=new string[0];
            if(poleData.IsComplete)
            {
                var items=advV_Bonuses.bonusesItem.Where(b=>b.PoleName==pole).ToArray();

                if(items.Length>0)
                {
                    // Newly reached bonuses have starsNeed above the old minStar and at most the
                    // new one, e.g. old 1 and new 3 pick items needing 2 or 3.
                    Skins=items.Where(b=>b.starsNeed>wasPoleStars && b.starsNeed<=data.completedItems[pole].minStar).Select(b=>b.StoreName).ToArray();

                    haveMoreBonus=items.Any(b=>b.starsNeed>data.completedItems[pole].minStar);

                    if(Skins.Length>0)
                    {
                        // Iterates a copy because Skins is replaced while items with GetPaidMax
                        // true are removed; the rest are unlocked through the Store callback.
                        foreach(var sk in Skins.ToArray())
                        {
                            if(Store.instance.GetPaidMax(sk))
                                ArrayUtility.Remove(ref Skins,sk);
                        }

                        var callback=StaticField<Store>.instance.SetUnlock(StaticField<Store>.instance);
                        foreach(var _sk in Skins)
                            callback(_sk);
                        
                        if(!PlayerPrefs.HasKey("Shop"))
                        {
                            PlayerPrefs.SetInt("Shop",0);
                            PlayerPrefs.Save();
                        }
                    }
                }
            }


            // The money bonus is appended as "MONEYMONEY"+amount for GetStoreName and
            // GetStoreSprite, and the amount is added to tempAM so Update credits it later.
            if(GotMoney)
            {
                 ArrayUtility.Add(ref Skins,"MONEYMONEY"+Maps.GetPole(pole).GetMoneyBonus());
                SoundManager.instance.AUDIO_MONEY();
                data.tempAM.Set(data.tempAM+Maps.GetPole(pole).GetMoneyBonus());
            }
            // Persists the updated state and requests a fast save before UpdateUpper refreshes the
            // top-bar totals.
            SessionManager.instance.SetData("ADV",data,Compress.CoderAndCompress);
            SessionManager.instance.SAVE_DATA_FAST();

            UpdateUpper();

            return Skins;
        }
        /// <summary>
        /// True when the level has any record, even one with 0 stars.
        /// </summary>
        internal bool IsComplete(string pole,int ind)
        {
            if(!data.completedItems.ContainsKey(pole))return false;
            if(data.completedItems[pole].completedLevels==null)
                return false;
            if(!data.completedItems[pole].completedLevels.ContainsKey(ind))return false;
            return true;
        }
        internal int GetStars(string pole,int ind)
        {
            if(!data.completedItems.ContainsKey(pole))return 0;
            if(data.completedItems[pole].completedLevels==null)
                return 0;
            if(!data.completedItems[pole].completedLevels.ContainsKey(ind))return 0;
            return data.completedItems[pole].completedLevels[ind];
        }
        /// <summary>
        /// For a complete pole lacking a record for some level, as SetNeedComp leaves it, this
        /// returns 1 instead of the stored minStar.
        /// </summary>
        internal int GetMinStars(string pole)
        {
            if(!data.completedItems.ContainsKey(pole))return 0;
            if(data.completedItems[pole].completedLevels==null)
                return 0;

            if(data.completedItems[pole].IsComplete)
            {
                if(Maps.GetPole(pole).Maps.Count!=data.completedItems[pole].completedLevels.Count)
                    return 1;
            }
            return data.completedItems[pole].minStar;
        }
        internal int GetCompletedCount(string pole)
        {
            if(!data.completedItems.ContainsKey(pole))
                return 0;
            return data.completedItems[pole].completeCount;
        }
        internal bool GetComple(string pole)
        {
            if(!data.completedItems.ContainsKey(pole))
                return false;
            return data.completedItems[pole].IsComplete;
        }
        /// <summary>
        /// True only when the item is both allowed and green after the last refresh; throws if no
        /// item has that name.
        /// </summary>
        internal bool GetAllow(string pole)
        {
            MapItem item=mapItems.First(m=>m.name==pole);
            return item.IsAllow && item.green;
        }
        #endregion
        /// <summary>
        /// Answers from ItemsID, so it reflects the state of the last RefrasheStates.
        /// </summary>
        internal bool ItemAllow(string itemID)
        {
            if(!ItemsID.Contains(itemID))
                return false;
            return true;
        }
        public Sprite[] shopSpritesAdd;

        #region Navigate
        [HideInInspector]
        public Material desMat;
        [HideInInspector]
        public RectTransform UR_clamp,LD_clamp;

            

        float currentBlur;
        Vector2 vel;
        bool _nowMove=false;

        internal bool EnableStarFlash;

        [HideInInspector]public OnDownHandler MapDrag;

        [HideInInspector]public ADV_Victory VictoryWindow;
        
        /// <summary>
        /// Radius in canvas units within which drags must stay of an unlocked item's centering
        /// position, unless lockDisatance is off.
        /// </summary>
        float DIST=230f;

        /// <summary>
        /// Incremented per drag. Pending drag actions compare their captured value, so only the
        /// latest drag moves the map.
        /// </summary>
        ulong dragindex;

        /// <summary>
        /// Starts a pan for one touch. The first lambda becomes true once a newer drag starts or
        /// the touch ends. The second converts the previous and current screen points into the
        /// map's local space and feeds their difference, added to targetAnchor, into SetMapDrag.
        /// </summary>
        void Drag(object sender, OnDownHandlerArgs onDownHandlerArgs)
        {
            ulong oldindex=++dragindex;

            var touch=MainManager.instance.GetMyTouch(onDownHandlerArgs.eventData.pointerId);

            Vector2 startTouchPos=touch.position;
            nowMove=true;
            MainManager.instance.AddPredAction(null,ActionType.INPUT_EVENT,
                ()=>oldindex!=dragindex || touch.phase==TouchPhase.Ended,
                ()=>
                {
                    Vector2 localPos;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(MapDrag.thisRect,startTouchPos,CameraManager.instance.UICamera,out localPos);
                    Vector2 pos=localPos;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(MapDrag.thisRect,touch.position,CameraManager.instance.UICamera,out localPos);
                    pos=localPos-pos;

                    // Resets the start point so each call applies only the movement since the
                    // previous call.
                    startTouchPos=touch.position;
                    SetMapDrag(targetAnchor+pos);
                },
                null,
                ()=>
                {
                    // Only the latest drag clears nowMove, whose setter then snaps targetAnchor to
                    // the current map position.
                    if(oldindex==dragindex)
                    {
                        nowMove=false;
                    }
                },
            CheckType.Before);

        }
        
        /// <summary>
        /// Map anchoredPosition the map eases toward; SetMapDrag, SetLevelTarget and SetTarget pass
        /// it through ClampTargetAnchor.
        /// </summary>
        Vector2 targetAnchor;

        /// <summary>
        /// pos is the map anchor that would centre rect on the canvas. Tracks the item whose
        /// centering anchor is nearest the current targetAnchor by squared distance, and sets wasIn
        /// if the proposed anchor is within DIST of this one.
        /// </summary>
        void Mover(RectTransform rect,ref Vector2 ancPos,ref double near,ref RectTransform nearItem,ref bool wasIn)
        {
            Vector2 pos=-rect.anchoredPosition+
                new Vector2(MainManager.instance.canvasRect.rect.width/2,
                            MainManager.instance.canvasRect.rect.height/2);

            if(MathFix.SqrDistanceTo64_FIX(pos,targetAnchor)<near)
            {
                near=MathFix.SqrDistanceTo64_FIX(pos,targetAnchor);
                nearItem=rect;
            }

            if(MathFix.SqrDistanceTo32_FIX(pos,ancPos)<DIST*DIST)
                wasIn=true;
        }

        /// <summary>
        /// Applies a proposed anchor. Only allowed map items and additionalMovers count as targets,
        /// with EGY_POLE_A as the starting nearest item. The music zone follows the nearest item's
        /// name.
        /// </summary>
        void SetMapDrag(Vector2 ancPos)
        {
            double near=double.MaxValue;
            RectTransform nearItem=mapItems.First(f=>f.name=="EGY_POLE_A").thisRect;
            bool wasIn=false;

            foreach(var m in mapItems)
            {
                if(!m.IsAllow)continue;
                Mover(m.thisRect,ref ancPos,ref near,ref nearItem,ref wasIn);    
            }

            foreach(var _add in additionalMovers)
            {
                Mover(_add,ref ancPos,ref near,ref nearItem,ref wasIn);
            }

            if(!lockDisatance)
                wasIn=true;

            if(!wasIn)
            {
                Vector2 pos=-nearItem.anchoredPosition+
                    new Vector2(MainManager.instance.canvasRect.rect.width/2,
                                MainManager.instance.canvasRect.rect.height/2);

                // near becomes a distance. Example: near 200 and proposed anchor 260 from that
                // item give cden 60, needden 30 and coeff 0.5, so targetAnchor moves halfway
                // toward the proposal.
                near=Math.Sqrt(near);

                double cden=MathFix.DistanceTo32_FIX(pos,ancPos)-near;
                double needden=DIST-near;

                double coeff=needden/cden;
                targetAnchor=((ancPos-targetAnchor) * (float)MathFix.Clamp(coeff,0,1) + targetAnchor);
                // Then the result is pulled back to at most DIST from the nearest item's centering
                // anchor.
                targetAnchor=Vector2.ClampMagnitude(targetAnchor-(pos),DIST)+(pos);
            }
            else
            {
                targetAnchor=ancPos;
            }
            targetAnchor=ClampTargetAnchor(targetAnchor);

            StaticField<MusicManager>.instance.musicType=GetMusicType(nearItem.name);
            
        }
        /// <summary>
        /// Centres the map on the pole: the negated item position plus half the canvas, e.g. an
        /// item at (1500, 400) on a 1920x1080 canvas gives (-540, 140) before clamping.
        /// </summary>
        void SetLevelTarget(string poleName)
        {
            targetAnchor=-mapItems.First(m=>m.name==poleName).thisRect.anchoredPosition+
                new Vector2(MainManager.instance.canvasRect.rect.width/2,
                            MainManager.instance.canvasRect.rect.height/2);
            targetAnchor=ClampTargetAnchor(targetAnchor);

            StaticField<MusicManager>.instance.musicType=GetMusicType(poleName);
            
        }
        /// <summary>
        /// Same centering for an arbitrary position, without changing the music zone.
        /// </summary>
        internal void SetTarget(Vector2 ap)
        {
            targetAnchor=-ap+new Vector2(MainManager.instance.canvasRect.rect.width/2,
                                        MainManager.instance.canvasRect.rect.height/2);
            targetAnchor=ClampTargetAnchor(targetAnchor);
        }
        /// <summary>
        /// Keeps the map covering the canvas: with a 3000-wide map and a 1920-wide canvas, x stays
        /// between -1080 and 0.
        /// </summary>
        Vector2 ClampTargetAnchor(Vector2 v)
        {
            v.x=Mathf.Clamp(v.x,-(MapDrag.thisRect.sizeDelta.x-MainManager.instance.canvasRect.rect.width),0);
            v.y=Mathf.Clamp(v.y,-(MapDrag.thisRect.sizeDelta.y-MainManager.instance.canvasRect.rect.height),0);
            return v;
        }

        /// <summary>
        /// A locked pole shows how many stars its unlocking path needs and plays the lock sound.
        /// Three named poles show an unavailable message. Any other pole is selected and its level
        /// window opened.
        /// </summary>
        void CallLevelWindow(string plename)
        {
            var poleItem=mapItems.First(m=>m.name==plename);

            if(!poleItem.IsAllow)
            {
                var b=mapItems.Where(m=>(m is MapPole)
                                    && m.NextItems.Any(n=>n.name==plename) && m.IsAllow).ToArray();

                if(b!=null && b.Length>0)
                {
                    // Takes the lowest m_needStars among allowed MapPoles leading here, starting
                    // from 3, e.g. ways needing 2 and 1 give 1 and the singular text.
                    int low=3;
                    for(int m=0;m<b.Length;m++)
                    {
                        int i=ArrayUtility.IndexOf(b[m].NextItems,poleItem);

                        if(b[m].NextWays[i].m_needStars<low)
                            low=b[m].NextWays[i].m_needStars;
                    }
                    if(low==1)
                        upper.ShowText(TextManager.instance.NeedMoreStar.Replace("[0]",low.ToString()));
                    else
                        upper.ShowText(TextManager.instance.NeedMoreStars.Replace("[0]",low.ToString()));
                }
                SoundManager.instance.LockMap_Sound(true);
                return;
            }
            if(plename=="EGY_POLE_W" || plename=="EGY_NEED_P" || plename=="EGY_POLE_Es")
            {
                WindowsManager.instance.ShowMessageWindow(TextManager.instance.LevelNotAwaliable,null);
                return;
            }

            SelectPole(plename);
            LevelsWindow.Open(plename);

        }
        /// <summary>
        /// Stores the pole as last selected, highlights only the item with that name, and centres
        /// the map on it.
        /// </summary>
        internal void SelectPole(string plename)
        {
            SessionManager.instance.ADV_lastPole=plename;
            foreach(var item in mapItems)
            {
                item.HiglightObject.SetActive(item.name==plename);
                if(item.HiglightObject.activeSelf)
                {
                    SetLevelTarget(plename);
                }
            }
        }
        #endregion

        /// <summary>
        /// Clears the music override and shows the native banner. It sets blur to 1 for Update to
        /// fade out, and slides the main menu left while this menu takes the centre.
        /// </summary>
        internal void OPEN()
        {
            StaticField<MusicManager>.instance.overrideMusicType=null;
            AdsManager.instance.CreateNativeBanner();

            currentBlur = 1;
            foreach(var d in blurs)
            {
                d.Blur = currentBlur;
            }

            StaticField<Menu_MAINMENU>.instance.Pos=SubMenuPos.Left;
            Pos=SubMenuPos.Center;

            StaticField<Menu_MAINMENU>.instance.RefreshAnimatorState();
        }

        /// <summary>
        /// Clearing it sets targetAnchor to the current position, so releasing a drag does not jump
        /// and Update's inertia branch takes over.
        /// </summary>
        bool nowMove
        {
            get{return _nowMove;}
            set
            {
                _nowMove=value;
                if(!_nowMove)
                    targetAnchor=MapDrag.thisRect.anchoredPosition;
            }
        }

        /// <summary>
        /// True only when this menu is centred and current, and its fade, the menu manager's fade
        /// and the victory window are all closed and settled.
        /// </summary>
        internal bool AllowShowers
        {
            get
            {
                return Pos==SubMenuPos.Center && fadeTime<0.1f &&
                !VictoryWindow.animator.NowOpen && VictoryWindow.animator.openTime<0.1f &&
                ReferenceEquals(StaticField<MenuManager>.instance.currentMenuState,this)
                && StaticField<MenuManager>.instance.fadeTime<0.1f;
            }
        }

        RectLowHi? rectMaskLoHo;

        /// <summary>
        /// Pays out queued rewards, moves the map, fades the blur and culls items. Nothing runs
        /// until RefrasheStates has set wasRefresh.
        /// </summary>
        void Update()
        {
            if(!wasRefresh)return;
                // Queued money bonuses are cleared and saved before crediting, so the amount is
                // paid once; the store offset is given the amount times 100.
                if(data.tempAM>0 && AllowShowers)
                {
                    var tempAM=data.tempAM.Get();
                    data.tempAM.Set(0);
                    SessionManager.instance.SetData("ADV",data,Compress.CoderAndCompress);
                    SessionManager.instance.SAVE_DATA_FAST();
                    var offset=StaticField<Store>.instance.OffsetMoneyM100(StaticField<Store>.instance);
                    offset(tempAM*100);
                    SoundManager.instance.AUDIO_MONEY();
                    PlayMoneyParts();
                    MenuManager.instance.RefreshWindows(-1);
                }
                    // Refunds one money unit per used skip the same way, then shows the count in a
                    // message.
                    if(data.showSkip!=0 && AllowShowers)
                    {
                        var arg=data.showSkip;
                        data.showSkip=0;
                        SessionManager.instance.SetData("ADV",data,Compress.CoderAndCompress);
                        SessionManager.instance.SAVE_DATA_FAST();
                        var offset=StaticField<Store>.instance.OffsetMoneyM100(StaticField<Store>.instance);
                        offset(arg*100);
                        SoundManager.instance.AUDIO_MONEY();
                        PlayMoneyParts();
                        WindowsManager.instance.ShowMessageWindow(TextManager.instance.ReturnMoney.Replace("[1]",arg.ToString()).Replace("[2]",StaticField<TextShop>.instance.MONEY),new string[]{"[0]"},new Sprite[]{ShopWindow.instance.MoneySprite},null);
                        MenuManager.instance.RefreshWindows(-1);
                    }

                    if(AllowShowers)
                    {
                        if(IntroComplete())
                            AdsManager.instance.CheckShowNativeBanner();

                        if(showEXP!=null)
                        {
                            getexp.Open(showEXP.Value);
                            showEXP=null;
                        }
                    }



            // While dragging, SmoothDamp eases toward the target in 0.05 seconds of unscaled time;
            // velocity components under 1 are zeroed.
            if(nowMove)
            {
                MapDrag.thisRect.anchoredPosition = Vector2.SmoothDamp(MapDrag.thisRect.anchoredPosition, targetAnchor, ref vel, 0.05f,60000f, Time.unscaledDeltaTime);
                if(Mathf.Abs(vel.x)<1 && Mathf.Abs(vel.y)<1)
                    vel=Vector2.zero;
            }
            else
            {
                if(targetAnchor == MapDrag.thisRect.anchoredPosition)
                {
                    // 0.02 to the power of elapsed time keeps 2% of velocity per second regardless
                    // of frame rate, e.g. about 93.7% per frame at 60 fps.
                    vel*=Mathf.Pow(0.02f,Time.unscaledDeltaTime);
                    if(Mathf.Abs(vel.x)<1 && Mathf.Abs(vel.y)<1)
                        vel=Vector2.zero;
                    // Routing the coasting position through SetMapDrag applies the same distance
                    // lock and bounds as a drag.
                    SetMapDrag(MapDrag.thisRect.anchoredPosition+vel*Time.unscaledDeltaTime);
                    MapDrag.thisRect.anchoredPosition = targetAnchor;
                }
                else
                    MapDrag.thisRect.anchoredPosition = Vector2.SmoothDamp(MapDrag.thisRect.anchoredPosition, targetAnchor, ref vel, 0.05f,60000f, Time.unscaledDeltaTime);

            }
            MapDrag.thisRect.anchoredPosition = ClampTargetAnchor(MapDrag.thisRect.anchoredPosition);

            // Fades the blur from 1 to 0 over 1.5 seconds of scaled time, snapping to 0 below
            // 0.05; a non-zero fadeTime overrides the shader value.
            currentBlur=Mathf.MoveTowards(currentBlur, 0, Time.deltaTime/1.5f);
            if(currentBlur<0.05f)
                currentBlur=0;
            
            desMat.SetFloat("_Distortion",currentBlur);
            if(fadeTime!=0)
                desMat.SetFloat("_Distortion",fadeTime);
            #region Mask
                // The mask bounds are built once and reused on later frames.
                if(rectMaskLoHo==null)
                {
                    RectTransform rt=mask.GetComponent<RectTransform>();

                    rectMaskLoHo=rt.BuildLowHiRect(rt.rect);
                }


                foreach(var mapitem in mapItems)
                {
                    

                    RectLowHi itemBounds=mapitem.thisRect.BuildLowHiRect(mapitem.thisRect.rect);

                    CalcVisible(mapitem,itemBounds);

                    

                    // Each way's bounds are all its child rects folded together with RectLowHi's +
                    // operator.
                    foreach(var w in mapitem.NextWays)
                    {
                        CalcVisible(w,w.GetComponentsInChildren<RectTransform>(true).Select(c=>c.BuildLowHiRect(c.rect)).ToArray().Reduce((a,b)=>a+b));
                    }
                }
            #endregion
        }
        /// <summary>
        /// Outside the mask an object is hidden; inside it takes its ACTIVE flag from the last
        /// refresh.
        /// </summary>
        void CalcVisible(ICULLER mi,RectLowHi br)
        {
            if(rectMaskLoHo.Value.intersect(br))
            {
                mi.gameObject.SetActive(mi.ACTIVE);
            }
            else
            {
                mi.gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// Marks a pole complete without any level records, which makes GetMinStars report 1 for
        /// it.
        /// </summary>
        internal void SetNeedComp(string need)
        {
            if(!data.completedItems.ContainsKey(need))
            {
                data.completedItems.Add(need,new ADV_itemsData(){completedLevels=new Dictionary<int,int>()});
            }
            var d=data.completedItems[need];
            d.IsComplete=true;
            data.completedItems[need]=d;

            SessionManager.instance.SetData("ADV",data,Compress.CoderAndCompress);
        }

        internal int sumStars{get{return GetSumStars();}}

        /// <summary>
        /// Sums the best stars of every recorded level across all map items that have progress.
        /// </summary>
        int GetSumStars()
        {
            int sum=0;
            foreach(MapItem item in mapItems)
            {
                if(!data.completedItems.ContainsKey(item.name))
                    continue;
                if(data.completedItems[item.name].completedLevels==null)
                    continue;
                if(data.completedItems[item.name].completedLevels.Count<=0)
                    continue;
                sum+=data.completedItems[item.name].completedLevels.Select(lvl=>lvl.Value).Sum();
            }
            return sum;
        }

        internal void UpdateUpper()
        {
            upper.targetStar=GetSumStars();
            upper.targetMoney=Store.instance.GetMoney();
            upper.targetExp=EXP;
        }

        bool wasRefresh=false;
        /// <summary>
        /// On the first call, forces a canvas layout pass with the object briefly active. It then
        /// rebuilds map state from data, unless the victory window is open.
        /// </summary>
        protected override void RefrasheStates()
        {
            if(!wasRefresh)
            {
                wasRefresh=true;
                bool enb=gameObject.activeSelf;
                gameObject.SetActive(true);

                Canvas.ForceUpdateCanvases();

                gameObject.SetActive(enb);
            }
            LVLUP.RefreshEXP();

            UpdateUpper();

            if(VictoryWindow.animator.NowOpen)return;

            if(LevelsWindow.NowOpen)LevelsWindow.RefreshItems();
            ItemsID.Clear();
            // Resets unlock, colour and visibility flags on every item and way before ApplyChanges
            // recomputes them.
            foreach(var m in mapItems)
            {
                m.IsAllow=false;
                m.green=false;
                m.red=false;
                m.ACTIVE=false;
                foreach(var n in m.NextWays)
                {
                    n.ACTIVE=false;
                }
            }
            foreach(var item in mapItems)
            {
                bool cmpl=data.IsComplete(item.name);


                
                item.SetComplete(cmpl);

                if(cmpl)
                {
                    foreach(MapUseItem iw in item.mapUseItems)
                    {
                        
                        
                            // A use item on a complete pole is shown once the pole's min stars
                            // reach starNeed, and its ItemID is collected for ItemAllow.
                            iw.gameObject.SetActive(instance.GetMinStars(item.name)>=iw.starNeed);
                        if(iw.gameObject.activeSelf && !string.IsNullOrEmpty(iw.ItemID))
                        {
                            ItemsID.Add(iw.ItemID);
                            iw.selectPole=item.name;
                        }

                    }
                }
                else
                {
                    foreach(MapUseItem iw in item.mapUseItems)
                    {
                        iw.gameObject.SetActive(false);
                    }
                }
            }

            // EGY_POLE_A is marked allowed and green on every refresh before ApplyChanges runs.
            foreach(var ch in mapItems)
            {
                if(ch.name=="EGY_POLE_A")
                {
                    ch.SetColor();
                    ch.IsAllow=true;
                    ch.green=true;
                }
                ch.ApplyChanges();
            }
            foreach(var ch in mapItems)
            {
                ch.HiglightObject.SetActive(false);
                ch.Refresh();
                if(!ch.IsAllow)continue;

                ch.SetStars(EnableStarFlash);
            }
            // Reselects the last pole if it still exists and is green; otherwise falls back to
            // EGY_POLE_A.
            var last=mapItems.FirstOrDefault(m=>m.name==SessionManager.instance.ADV_lastPole);
            if(last==null || !last.green ||
                string.IsNullOrEmpty(SessionManager.instance.ADV_lastPole))
            {
                mapItems.First(f=>f.name=="EGY_POLE_A").HiglightObject.SetActive(true);
                SelectPole("EGY_POLE_A");
            }
            else
            {
                last.HiglightObject.SetActive(true);
                SelectPole(last.name);
            }

            #region Visual but
            foreach(var ch in mapItems)
            {
                if(ch.mapDoors==null)continue;
                foreach(var d in ch.mapDoors)
                {
                    d.Update();
                }
            }
            #endregion
            // Snaps the map to the target set by SelectPole and clears the star flash so it plays
            // on only one refresh.
            MapDrag.thisRect.anchoredPosition = targetAnchor;
            EnableStarFlash=false;
        }

        #region PointerPart
        /// <summary>
        /// True when EGY_POLE_A is complete, or when AdsManager.Day is known and differs from the
        /// stored "STD" value by more than 1.
        /// </summary>
        internal bool IntroComplete()
        {
            return GetComple("EGY_POLE_A") || (AdsManager.Day!=-1
                && Math.Abs(PlayerPrefs.GetInt("STD")-AdsManager.Day)>1);
        }
        #endregion
        void OnDisable()
        {
            EnableStarFlash=false;

        }
        #region Continue

        /// <summary>
        /// Returns the first level index without a record, counting up from 0. For example,
        /// completed {0,1,3} gives 2. It returns -1 for names without "POLE" in any case or when
        /// every index up to the level count is recorded, and 0 for a pole without a record.
        /// </summary>
        public int GetContinue(string pole)
        {
            if(!wasInit)
                InitData();
            if(!pole.ToUpper().Contains("POLE"))return -1;
            int got=0;
            if(!data.completedItems.ContainsKey(pole))
                return 0;

            while(data.completedItems[pole].completedLevels.ContainsKey(got))
            {
                got++;
            }
            if(got>=Maps.GetPole(pole).Maps.Count)
                return -1;
            return got;
        }
        /// <summary>
        /// Continues the pole saved under "LastPole": opens its level window, selects the next
        /// unfinished level and starts it.
        /// </summary>
        internal void StartContinue()
        {
            string nowPole=PlayerPrefs.GetString("LastPole");
            int ind=instance.GetContinue(nowPole);
            CallLevelWindow(nowPole);
            LevelsWindow.SelecItem(ind);
            LevelsWindow.StartGame();
        }
        #endregion
        #region Bonus

        public void OpenShop()
        {
            StaticField<ShopWindow>.instance.Open(StaticField<Menu_ADVENTURE>.instance,string.Empty);
        }
#endregion

        /// <summary>
        /// Restores main-menu music and slides this menu right while the main menu returns to the
        /// centre.
        /// </summary>
        protected override void _BackAction()
        {
            StaticField<MusicManager>.instance.overrideMusicType=MusicType.Main;
            Pos = SubMenuPos.Right;
            StaticField<Menu_MAINMENU>.instance.Pos = SubMenuPos.Center;

            StaticField<Menu_MAINMENU>.instance.RefreshAnimatorState();
        }

        /// <summary>
        /// Null when the item is not a MapNeed; throws when no item has that name.
        /// </summary>
        public MapNeed GetNeed(string plename)
        {
            return mapItems.First(m=>m.name==plename) as MapNeed;
        }

        public MapUseItem[] GetItems()
        {
            return mapItems.Where(m=>m.mapUseItems.Length>0).SelectMany(m=>m.mapUseItems).ToArray();
        }
        /// <summary>
        /// Throws when no visible or hidden use item has the given ID.
        /// </summary>
        public MapUseItem GetItem(string item)
        {
            return GetItems().First(i=>i.ItemID==item);
        }
    }

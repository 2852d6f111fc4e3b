/*
 * Holds UI pieces of a tournament table. A round card wires its buttons to open the map editor,
 * open the name editor, or clear the round's maps. A stage card lays out one to four round cards
 * between two clamp markers, with size and spacing set by the count. Each round card keeps its
 * stage and local round indices so its actions reach the right entry in Menu_TOUR_TABLE's tour
 * data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


class PLAYER_LINE : MonoBehaviour
{
    public GameObject PlayerID;
    public Text PlayerIDText;
    public GameObject PlayerInfo;
    public Text FirstValueText;
    public Text SecondValueText;
    public GameObject HighLight;
}
class ROUND_ITEM : MonoBehaviour
{
    public RectTransform thisRect;
    public Text RoundText;
    public Text FirstValue_Name, SecondValue_Name;
    public WIN_M_Line[] PlayerLines;
    public GameObject SHOW_SCORE_OBJECT;
    public MapFiller mapFiller;
    public OprtimizeButtons OnDownMAP, OnDownNAMES, RemoveMAPData;
    public GameObject MapScreenNeedAddLock, CompleteIcon, ArrowCopy, FightIcon;
    public ui_connect ConnectLine;

    internal int RoundLocalIndex, StageIndex;

    public void OpenMapEditor()
    {
        Menu_TOUR_TABLE.get.SelectRoundMap(this);
    }

    public void OpenNameEditor()
    {
        Menu_TOUR_NAMES.get.SendData = Menu_TOUR_TABLE.get.tour_data;
        // Names are editable only while the tournament has not started.
        Menu_TOUR_NAMES.get.OpenWindow(Menu_TOUR_TABLE.get, null, Menu_TOUR_TABLE.get.tour_data.TourWasStart == false);
    }

    public void RemoveMapdata()
    {
        // Clears every map slot of this round in the tour data, keeping the array length, then
        // redraws the menus.
        for (int i = 0; i < Menu_TOUR_TABLE.get.tour_data.stage_data[StageIndex].round_data[RoundLocalIndex].roundMaps.Length; i++)
        {
            Menu_TOUR_TABLE.get.tour_data.stage_data[StageIndex].round_data[RoundLocalIndex].roundMaps[i] = null;
        }
        MenuManager.get.RefreshWindows();
    }

    void Awake()
    {
        // Runtime listeners are cleared before adding, so each button ends up with one runtime
        // listener for its action.
        OnDownMAP.methods.RemoveAllListeners();
        OnDownMAP.methods.AddListener(() => OpenMapEditor());

        OnDownNAMES.methods.RemoveAllListeners();
        OnDownNAMES.methods.AddListener(() => OpenNameEditor());

        RemoveMAPData.methods.RemoveAllListeners();
        RemoveMAPData.methods.AddListener(() => RemoveMapdata());

    }
}


class STAGE_ITEM : MonoBehaviour
{
    public RectTransform thisRect;
    public Text StageText;
    public OprtimizeButtons[] MoveState;
    public GameObject lastHightlight;
    [SerializeField] internal ROUND_ITEM Round_Prefab;
    internal ROUND_ITEM[] Rounds;
    public RectTransform UpClamp;
    public RectTransform DownClamp;
    public GameObject EnableThenActive;

    static Vector2 roundScale = new Vector2(0.87f, 0.9f);
    static Vector3 scale;


    internal int StageIndex;

    void AwakeManual()
    {
        Round_Prefab.gameObject.SetActive(false);
    }

    /// <summary>
    /// Creates count round cards under the prefab's parent, registers their buttons as drag buttons
    /// with the table menu, and places them between UpClamp and DownClamp; count must be 1 to 4 or
    /// an exception is thrown.
    /// </summary>
    internal void InitializeRounds(int count, int displayRound)
    {
        Rounds = new ROUND_ITEM[count];

        for (int i = 0; i < count; i++)
        {
            Rounds[i] = Instantiate(Round_Prefab, Round_Prefab.transform.parent);

            Menu_TOUR_TABLE.get.RegistrateDragButton(Rounds[i].OnDownMAP);
            Menu_TOUR_TABLE.get.RegistrateDragButton(Rounds[i].OnDownNAMES);
            Menu_TOUR_TABLE.get.RegistrateDragButton(Rounds[i].RemoveMAPData);

            foreach (var pl in Rounds[i].PlayerLines)
            {
                Menu_TOUR_TABLE.get.RegistrateDragButton(pl.TouchButton);
            }
            // Scale goes from 0.9 for one round to 0.87 for four with t = (count - 1) / 3, so two
            // rounds give 0.89; the static field is shared by all stages.
            scale.x = scale.y = scale.z =Mathf.Lerp(roundScale.y, roundScale.x,(count-1) / 3f);
            Rounds[i].thisRect.transform.localScale = scale;
            Rounds[i].gameObject.SetActive(true);
            Rounds[i].RoundLocalIndex = i;
            Rounds[i].StageIndex = this.StageIndex;


            Vector2 dv2 = DownClamp.anchoredPosition - UpClamp.anchoredPosition;
            var dv2Copy = dv2;


            // Fewer rounds give larger cards, so the clamp span is stretched by scale / 0.87 and
            // dv2Copy keeps the added length; subtracting half of it below keeps the stretched
            // span centred.
            var scaleK = scale.x / roundScale.x;

            if (scaleK > 1)
            {
                dv2 = dv2 * scaleK;
            }

            dv2Copy = dv2 - dv2Copy;

            // Positions as fractions of the span: one round at 1/2, two at 1/3 and 2/3, three at
            // 1/6, 1/2 and 5/6, four at 0, 1/3, 2/3 and 1.
            switch (count)
            {
                case 1:
                    {
                        dv2 = dv2 / 2;
                        break;
                    }
                case 2:
                    {
                        dv2 = dv2 / 3 + (dv2 / 3) * i;
                        break;
                    }
                case 3:
                    {
                        dv2 = (dv2 / 3) / 2 + (dv2 / 3) * i;
                        break;
                    }
                case 4:
                    {
                        dv2 = (dv2 / 3) * i;
                        break;
                    }
                default:
                    {
                        throw new Exception("segment rounds count is out of range = " + count);
                    }
            }

            Rounds[i].thisRect.anchoredPosition = dv2 + UpClamp.anchoredPosition - dv2Copy/2f ;
            // Rounds are numbered from displayRound, so displayRound 3 with two rounds gives
            // labels 3 and 4.
            Rounds[i].RoundText.text = StaticField<TextManager>.get.ROUND + " " + (displayRound + i);

            foreach (var item in Rounds[i].PlayerLines)
            {
                item.gameObject.SetActive(false);
            }

        }
    }
}

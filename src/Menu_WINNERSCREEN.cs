/*
 * Shows the tournament winner screen. Show collects the active result lines, sorts them by first
 * value and then by second value, copies the top three into this screen's lines and names the
 * leader in the header. Sort direction follows LowerBest on the first entry: values where higher
 * is better sort descending. At least one line must be active, and lines needs three entries, or
 * indexing and First() throw. Show also slides the tour table left and this screen in, and back
 * reverses that.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

class Menu_WINNERSCREEN : SubMenu<Menu_WINNERSCREEN>
{
    public Text headText;
    public WIN_M_Line[] lines;

    internal void Show(List<GameAbstract> currentGame,WIN_M_Line[] playerLines, string firsValName, string secondValName)
    {
        var data = 
            playerLines.Where(winMLine => winMLine.gameObject.activeSelf)
            .Select(winMLine => new { winMLine, result = new { winMLine, name = winMLine.Name.text, firstV = winMLine.firstValue, secondV = winMLine.secondValue, id =winMLine.PlayerIndex.text } })
            .Select(a => a.result)
            .ToArray();
        data =
        data.OrderByWithDirection(arg1 => arg1.firstV.value, !data.First().firstV.LowerBest)
        .ThenByWithDirection(arg1 => arg1.secondV.value, !data.First().secondV.LowerBest).ToArray();
        int i = 0;
        foreach (var item in data)
        {
            lines[i].Name.text = item.name;
            lines[i].firstValue = item.firstV;
            lines[i].secondValue = item.secondV;
            lines[i].FirstValueName.text = firsValName;
            lines[i].SecondValueName.text = secondValName;
            lines[i].PlayerIndex.text = item.id;
            i++;
            // Only the top three results are shown.
            if (i == 3) break;
        }
        // The third place line appears only when there are more than two games.
        lines[2].gameObject.SetActive(currentGame.Count > 2);
        headText.text = data.First().name + " " + StaticField<TextManager>.get.WIN;
        // Moves the table away at once, with fade -1, and shows this screen with fade 0.
        StaticField<Menu_TOUR_TABLE>.get.fadeTime = -1;
        StaticField<Menu_TOUR_TABLE>.get.Pos = SubMenuPos.Left;
        fadeTime = 0;
        Pos = SubMenuPos.Center;
    }
    protected override void _BackAction()
    {
        StaticField<Menu_TOUR_TABLE>.get.Pos = SubMenuPos.Center;
        Pos = SubMenuPos.Right;
    }

    protected override void RefrasheStates()
    {

    }
}

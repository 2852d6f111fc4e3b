/*
 * Draws a shape preview string as a grid of Image cells inside a fixed 71.1 by 71.15 area. '.'
 * marks a filled cell, ' ' an empty one, and '\n' ends a row. Setting text rebuilds the grid only
 * when the string changes. color tints every cell.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

internal class UiGridCreator : MonoBehaviour {

    public RectTransform thisRect;
    public RectTransform prefab;
    private Vector2 size = new Vector2(71.1f, 71.15f);
    private float offset = 5;
    private Vector2 ref_prefabSize;
    private RectTransform[] grid;
    private Image[] gridImage;
    private string lastStr = string.Empty;

    private void Awake() {
        prefab.gameObject.SetActive(false);
        // No cell is ever larger than 13 units.
        ref_prefabSize = new Vector2(13, 13);
    }

    internal string text {
        set {
            if (lastStr == value) { return; }
            lastStr = value;
            buildGrid(lastStr);
        }
    }

    private void buildGrid(string str) {
        //CLEAN UP
        if (grid != null) {
            foreach (RectTransform i in grid) {
                Destroy(i.gameObject);
            }
        }

        // The row width is taken from the first line, so every row must have that same length.
        int maxWidth = str.IndexOf('\n');
        if (maxWidth == -1) { maxWidth = str.Length; }
        int maxHeight = str.Count(c => c == '\n') + 1;

        //GET PREFFERED SIZE
        float w = Math.Min(ref_prefabSize.x, size.x / maxWidth);
        float h = Math.Min(ref_prefabSize.y, size.y / maxHeight);
        // The smaller of the two fits is used for both sides, so cells stay square. For 3 columns
        // and 2 rows, 71.1/3 is about 23.7, so both sides end up at 13.
        w = h = Math.Min(h, w);

        //GET OFFSETS TO WHOLE CONTAINED
        float deltaToX = size.x - (w * maxWidth);
        float deltaToY = size.y - (h * maxHeight);

        //BUILD
        str = str.Replace("\n", string.Empty);
        int cellCount = str.Count(s => s == '.');
        grid = new RectTransform[cellCount];
        gridImage = new Image[cellCount];
        int c = 0;

        for (int i = 0; i < maxHeight; i++) {
            for (int j = 0; j < maxWidth; j++) {
                if (str[j + (i * maxWidth)] == ' ') { continue; }
                RectTransform ins = Instantiate(prefab.gameObject, prefab.transform.parent).GetComponent<RectTransform>();
                ins.gameObject.SetActive(true);
                grid[c] = ins;
                gridImage[c++] = ins.GetComponent<Image>();
                // Each cell is drawn 5 units larger than the spacing between cells.
                ins.sizeDelta = new Vector2(w + offset, h + offset);
                ins.anchoredPosition = new Vector2((deltaToX / 2) + (w * j), -(deltaToY / 2) - (h * i));
            }
        }
    }

    internal Color color {
        // Returns the colour of the first cell.
        get { return gridImage[0].color; }
        set {
            foreach (Image i in gridImage) {
                if (!i) { continue; }
                i.color = value;
            }
        }
    }
}

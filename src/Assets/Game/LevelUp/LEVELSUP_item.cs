/*
 * One row of the level-up list. initialize makes one copy of the template showShapeTexts[0] for
 * each preview string in stringSeq, each with its CanvasGroup alpha at 0. Update then cross-fades
 * from one copy to the next in a loop. Enable and Disable switch the disablesrs objects together.
 */
using UnityEngine;
using UnityEngine.UI;

internal class LEVELSUP_item : MonoBehaviour, IScrollDisabler {
    public GameObject ItIsNewObject;
    public Text NameText;
    public TextToIntOverride CostText;
    public UiGridCreator[] showShapeTexts;
    public LEVELSUP_item_buttons[] buttons;
    private float time;
    public string[] stringSeq = new string[0];
    private CanvasGroup[] cg;
    public GameObject[] disablesrs;

    /// <summary>
    /// Restarts the cross-fade from the first preview each time the row is shown.
    /// </summary>
    private void OnEnable() { time = 0; }

    public void initialize() {
        showShapeTexts[0].gameObject.SetActive(false);
        // Copies from an earlier initialize are destroyed first, so repeated calls don't stack
        // previews.
        if (cg != null) {
            foreach (CanvasGroup i in cg) {
                Destroy(i.gameObject);
            }
        }
        cg = new CanvasGroup[stringSeq.Length];

        for (int i = 0; i < stringSeq.Length; i++) {
            CanvasGroup ins = Instantiate(showShapeTexts[0].gameObject, showShapeTexts[0].transform.parent).GetComponent<CanvasGroup>();
            ins.gameObject.SetActive(true);
            cg[i] = ins;
            ins.GetComponent<UiGridCreator>().text = stringSeq[i];
            cg[i].alpha = 0;
        }
    }

    private void Update() {
        if (stringSeq.Length == 0) {
            foreach (UiGridCreator i in showShapeTexts) {
                i.gameObject.SetActive(false);
            }
            return;
        } else if (stringSeq.Length == 1) {
            // A single preview stays fully visible; this relies on initialize having filled cg.
            cg[0].alpha = 1;
            return;
        }

        // Uses unscaled time, so it keeps animating while the game is paused. Each preview holds
        // for 2 time units, about 1.33 seconds.
        time += Time.unscaledDeltaTime * 1.5f;

        int sec = ((int)(time / 2)) % stringSeq.Length;
        int next = (sec + 1) % stringSeq.Length;
        // f is 0 in the first half of a slot and climbs to 1 in the second half. The next preview
        // fades in while f runs 0 to 0.66, and the current one fades out while f runs 0.33 to
        // 0.99. At time 1.5, f is 0.5, so the current alpha is about 0.74 and the next about 0.76.
        float f = Mathf.Clamp01((time % 2) - 1);
        float a = Mathf.Clamp01((f - .33f) / .66f);
        float aa = Mathf.Clamp01((f) / .66f);
        cg[sec].alpha = 1 - a;
        cg[next].alpha = aa;

        for (int i = 0; i < stringSeq.Length; i++) {
            if (i == sec || i == next) { continue; }
            cg[i].alpha = 0;
        }
    }

    public void Enable() {
        foreach (GameObject i in disablesrs) {
            i.gameObject.SetActive(true);
        }
    }
    public void Disable() {
        foreach (GameObject i in disablesrs) {
            i.gameObject.SetActive(false);
        }
    }
}

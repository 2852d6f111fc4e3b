/*
 * Plays a banner effect made of animators, particles, tinted text, outline and images, plus a
 * separate popup for a new shape. LevelCacheCompleted stores the game and hides every animator.
 * PlayAnimation enables some of them and registers a MainManager predicate action that advances a
 * normalized timer with game delta time and hides them once it reaches 1. catID and planeID work
 * as generation counters, so only the most recent call's cleanup hides anything. AwakeManual must
 * fill hashAnims before PlayAnimation runs.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

class CatExtension : GameExtension_Abstract
{
    public float startTime = 0.2f;

    public ParticleSystem partsInfo;
    public ParticleSystem[] partsInfoColors;
    public NEWSHAPE NEW_SHAPE;
    public Animator[] Animators;
    public Text InfoText;
    public NicerOutline niceOut;
    public Image[] SetColors;

    GameAbstract TargetGame;
    int catID, planeID;

    /// <summary>
    /// Deactivating and then reactivating forces the popup through a fresh enable even if it was
    /// already shown.
    /// </summary>
    public void ShoNewShape(string text)
    {
        NEW_SHAPE.text.text = text;
        NEW_SHAPE.gameObject.SetActive(false);
        NEW_SHAPE.gameObject.SetActive(true);
    }

    /// <summary>
    /// Static, so it is shared by all instances; index 0 is left unset because animator 0 is played
    /// by state name.
    /// </summary>
    static int[] hashAnims = null;
    void AwakeManual()
    {
        hashAnims = new int[Animators.Length];
        for (int i = 1; i < hashAnims.Length; i++)
            hashAnims[i] = Animator.StringToHash("ANIM1");
    }

    Color tc;

    /// <summary>
    /// If the cat is requested and animator 0 is not running, animators 0 (from normalized time
    /// startTime) and 1 onward start; otherwise only animators from index 2 restart, and 0 and 1
    /// are left as they are.
    /// </summary>
    internal void PlayAnimation(string text, bool playeCat, Color color)
    {

        bool CatON = Animators[0].enabled;
        // Every call bumps planeID, so an older call's cleanup sees a mismatch and leaves
        // animators 2 onward running for the newer call.
        int oldPlaneID = ++planeID;
        // Stays -1 when this call did not start the cat, so its cleanup cannot match catID and
        // leaves animators 0 and 1 alone.
        int oldCatID = -1;
        if (playeCat && (!CatON))
        {
            oldCatID = ++catID;
            Animators[0].enabled = true;
            Animators[0].gameObject.SetActive(true);
            Animators[0].Play("A_play", 0, startTime);
            for (int i = 1; i < hashAnims.Length; i++)
            {
                Animators[i].enabled = true;
                Animators[i].gameObject.SetActive(true);
                Animators[i].Play(hashAnims[i], 0, 0);
            }
        }
        else
        {
            for (int i = 2; i < hashAnims.Length; i++)
            {
                Animators[i].enabled = true;
                Animators[i].gameObject.SetActive(true);
                Animators[i].Play(hashAnims[i], 0, 0);
            }
        }

        // The duration is the longest current state length among enabled animators; adding
        // deltaTime / length each frame brings the timer to 1 after that many seconds of game
        // time.
        float targetLength = Animators.Max(a => a.enabled ? a.GetCurrentAnimatorStateInfo(0).length : 0);
        float currentTime = 0;

        MainManager.instance.AddPredAction(TargetGame, ActionType.INPUT_EVENT,
         () => currentTime >= 1, () => { currentTime += TargetGame.GameDeltaTime / targetLength; }, null, () =>
         {
             if (oldPlaneID == planeID)
                 for (int i = 2; i < Animators.Length; i++)
                 {
                     Animators[i].enabled = false;
                     Animators[i].gameObject.SetActive(false);
                 }
             if (oldCatID == catID)
             {
                 for (int i = 0; i < 2; i++)
                 {
                     Animators[i].enabled = false;
                     Animators[i].gameObject.SetActive(false);
                 }
             }
         }, CheckType.After);


        partsInfo.Stop(true);
        foreach (var item in partsInfoColors)
        {
            var main = item.main;
            // Each target keeps its own alpha; only the RGB of the passed colour is applied.
            color.a = main.startColor.color.a;
            main.startColor = color;
        }
        partsInfo.Play(true);
        InfoText.text = text;
        color.a = InfoText.color.a;
        InfoText.color = color;

        niceOut.SetColor(1, color);
        niceOut.SetColor(2, color);

        foreach (Image item in SetColors)
        {
            color.a = item.color.a;
            item.color = color;
        }
    }

    internal override void LevelCacheCompleted(GameAbstract game)
    {
        NEW_SHAPE.gameObject.SetActive(false);
        TargetGame = game;
        foreach (var item in Animators)
        {
            item.enabled = false;
            item.gameObject.SetActive(false);
        }
    }
}

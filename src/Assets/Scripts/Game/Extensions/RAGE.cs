/*
 * A rage meter that is active only when the map bonus named after this GameObject is nonzero.
 * Bonus level 1 to 3 sets the fill rate Multy and the decay rate BackMulty. Each blast adds fill
 * and Update drains it; a full meter calls Drop, which explodes the whole row and column through
 * the last blasted dot. UsedPoint holds points spent elsewhere, and the next BlastLine removes
 * their cost instead of adding fill.
 */
using Protection;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

class RAGE : GameExtension_Abstract
{
    public ParticleSystem RAGE_ADD_EFEECT, RAGE_USE_EFFECT;
    public ProgressFragment progress;
    public Animator RageInfo;
    public Text rageInfoText;

    GameDotsBox TargetGame;

    floatCS BackMulty, Multy;

    ParticleSystem.EmitParams par = new ParticleSystem.EmitParams() { startSize3D = new Vector3(90, 1.5f, 1) };
    internal override void LevelCacheCompleted(GameAbstract game)
    {
        // Uses the GameObject's name as the bonus key.
        var param = game.currentSession.map.MapParamsStruct.GetBonus(name);
        if (param == null || param.Value.CurrentValue == 0)
        {
            gameObject.SetActive(false);
            return;
        }
        else
            gameObject.SetActive(true);

        progress.Value = 0;

        // Bonus values other than 1 to 3 leave both rates unset here.
        switch (param.Value.CurrentValue)
        {
            case 1:
                Multy.Set(4.2f);
                BackMulty.Set(3);
                break;
            case 2:
                Multy.Set(7.2000003f);
                BackMulty.Set(5);
                break;
            case 3:
                Multy.Set(9);
                BackMulty.Set(7);
                break;
        }
        var mapParams = game.currentSession.map.MapParamsStruct;
        // A minimum line length above 3 halves the decay.
        if (mapParams.CurrentDifficult.MinLenghtLine > 3)
            BackMulty.Set(BackMulty / 2);

        TargetGame = (GameDotsBox)game;

        // Fragments are shown only when the first goal is Destroy, and Count counts only those
        // that are shown.
        foreach (var item in progress.fragments)
            item.gameObject.SetActive(game.map.MapParamsStruct.goal[0] == GoalType.Destroy);

        TargetGame.EVENTS.GameEvents.OnLockGrid -= OnLockGrid;
        TargetGame.EVENTS.GameEvents.OnLockGrid += OnLockGrid;
    }

    void OnLockGrid(object sender, System.EventArgs eventArgs)
    {
        progress.Value = 0;
    }

    internal int UsedPoint;

    internal int Count { get { return progress.fragments.Count(f => f.gameObject.activeInHierarchy && f.active) - UsedPoint; } }
    internal void BlastLine(EventBlastGame eventBlastGame)
    {
        if (!gameObject.activeInHierarchy)
            return;
        // Removes the cost of the top UsedPoint earned fragments, highest first: with 3 earned and
        // 2 used, it subtracts GetCost(2) and then GetCost(1). This blast adds no fill.
        if (UsedPoint != 0)
        {
            var count = progress.fragments.Count(f => f.gameObject.activeInHierarchy && f.active);
            for (int i = 0; i < UsedPoint; i++)
                progress.Value -= progress.GetCost(count - i - 1);
            RageInfo.gameObject.SetActive(true);
            RageInfo.Play("ANIM1", 0, 0);
            RAGE_USE_EFFECT.Emit(1);
            rageInfoText.text = TextManager.instance.RAGE + " +" + UsedPoint;
            UsedPoint = 0;
            SoundManager.instance.RAGE_Sound(0);
        }
        else if (eventBlastGame != null)
        {
            // Example: a 10-dot line with Multy 4.2 adds 10 / 200 * 4.2 * 1.2 = 0.252.
            progress.Value += (eventBlastGame.connectList.Count) / 200f *Multy * 1.2f;

            par.startColor = Color.Lerp(Color.white, Color.red, progress.Value * progress.Value);
            RAGE_ADD_EFEECT.Emit(par, 1);

            // Value is clamped, so an exact 1 means the meter is full.
            if (progress.Value == 1)
            {
                // Prefers the last non-null dot of the line; otherwise it uses the first
                // coordinate holding the highest Coords value.
                Dot dotBlast = eventBlastGame.connectList.listKeys.LastOrDefault(c => c != null);
                if (dotBlast != null)
                    Drop(dotBlast.x, dotBlast.y);
                else
                {
                    int maxValue = eventBlastGame.Coords.Values.Max();
                    foreach (var item in eventBlastGame.Coords)
                    {
                        if (item.Value == maxValue)
                        {
                            Drop(item.Key.x, item.Key.y);
                            break;
                        }
                    }
                }
            }
        }
    }

    internal void Drop(int x, int y)
    {
        if (!gameObject.activeInHierarchy)
            return;
        RAGE_USE_EFFECT.Emit(1);

        progress.Value /= 2;
        // Builds relative offsets: first the 2W-1 row offsets from -(W-1) to W-1, then 2H-2 column
        // offsets without 0. For W = 3, entries 0 to 4 hold x = -2, -1, 0, 1, 2.
        var totalCount = TargetGame.map.CellsWidth * 2 - 1;
        var coords2 = new VectorI[totalCount + TargetGame.map.CellsHeight * 2 - 2];

        for (int i = 0; i < TargetGame.map.CellsWidth; i++)
        {
            coords2[TargetGame.map.CellsWidth + i - 1].Set(i, 0);
            coords2[TargetGame.map.CellsWidth - i - 1].Set(-i, 0);
        }
        for (int i = 1; i < TargetGame.map.CellsHeight; i++)
        {
            coords2[totalCount + TargetGame.map.CellsHeight + i - 2].Set(0, i);
            coords2[totalCount + TargetGame.map.CellsHeight - i - 1].Set(0, -i);
        }

        TargetGame.uimanager.PlayParticInCell(GoalParts.LightingHorisontal, 0, y);
        TargetGame.uimanager.PlayParticInCell(GoalParts.LightingVertical, x, 0);

        // PrepareBlast and CompleteBlast bracket the scored explosion.
        TargetGame.uimanager.PrepareBlast();
        TargetGame.uimanager.UseScoredExplosion(new VectorI(x, y), ref coords2, 1, true, true, true);
        TargetGame.uimanager.CompleteBlast();
        SoundManager.instance.RAGE_Sound(1);

        progress.Value = 0;
    }

    void Update()
    {
        if (!gameObject.activeInHierarchy)
            return;
        // Drains BackMulty / 180 per second of game time, so with BackMulty 3 a full meter empties
        // in 60 seconds.
        progress.Value -= TargetGame.GameDeltaTime / 180 * BackMulty;
    }
}

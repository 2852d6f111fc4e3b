/*
 * Supplies dot prefabs for special IDs 121 and 122 through GenerateDot. LevelCacheCompleted stamps
 * those IDs on the prefabs and caches the skin's MOVE sprites by name.
 */
using System.Collections.Generic;
using UnityEngine;

class DYNAMIC_FABRIC : GameExtension_Abstract
{
    GameDotsBox TargetGame;
    Dictionary<string, Sprite> spriteList = new Dictionary<string, Sprite>();
    internal override void LevelCacheCompleted(GameAbstract game)
    {
        TargetGame = (GameDotsBox)game;
        MOVE_prefab.CompareID = 122;
        MOVEDestr_prefab.CompareID = 121;
        spriteList.Clear();
        // Dictionary.Add throws if the skin lists two sprites with the same name.
        foreach (var item in MapDataManager.instance.GetSkin(TargetGame.map.Skin).GetList(MapSkinList.MOVE))
            spriteList.Add(item.ApplroxyName, item.sprite);
    }

    public Dot MOVE_prefab, MOVEDestr_prefab;

    internal Dot GenerateDot(int ID)
    {
        switch (ID)
        {
            case 121:
                return MOVEDestr_prefab;
            case 122:
                // Throws KeyNotFoundException if the skin has no "MOVE2" sprite; any ID other than
                // 121 or 122 returns null.
                MOVE_prefab.Sr.sprite = spriteList["MOVE2"];
                return MOVE_prefab;
        }
        return null;
    }
}

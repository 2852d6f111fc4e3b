/*
 * Base for extension components, each of which receives the game through LevelCacheCompleted and
 * does its setup there.
 */
using UnityEngine;

abstract class GameExtension_Abstract : MonoBehaviour
{
    internal abstract void LevelCacheCompleted(GameAbstract game);
}

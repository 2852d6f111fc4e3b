/*
 * Base for game objects that a GameAbstract registers, updates and removes, ordered by LocalID so
 * they can key a sorted dictionary. Destruction, whether called directly or through Unity's
 * OnDestroy, runs once and only queues removal with the owning game.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Entity : MonoBehaviour, IComparer<Entity>, System.IComparable<Entity>
{
    internal GameDotsBox TargetGame;
    internal bool WasDestroy = false;
    public int LocalID = 0;

    internal abstract void _updater();
    internal abstract void _fixedUpdate();
    internal abstract void _lateUpdate();


    public int CompareTo(Entity other)
    {
        return LocalID - other.LocalID;
    }

    public int Compare(Entity x, Entity y)
    {
        return x.LocalID - y.LocalID;
    }

    internal void InitializeOnStart(GameAbstract game)
    {
        game.RegistrateEntity(this);
    }

    private void OnDestroy()
    {
        DestroyEntity();
    }

    public virtual  void DestroyEntity()
    {
        if (WasDestroy)
            return;
        WasDestroy = true;
        // An entity that was never registered has no TargetGame, so it is only marked destroyed.
        if (TargetGame == null)
            return;
        TargetGame.RemoveEntity(this);
    }
    
    internal virtual bool _updateForces()
    {
        return false;
    }
}

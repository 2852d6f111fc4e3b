/*
 * Base class for game UI components. Subclasses report whether each side's destroy and rotate
 * buttons are allowed, play destroy particles at a position for a game, and implement snapshot
 * save, load and refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class UIAbstract : MonoBehaviour , ISnapShotData
{

    internal abstract bool ButtonDestroyLeft_Allow { get; }

    internal abstract bool ButtonrDestroyRight_Allow { get; }

    internal abstract bool ButtonrRotateLeft_Allow { get; }

    internal abstract bool ButtonrRotateRight_Allow { get; }

    internal abstract void PlayDestrouPartics (GameAbstract sender , Vector3 vector3);

    public abstract List<object> Save ();

    public abstract void Load (List<object> loadLine);

    public abstract void Refresh ();
}

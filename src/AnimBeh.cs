/*
 * Restarts the referenced Animator from its first state each time this object is enabled, but only
 * when that Animator is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal class AnimBeh : MonoBehaviour
{
    public Animator anim;
    void Awake()
    {
    }
 
    private void OnDisable()
    {
    }
    private void OnEnable()
    {
        if(anim.enabled)
            anim.Play(0);
    }
}

/*
 * Common contract through which menu panels are stored and driven: slide position and progress,
 * passed data, navigation, refresh and per-frame update.
 */
using System;
using UnityEngine;

internal interface ISubMenu
{
    float fadeTime { get; }
    SubMenuPos Pos { get; set; }
    bool isOpenSet { get; }
    object SendData { get; set; }
    Type CallBackType { get; }
    GameObject gameObject { get; }
    void OpenWindow(ISubMenu callBack, ISubMenu callForward, object addParams = null);
    void BackAction();
    void RefrasheStates();
    void _Update();
    void Awake();
}

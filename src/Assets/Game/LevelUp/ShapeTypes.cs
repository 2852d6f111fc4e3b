// The shapes a blasted line can form, each with its bonus steps, used by the level-up window.
using UnityEngine;

class ShapeTypes : ScriptableObject
{
    public ShapeTypesItem[] list = new ShapeTypesItem[0];
}

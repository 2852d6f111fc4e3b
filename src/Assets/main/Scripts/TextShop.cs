/*
 * Text strings for shop screens that can be looked up by field name at run time. AwakeManual uses
 * reflection to map each public field name to its FieldInfo, and GetKey reads that field's current
 * value. AwakeManual must run exactly once before GetKey: skipping it leaves the map empty, and
 * running it twice makes Add throw on duplicate names.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

internal class TextShop : StaticField<TextShop>
{
    private Dictionary<string, FieldInfo> fields = new Dictionary<string, FieldInfo>();
    public string DO_YOU_WANT_SPEND = "Do you want to spend [0] [1]";
    public string NOT_ENOUGHT_MONEY = "You not have enough [1]";
    public string MONEY = "EXCHANE";
    public string LATEST = "LATEST";
    public string NEW = "NEW";
    public string EXTRA = "EXTRA";
    public string UPGRADE = "UPGRADE";
    public string CAT_DOTS = "DOTS";
    public string CAT_ENVEROMENT = "ENVEROMENT";
    public string CAT_GOALS = "GOALS";
    public string CAT_EDITOR = "EDITOR";
    public string CAT_GAMEMODES = "GAMEMODES";

    public string ENV_LUXOR = "LUXOR";

    public string DOT_ANCIENT = "ANCIENT";
    public string DOT_ROUND = "ROUND";
    public string DOT_SHAPES = "GEOMETRY";
    public string DOT_TECHBOX = "TECHBOX";
    public string DOT_STONE = "ANCIENT";

    public string INAPP_YouGet20Item = "YouGet20Item";

    public string BOOST = "BOOST";

    private void AwakeManual()
    {
        foreach (FieldInfo field in typeof(TextShop).GetFields())
        {
            fields.Add(field.Name, field);
        }
    }

    internal string GetKey(string field)
    {
        // An unknown name throws KeyNotFoundException, and a field that is not a string makes the
        // cast throw.
        return (string) fields[field].GetValue(this);
    }
}

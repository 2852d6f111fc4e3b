/*
 * Serializable translation data that links UI Text targets and field names to keyed string values.
 * Lookups are linear scans over TextElement, and neither lookup checks the Enable flag.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
internal class TranslateItem
{
    [SerializeField] internal TranslateTextELement[] TextElement = new TranslateTextELement[0];

    [SerializeField] internal string[] keys = new string[0];
    [SerializeField] internal TranslateValue[] values = new TranslateValue[0];

    internal bool HaveText(Text text)
    {
        // Returns true on the first element whose targets contain this Text reference.
        foreach (TranslateTextELement target in TextElement)
        {
            foreach (Text t in target.textTargets)
                if (t == text) return true;
        }
        return false;
    }

    internal bool HaveField(string fieldName)
    {
        foreach (TranslateTextELement target in TextElement)
        {
            // A name match counts only when EnableFieldInfo is also non-empty.
            if (!string.IsNullOrEmpty(target.EnableFieldInfo) && target.FieldName == fieldName)
                return true;
        }
        return false;
    }
}

[System.Serializable]
internal class TranslateValue
{
    [SerializeField]internal string[] strings = new string[0];
}

[System.Serializable]
internal class TranslateTextELement
{
    [SerializeField]internal bool Enable = true;
    
    [SerializeField]internal string EnableFieldInfo;
    [SerializeField]internal string FieldName;
    
    [SerializeField]internal Text[] textTargets = new Text[0];
}

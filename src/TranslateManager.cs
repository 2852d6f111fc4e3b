/*
 * Loads a saved or detected language code at startup and applies that language's strings to UI
 * text targets. It also writes them, by reflection, into named string fields of the TextManager
 * and TextShop singletons. SetLanguage stores the code in PlayerPrefs under "lang" and uses its
 * position in translate.keys to pick a row of translate.values, whose strings run parallel to
 * translate.TextElement. SetNextLanguage picks the next code from "EN" and the EnumToStr table,
 * applies it, raises OnChangeTranslate and refreshes the menu windows.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

class TranslateManager : StaticField<TranslateManager> {

    public TextManager textMan;
    public TextShop textShop;
    [SerializeField] internal TranslateItem translate = new TranslateItem();
    internal System.EventHandler OnChangeTranslate = delegate { };

    /// <summary>
    /// Several system languages can share one code, e.g. Belarusian, Ukrainian and Russian all give
    /// "RU"; GetKeys removes the repeats so each code appears once.
    /// </summary>
    MyDoubleList<SystemLanguage, string> EnumToStr = new MyDoubleList<SystemLanguage, string>(){
        { SystemLanguage.Belarusian, "RU" },
        { SystemLanguage.Ukrainian, "RU" },
        { SystemLanguage.Russian, "RU" },
        { SystemLanguage.Indonesian, "ID" },
        { SystemLanguage.Spanish, "ES" },
        { SystemLanguage.Catalan, "ES" },
        { SystemLanguage.German, "DE" },
        { SystemLanguage.Portuguese, "PT" },
        { SystemLanguage.French, "FR" },
    };

    void Awake() {
        // Both text singletons are initialized before base.Awake and SetLanguage, because
        // SetLanguage writes into TextManager.get and TextShop.get.
        if (!TextManager.init)
            textMan.Initialize(textMan);
        if (!TextShop.init)
            textShop.Initialize(textShop);

        base.Awake();

        if (PlayerPrefs.HasKey("lang")) {
            SetLanguage(PlayerPrefs.GetString("lang"));
        } else {
            SystemLanguage sys = SystemLanguage.English;
            // If reading the system language throws, English is kept; LangToKey turns it into "EN"
            // since English is not in the table.
            try {
                sys = Application.systemLanguage;
            } catch { }
            SetLanguage(LangToKey(sys));
        }
    }

    internal void SetLanguage(string str) {
        PlayerPrefs.SetString("lang", str);
        PlayerPrefs.Save();

        // The language's position in translate.keys selects the row of translate.values, and
        // strings[i] of that row belongs to TextElement[i].
        int indexLang = System.Array.IndexOf(translate.keys, str);

        // Name-to-field tables let an element's FieldName pick the public field that receives its
        // string; they are rebuilt on each call.
        var fnToInfoMan = typeof(TextManager).GetFields().ToDictionary(f => f.Name);
        var fnToInfoShop = typeof(TextShop).GetFields().ToDictionary(f => f.Name);

        for (int i = 0; i < translate.TextElement.Length; i++) {
            if (!translate.TextElement[i].Enable)
                continue;

            for (int t = 0; t < translate.TextElement[i].textTargets.Length; t++) {
                // Unity's bool conversion skips unassigned or destroyed targets.
                if (!translate.TextElement[i].textTargets[t])
                    continue;
                translate.TextElement[i].textTargets[t].text = translate.values[indexLang].strings[i];
            }

            // EnableFieldInfo names which singleton gets the string; any other value writes
            // nothing.
            if (!string.IsNullOrEmpty(translate.TextElement[i].EnableFieldInfo)) {
                switch (translate.TextElement[i].EnableFieldInfo) {
                    case "TextManager":
                        fnToInfoMan[translate.TextElement[i].FieldName].SetValue(TextManager.get, translate.values[indexLang].strings[i]);
                        break;
                    case "TextShop":
                        fnToInfoShop[translate.TextElement[i].FieldName].SetValue(TextShop.get, translate.values[indexLang].strings[i]);
                        break;
                    default:
                        break;
                }
            }
        }
    }

    public void SetNextLanguage() {
        string currentLang = PlayerPrefs.GetString("lang");
        int curInd = Array.IndexOf(GetKeys(), currentLang);

        if (EnumToStr.ContainsKey(Application.systemLanguage)) { // если перед нами стоит выбор между нейтив языком и инглишем, то при первом нажатии выбирается опзиция отличная от инглиша
            if (GetKeys()[curInd] == "EN") {
                curInd = Array.IndexOf(GetKeys(), EnumToStr[Application.systemLanguage]);
            } else {
                curInd = Array.IndexOf(GetKeys(), "EN");
            }
        } else {
            // Without a native code, step backwards through GetKeys and wrap, so from index 0
            // ("EN") it goes to the last key.
            curInd--;
            if (curInd < 0)
                curInd = GetKeys().Length - 1;
        }

        string selected = GetKeys()[curInd];
        SetLanguage(selected);
        OnChangeTranslate(null, null);
        MenuManager.get.RefreshWindows(-1);
    }
    /// <summary>
    /// "EN" always comes first, followed by each distinct code from EnumToStr.listValues.
    /// </summary>
    internal string[] GetKeys() {
        var keys = new System.Collections.Generic.List<string>();

        keys.Add("EN");

        foreach (var s in EnumToStr.listValues)
            if (!keys.Contains(s))
                keys.Add(s);

        return keys.ToArray();
    }
    string LangToKey(SystemLanguage systemLanguage) {
        if (EnumToStr.ContainsKey(systemLanguage))
            return EnumToStr[systemLanguage];
        return "EN";
    }
    /// <summary>
    /// Returns the key at the first position of the code in listValues; unknown codes give English.
    /// </summary>
    SystemLanguage KeyToLang(string key) {
        if (EnumToStr.listValues.Contains(key))
            return EnumToStr.listKeys[EnumToStr.listValues.IndexOf(key)];
        return SystemLanguage.English;
    }
}

/*
 * Keeps a static cache of tab-separated text tables, keyed by table name plus language such as
 * "ItemJp", where each table maps a row key to its text columns. Init loads every table in both Kr
 * and Jp once and then applies the user's language. SetLanguage maps language codes to Kr or Jp
 * and refreshes UI already on screen. The GT_ helpers call GetText, which picks the table for the
 * current language and returns one column with escaped newlines expanded. On a miss it returns
 * empty or a placeholder. Loading can run again with replace to merge new rows into tables already
 * cached.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{
    /// <summary>
    /// Table key (name plus language) maps to row key, which maps to the columns that follow the
    /// key on that line.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string[]>> textTables = new Dictionary<string, Dictionary<string, string[]>>();

    private static bool bLoaded = false;

    public static readonly string s_strEtc = "Etc";
    public static readonly string s_strUnit = "Unit";
    public static readonly string s_strNpc = "Npc";
    public static readonly string s_strItem = "Item";
    public static readonly string s_strEquip = "Equip";
    public static readonly string s_strStore = "Store";
    public static readonly string s_strStage = "Stage";
    public static readonly string s_strSkill = "Skill";
    public static readonly string s_strMission = "Mission";

    /// <summary>
    /// SetLanguage only ever sets this to "Kr" or "Jp"; an unrecognised code leaves it unchanged.
    /// </summary>
    public static string currentLanguage = "Kr";

    public static void Init(bool force = false)
    {   
        // Assets load once, on the first call; force=true only applies the user's language again
        // without reloading.
        if (!bLoaded || force)
        {
            if (!bLoaded)
            {
                LoadLocalizationAsset();
            }
            SetLanguage(EvriViaUserSettings.language);
            bLoaded = true;           
        }
    }

    public static void SetLanguage(string newLanguage)
    {
        if (newLanguage == null)
        {
            // A null language falls back to the configured default before it is mapped.
            newLanguage = EvriViaConfiguration.defaultLangauge;
        }

        switch (newLanguage)
        {
            case "ko":
            case "Kr":
                currentLanguage = "Kr";
                break;

            case "ja":
            case "Jp":
                currentLanguage = "Jp";
                break;
            // Unknown codes, for example "en", keep the previous language, but the UI refresh
            // below still runs.
            default:
                
                break;
        }

        // Every EvriViaUI gets these four named calls and every label refreshes, so text already on
        // screen switches language.
        EvriViaUI[] uis = FindObjectsOfType<EvriViaUI>();
        foreach (EvriViaUI elem in uis)
        {
            elem.Invoke("Localize", 0);
            elem.Invoke("Localization", 0);
            elem.Invoke("Refresh", 0);
            elem.Invoke("Init", 0);            
        }

        EvriViaLocalizationLabel[] labels = FindObjectsOfType<EvriViaLocalizationLabel>();
        foreach (EvriViaLocalizationLabel e in labels)
        {
            e.Refresh();
        }
    }

    /// <summary>
    /// Loads nine table names in two languages, eighteen loads in all; a missing asset is logged
    /// and skipped without stopping the others.
    /// </summary>
    public static void LoadLocalizationAsset(bool fromAssetBundle = false, bool replace = false)
    {
        LoadLocalizationAsset(s_strEtc, "Kr", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strEtc, "Jp", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strUnit, "Kr", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strUnit, "Jp", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strNpc, "Kr", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strNpc, "Jp", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strItem, "Kr", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strItem, "Jp", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strEquip, "Kr", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strEquip, "Jp", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strStore, "Kr", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strStore, "Jp", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strStage, "Kr", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strStage, "Jp", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strSkill, "Kr", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strSkill, "Jp", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strMission, "Kr", fromAssetBundle, replace);
        LoadLocalizationAsset(s_strMission, "Jp", fromAssetBundle, replace);
    }

    public static void LoadLocalizationAsset(string textname, string language, bool fromAssetBundle = false, bool replace = false)
    {
        // Builds the same key that GetTableKey builds, for example "Item" + "Jp" gives "ItemJp".
        string tablename = string.Format("{0}{1}", textname, language);

        TextAsset textAsset = null;
        if (fromAssetBundle)
        {
            textAsset = EvriViaResourceManager.Load<TextAsset>(string.Format("Gameplay/Localization:{0}", tablename));
        }
        else
        {
            textAsset = EvriViaResourceManager.Load<TextAsset>(string.Format("Localization/{0}", tablename));
        }

        if (textAsset == null)
        {
            Debug.Log("[LocalizationManager] " + tablename + " file not found.");
            return;
        }

        using (StringReader reader = new StringReader(textAsset.text))
        {
            Dictionary<string, string[]> textTable = new Dictionary<string, string[]>();

            string strLine;
            string key = null;

            while ((strLine = reader.ReadLine()) != null)
            {
                // Lines that begin with "//" are comment lines in the table file.
                if (strLine.StartsWith("//"))
                {
                    continue;
                }

                // RemoveEmptyEntries collapses consecutive tabs, so an empty column shifts later
                // ones left: "k\t\tB" gives the columns ["B"].
                string[] tokens = strLine.Split(new char[] { '\t' }, System.StringSplitOptions.RemoveEmptyEntries);

                // A line holding only a key, with no text column, is skipped.
                if (tokens == null || tokens.Length < 2)
                {
                    continue;
                }

                string[] text = new string[tokens.Length - 1];

                for (int idx = 0 ; idx < tokens.Length ; ++idx)
                {
                    if (idx == 0)
                    {
                        // Only the key is trimmed here; GetText trims the text when it is read.
                        key = tokens[idx].Trim();
                        continue;
                    }                        
                    // A backslash followed by a full-width ｎ becomes the two-character escape
                    // "\n", which GetText later turns into a real newline; the wave dash becomes
                    // an ASCII tilde.
                    tokens[idx] = tokens[idx].Replace("\\ｎ", "\\n");
                    tokens[idx] = tokens[idx].Replace("〜", "~");
                    text[idx-1] = tokens[idx];
                }

                // key is reassigned on every accepted line, so it never carries over; a key that
                // is only whitespace trims to empty and is dropped.
                if (!string.IsNullOrEmpty(key))
                {
                    // Within one file the first row for a key wins; later duplicates are only
                    // logged.
                    if (!textTable.ContainsKey(key))
                    {
                        textTable[key] = text;
                    }
                    else
                    {
                        Debug.Log("Duplicated key : " + key.ToString() + " in " + tablename);
                    }
                }
            }

            reader.Close();

            if (textTable.Count > 0)
            {
                // Merges into the cached table: an existing row is kept unless replace is set or
                // that row is null or empty. New keys are always added. For example, with
                // replace=false a second load adds new rows but leaves the old text for keys that
                // already exist.
                if (textTables.ContainsKey(tablename))
                {
                    Dictionary<string, string[]> target = textTables[tablename];

                    foreach (string elem in textTable.Keys)
                    {
                        if (replace || !target.ContainsKey(elem) ||
                            target[elem] == null || target[elem].Length == 0)
                        {
                            target[elem] = textTable[elem];
                        }
                    }

                    textTables[tablename] = target;
                }
                else
                {
                    textTables[tablename] = textTable;
                }
            }
            else
            {
                // An empty file leaves any table already cached under this name untouched.
                Debug.Log("[TextManager] " + tablename + " is empty");
            }
        }        
    }

    private static string GetTableKey(string tableName, string language = null)
    {
        if (language == null)
        {
            language = currentLanguage;
        }

        return string.Format("{0}{1}", tableName, language);
    }

    /// <summary>
    /// Finds the table for name plus language, then the trimmed key, then the column. A missing
    /// table, key or column, or a null key, gives an empty string, unless emptyIfFails is false, in
    /// which case it gives "[key,(column)]". For example, a missing key "ok" in column 0 gives
    /// "[ok,(0)]".
    /// </summary>
    private static string GetText(string tableName, string language, string key, int nColIndex, bool emptyIfFails = true)
    {
        string text = string.Empty;
        if (language == null)
        {
            language = currentLanguage;
        }

        string tableKey = GetTableKey(tableName, language);        

        Dictionary<string, string[]> targetTable = null;

        if (textTables.TryGetValue(tableKey, out targetTable) && key != null)
        {
            key = key.Trim();

            if (targetTable.ContainsKey(key))
            {
                string[] texts = targetTable[key];
                // A column index past the end of the row counts as a miss rather than throwing.
                if (texts.Length > nColIndex)
                {
                    text = texts[nColIndex];
                }       
            }
        }

        if (!string.IsNullOrEmpty(text))
        {
            // The two-character escape "\n" becomes a real line break, and the surrounding
            // whitespace is trimmed.
            text = text.Replace("\\n", "\n").Trim();
        }
        else if (!emptyIfFails)
        {
            text = string.Format("[{0},({1})]", key, nColIndex);
        }

        return text;
    }

    /// <summary>
    /// GT_Etc defaults to showing the placeholder for a missing key; the other helpers use
    /// GetText's default and return an empty string instead.
    /// </summary>
    public static string GT_Etc(string key, string language, bool emptyIfFailes = false)
    {
        return GetText(LocalizationManager.s_strEtc, language, key, 0, emptyIfFailes);
    }

    public static string GT_Etc(string key, bool emptyIfFailes = false)
    {
        return GetText(LocalizationManager.s_strEtc, currentLanguage, key, 0, emptyIfFailes);
    }

    public static string GT_Unit(int key, int index = 0)
    {
        // Integer keys are looked up by their decimal text, so 1001 matches the row key "1001".
        return GetText(LocalizationManager.s_strUnit, currentLanguage, key.ToString(), index);
    }

    public static string GT_Unit(string key)
    {
        return GetText(LocalizationManager.s_strUnit, currentLanguage, key, 0);
    }

    public static string GT_Npc(int key, int index = 0)
    {
        return GetText(LocalizationManager.s_strNpc, currentLanguage, key.ToString(), index);
    }

    public static string GT_Npc(string key, int index = 0)
    {
        return GetText(LocalizationManager.s_strNpc, currentLanguage, key, index);
    }

    public static string GT_Item(string key, int index = 0)
    {
        return GetText(LocalizationManager.s_strItem, currentLanguage, key, index);
    }

    public static string GT_Item(int key, int index = 0)
    {
        return GetText(LocalizationManager.s_strItem, currentLanguage, key.ToString(), index);
    }

    public static string GT_Equip(string key)
    {
        return GetText(LocalizationManager.s_strEquip, currentLanguage, key, 0);
    }

    public static string GT_Store(string key, int index = 0)
    {
        return GetText(LocalizationManager.s_strStore, currentLanguage, key, index);
    }

    public static string GT_Stage(string key, int index = 0)
    {
        return GetText(LocalizationManager.s_strStage, currentLanguage, key, index);
    }

    public static string GT_Skill(string key)
    {
        return GetText(LocalizationManager.s_strSkill, currentLanguage, key, 0);
    }

    public static string GT_Mission(string key, int colIndex = 0)
    {
        return GetText(LocalizationManager.s_strMission, currentLanguage, key, colIndex);
    }
}

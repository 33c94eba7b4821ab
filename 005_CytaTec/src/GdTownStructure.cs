/*
 * Town structure row. structureName and infoText are localized under "town_structure_{id}" at
 * indexes 0 and 1. structureLevelUpName goes through GT_Etc with the "town_market_{id}" key, so it
 * shares the market key format for the same id. Each getter falls back to its set value, then to
 * the empty string.
 */
using UnityEngine;

public struct GdTownStructure : GdBase
{
    public int id { get; set; }

    public string structureName
    {
        get
        {
            string structureName = LocalizationManager.GT_Store(GetKey(), 0);
            if (string.IsNullOrEmpty(structureName)) structureName = _structureName ?? string.Empty;
            return structureName;
        }
        set
        {
            _structureName = value;
        }
    }
    string _structureName;

    public string structureLevelUpName
    {
        get
        {
            // This key is formatted on every read rather than cached, unlike GetKey; for id 7 it
            // is "town_market_7".
            string structureName = LocalizationManager.GT_Etc(string.Format("town_market_{0}", id), false);
            if (string.IsNullOrEmpty(structureName)) structureName = _structureLevelUpName ?? string.Empty;
            return structureName;
        }
        set
        {
            _structureLevelUpName = value;
        }
    }
    string _structureLevelUpName;

	public string structureObjName;
	public byte structureType;
    public byte structureLevel;
    public byte hSize;
    public byte vSize;
    public int structureAbilityId;
    public int structureLevelUpId;
	public string icon;

    public string infoText
    {
        get
        {
            string text = LocalizationManager.GT_Store(GetKey(), 1);
            if(string.IsNullOrEmpty(text)) text = _infoText ?? string.Empty;
            return text;
        }
        set
        {
            _infoText = value;
        }
    }
    string _infoText;
    public int buildComplete;
	public int levelUpComplete;
    public int buildUpTime;
    public byte groundEnable;

	string _key;
    /// <summary>
    /// Cached after the first call, so set id first; a later id change leaves the old key in place.
    /// </summary>
    public string GetKey()
    {
        if (string.IsNullOrEmpty(_key))
        {
            _key = string.Format("town_structure_{0}", id);
        }
        return _key;
    }
}

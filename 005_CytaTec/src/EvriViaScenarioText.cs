/*
 * Scenario text event with default and Jp text, an alignment, and per-line animation and wait
 * times. Parse fills it from a dictionary, and ToDictionary writes it back with newlines escaped.
 * Run passes it to the visible scenario UI's ShowText, and GetText picks the text for a language.
 */
using UnityEngine;
using System.Collections.Generic;


public class EvriViaScenarioText : EvriViaScenarioEvent
{
    public enum TextAlignment
    {
        Center,
        Left,
        Right
    }

    public string text;
    public string textJp;
    public TextAlignment textAlignment;

    /// <summary>
    /// These defaults apply when the keys are absent; a present but unparsable value becomes 0
    /// through TryParse.
    /// </summary>
    public float lineAnimTime = 1.5f;
    public float lineWaitTime = 0.5f;

    public EvriViaScenarioText()
    {

    }

    public override void Run()
    {
        var ui = EvriViaScenarioUI.current;

        if (ui != null && ui.isShowing == true)
        {
            ui.ShowText(this);
        }
    }

    /// <summary>
    /// Uses textJp unless the language is "Kr" and falls back to text when that is empty. Unlike
    /// GetName, it does not turn null into empty, so it returns null when text is null.
    /// </summary>
    public string GetText(string language = null)
    {
        bool kr = true;

        if (language != null)
            kr = language.Equals("Kr");
        else
            kr = LocalizationManager.currentLanguage.Equals("Kr");

        string source = kr ? text : textJp;

        if (string.IsNullOrEmpty(source))
            source = text;

        return source;
    }

    public override void Parse(Dictionary<string, object> dict)
    {
        base.Parse(dict);

        if (dict != null)
        {
            if (dict.ContainsKey("text") && dict["text"] != null)
                this.text = dict["text"].ToString().Replace("\\n", "\n");
            if (dict.ContainsKey("textJp") && dict["textJp"] != null)
                this.textJp = dict["textJp"].ToString().Replace("\\n", "\n");
            if (dict.ContainsKey("lineAnimTime") && dict["lineAnimTime"] != null)
                float.TryParse(dict["lineAnimTime"].ToString(), out this.lineAnimTime);
            if (dict.ContainsKey("lineWaitTime") && dict["lineWaitTime"] != null)
                float.TryParse(dict["lineWaitTime"].ToString(), out this.lineWaitTime);
            if (dict.ContainsKey("textAlignment") && dict["textAlignment"] != null)
                this.textAlignment = (TextAlignment)System.Enum.Parse(typeof(TextAlignment), dict["textAlignment"].ToString() );
        }
    }

    public override Dictionary<string, object> ToDictionary()
    {
        var dict = base.ToDictionary();

        // Both texts are always written, with null written as empty. Only \n is escaped, so a \r
        // in the text is written as is.
        dict["text"] = (text ?? string.Empty).Replace("\n", "\\n");
        dict["textJp"] = (textJp ?? string.Empty).Replace("\n", "\\n");
        dict["lineAnimTime"] = lineAnimTime;
        dict["lineWaitTime"] = lineWaitTime;
        dict["textAlignment"] = textAlignment.ToString();
        return dict;
    }
}

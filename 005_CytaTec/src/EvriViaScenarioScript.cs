/*
 * Scenario dialogue line made of a speaker name, script text in a default and a Jp form, a
 * portrait, an active side, left, center, right and background images with their actions, flips
 * and tween times, and a voice. Parse fills these from a dictionary, and ToDictionary writes them
 * back with line breaks escaped as literal backslash-n sequences, which Parse turns back into
 * newlines. Run hands the whole object to the visible scenario UI's ShowScript. GetName and
 * GetScript pick the text for a language.
 */
using UnityEngine;
using System.Collections.Generic;


public class EvriViaScenarioScript : EvriViaScenarioEvent
{
    /// <summary>
    /// Per-slot image action, parsed by exact member name, so an unknown name throws from
    /// Enum.Parse.
    /// </summary>
    public enum ImageAction
    {
        None,
        Show,
        Vibrate,
        Hide
    }

    /// <summary>
    /// Side marked as active; Parse reads it by member name, and ToDictionary writes it back as the
    /// enum value itself.
    /// </summary>
    public enum Active
    {
        Left,
        Right
    }

    public string name;
    public string nameJp;
    public string script;
    public string scriptJp;
    public string portraitName;

    public Active active;

    public string leftImage;
    public string rightImage;
    public string centerImage;
    public string background;

    public ImageAction leftImageAction;
    public ImageAction rightImageAction;
    public ImageAction centerImageAction;
    public ImageAction backgroundAction;

    public bool leftImageFlip;
    public bool rightImageFlip;
    public bool centerImageFlip;

    public string voice;

    /// <summary>
    /// Tween times default to 0 and are written only when positive, so a zero or negative time is
    /// dropped and reads back as 0.
    /// </summary>
    public float leftImageTweenTime;
    public float rightImageTweenTime;
    public float centerImageTweenTime;
    public float backgroundTweenTime;

    /// <summary>
    /// Sets the base type to "script" and next to "next" for every new instance, before any Parse.
    /// </summary>
    public EvriViaScenarioScript()
    {
        type = "script";
        next = "next";
    }

    /// <summary>
    /// Returns nameJp unless the language is "Kr", using the current language when none is given,
    /// and falls back to name when the choice is empty. For example, "Jp" with an empty nameJp
    /// returns name, and both null returns empty.
    /// </summary>
    public string GetName(string language = null)
    {
        bool kr = true;

        if (language != null)
            kr = language.Equals("Kr");
        else
            kr = LocalizationManager.currentLanguage.Equals("Kr");

        string source = kr ? name : nameJp;

        if (string.IsNullOrEmpty(source))
            source = name;

        return source ?? string.Empty;
    }

    /// <summary>
    /// Same selection as GetName, applied to the script text: any language other than "Kr" picks
    /// scriptJp, an empty result falls back to script, and null becomes empty.
    /// </summary>
    public string GetScript(string language = null)
    {
        bool kr = true;

        if (language != null)
            kr = language.Equals("Kr");
        else
            kr = LocalizationManager.currentLanguage.Equals("Kr");

        string source = kr ? script : scriptJp;

        if (string.IsNullOrEmpty(source))
            source = script;

        return source ?? string.Empty;
    }

    public override void Run()
    {
        var ui = EvriViaScenarioUI.current;

        if (ui != null && ui.isShowing == true)
        {
            ui.ShowScript(this);
        }
    }

    public override void Parse(Dictionary<string, object> dict)
    {
        base.Parse(dict);

        if (dict != null)
        {
            if (dict.ContainsKey("name") && dict["name"] != null)
                this.name = dict["name"].ToString();

            if (dict.ContainsKey("nameJp") && dict["nameJp"] != null)
                this.nameJp = dict["nameJp"].ToString();

            // Turns literal backslash-n sequences from the stored text into real newlines, undoing
            // the escaping done by ToDictionary.
            if (dict.ContainsKey("script") && dict["script"] != null)
                this.script = dict["script"].ToString().Replace("\\n", "\n");

            if (dict.ContainsKey("scriptJp") && dict["scriptJp"] != null)
                this.scriptJp = dict["scriptJp"].ToString().Replace("\\n", "\n");

            if (dict.ContainsKey("portraitName") && dict["portraitName"] != null)
                this.portraitName = dict["portraitName"].ToString();

            // Enum.Parse is case-sensitive and throws on a name that is not a member, so a bad
            // value stops Parse midway with the earlier fields already set.
            if (dict.ContainsKey("active") && dict["active"] != null)
                this.active = (Active)System.Enum.Parse(typeof(Active), dict["active"].ToString() );

            if (dict.ContainsKey("leftImage") && dict["leftImage"] != null)
                this.leftImage = dict["leftImage"].ToString();

            if (dict.ContainsKey("centerImage") && dict["centerImage"] != null)
                this.centerImage = dict["centerImage"].ToString();

            if (dict.ContainsKey("rightImage") && dict["rightImage"] != null)
                this.rightImage = dict["rightImage"].ToString();

            if (dict.ContainsKey("background") && dict["background"] != null)
                this.background = dict["background"].ToString();

            if (dict.ContainsKey("leftImageAction") && dict["leftImageAction"] != null)
                this.leftImageAction = (ImageAction)System.Enum.Parse(typeof(ImageAction), dict["leftImageAction"].ToString() );

            if (dict.ContainsKey("centerImageAction") && dict["centerImageAction"] != null)
                this.centerImageAction = (ImageAction)System.Enum.Parse(typeof(ImageAction), dict["centerImageAction"].ToString() );

            if (dict.ContainsKey("rightImageAction") && dict["rightImageAction"] != null)
                this.rightImageAction = (ImageAction)System.Enum.Parse(typeof(ImageAction), dict["rightImageAction"].ToString() );

            if (dict.ContainsKey("backgroundAction") && dict["backgroundAction"] != null)
                this.backgroundAction = (ImageAction)System.Enum.Parse(typeof(ImageAction), dict["backgroundAction"].ToString() );

            if(dict.ContainsKey("voice") && dict["voice"] != null)
                this.voice = dict["voice"].ToString();

            // Unparsable flags and tween times become false or 0 through TryParse instead of
            // throwing.
            if(dict.ContainsKey("leftImageFlip") && dict["leftImageFlip"] != null)
                bool.TryParse(dict["leftImageFlip"].ToString(), out this.leftImageFlip );

            if(dict.ContainsKey("centerImageFlip") && dict["centerImageFlip"] != null)
                bool.TryParse(dict["centerImageFlip"].ToString(), out this.centerImageFlip );

            if(dict.ContainsKey("rightImageFlip") && dict["rightImageFlip"] != null)
                bool.TryParse(dict["rightImageFlip"].ToString(), out this.rightImageFlip );

            if(dict.ContainsKey("leftImageTweenTime") && dict["leftImageTweenTime"] != null)
                float.TryParse(dict["leftImageTweenTime"].ToString(), out this.leftImageTweenTime );

            if(dict.ContainsKey("rightImageTweenTime") && dict["rightImageTweenTime"] != null)
                float.TryParse(dict["rightImageTweenTime"].ToString(), out this.rightImageTweenTime );

            if(dict.ContainsKey("centerImageTweenTime") && dict["centerImageTweenTime"] != null)
                float.TryParse(dict["centerImageTweenTime"].ToString(), out this.centerImageTweenTime );
            
            if(dict.ContainsKey("backgroundTweenTime") && dict["backgroundTweenTime"] != null)
                float.TryParse(dict["backgroundTweenTime"].ToString(), out this.backgroundTweenTime );
        }
        else
        {
            // A null dictionary is rejected only after base.Parse has already been called with it.
            throw new System.InvalidOperationException("Couldn't parse script.");
        }
    }

    public override Dictionary<string, object> ToDictionary()
    {
        var dict = base.ToDictionary();

        // Double quotes are stripped from names and script text on write, so they do not come back
        // after a round trip.
        if (!string.IsNullOrEmpty(name))
            dict["name"] = name.Replace("\"", string.Empty);

        if (!string.IsNullOrEmpty(nameJp))
            dict["nameJp"] = nameJp.Replace("\"", string.Empty);

        // Every line-break form (\r\n, lone \r and \n) becomes the two characters backslash-n;
        // \r\n is replaced first, so it yields one sequence instead of two.
        if (!string.IsNullOrEmpty(script))
            dict["script"] = script.Replace("\"", string.Empty).Replace("\r\n", "\\n").Replace("\r", "\\n").Replace("\n", "\\n");
        
        if (!string.IsNullOrEmpty(scriptJp))
            dict["scriptJp"] = scriptJp.Replace("\"", string.Empty).Replace("\r\n", "\\n").Replace("\r", "\\n").Replace("\n", "\\n");

        if (!string.IsNullOrEmpty(portraitName))
            dict["portraitName"] = portraitName;

        // Stored as the enum value rather than as a name string, unlike the action fields below;
        // Parse reads either form through ToString.
        dict["active"] = active;

        if (!string.IsNullOrEmpty(leftImage))
            dict["leftImage"] = leftImage;
        if (!string.IsNullOrEmpty(centerImage))
            dict["centerImage"] = centerImage;
        if (!string.IsNullOrEmpty(rightImage))
            dict["rightImage"] = rightImage;
        if (!string.IsNullOrEmpty(background))
            dict["background"] = background;

        dict["leftImageAction"] = leftImageAction.ToString();
        dict["centerImageAction"] = centerImageAction.ToString();
        dict["rightImageAction"] = rightImageAction.ToString();
        dict["backgroundAction"] = backgroundAction.ToString();

        dict["leftImageFlip"] = leftImageFlip;
        dict["centerImageFlip"] = centerImageFlip;
        dict["rightImageFlip"] = rightImageFlip;

        if (!string.IsNullOrEmpty(voice))
            dict["voice"] = voice;

        if (leftImageTweenTime > 0)
            dict["leftImageTweenTime"] = leftImageTweenTime;
        if (centerImageTweenTime > 0)
            dict["centerImageTweenTime"] = centerImageTweenTime;
        if (rightImageTweenTime > 0)
            dict["rightImageTweenTime"] = rightImageTweenTime;
        if (backgroundTweenTime > 0)
            dict["backgroundTweenTime"] = backgroundTweenTime;

        return dict;
    }
}

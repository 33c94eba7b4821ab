/*
 * Scenario command that reads a focus target, hand offset, dim alpha, tip text and guide settings
 * from a dictionary and writes them back with ToDictionary. When run against a visible scenario
 * UI, it shows the focus layer with the alpha and asks EvriViaScenarioCommandManager.GetFocusArea
 * to resolve the target into a focus type and area. It caches that area on the command and adds a
 * focus with the chosen tip only when the type is not None. An empty target makes Run do nothing.
 */
using UnityEngine;
using System.Collections.Generic;


public class EvriViaScenarioCommandFocus : EvriViaScenarioEvent
{
    /// <summary>
    /// Filled by Run from the resolved focus area, so other code can read where the last focus was
    /// placed; these hold defaults until Run resolves a target.
    /// </summary>
    public bool isWorldPos { get; private set; }
    public Vector3 center { get; private set; }
    public Vector2 size { get; private set; }

    public string target;

    public float handOffsetX;
    public float handOffsetY;
    public float alpha;

    public string tip;
    public string tipKr;
    public string tipJp;

    public bool guide;
    /// <summary>
    /// Defaults to 1 when the key is absent, but a present and unparsable value becomes 0, because
    /// TryParse writes 0 on failure.
    /// </summary>
    public float guideSize = 1f;

    public GameObject go { get; private set; }

    public EvriViaScenarioCommandFocus()
    {

    }

    public override void Parse(Dictionary<string, object> dict)
    {
        base.Parse(dict);

        if (dict.ContainsKey("target") && dict["target"] != null)
            this.target = dict["target"].ToString();

        // A present but unparsable offset becomes 0, since TryParse always assigns its out value.
        if (dict.ContainsKey("handOffsetX") && dict["handOffsetX"] != null)
            float.TryParse(dict["handOffsetX"].ToString(), out this.handOffsetX);

        if (dict.ContainsKey("handOffsetY") && dict["handOffsetY"] != null)
            float.TryParse(dict["handOffsetY"].ToString(), out this.handOffsetY);

        if (dict.ContainsKey("alpha") && dict["alpha"] != null)
        {
            if (!float.TryParse(dict["alpha"].ToString(), out this.alpha))
                this.alpha = 0f;
        }

        if (dict.ContainsKey("tip") && dict["tip"] != null)
            this.tip = dict["tip"].ToString();
        if (dict.ContainsKey("tipKr") && dict["tipKr"] != null)
            this.tipKr = dict["tipKr"].ToString();
        if (dict.ContainsKey("tipJp") && dict["tipJp"] != null)
            this.tipJp = dict["tipJp"].ToString();

        // A missing target becomes empty, so Run can exit early through IsNullOrEmpty.
        if (target == null)
            this.target = string.Empty;

        if (dict.ContainsKey("guide") && dict["guide"] != null)
            bool.TryParse(dict["guide"].ToString(), out this.guide);

        if (dict.ContainsKey("guideSize") && dict["guideSize"] != null)
            float.TryParse(dict["guideSize"].ToString(), out this.guideSize);
    }

    public override void Run()
    {
        if (string.IsNullOrEmpty(this.target))
        {
            return;
        }

        var ui = EvriViaScenarioUI.current;

        if (ui != null && ui.isShowing == true)
        {
            // The focus layer is shown before the area is looked up, so it stays shown with this
            // alpha even when the target resolves to None and no focus is added.
            ui.ShowFocus(alpha);

            var focus = EvriViaScenarioUI.FocusType.None;
            Vector3 center = Vector3.zero;
            Vector2 size = Vector2.zero;
            bool isWorldPos = false;
            GameObject go = null;
            EvriViaScenarioCommandManager.GetFocusArea(target, out focus, out center, out size, out isWorldPos, out go);
            this.center = center;
            this.size = size;
            this.isWorldPos = isWorldPos;
            this.go = go;

            var displayTip = this.tip;

            // A non-empty tip is used as a localization key; otherwise the per-language text is
            // used, tipJp only when the current language equals "Jp" and tipKr for any other
            // language.
            if (!string.IsNullOrEmpty(this.tip))
            {
                displayTip = LocalizationManager.GT_Etc( this.tip );
            }
            else
            {
                if (LocalizationManager.currentLanguage.Equals("Jp"))
                    displayTip = this.tipJp;
                else
                    displayTip = this.tipKr;
            }
            

            if(focus != EvriViaScenarioUI.FocusType.None)
                ui.AddFocus(focus, this.center, this.size, this.isWorldPos, new Vector3(this.handOffsetX, this.handOffsetY), displayTip, this.guide, this.guideSize);
        }
    }

    public override Dictionary<string, object> ToDictionary()
    {
        var dict = base.ToDictionary();
        dict["target"] = this.target;
        dict["handOffsetX"] = this.handOffsetX;
        dict["handOffsetY"] = this.handOffsetY;
        dict["alpha"] = this.alpha;

        // Tip keys are written only when non-null, so an absent tip stays absent on the next
        // Parse, while the other fields are always written.
        if (this.tip != null)
            dict["tip"] = this.tip;
        if (this.tipKr != null)
            dict["tipKr"] = this.tipKr;
        if (this.tipJp != null)
            dict["tipJp"] = this.tipJp;

        dict["guide"] = this.guide;
        dict["guideSize"] = this.guideSize;
        return dict;
    }
}

/*
 * Shows floating combat text above units using HUDText objects kept two per unit id: one for
 * damage and healing numbers, one for status strings. _GetHudInfo creates missing entries and
 * objects on demand under the HUD root, and Awake creates them in advance for ids 1 to 10. Each
 * ShowHUD call points the chosen HUDText's follow component at the unit, picks the text, colour
 * and size, and adds one entry. GetHudColorString supplies the hex colour for the NGUI markup used
 * on damage text.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaHudDamage : MonoBehaviour
{
    /// <summary>
    /// The pair of text emitters kept for one unit id.
    /// </summary>
    public class stHudInfo
    {
        public HUDText hudText;
        public HUDText hudTextStatus;
    }

    /// <summary>
    /// Keyed by unit id; entries live as long as this component and are never removed here.
    /// </summary>
    private Dictionary<int, stHudInfo> _dict = new Dictionary<int, stHudInfo>();

    /// <summary>
    /// Also recreates either HUDText if it was destroyed, since destroyed Unity objects compare
    /// equal to null.
    /// </summary>
    private stHudInfo _GetHudInfo(int id)
    {
        if (!this._dict.ContainsKey(id))
        {
            this._dict.Add(id, new stHudInfo());
        }

        stHudInfo info = this._dict[id];

        if (info.hudText == null)
        {
            info.hudText = NGUITools.AddChild(HUDRoot.go, EvriViaResourceManager.Load<GameObject>("UI/HUD")).GetComponent<HUDText>();
            info.hudText.name = string.Format("(HUD){0}", id);
        }
        if (info.hudTextStatus == null)
        {
            info.hudTextStatus = NGUITools.AddChild(HUDRoot.go, EvriViaResourceManager.Load<GameObject>("UI/HUD_Status")).GetComponent<HUDText>();
            info.hudTextStatus.name = string.Format("(HUD_Status){0}", id);
        }

        return info;
    }

    /// <summary>
    /// Creates entries for ids 1 to 10 in advance, so first use on those units needs no prefab
    /// instantiation.
    /// </summary>
    void Awake()
    {
        for (int i = 0, z = 10; i < z; i++)
        {
            int id = i + 1;
            this._GetHudInfo(id);
        }
    }

    /// <summary>
    /// Ignores null or empty status strings. The status text follows the unit's hitPoint when set,
    /// and otherwise its transform.
    /// </summary>
    public void ShowHUD(EvriViaUnit target, string status, HudColor hudColor, bool scattered = false)
    {
        if (string.IsNullOrEmpty(status))
            return;

        stHudInfo info = this._GetHudInfo(target.id);

        HUDText hudText = info.hudTextStatus;
        
        string hudString = status;
        float x = 0f;

        

        hudText.scattered = scattered;	
        
        UIFollowTarget follow = hudText.GetComponent<UIFollowTarget>();
        if (follow == null)
        {
            follow = hudText.gameObject.AddComponent<UIFollowTarget>();
        }
        
        follow.target = target.hitPoint ?? target.cachedTransform;
        
        // Each colour sets an outline effect colour and a text colour; a value outside these cases
        // adds no text.
        switch (hudColor)
        {
        case HudColor.WHITE:
            hudText.effectColor = new Color(0.25f, 0.25f, 0.25f);
            hudText.Add(hudString, new Color(1f, 1f, 1f), x);
            break;
        case HudColor.GRAY:
            hudText.effectColor = new Color(0.92f, 0.92f, 0.92f);
            hudText.Add(hudString, new Color(0.5f, 0.5f, 0.5f), x);
            break;
        case HudColor.RED:
            hudText.effectColor = new Color(0.92f, 0.75f, 0.75f);
            hudText.effectColor = Color.white;
            hudText.Add(hudString, new Color(1f, 0f, 0f), x);
            break;
        case HudColor.GREEN:
            
            hudText.effectColor = Color.white;
            hudText.Add(hudString, new Color(0, 0.75f, 0f), x);
            break;
        case HudColor.BLUE:
            hudText.effectColor = new Color(0.75f, 0.75f, 0.92f);
            hudText.Add(hudString, new Color(0f, 0f, 1f), x);
            break;
        case HudColor.YELLOW:
            hudText.effectColor = new Color(0.25f, 0.25f, 0.08f);
            hudText.Add(hudString, new Color(1f, 1f, 0f), x);
            break;
        case HudColor.PURPLE:
            hudText.effectColor = new Color(0.92f, 0.75f, 0.92f);
            hudText.Add(hudString, new Color(1f, 0f, 1f), x);
            break;
        case HudColor.ORANGE:
            hudText.effectColor = new Color(0.25f, 0.125f, 0.08f);
            hudText.Add(hudString, new Color(1f, 0.5f, 0f), x);
            break;
        }
    }

    public void ShowHUD(EvriViaUnit target, CytaTec.DamageInfo info)
    {
        var hudInfo = this._GetHudInfo(target.id);

        HUDText hudText = hudInfo.hudText;

        double realDamage = info.damage;

        string hudString = string.Empty;
        int fontSize = 35;
        HudColor hudColor = HudColor.WHITE;

        UIFollowTarget follow = hudText.GetComponent<UIFollowTarget>();
        if (follow == null)
        {
            follow = hudText.gameObject.AddComponent<UIFollowTarget>();
        }

        // Damage text follows a child named HudPoint, looked up on each call.
        follow.target = target.cachedTransform.FindChild("HudPoint");

        if (info.miss || info.dodge)
        {
            // A miss or dodge shows a marker in yellow with no number.
            hudString = "*";
            hudColor = HudColor.YELLOW;
        }
        else if (realDamage < 0 || System.Math.Abs(realDamage) < 0.001)
        {
            // Negative or near-zero amounts are shown as healing: the font grows from 35 to
            // floor(35 x 1.4) = 49, in green.
            hudString = realDamage.ToString("0");
            fontSize = Mathf.FloorToInt(fontSize * 1.4f);
            hudColor = HudColor.GREEN;
        }
        else
        {
            string synastry = string.Empty;
            // Synastry below 0.99 or above 1.01 appends a marker, and the low case also greys
            // non-critical hits; between the two, nothing is appended.
            if (info.synastry < 0.99)
            {
                synastry = ">";
                
                if(info.isCritical == false)
                    hudColor = HudColor.GRAY;
            }
            else if (info.synastry > 1.01)
            {
                synastry = "<";
            }

            // Critical hits get size floor(35 x 1.5) = 52, a prefix line and red, which overrides
            // grey. For example, 123.6 damage at synastry 1.2 without a critical gives 124< in
            // white.
            if (info.isCritical)
            {
                fontSize = Mathf.FloorToInt(fontSize * 1.5f);
                hudString = string.Format("S\n{0:0}{1}", realDamage, synastry);
                hudColor = HudColor.RED;
            }
            else
            {
                hudString = string.Format("{0:0}{1}", realDamage, synastry);
            }

        }

        // The colour goes into NGUI [rrggbb]...[-] markup, so it overrides the white passed to
        // Add.
        hudString = string.Format("[{0}]{1}[-]", GetHudColorString(hudColor), hudString);
        hudText.fontSize = fontSize;
        hudText.Add(hudString, Color.white, 0f);
    }

    /// <summary>
    /// Outline colour for each HudColor, black for any other value.
    /// </summary>
    public Color GetEffectColor(HudColor hudColor)
    {
        Color color = Color.black;
        switch (hudColor)
        {
        case HudColor.WHITE:
            color = new Color(0.25f, 0.25f, 0.25f);
            break;
        case HudColor.GRAY:
            color = new Color(0.92f, 0.92f, 0.92f);
            break;
        case HudColor.RED:
            color = new Color(0.92f, 0.75f, 0.75f);
            break;
        case HudColor.GREEN:
            
            color = new Color(1, 1, 1);
            break;
        case HudColor.BLUE:
            color = new Color(0.75f, 0.75f, 0.92f);
            break;
        case HudColor.YELLOW:
            color = new Color(0.25f, 0.25f, 0.08f);
            break;
        case HudColor.PURPLE:
            color = new Color(0.92f, 0.75f, 0.92f);
            break;
        case HudColor.ORANGE:
            color = new Color(0.25f, 0.125f, 0.08f);
            break;
        }
        return color;
    }

    /// <summary>
    /// Hex colour for markup for each HudColor, defaulting to white.
    /// </summary>
    public string GetHudColorString(HudColor hudColor)
    {
        string str = "ffffff";
        switch (hudColor)
        {
        case HudColor.WHITE:
            str = "ffffff";
            break;
        case HudColor.GRAY:
            str = "aeaeae";
            break;
        case HudColor.RED:
            str = "e62e2e";
            break;
        case HudColor.GREEN:
            
            str = "00bb00";
            break;
        case HudColor.BLUE:
            str = "0000ff";
            break;
        case HudColor.YELLOW:
            str = "ffff00";
            break;
        case HudColor.PURPLE:
            str = "ff00ff";
            break;
        case HudColor.ORANGE:
            str = "ff8800";
            break;
        }
        return str;
    }
}

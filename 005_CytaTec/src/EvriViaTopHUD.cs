/*
 * Top-of-screen panel for one target unit, showing its portrait, name, element and HP, plus a
 * running damage score. Show picks the normal, boss, raid or suppression frame set and stores the
 * chosen bar, portrait, name and element in the _current fields that _InitIcon, Refresh and
 * _RefreshHP later write to. The unit setter moves the damage, HP-change and death subscriptions
 * to the new unit, so HP changes re-run Refresh and damage feeds the score. Show and Hide play the
 * component's own UITweeners forward and in reverse. Hide deactivates the object once the first
 * tween finishes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class EvriViaTopHUD : EvriViaUI
{
    public GameObject normalFrame;
    public GameObject bossFrame;
    public GameObject raidFrame;
    public GameObject supressFrame; // 억제전 추가
    public EvriViaHpBar normalHpBar;
    public EvriViaHpBar bossHpBar;
    public EvriViaHpBar raidHpBar;

    public UITexture normalPortrait;
    public UITexture bossPortrait;
    public UITexture raidPortrait;
    public UITexture suppressPortrait;

    public UISprite normalElement;
    public UISprite bossElement;
    public UISprite suppressElement;
    public UILabel normalName;
    public UILabel bossName;
    public UILabel raidName;
    public UILabel _labelHighScore;
    public UILabel _labelScore;

    public UISprite[] raidPhaseOrb;
    public UISprite[] bossPhaseOrb;

    bool m_isShowing = false;
    public override bool isShowing { get { return m_isShowing; } }

    EvriViaUnit _unit = null;
    /// <summary>
    /// The setter unsubscribes the old unit before subscribing the new one, so each handler stays
    /// attached to at most one unit. Assigning the same unit again changes nothing.
    /// </summary>
    public EvriViaUnit unit
    {
        get { return _unit; }

        set
        {
            if (_unit != value)
            {
                if (_unit != null)
                {
                    _unit.onDamage -= _OnDamage;
                    _unit.onHPChange -= _OnHPChange;
                    _unit.onDie -= _OnDie;
                }

                _unit = value;

                if (_unit != null)
                {
                    _unit.onDamage += _OnDamage;
                    _unit.onHPChange += _OnHPChange;
                    _unit.onDie += _OnDie;
                }
            }
        }
    }

    private void Start()
    {
        if (_labelScore != null)
        {
            _labelScore.text = "0";
        }
    }

    public void OnDestroy()
    {
        // Clearing through the setter detaches the event handlers from the unit.
        unit = null;
    }

    /// <summary>
    /// Filled on the first Show. Hide iterates it, so Show must have run before Hide.
    /// </summary>
    UITweener[] _tweens;

    EvriViaHpBar _currentHpBar;
    UITexture _currentPortrait;
    UISprite _currentElement;
    UILabel _currentName;

    /// <summary>
    /// Per-panel copy of the portrait material, created once, so the UV settings applied in
    /// onRender land on this copy rather than on the source material.
    /// </summary>
    Material _iconMat = null;
    public void Show(EvriViaUnit gameUnit = null)
    {
        if (!m_isShowing)
        {
            m_isShowing = true;

            if (_tweens == null)
                _tweens = GetComponents<UITweener>();

            for (int i = 0, imax = _tweens.Length; i < imax; ++i)
            {
                UITweener t = _tweens[i];
                t.PlayForward();

                // Removes the deactivate callback that Hide adds, so a hide that Show interrupts
                // does not switch the object off later.
                if (i == 0 && t.onFinished.Count > 0)
                {
                    t.onFinished.Clear();
                }
            }

            gameObject.SetActive(true);
        }

        // The unit is assigned even when the panel was already showing, which moves the event
        // subscriptions.
        this.unit = gameUnit;

        if (unit != null)
        {
            // The raid frame requires both raid mode and a Boss or Raid NPC. Suppression mode
            // takes any unit. Otherwise Boss and Raid NPCs get the boss frame and all other units
            // get the normal frame.
            bool isBossMonster = unit.npcType == CytaTec.NPCType.Boss || unit.npcType == CytaTec.NPCType.Raid;
            bool isRaidMonster = Global.gameMode == GameMode.Raid;
            bool isSuppressMonster = Global.gameMode == GameMode.Suppress; // 억제전 추가            

            if (isRaidMonster && isBossMonster)
            {
                if (normalFrame != null)
                    normalFrame.SetActive(false);

                if (bossFrame != null)
                    bossFrame.SetActive(false);

                if (raidFrame != null)
                    raidFrame.SetActive(true);

                // 억제전 추가
                if (supressFrame != null)
                    supressFrame.SetActive(false);

                // This branch leaves _currentElement as an earlier Show set it.
                _currentHpBar = raidHpBar;
                _currentName = raidName;
                _currentPortrait = raidPortrait;
            }
            // 억제전 추가
            else if (isSuppressMonster)
            {
                if (normalFrame != null)
                    normalFrame.SetActive(false);

                if (bossFrame != null)
                    bossFrame.SetActive(false);

                if (raidFrame != null)
                    raidFrame.SetActive(false);

                if (supressFrame != null)
                    supressFrame.SetActive(true);

                // Suppression reuses the boss HP bar and name label with its own portrait and
                // element. It shows the stored best score with thousands separators.
                _currentHpBar = bossHpBar;
                _currentName = bossName;
                _currentPortrait = suppressPortrait;
                _currentElement = suppressElement;

                _labelHighScore.text = Global.BossDungeonMaxScore.ToString("N0");
            }
            else if (isBossMonster)
            {
                if (normalFrame != null)
                    normalFrame.SetActive(false);

                if (bossFrame != null)
                    bossFrame.SetActive(true);

                if (raidFrame != null)
                    raidFrame.SetActive(false);

                if (supressFrame != null)
                    supressFrame.SetActive(false);

                _currentHpBar = bossHpBar;
                _currentName = bossName;
                _currentPortrait = bossPortrait;
                _currentElement = bossElement;
            }
            else
            {
                if (normalFrame != null)
                    normalFrame.SetActive(true);

                if (bossFrame != null)
                    bossFrame.SetActive(false);

                if (raidFrame != null)
                    raidFrame.SetActive(false);

                if (supressFrame != null)
                    supressFrame.SetActive(false);

                _currentHpBar = normalHpBar;
                _currentName = normalName;
                _currentPortrait = normalPortrait;
                _currentElement = normalElement;
            }
        }
        
        // The placeholder icon is shown first. Refresh swaps in the real icon when stat data
        // exists.
        _InitIcon("Ui_Nb_None");
        Refresh();
    }

    void _InitIcon(string name)
    {
        if (_iconMat == null && _currentPortrait != null)
        {
            _iconMat = new Material(_currentPortrait.material);
            _iconMat.name = string.Format("unit_icon_{0}", unit != null ? unit.infoId.ToString() : string.Empty);
            _currentPortrait.material = _iconMat;
        }

        if (_currentElement != null && unit != null)
            _currentElement.spriteName = string.Format("Ui_Nb_Elemental_{0:00}", (int)unit.element);

        Sprite icon = EvriViaResourceManager.LoadSpriteFromAtlasCH(name);
        _currentPortrait.mainTexture = icon.texture;

        float texW = icon.texture.width;
        float texH = icon.texture.height;

        // Converts the sprite's pixel rectangle into a UV scale and offset within its atlas
        // texture. A 128×128 sprite at (256, 0) in a 1024×512 texture gives scale (0.125, 0.25)
        // and offset (0.25, 0).
        Vector2 mainTexScale = new Vector2(icon.textureRect.width / texW, icon.textureRect.height / texH);
        Vector2 mainTexOffset = new Vector2(icon.textureRect.x / texW, icon.textureRect.y / texH);

        // The closure captures this icon's values and applies them on each render. It replaces the
        // callback set for any previous icon.
        _currentPortrait.onRender = (mat) =>
        {
            mat.mainTextureScale = mainTexScale;
            mat.mainTextureOffset = mainTexOffset;
        };
    }

    public override void Hide()
    {
        if (m_isShowing)
        {
            m_isShowing = false;

            for (int i = 0, imax = _tweens.Length; i < imax; ++i)
            {
                UITweener t = _tweens[i];
                t.PlayReverse();

                // The deactivate callback is added only when the list is empty, so repeated hide
                // cycles do not stack duplicates.
                if (i == 0 && t.onFinished.Count < 1)
                {
                    t.onFinished.Add(new EventDelegate(() => {
                        gameObject.SetActive(false);
                    }));
                }
            }
        }
    }
    public void Refresh()
    {
        if (unit != null)
        {
            _RefreshHP();
            if (unit.statInfo != null)
                _RefreshUsingGALDATRAData();
        }
        else
        {
            // With no unit, only the normal bar is reset, and the current name label shows "?".
            normalHpBar.value = 1f;
            _InitIcon("Ui_Nb_None");
            _currentName.text = "?";
        }
    }

    private void _RefreshHP()
    {
        // All three bars receive the same HP ratio, whichever frame is visible.
        normalHpBar.value = bossHpBar.value = raidHpBar.value = unit.currentHP / unit.totalHP;

        // Below 30% HP the portrait ping-pongs between white and red every half second. Otherwise
        // it tweens back to white once.
        if (_currentHpBar.value < 0.3f)
        {
            TweenColor tween = TweenColor.Begin(_currentPortrait.cachedGameObject, 0.5f, Color.red);
            tween.from = Color.white;
            tween.style = UITweener.Style.PingPong;
        }
        else {
            TweenColor tween = TweenColor.Begin(_currentPortrait.cachedGameObject, 0.5f, Color.white);
            tween.style = UITweener.Style.Once;
        }
    }

    private void _RefreshUsingGALDATRAData()
    {
        // NPC data is checked first. When the NPC id is 0, player unit data is used instead. If
        // both ids are 0, the name stays "?" and the placeholder icon is kept.
        GdNpc npc = DataManager.instance.GetGdNpcOfUnit(unit);

        string name = "?";
        string iconName = "Ui_Nb_None";

        if (npc.id != 0)
        {
            name = npc.name;
            iconName = npc.iconName;
        }
        else
        {
            UdUnit ud = DataManager.instance.GetUdUnitOfUnit(unit);

            if (ud.unitId != 0)
            {
                name = ud.GetUnitName();
                iconName = ud.GetIconName();
            }
        }

        // A null name becomes empty, and an empty icon name falls back to the placeholder.
        if (name == null)
            name = "";
        if (string.IsNullOrEmpty(iconName))
            iconName = "Ui_Nb_None";

        _currentName.text = name;
        _InitIcon(iconName);
    }

    public void SetPhase(int phase)
    {
        // Orb i lights when phase - 1 >= i, so phase 2 enables orbs 0 and 1 and phase 0 or less
        // enables none. Both arrays need at least three entries.
        for (int i = 0; i < 3; ++i)
        {
            raidPhaseOrb[i].enabled = ((phase - 1) >= i);
            bossPhaseOrb[i].enabled = ((phase - 1) >= i);
        }
    }
   

    private void _OnDamage(EvriViaUnit from, CytaTec.DamageInfo damage)
    {
        if (from == null)
            return;

        // Only attackers with npcType None are counted, and negative damage is skipped.
        if (from.npcType != CytaTec.NPCType.None)
            return;         // Player 유닛 이외에는 표시하지 않음 !

        if (damage.damage < 0)
            return;             // Healing 은 제외시킨다 !

        // Adds this hit to the attacker's total, keyed by unit id, then sums all attackers for the
        // displayed score. If attacker 5 hits for 100 and then 50 and attacker 7 hits for 30, the
        // entries are 150 and 30 and the label shows 180.
        double curSum = 0;

        if (!_dic.ContainsKey(from.id))
        {
            _dic.Add(from.id, 0);
        }
        else
        {
            curSum = _dic[from.id];
        }

        curSum += damage.damage;

        _dic[from.id] = curSum;

        double total = 0;

        foreach (KeyValuePair<int, double> pair in _dic)
        {
            total += pair.Value;
        }

        // Any running score tween is destroyed, so only the latest total animates.
        if (_tween != null)
        {
            _tween.destroy();
            _tween = null;
        }

        // Animates the label's numeric text to the truncated total over 0.1 s, then sets the exact
        // integer text on completion.
        _tween = Go.to(_labelScore, 0.1f,
        new GoTweenConfig()
            .stringIntProp("text", (int)total)
            .onComplete(t => { _labelScore.text = ((int)total).ToString(); }));
    }

    private void _OnHPChange()
    {
        Refresh();
    }

    private void _OnDie(EvriViaUnit me, EvriViaUnit from)
    {
        if (EvriViaController.sharedInstance != null)
        {
            // When the shown unit dies, null is passed to the manager's ShowUnitTopHUD.
            EvriViaController.sharedInstance.battleUIManager.ShowUnitTopHUD(null);
        }
    }

    /// <summary>
    /// Damage per attacker id. Totals persist across unit changes, because nothing here clears the
    /// dictionary.
    /// </summary>
    Dictionary<int, double> _dic = new Dictionary<int, double>();

    GoTween _tween;
}

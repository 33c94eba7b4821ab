/*
 * Renders one hero card: portrait, level, grade stars, class and element icons, enchant level,
 * name and overlay markers, plus an optional experience gauge and a gacha flip animation. A slot
 * shows either one of the player's units, found by unitSeq through DataManager, or a friend unit
 * held in _friendUnit. Set and SetFriendUnit clear the other source and call Refresh. The public
 * flags take effect only when Refresh runs, so callers set them before Set or call Refresh
 * afterwards. SetGachaCard must come before PlayGachaAnimation, which plays once per SetGachaCard.
 */
using UnityEngine;

public class EvriViaHeroSlot : MonoBehaviour
{
    public UI2DSprite faceSprite;
    public UILabel nameLabel;
    public UILabel levelLabel;
    public UISprite starSprite;
    public UISprite EMSprite;
    public UISprite elementSprite;
    public UISprite newSprite;
    public UISprite partySprite;
    public UISprite leaderSprite;
    public GameObject objX;
    public UIWidget focusSprite;
    public UIWidget blackSprite;
    public UIWidget checkSprite;
    public UIWidget disableSprite;

    public GameObject objGauge;
    public UISprite gaugeSprite;
    public UILabel gaugeLabel;

    public UILabel enchantLabel;
    public UIToggle toggle;

    public UISprite cardBack;
    public Animation gachaAnimation;
    public GameObject gachaEffect;
    public GameObject gachaEffectBack;
    public GameObject cardFront;

    public long unitSeq;
    public bool isJoined;
    public bool focus;
    public bool black;
    public bool markX;

    public bool check;
    public bool disable;
    public bool isGauge;

    bool _isSmall = false;
    UdUnit _friendUnit;

    /// <summary>
    /// Returns the owned unit when _udUnit has a positive unitSeq, otherwise the friend unit.
    /// </summary>
    public UdUnit unit
    {
        get
        {
            if (_udUnit.unitSeq > 0)
                return _udUnit;
            return _friendUnit;
        }
    }



    private void Awake()
    {
        // The small variant is chosen by GameObject name; it makes the level label a bare number.
        if (name.Contains("HeroSlot_S") == true)
        {
            _isSmall = true;
        }
        else
        {
            _isSmall = false;
        }

        // Falls back to a UIToggle on the same object when none was assigned.
        if (toggle == null)
        {
            toggle = transform.GetComponent<UIToggle>();
        }

        // Starts face-up: the card back is hidden and the card front is at 0.9 scale, the same
        // front scale SetGachaCard restores.
        if (cardBack != null)
        {
            cardBack.gameObject.SetActive(false);
        }
        if (cardFront != null)
        {
            cardFront.transform.localScale = Vector3.one * 0.9f;
        }
    }

    UdUnit _udUnit = new UdUnit();
    public void Set(long unitSeq, bool newJoined = false, bool isMyUnit = true)
    {
        this.unitSeq = unitSeq;
        isJoined = newJoined;

        // Both sources are reset so a reused slot keeps no friend data; a seq of 0 or less leaves
        // an empty unit.
        _friendUnit = new UdUnit();
        _udUnit = new UdUnit();
        if (unitSeq > 0)
        {
            _udUnit = DataManager.instance.GetUdUnit(unitSeq);
        }

        _isMyUnit = isMyUnit;
        // A unit not owned by the player gets the black overlay. In Refresh it also gets a dark
        // gray portrait (0.2, 0.2, 0.2) and localized text in place of the level.
        black = !isMyUnit;

        Refresh();
    }

    public void Refresh()
    {
        UdUnit ud;
        ud = new UdUnit();
        // Source order: first an owned unit, reloaded from DataManager on every Refresh so a
        // changed level or grade shows; else the friend unit if it has an id or level; else an
        // empty unit. Static data is looked up by whichever unitId results.
        if (_udUnit.unitSeq > 0 || unitSeq > 0)
        {
            _udUnit = DataManager.instance.GetUdUnit(unitSeq);
            ud = _udUnit;
        }
        else if (_friendUnit.unitId > 0 || _friendUnit.unitLevel > 0)
        {
            ud = _friendUnit;
        }

        GdUnit gd = DataManager.instance.GdUnitInfo[ud.unitId];

        string iconName = gd.iconName;
        int nLevel = ud.unitLevel;
        // A zero grade on the unit falls back to the static grade. Sprite names pad to two digits,
        // so grade 3 gives Img_grade_star_03.
        int nGrade = ud.unitGrade != 0 ? ud.unitGrade : gd.unitGrade;
        byte nAttri = gd.classType;
        byte nElement = gd.elementType;

        bool isLeader = (DataManager.instance.UdUserInfo.userLeaderUnit == unitSeq);

        faceSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(iconName);
        faceSprite.color = _isMyUnit ? Color.white : _colorDisable;

        // Level text: unitId 0, or a unit not owned by the player, shows localized text 296-1. A
        // small slot shows the bare level, such as 12; a large one shows Lv12.
        if (ud.unitId == 0)
            levelLabel.text = LocalizationManager.GT_Etc("296-1");
        else if (this.name.Contains("HeroSlot_S") == true || _isSmall)
            levelLabel.text = _isMyUnit ? string.Format("{0}", nLevel) : LocalizationManager.GT_Etc("296-1");
        else
            levelLabel.text = _isMyUnit ? string.Format("Lv{0}", nLevel) : LocalizationManager.GT_Etc("296-1");

        starSprite.spriteName = string.Format("Img_grade_star_{0:00}", nGrade);
        EMSprite.spriteName = string.Format("Ui_Nb_Hero_Attri_{0:00}_L", nAttri);
        elementSprite.spriteName = string.Format("Ui_Nb_Elemental_{0:00}", nElement);

        NGUITools.SetActive(leaderSprite.cachedGameObject, isLeader);

        if (enchantLabel != null)
        {
            enchantLabel.text = ud.unitEnchant != 0 ? string.Format("+{0}", ud.unitEnchant) : string.Empty;
        }

        if (nameLabel != null)
        {
            string name2 = ud.unitId != 0 ? ud.GetUnitName() : gd.unitName;
            nameLabel.text = name2;
        }

        if (newSprite != null)
        {
            // The new marker shows only for a real unit that is unchecked and is not the leader.
            bool activeNew = (ud.check == false && isLeader == false && ud.unitId != 0);
            NGUITools.SetActive(newSprite.cachedGameObject, activeNew);
        }

        if (partySprite != null)
            NGUITools.SetActive(partySprite.cachedGameObject, isJoined);

        if (objX != null)
            NGUITools.SetActive(objX, markX);

        if (focusSprite != null)
            NGUITools.SetActive(focusSprite.cachedGameObject, focus);

        if (blackSprite != null)
            NGUITools.SetActive(blackSprite.cachedGameObject, black);

        if (checkSprite != null)
            NGUITools.SetActive(checkSprite.cachedGameObject, check);

        if (disableSprite != null)
            NGUITools.SetActive(disableSprite.cachedGameObject, disable);

        if (objGauge != null)
            NGUITools.SetActive(objGauge, isGauge);

        // Gauge mode replaces the name with the experience percent; nameLabel is used here without
        // its null check.
        if (isGauge == true)
        {
            RefreshExp();
            nameLabel.text = string.Empty;
        }
    }

    public void SetGrade(int grade)
    {
        starSprite.spriteName = string.Format("Img_grade_star_{0:00}", grade);
    }

    /// <summary>
    /// Computes progress within the current level. With needExpSum 600 at level-1, 1000 at the
    /// level and unitExp 700, percent is 100 / 400 = 0.25, shown as "25%". Only values below zero
    /// are clamped. It reads UdUnitInfo by unitSeq, so it needs an owned unit.
    /// </summary>
    public void RefreshExp()
    {
        long needExpMax = 1;
        long needexpPrev = 0;

        UdUnit ud = DataManager.instance.UdUnitInfo[unitSeq];

        needExpMax = DataManager.instance.GdUnitLevelExpInfo[ud.unitLevel].needExpSum;
        needexpPrev = DataManager.instance.GdUnitLevelExpInfo[ud.unitLevel - 1].needExpSum;

        float percent = (float)(ud.unitExp - needexpPrev) / (float)(needExpMax - needexpPrev);

        if (percent < 0.0f) percent = 0.0f;

        gaugeSprite.fillAmount = percent;
        gaugeLabel.text = string.Format("{0}%", (int)(percent * 100));
    }

    /// <summary>
    /// Shows a friend's unit. unitSeq and _udUnit are cleared so Refresh takes the friend branch,
    /// and enable false adds the black overlay. _isMyUnit keeps its previous value.
    /// </summary>
    public void SetFriendUnit(UdUnit unit, bool enable = true)
    {
        unitSeq = 0;
        _udUnit = new UdUnit();
        _friendUnit = unit;
        black = !enable;

        Refresh();
    }

    /// <summary>
    /// Builds the friend unit from the four fields UdFriend carries; other UdUnit fields keep their
    /// defaults.
    /// </summary>
    public void SetFriendUnit(UdFriend friend, bool enable = true)
    {
        unitSeq = 0;
        _udUnit = new UdUnit();
        _friendUnit = new UdUnit();
        _friendUnit.unitId = friend.unitId;
        _friendUnit.unitLevel = friend.unitLevel;
        _friendUnit.unitSeq = friend.unitSeq;
        _friendUnit.unitGrade = friend.unitGrade;
        black = !enable;

        Refresh();
    }

    /// <summary>
    /// The focus overlay's collider is enabled only when disable is true, and the slot's own
    /// BoxCollider only when it is false. The slot's collider is used with no null check.
    /// </summary>
    public void SetFocus(bool focus, bool disable = false)
    {
        this.focus = focus;
        if (focusSprite != null)
        {
            NGUITools.SetActive(focusSprite.cachedGameObject, focus);

            BoxCollider boxCollider = focusSprite.transform.GetComponent<BoxCollider>();
            if (boxCollider != null)
                boxCollider.enabled = disable;
        }
        transform.GetComponent<BoxCollider>().enabled = !disable;
    }

    public bool isFliped
    {
        get { return _isFliped; }
    }

    /// <summary>
    /// Arms a face-down card. With effect true it picks the card01a back and shows the back effect;
    /// with false it picks card02a. The front effect is hidden and the flip flag cleared so
    /// PlayGachaAnimation can run again.
    /// </summary>
    public void SetGachaCard(bool gacha = true, bool effect = false)
    {
        _isGachaCard = gacha;
        _isFliped = false;

        if (cardBack != null)
        {
            cardBack.gameObject.SetActive(true);
            cardBack.spriteName = effect ? "card01a" : "card02a";
        }
        if (gachaEffect != null)
        {
            gachaEffect.SetActive(false);
        }
        if (gachaEffectBack != null)
        {
            gachaEffectBack.SetActive(effect);
        }

        if (cardFront != null)
        {
            cardFront.transform.localScale = Vector3.one * 0.9f;
        }
    }

    public void PlayGachaAnimation()
    {
        // Runs once per SetGachaCard. An active back effect selects the rare sound and turns on
        // the front effect; otherwise the common sound plays. The idle clip is queued behind the
        // flip clip.
        if (_isFliped) return;
        _isFliped = true;

        if (gachaEffect != null && gachaEffectBack != null && gachaEffectBack.activeSelf)
        {
            SoundManager.PlaySFX("Snd_SE_Eff_Gatcha_Rare", false, 0.2f);
            gachaEffect.SetActive(gachaEffectBack.activeSelf);
        }
        else
        {
            SoundManager.PlaySFX("Snd_SE_Eff_Gatcha_Common", false, 0.2f);
        }

        if (gachaAnimation != null)
        {
            gachaAnimation.Play("Gacha_CardFlipAnimation");
            gachaAnimation.PlayQueued("Gacha_CardIdleAnimation");
        }
    }

    private Color _colorDisable = new Color(0.2f, 0.2f, 0.2f);
    private bool _isMyUnit = true;
    private bool _isFliped = false;
    private bool _isGachaCard = false;
}

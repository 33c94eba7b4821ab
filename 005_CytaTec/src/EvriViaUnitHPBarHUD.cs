/*
 * Floating bar over one unit that shows HP, shield, element, a level label and timed buff icons.
 * Show binds the unit, moving the buff add, overlap and end subscriptions from any previous unit.
 * It then fills the bars and anchors the container to the unit's HUD point or object. Show(null)
 * unbinds and hides. While isShowing is set, Update ages the buff icons and removes expired ones,
 * and LateUpdate re-evaluates the anchors every frame. A unit already at zero HP starts an
 * unscaled fade-out that hides the object when it finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaUnitHPBarHUD : MonoBehaviour
{
    public UISlider hpSlider;
    public UISprite shieldSlider;
    public UISprite elementSprite;

    public UIWidget container;

    public UIGrid buffIconGrid;
    public GameObject buffIconPrefab;

    public UILabel labelLevel;

    UIWidget[] _widgets;

    GameObject _cachedGameObject = null;

    Transform _cachedTransform = null;

    TweenAlpha _alpha;

    public GameObject cachedGameObject
    {
        get { if (_cachedGameObject == null) _cachedGameObject = gameObject; return _cachedGameObject; }
    }

    public Transform cachedTransform
    {
        get { if (_cachedTransform == null) _cachedTransform = transform; return _cachedTransform; }
    }

    public bool isShowing
    {
        get;
        private set;
    }

    public EvriViaUnit gameUnit
    {
        get;
        private set;
    }

    /// <summary>
    /// Built once from all child widgets and sorted by ascending depth. Children added later are
    /// not included.
    /// </summary>
    public UIWidget[] widgets
    {
        get
        {
            if (_widgets == null)
            {
                _widgets = GetComponentsInChildren<UIWidget>();

                Array.Sort(_widgets, (a, b) =>
                {
                    return a.depth.CompareTo(b.depth);
                });
            }

            return _widgets;
        }
    }

    public void Awake()
    {
        // The showing flag starts in sync with whether the object is active.
        isShowing = cachedGameObject.activeSelf;
        if (buffIconPrefab != null)
            buffIconPrefab.gameObject.SetActive(false);
    }

    public void OnDisable()
    {
        // If the object is disabled while hidden and the fade tween is still running, the tween is
        // jumped to its end value and stopped.
        if (!isShowing && _alpha != null && _alpha.enabled == true)
        {
            _alpha.Sample(1f, true);
            _alpha.enabled = false;
        }
    }

    public void Update()
    {
        if (isShowing)
        {
            UpdateBuffIcons();
        }
    }

    public void Show(EvriViaUnit gameUnit)
    {
        if (gameUnit == null)
        {
            // Show(null) clears the icons and unsubscribes before hiding, so no buff events reach
            // this bar afterwards.
            _RemoveAllBuffIcons();

            if (this.gameUnit != null)
            {
                this.gameUnit.onAddBuff -= _OnAddBuff;
                this.gameUnit.onBuffOverlap -= _OnBuffOverlap;
                this.gameUnit.onEndBuff -= _OnEndBuff;
            }
            this.gameUnit = null;

            _Hide();
            return;
        }

        // Rebinding happens only for a different unit, so showing the same unit again keeps its
        // icons and subscriptions.
        if (gameUnit != this.gameUnit)
        {
            _RemoveAllBuffIcons();

            if (this.gameUnit != null)
            {
                this.gameUnit.onAddBuff -= _OnAddBuff;
                this.gameUnit.onBuffOverlap -= _OnBuffOverlap;
                this.gameUnit.onEndBuff -= _OnEndBuff;
            }
            this.gameUnit = gameUnit;
            this.gameUnit.onAddBuff += _OnAddBuff;
            this.gameUnit.onBuffOverlap += _OnBuffOverlap;
            this.gameUnit.onEndBuff += _OnEndBuff;
        }

        // If an earlier auto-hide created the fade tween, the bar fades back in from its current
        // alpha to 1.
        if (_alpha != null)
        {
            _alpha.SetStartToCurrentValue();
            _alpha.to = 1f;
            _alpha.SetOnFinished(_Show);
            _alpha.ResetToBeginning();
            _alpha.PlayForward();
        }

        if (_cachedGameObject == null)
            _cachedGameObject = gameObject;

        _cachedGameObject.SetActive(true);

        if (labelLevel != null)
            labelLevel.text = string.Empty;

        hpSlider.value = gameUnit.currentHP / gameUnit.totalHP;

        if (shieldSlider != null)
        {
            float curShield = gameUnit.currentShield;
            bool isShow = curShield > 0;

            shieldSlider.cachedGameObject.SetActive(isShow);

            if (isShow)
            {
                float total = gameUnit.totalShield;

                // A non-positive total is replaced by 1, so the division never uses zero. A shield
                // of 30 against a total of 120 fills 0.25.
                if (total <= 0)
                    total = 1f;
                    
                shieldSlider.fillAmount = curShield / total;
            }
        }
        
        if (elementSprite != null)
        {
            // Element None hides the sprite, but the name is still formatted with two digits:
            // element 2 gives "Ui_Nb_Elemental_02".
            NGUITools.SetActive(elementSprite.cachedGameObject, (gameUnit.element != CytaTec.ElementType.None));
            elementSprite.spriteName = string.Format("Ui_Nb_Elemental_{0:00}", (int)(gameUnit.element));
        }

        isShowing = true;

        if (gameUnit.statInfo != null)
        {
            // A HUD point takes precedence over the npcType switch. Every npcType case uses the
            // same anchor offsets.
            if (gameUnit.hudPoint != null)
            {
                container.SetAnchor(gameUnit.hudPoint.gameObject, 10, 0, 0, 10);
            }
            else
            {

                switch (gameUnit.npcType)
                {
                    case CytaTec.NPCType.Boss:
                        {
                            container.SetAnchor(gameUnit.cachedGameObject, 5, 120, 15, 130);
                        }
                        break;
                    case CytaTec.NPCType.Object:
                        {
                            container.SetAnchor(gameUnit.cachedGameObject, 5, 120, 15, 130);
                        }
                        break;

                    default:
                        {
                            container.SetAnchor(gameUnit.cachedGameObject, 5, 120, 15, 130);
                        }
                        break;
                }
            }
        }

        // Anchors refresh on enable, and LateUpdate also forces an update every frame.
        container.updateAnchors = UIRect.AnchorUpdate.OnEnable;

        if (gameUnit.currentHP <= 0)
            _AutoHide();
    }

    public void LateUpdate()
    {
        container.UpdateAnchors();
    }

    void _AutoHide()
    {
        if (_alpha == null)
        {
            // The first auto-hide creates the alpha tween. Later calls reuse it and retarget it to
            // 0.
            _alpha = TweenAlpha.Begin(gameObject, 1f, 0f);
        }

        _alpha.SetStartToCurrentValue();
        _alpha.to = 0f;
        _alpha.SetOnFinished(_Hide);
        _alpha.enabled = true;
        _alpha.ignoreTimeScale = true;
        _alpha.ResetToBeginning();
        _alpha.PlayForward();

        // isShowing drops at once, before the fade ends. This stops buff ticking in Update and
        // lets OnDisable finish the tween.
        isShowing = false;
    }

    public void Hide()
    {
        // Hide does nothing when the bar is already hidden, while _Hide always deactivates.
        if (isShowing == false)
            return;

        _Hide();
    }

    void _Hide()
    {
        cachedGameObject.SetActive(false);
        isShowing = false;
    }

    void _Show()
    {
        // nothing to do
    }

    void _OnAddBuff(EvriViaUnit me, EvriViaBuff buff)
    {
        // Buffs without an icon name get no icon.
        if (!string.IsNullOrEmpty(buff.buffIcon))
        {
            ShowBuffIcon(buff.id, buff.seq, buff.buffIcon, buff.duration);
        }
    }

    void _OnBuffOverlap(EvriViaUnit me, EvriViaBuff buff)
    {
        if (!string.IsNullOrEmpty(buff.buffIcon))
        {
            for (int i = 0; i < _buffIconInfos.Count; ++i)
            {
                _BuffIconInfo item=_buffIconInfos[i];

                // Restarts the timer on icons whose sequence and sprite match, then still adds
                // another icon for the same buff through ShowBuffIcon.
                if (item.buffSeq == buff.seq && item.sprite.spriteName.Equals(buff.buffIcon))
                {
                    item.currentTime = 0;
                    item.duration = buff.duration;
                }
            }

            ShowBuffIcon(buff.id, buff.seq, buff.buffIcon, buff.duration);
        }
    }

    void _OnEndBuff(EvriViaUnit me, EvriViaBuff buff)
    {
        bool deleted = false;

        for (int i = 0; i < _buffIconInfos.Count; ++i)
        {
            _BuffIconInfo item = _buffIconInfos[i];

            // Removes every icon with the ended buff's sequence number. The i-- keeps the loop
            // from skipping the element that shifts into the removed slot.
            if (item.buffSeq == buff.seq)
            {
                _buffIconInfos.RemoveAt(i--);
                NGUITools.Destroy(item.gameObject);
                deleted = true;
            }
        }

        if (deleted)
        {
            RefreshBuffIcons();
        }
    }

    void _RemoveAllBuffIcons()
    {
        for (int i = 0; i < _buffIconInfos.Count; ++i)
        {
            _BuffIconInfo item = _buffIconInfos[i];
            NGUITools.Destroy(item.gameObject);
        }
        _buffIconInfos.Clear();
    }

    /// <summary>
    /// Tracks one spawned icon with its own elapsed time, so expiry is measured per icon.
    /// </summary>
    class _BuffIconInfo
    {
        public GameObject gameObject;
        public UISprite sprite;
        public int buffId;
        public int buffSeq;
        public float duration;
        public float currentTime;
    }

    List<_BuffIconInfo> _buffIconInfos = new List<_BuffIconInfo>();

    public void ShowBuffIcon(int buffId, int buffSeq, string iconName, float duration)
    {
        // Without a grid or a prefab, the buff is ignored.
        if (buffIconGrid == null || buffIconPrefab == null)
            return;

        GameObject obj = NGUITools.AddChild(buffIconGrid.gameObject, buffIconPrefab);
        obj.SetActive(true);

        _BuffIconInfo info = new _BuffIconInfo();
        info.buffId = buffId;
        info.buffSeq = buffSeq;
        info.gameObject = obj;
        info.sprite = obj.GetComponent<UISprite>();

        if (info.sprite != null)
            info.sprite.spriteName = iconName;

        info.duration = duration;
        info.currentTime = 0;

        _buffIconInfos.Add(info);

        RefreshBuffIcons();
    }

    public void RefreshBuffIcons()
    {
        for (int i = 0; i < _buffIconInfos.Count; ++i)
        {
            // Names count down from icon_99 in list order, so three icons become icon_99, icon_98
            // and icon_97. If the grid sorts by name, newer icons come first.
            _buffIconInfos[i].gameObject.name = string.Format("icon_{0:00}", 99 - i);
        }

        buffIconGrid.Reposition();
    }

    public void UpdateBuffIcons()
    {
        bool repositioned = false;
        
        for (int i = 0; i < _buffIconInfos.Count; ++i)
        {
            _BuffIconInfo info = _buffIconInfos[i];

            info.currentTime += Time.deltaTime;

            // A duration of zero or less never expires by time; only OnEndBuff or a unit change
            // removes that icon. With a duration of 5, the icon goes on the first frame where its
            // accumulated deltaTime reaches 5.
            if (info.duration > 0 && info.currentTime >= info.duration)
            {
                _buffIconInfos.RemoveAt(i--);
                NGUITools.Destroy(info.gameObject);
                repositioned = true;
            }
        }

        // The grid is laid out again at most once per frame, and only when an icon expired.
        if (repositioned)
        {
            RefreshBuffIcons();
        }
    }
}

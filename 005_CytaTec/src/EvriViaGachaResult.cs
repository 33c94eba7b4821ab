/*
 * Shows the result of a gacha draw, with one SetData overload for equipment and one for heroes. A
 * single result uses its own panel: the star grade or equipment details are filled in, the drawn
 * hero model is kept or created under the awakening stage of the gacha event, and the buttons and
 * the gacha result callback follow after a delay. Several results fill the grid cells with slots
 * and reveal them one at a time. Hero cards start face down, and flipCount counts those still
 * unflipped, so the buttons appear only after every card is flipped by a click or by OpenAll. Both
 * paths set the awakening stage's spell rune image from the grade.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// EvriViaGachaResult.
/// </summary>
public class EvriViaGachaResult : MonoBehaviour {

    public GameObject panelSingle;

    /// <summary>
    /// Indexed by unit grade minus one; only the drawn hero's entry is shown.
    /// </summary>
    public GameObject[] starGrade;

    public UILabel name;

    public UILabel cost;

    public UISprite spriteDia;

    public UI2DSprite sprite2DDia;

    public GameObject panelEquip;

    public EvriViaEquipSlot equipSlot;

    public EvriViaShopEquipStat equipStat;

    public GameObject panelMultiple;

    public GameObject heroPrefab;

    public GameObject equipPrefab;

    public Transform grid;

    public EvriViaGacha gacha;

    public GameObject buttons;

    public UIButton openButton;

    public UIButton retryButton;

    /// <summary>
    /// True while OpenAll flips cards; card clicks are ignored meanwhile.
    /// </summary>
    bool _flipAnimation;
    /// <summary>
    /// Hero cards not yet flipped in a multi-draw; the buttons appear once it drops below 1.
    /// </summary>
    int flipCount;
    List<EvriViaHeroSlot> _heroSlots = new List<EvriViaHeroSlot>();
    List<EvriViaHeroSlot> _itemSlots = new List<EvriViaHeroSlot>();
    /// <summary>
    /// Reveal timings in seconds: before the grid or model appears, between grid cells, and before
    /// the buttons.
    /// </summary>
    float _startDelay = 0.2f;
    float _showInterval = 0.1f;
    float _buttonShowDelay = 1f;

    /// <summary>
    /// Hides every panel and button and cancels running reveals; both SetData overloads call it
    /// first. New slot lists keep cards from an earlier draw out of OpenAll.
    /// </summary>
    void _Init() {
        panelSingle.SetActive(false);
        panelEquip.SetActive(false);
        panelMultiple.SetActive(false);
        buttons.SetActive(false);
        openButton.gameObject.SetActive(false);

        StopAllCoroutines();

        // 튜토리얼 시에는 재전송 버튼 보이지 않도록
        retryButton.gameObject.SetActive(!Global.gameMode.Equals(GameMode.Tutorial));
        
        _heroSlots = new List<EvriViaHeroSlot>();
        _itemSlots = new List<EvriViaHeroSlot>();
    }

    /// <summary>
    /// 장비 뽑기.
    /// </summary>
    /// <param name="equips">Equips.</param>
    /// <param name="cost">Cost.</param>
    public void SetData(UdEquip[] equips, int cost, StoreCost costData) {
        _Init();
        // Exactly one equipment uses the equipment panel; any other count uses the grid.
        var single = (equips.Length == 1);
        panelSingle.SetActive(false);
        panelEquip.SetActive(single);
        panelMultiple.SetActive(!single);
        _SetCost(cost, costData);
        if (single) {
            StartCoroutine(_ShowGachaResult(new UdUnit(), equips[0]));
        }
        else {
            // Cells past the end of equips keep their slots hidden, because _GetIconSlot returns
            // both slots deactivated.
            for (var i = 0; i < grid.childCount; i++) {
                var iconParent = grid.GetChild(i).FindChild("Obj_Icon");
                EvriViaHeroSlot heroSlot = null;
                EvriViaEquipSlot equipSlot = null;
                _GetIconSlot(iconParent, out heroSlot, out equipSlot);
                if (equipSlot != null) {
                    if (equips.Length > i) {
                        equipSlot.gameObject.SetActive(true);
                        equipSlot.Set(equips[i]);
                        var cardAni = iconParent.parent.FindChild("Obj_CardEffect_Ani");
                        if (cardAni != null) {
                            // The card effect plays only for grade 5 and above.
                            cardAni.gameObject.SetActive(equips[i].grade > 4);
                        }
                    }
                }
                // The rune color is set at the last grid cell from equips[i], or from the last
                // entry of equips when it is shorter than the grid.
                if (i == grid.childCount - 1) {
                    _SetSpellRuneColor(new UdUnit(), equips.Length > i ? equips[i] : (equips.Length > 0 ? equips[equips.Length - 1] : new UdEquip()));
                }
            }
            StartCoroutine(_ShowGachaList());
        }
    }

    /// <summary>
    /// 영걸 뽑기.
    /// </summary>
    /// <param name="udUnit">Ud unit.</param>
    /// <param name="cost">Cost.</param>
    public void SetData(UdUnit[] udUnit, int cost, StoreCost costData) {
        _Init();
        var single = (udUnit.Length == 1);
        panelSingle.SetActive(single);
        panelEquip.SetActive(false);
        panelMultiple.SetActive(!single);
        _SetCost(cost, costData);
        if (single) {
            flipCount = 0;
            StartCoroutine(_ShowGachaResult(udUnit[0], new UdEquip()));
        }
        else {
            // Every card starts unflipped, so a 10-cell grid needs 10 flips before the buttons
            // appear. Each cell reads udUnit[i], so the array needs at least grid.childCount
            // entries.
            flipCount = grid.childCount;
            for (var i = 0; i < grid.childCount; i++) {
                var gd = DataManager.instance.GdUnitInfo[udUnit[i].unitId];
                var iconParent = grid.GetChild(i).FindChild("Obj_Icon");
                EvriViaHeroSlot heroSlot = null;
                EvriViaEquipSlot equipSlot = null;
                _GetIconSlot(iconParent, out heroSlot, out equipSlot);
                if (heroSlot != null) {
                    heroSlot.gameObject.SetActive(true);
                    heroSlot.Set(udUnit[i].unitSeq, false, true);
                    // The second flag is true for grade 3 and above.
                    heroSlot.SetGachaCard(true, udUnit[i].unitGrade > 2);
                    _heroSlots.Add(heroSlot);
                    // Flips one card and removes its own handler; it does nothing while OpenAll
                    // runs or once the card is flipped. The last flip shows the buttons and hides
                    // the open-all button.
                    UIEventListener.Get(heroSlot.gameObject).onClick = (GameObject result) => {
                        if (!_flipAnimation && !heroSlot.isFliped) {
                            heroSlot.PlayGachaAnimation();
                            UIEventListener.Get(heroSlot.gameObject).onClick = null;
                            flipCount--;
                            if (flipCount < 1) {
                                buttons.SetActive(true);
                                openButton.gameObject.SetActive(false);
                            }
                        }
                    };
                }
                if (i == grid.childCount - 1) {
                    _SetSpellRuneColor(udUnit[i], new UdEquip());
                }
            }
            StartCoroutine(_ShowGachaList());
        }
    }

    void _SetCost(int cost, StoreCost costData) {
        // A cost of 300 shows as "x300".
        this.cost.text = "x" + cost.ToString();
        if (spriteDia != null) {
            spriteDia.spriteName = costData.spriteName;
        }
        if (sprite2DDia != null) {
            // The 2D icon is shown only for item costs, loaded from the item atlas by sprite name;
            // the NGUI sprite name is set for every cost type.
            if (costData.costType == StoreCostType.Item) {
                sprite2DDia.gameObject.SetActive(true);
                sprite2DDia.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(costData.spriteName);
            }
            else {
                sprite2DDia.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// _s the get icon slot.
    /// </summary>
    /// <param name="parent">Parent.</param>
    /// <param name="heroSlot">Hero slot.</param>
    /// <param name="equipSlot">Equip slot.</param>
    void _GetIconSlot(Transform parent, out EvriViaHeroSlot heroSlot, out EvriViaEquipSlot equipSlot) {
        // Finds, or creates from the prefabs, both a hero slot and an equipment slot under parent
        // and returns both hidden, so the caller shows only the one it fills. Reusing existing
        // children keeps repeated draws from adding more slots.
        heroSlot = null;
        equipSlot = null;
        if (parent != null) {
            heroSlot = parent.GetComponentInChildren<EvriViaHeroSlot>();
        }
        if (heroSlot == null) {
            var add = NGUITools.AddChild(parent.gameObject, heroPrefab);
            if (add != null) {
                heroSlot = add.GetComponent<EvriViaHeroSlot>();
            }
        }
        if (heroSlot != null) {
            heroSlot.gameObject.SetActive(false);
        }
        if (parent != null) {
            equipSlot = parent.GetComponentInChildren<EvriViaEquipSlot>();
        }
        if (equipSlot == null) {
            var add = NGUITools.AddChild(parent.gameObject, equipPrefab);
            if (add != null) {
                equipSlot = add.GetComponent<EvriViaEquipSlot>();
            }
        }
        if (equipSlot != null) {
            equipSlot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// _s the show gacha list.
    /// </summary>
    /// <returns>The show gacha list.</returns>
    IEnumerator _ShowGachaList() {

        // 가챠 이펙트의 영걸은 지워준다.
        NGUITools.DestroyChildren(gacha.gachaEvent.awakening.objCharacter);

        // With 10 cells, the buttons or the open-all button appear after 0.2 + 10 × 0.1 + 1 = 2.2
        // s.
        grid.gameObject.SetActive(false);
        for (var i = 0; i < grid.childCount; i++) {
            grid.GetChild(i).gameObject.SetActive(false);
        }
        yield return new WaitForSeconds(_startDelay);
        grid.gameObject.SetActive(true);
        for (var i = 0; i < grid.childCount; i++) {
            grid.GetChild(i).gameObject.SetActive(true);
            yield return new WaitForSeconds(_showInterval);
        }
        yield return new WaitForSeconds(_buttonShowDelay);
        // With no card left unflipped the buttons appear directly; otherwise only the open-all
        // button is offered.
        if (flipCount < 1) {
            buttons.SetActive(true);
            openButton.gameObject.SetActive(false);
        }
        else {
            buttons.SetActive(false);
            openButton.gameObject.SetActive(true);
        }
    }

    public void OpenAll() {
        StartCoroutine(_GachaOpenAll());
    }

    /// <summary>
    /// Flips the remaining cards 0.2 s apart, then after 0.5 s marks all as flipped and shows the
    /// buttons.
    /// </summary>
    IEnumerator _GachaOpenAll() {
        _flipAnimation = true;
        openButton.gameObject.SetActive(false);
        foreach (var slot in _heroSlots) {
            if (!slot.isFliped) {
                slot.PlayGachaAnimation();
                yield return new WaitForSeconds(0.2f);
            }
        }
        yield return new WaitForSeconds(0.5f);
        flipCount = 0;
        buttons.SetActive(true);
        _flipAnimation = false;
    }

    IEnumerator _ShowGachaResult(UdUnit udUnit, UdEquip udEquip) {
        foreach (var star in starGrade) {
            star.gameObject.SetActive(false);
        }
        // Grade 1 maps to starGrade[0]; a unitId of 0 means the result is equipment.
        if (udUnit.unitId > 0) {
            var starAni = starGrade[udUnit.unitGrade-1];
            starAni.gameObject.SetActive(true);
            name.text = udUnit.GetUnitName();
        }
        else if (udEquip.equipId > 0) {
            if (equipSlot != null) {
                equipSlot.Set(udEquip);
            }
            if (equipStat != null) {
                equipStat.SetData(udEquip);
            }
        }
        gacha.gachaEvent.awakening.Stop();
        _SetSpellRuneColor(udUnit, udEquip);
        yield return new WaitForSeconds(_startDelay);
        var modelParent = gacha.gachaEvent.awakening.objCharacter;
        var layer = gacha.gameObject.layer;
        if (udUnit.unitId > 0) {
            // A model whose name contains the unit's object name is kept and shown, and the other
            // children are destroyed; Unity defers Destroy to the end of the frame, so the child
            // indices in this loop stay valid.
            if (modelParent.childCount > 0) {
                for (var i = 0; i < modelParent.childCount; i++) {
                    var child = modelParent.GetChild(i);
                    if (child.name.Contains(udUnit.GetObjName())) {
                        child.gameObject.SetActive(true);
                    }
                    else {
                        GameObject.Destroy(child.gameObject);
                    }
                }
                NGUITools.SetChildLayer(modelParent, layer);
            }
            else {
                // Otherwise the model is created, and the callback sets its layer, plays attack_01
                // then loops idle_01, and plays the Gacha_00 voice, falling back to
                // Battle_Attack_02 when that call returns null.
                EvriViaGacha.CreateCharacter(udUnit.unitId, modelParent, (unit) => {
                    if (unit != null) {
                        NGUITools.SetChildLayer(modelParent, layer);
                        unit.SetActive(true);
                        var ani = unit.GetComponent<Animation>();
                        if (ani != null) {
                            ani.Play("attack_01");
                            var clip = ani.PlayQueued("idle_01");
                            clip.wrapMode = WrapMode.Loop;
                            if (GlobalFunc.PlayVoice(udUnit.unitId, "Gacha_00", 0.8f, null) == null) {
                                GlobalFunc.PlayVoice(udUnit.unitId, "Battle_Attack_02", 0.8f, null);
                            }
                        }
                    }
                });
            }
        }
        yield return new WaitForSeconds(_buttonShowDelay);
        buttons.SetActive(true);
        if (gacha._onGachaResult != null) {
            gacha._onGachaResult();
        }
    }

    /// <summary>
    /// Unit grade is used as is, equipment grade is lowered by 2, and the result is clamped to
    /// 1..3: equipment grade 6 gives 4 then 3, unit grade 1 gives 1, and an empty unit and
    /// equipment give 0 then 1.
    /// </summary>
    void _SetSpellRuneColor(UdUnit unit, UdEquip equip) {
        var grade = 0;
        if (unit.unitId > 0) {
            grade = unit.unitGrade;
        }
        else if (equip.equipId > 0) {
            grade = equip.grade-2;
        }
        gacha.gachaEvent.awakening.spell.SetImage(Mathf.Clamp(grade, 1, 3));
    }
}

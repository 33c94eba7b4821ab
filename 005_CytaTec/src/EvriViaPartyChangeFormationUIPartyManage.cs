/*
 * Shows the heroes of the selected party, placed at the positions of its formation, and lets the
 * player step between parties 1 to 5. Init loads the hero slot prefab and creates one slot per
 * anchor, both only once. Refresh then reads the members through parentUI and the saved formation,
 * sets the title and buttons, and places the slots. ChangeFormation moves the anchors for a new
 * formation and saves it for the current party.
 */
using UnityEngine;

public class EvriViaPartyChangeFormationUIPartyManage : EvriViaPartyChangeFormationUI.SubViewBase
{
    public UILabel partyNameLabel;
    public GameObject[] slotPos;
    public UIButton recommendButton;
    public UIButton previousPartyButton;
    public UIButton nextPartyButton;

    private bool _initializedSlots;
    private EvriViaHeroSlot _slotPrefab;

    /// <summary>
    /// Four slots; slot i shows party[i] and sits at uiPositions[i] of the formation type.
    /// </summary>
    private EvriViaHeroSlot[] _slots = new EvriViaHeroSlot[4];

    /**
     * 파티 편성 초기화.
     */
    public void Init()
    {
        if (_slotPrefab == null)
        {
            // Loaded once per instance; later Init calls reuse it.
            _slotPrefab = EvriViaResourceManager.Load<EvriViaHeroSlot>("UI/Icon/Obj_HeroSlot_S");
        }

        _PrepareHeroSlots();

        Refresh();
    }

    /**
     * 파티 슬롯 준비.
     */
    private void _PrepareHeroSlots()
    {
        if (_initializedSlots)
        {
            return;
        }
        _initializedSlots = true;

        for (int i = 0; i < slotPos.Length; ++i)
        {
            _slots[i] = NGUITools.AddChild(slotPos[i], _slotPrefab.gameObject).GetComponent<EvriViaHeroSlot>();
            // Hero slots are drawn at 80 percent scale and stay hidden until Refresh finds a
            // member for them.
            _slots[i].transform.localScale = Vector3.one * 0.8f;
            _slots[i].gameObject.SetActive(false); // 초기 비활성화
        }
    }

    /**
     * 파티 슬롯 갱신.
     */
    public void Refresh()
    {
        long[] party = parentUI.GetPartyMembers(partyNumber);
        // The formation is reread from saved settings on each refresh, so a formation saved by
        // ChangeFormation is picked up when that party is shown again.
        formationId = EvriViaUserSettings.GetPartyFormation(partyNumber);

        if (partyNameLabel != null)
        {
            // Dimension mode takes priority over party 6 for the title; other parties use a
            // localized format with the party number.
            if (parentUI.isDimensionMode)
            {
                partyNameLabel.text = LocalizationManager.GT_Etc("dimension");
            }
            else if (partyNumber == 6)
            {
                partyNameLabel.text = LocalizationManager.GT_Etc("arena_party");
            }
            else
            {
                partyNameLabel.text = string.Format(LocalizationManager.GT_Etc("party_number"), partyNumber);
            }
        }

        // Party switching is disabled in dimension mode and for party 6.
        bool editable = !parentUI.isDimensionMode && partyNumber != 6;
        if (previousPartyButton != null)
        {
            previousPartyButton.isEnabled = editable;
        }
        if (nextPartyButton != null)
        {
            nextPartyButton.isEnabled = editable;
        }

        _RefreshHeroSlots(party);

        bool noMembers = true;
        {
            // Stops at the first nonzero member: {0, 0, 42, 0} enables the recommend button, while
            // all zeros or an empty array disable it.
            for (int i = 0; noMembers && i < party.Length; ++i)
            {
                noMembers = noMembers && party[i] == 0;
            }
        }

        recommendButton.isEnabled = !noMembers;
    }

    /**
     * 포메이션 변경.
     */
    public void ChangeFormation(int id)
    {
        formationId = id;

        int formationType = DataManager.instance.GdFormationInfo[formationId].formationType;
        for (int i = 0; i < _slots.Length; ++i)
        {
            // Only the anchors move; the slot contents stay, so no slot refresh is needed.
            slotPos[i].transform.localPosition = Global.playerFormations[formationType].uiPositions[i];
        }

        EvriViaUserSettings.SetPartyFormation(partyNumber, formationId);
    }

    /**
     * 히어로 슬롯 정보 갱신.
     */
    private void _RefreshHeroSlots(long[] party)
    {
        int formationType = DataManager.instance.GdFormationInfo[formationId].formationType;
        for (int i = 0; i < _slots.Length; ++i)
        {
            long unitSeq = party[i];
            // A member id of 0 marks an empty position and hides its slot.
            if (unitSeq != 0)
            {
                _slots[i].gameObject.SetActive(true);
                EvriViaHeroSlot slot = _slots[i];
                slot.unitSeq = unitSeq;
                if (parentUI.isDimensionMode)
                {
                    int unitId = DataManager.instance.UdUnitInfo[unitSeq].unitId;
                    UdDimensionUnit dimensionUnit = DataManager.instance.GetUdDimensionUnit(unitId);
                    // A null isAlive gives false, so the X mark appears only when isAlive is
                    // exactly N.
                    slot.markX = dimensionUnit.isAlive == null ? "Y".Equals("N") : dimensionUnit.isAlive.Equals("N");

                    // isAlive=N 으로 값이 들어오면 사망상태(isAlive는 기존 값을 받아오는 것이 아니라 "요청하기" 상태였음..)
                }
                else
                {
                    slot.markX = false;
                }
                slot.Refresh();
            }
            else
            {
                _slots[i].gameObject.SetActive(false);
            }
            // Anchors are placed for every index, whether the slot is empty or not.
            slotPos[i].transform.localPosition = Global.playerFormations[formationType].uiPositions[i];
        }
    }

    /**
     * 이전 파티 선택 시.
     */
    public void SetPrevParty()
    {
        SoundManager.PlaySFX("Click");

        // Wraps around, so party 1 goes to party 5; the setter also clamps to 1..5.
        partyNumber = (partyNumber <= 1) ? 5 : (partyNumber - 1);
        Refresh(); // updates everything
    }

    /**
     * 다음 파티 선택 시.
     */
    public void SetNextParty()
    {
        SoundManager.PlaySFX("Click");

        // Wraps around, so party 5 goes to party 1.
        partyNumber = (partyNumber >= 5) ? 1 : (partyNumber + 1);
        Refresh(); // updates everything
    }

    /**
     * 추천 편성 선택 시.
     */
    public void SetFormationRecommended()
    {
        // Only shows a localized fade message; no formation is chosen here.
        EvriViaUIManager.Inst.ShowFadePopup(LocalizationManager.GT_Etc("1007"));
    }
} // FormationUI

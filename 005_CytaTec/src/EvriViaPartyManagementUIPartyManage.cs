/*
 * Drives the party-editing panel. It shows up to five unit slots for the current party number, the
 * party's summed combat force, the leader's first skill and the breakup button, and turns slot
 * taps, drops and buttons into edits of the member array kept by parentUI. Init must run first,
 * because it builds the slot objects once and fills the ranked lists that auto-fill reads. Add,
 * release, swap and breakup read the member array from parentUI, change it and write it back.
 * Refresh redraws from that array and also stores it back. The selection lives in selectedSlot and
 * is dropped before an add, release or swap touches the selected position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EvriViaPartyManagementUIPartyManage : EvriViaPartyManagementUI.SubViewBase
{
    public UILabel partyNameLabel;
    public UILabel ATKLabel;
    public EvriViaUISkillExplainPopUpHandler objLeaderSkill;
    public UI2DSprite leaderSkillIconSprite;
    public UILabel leaderSkillNameLabel;

    public GameObject[] slotPos;
    public UIButton breakupPartyButton;
    public UIButton previousPartyButton;
    public UIButton nextPartyButton;

    /// <summary>
    /// Slot components in position order, where index i holds slot number i+1; sized for five,
    /// matching the 1 to 5 range checks below.
    /// </summary>
    private EvriViaPartyManagementUIPartyManageSlot[] _slots = new EvriViaPartyManagementUIPartyManageSlot[5];
    /// <summary>
    /// Set once by _PrepareHeroSlots; it stops the slots from being built twice and makes
    /// selectedSlotNumber and SelectUnitInParty ignore slots before they exist.
    /// </summary>
    private bool _initializedSlots = false;

    /// <summary>
    /// The running count-up tween on ATKLabel, kept so the next refresh can cancel it before
    /// starting another.
    /// </summary>
    private AbstractGoTween _tweenATKLabel;
    private EvriViaHeroSlot _slotPrefab;

    public EvriViaPartyManagementUIPartyManageSlot selectedSlot
    {
        get;
        private set;
    }

    public long selectedUnitSeq
    {
        // 0 means no selection, the same value that SelectUnitInParty takes to clear it.
        get { return (selectedSlot != null) ? selectedSlot.seq : 0L; }
    }

    public int selectedSlotNumber
    {
        get
        {
            // Returns the 1-based position of the selected slot, e.g. the slot at _slots[2] gives
            // 3. Returns 0 when the slots are not built, nothing is selected or the check mark is
            // off.
            if (_initializedSlots && selectedSlot != null && selectedSlot.check)
            {
                return Array.IndexOf(_slots, selectedSlot) + 1;
            }
            return 0;
        }
    }

    public void Init()
    {
        // The prefab is loaded only once and reused by later Init calls.
        if (_slotPrefab == null)
        {
            _slotPrefab = EvriViaResourceManager.Load<EvriViaHeroSlot>("UI/Icon/Obj_HeroSlot_S");
        }
        _PrepareHeroSlots();
        // Clears any selection before the first draw; Refresh(false) sets the combat total at once
        // instead of tweening it.
        SelectUnitInParty(0L);
        Refresh(false);

        // Fills _defList and _offList, which autoParty reads; without this call auto-fill has no
        // ranked units.
        this._SortingMemebers();
    }

    private void _PrepareHeroSlots()
    {
        if (_initializedSlots)
        {
            return;
        }
        _initializedSlots = true;
        for (int i = 0; i < slotPos.Length; ++i)
        {
            // Copied into a per-iteration local because the click delegate below captures it;
            // capturing i directly would give every delegate the loop's final value.
            int slotNumber = i + 1; // 1 based
            // The first collider under the slot position, inactive ones included, is the touch
            // target for an empty position.
            Collider defaultSprite = slotPos[i].GetComponentInChildren<Collider>(true);
            if (defaultSprite != null)
            {
                UIEventListener.Get(defaultSprite.gameObject).onClick = delegate(GameObject go)
                {
                    OnTouchEmptyPartySlot(slotNumber);
                };
            }

            // 파티 슬롯별 셋팅
            _slots[i] = NGUITools.AddChild(slotPos[i], _slotPrefab.gameObject).AddComponent<EvriViaPartyManagementUIPartyManageSlot>();
            _slots[i].slotNumber = slotNumber;
            _slots[i].transform.localScale = Vector3.one*0.8f;
            // Slots start hidden and scaled to 80 percent; _RefreshHeroSlots shows only those
            // holding a unit.
            _slots[i].gameObject.SetActive(false);
        }
    }

    public void Refresh()
    {
        Refresh(true);
    }

    public void Refresh(bool tween)
    {
        long[] party = parentUI.GetPartyMembers(partyNumber);
        // Party 6 gets the arena defence label, dimension mode gets its own label, and any other
        // number fills the localized party_number format.
        if (partyNameLabel != null)
        {
            // 아레나방어덱
            if (partyNumber == 6)
            {
                partyNameLabel.text = LocalizationManager.GT_Etc("arena_party");
            }
            // 던전 모드 일 경우
            else if (parentUI.isDimensionMode)
            {
                partyNameLabel.text = LocalizationManager.GT_Etc("dimension");
            }
            // 일반 파티의 경우
            else
            {
                partyNameLabel.text = string.Format(LocalizationManager.GT_Etc("party_number"), partyNumber);
            }
        }
        if (previousPartyButton != null)
        {
            // Switching to another party is turned off in dimension mode.
            previousPartyButton.isEnabled = !parentUI.isDimensionMode;
        }
        if (nextPartyButton != null)
        {
            nextPartyButton.isEnabled = !parentUI.isDimensionMode;
        }
        // The combat total fetches the member array again itself; the slots and the breakup button
        // use the array fetched above.
        _RefreshCombatForce(tween);
        _RefreshLeaderSkill();
        _RefreshHeroSlots(party);
        _RefreshBreakupBtn(party);
    }

    private void _RefreshBreakupBtn(long[] party)
    {
        bool isAllEmpty = true;
        // Stops at the first nonzero entry, e.g. {0, 0, 17, 0, 0} enables the button, while an
        // all-zero party disables it.
        for (int i = 0; isAllEmpty && i < party.Length; i++)
            isAllEmpty = isAllEmpty && party[i] == 0;
        breakupPartyButton.isEnabled = !isAllEmpty;
    }

    private void _RefreshLeaderSkill()
    {
        // The leader skill follows the user's leader unit, not the members of this party.
        long selectedLeaderUnitSeq = DataManager.instance.UdUserInfo.userLeaderUnit;
        UdUnit selectedLeaderUdUnit = DataManager.instance.GetUdUnit(selectedLeaderUnitSeq);
        int skillId = 0;
        // An evolved unit takes its first skill from the evolution data, otherwise from the base
        // unit data.
        if (selectedLeaderUdUnit.evolutionId != 0)
        {
            skillId = selectedLeaderUdUnit.gdUnitEvolution.skill01Id;
        }
        else
        {
            skillId = selectedLeaderUdUnit.gdUnit.skill01Id;
        }
        EvriViaSkill leaderSkill = null;
        // The skill block shows only when the unit has a first skill, has learned it, has reached
        // the grade that opens skill 1, and skillTriggerData knows the id; otherwise it is hidden.
        if (skillId != 0
            && selectedLeaderUdUnit.skill01Lv > 0
            && selectedLeaderUdUnit.unitGrade >= Global.SKILL_OPEN_UNIT_GRADE[0 /*SKILL 1*/]
            && Global.skillTriggerData.TryGetValue(skillId, out leaderSkill))
        {
            objLeaderSkill.gameObject.SetActive(true);
            objLeaderSkill.Set(leaderSkill.id, 1);
            leaderSkillNameLabel.text = leaderSkill.GetName();
            leaderSkillIconSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(leaderSkill.iconName);
        }
        else
        {
            objLeaderSkill.gameObject.SetActive(false);
        }
    }

    private void _RefreshHeroSlots(long[] party)
    {
        int currentFormationId = EvriViaUserSettings.GetPartyFormation(partyNumber);
        // The saved formation id maps to a formation type, whose uiPositions place each slot
        // position on screen.
        int formationType = DataManager.instance.GdFormationInfo[currentFormationId].formationType;
        // Uses party indexes directly into _slots and slotPos, so the array must be no longer than
        // either.
        for (int i = 0; i < party.Length; ++i)
        {
            long unitSeq = party[i];
            if (unitSeq != 0)
            {
                _slots[i].gameObject.SetActive(true);
                EvriViaHeroSlot heroSlot = _slots[i].slot;
                heroSlot.unitSeq = unitSeq;
                if (parentUI.isDimensionMode)
                {
                    int unitId = DataManager.instance.UdUnitInfo[unitSeq].unitId;
                    UdDimensionUnit udDimensionUnit = DataManager.instance.GetUdDimensionUnit(unitSeq);
                    // A null isAlive counts as alive; only an explicit "N" marks the slot with an
                    // X.
                    heroSlot.markX = (udDimensionUnit.isAlive ?? "Y").Equals("N");
                }
                else
                {
                    heroSlot.markX = false;
                }
                heroSlot.Refresh();
            }
            else
            {
                _slots[i].gameObject.SetActive(false);
            }
            // Empty positions are moved too, so the whole formation layout is applied.
            slotPos[i].transform.localPosition = Global.playerFormations[formationType].uiPositions[i];
        }
        // Stores the drawn array back, which is how the auto-fill result becomes the party's
        // members.
        parentUI.SetPartyMembers(partyNumber, party);
    }

    private void _RefreshCombatForce(bool tween = true)
    {
        // ATK 라벨 수치 tween
        long[] partyMembers = parentUI.GetPartyMembers(partyNumber);
        // Sum of the combat force of every occupied position; seq 0 entries are skipped.
        int totalCombatForce = 0;   // 컴뱃 토탈

        for (int i = 0; i < partyMembers.Length; ++i)
        {
            long unitSeq = partyMembers[i];
            if (unitSeq != 0)
            {
                UdUnit udUnit = DataManager.instance.GetUdUnit(unitSeq);
                totalCombatForce += udUnit.GetCombatForce();
            }
        }

        // Any unfinished tween is removed first so that two tweens never write the label at once.
        if (_tweenATKLabel != null)
        {
            Go.removeTween(_tweenATKLabel); _tweenATKLabel = null;
        }
        if (tween)
        {
            GoTweenConfig tweenConfig = new GoTweenConfig();
            // Animates the label text as an integer up to the new total over 0.16 seconds.
            tweenConfig.stringIntProp("text", totalCombatForce);
            _tweenATKLabel = Go.to(this.ATKLabel, 0.16f, tweenConfig);
        }
        else
        {
            // N0 adds group separators and no decimals, e.g. 12345 shows as 12,345 under a
            // comma-grouping culture.
            ATKLabel.text = totalCombatForce.ToString("N0");
        }
    }

    public void SelectUnitInParty(long newUnitSeq)
    {
        // Selecting the already selected seq does nothing, so passing 0 with no selection has no
        // effect.
        if (selectedUnitSeq == newUnitSeq)
        {
            return;
        }
        if (selectedSlot != null)
        {
            EvriViaHeroSlot slot = selectedSlot.slot;
            slot.check = false;
            slot.Refresh();
            selectedSlot = null;
        }
        // Only visible slots match, so a seq not shown in an active slot leaves nothing selected.
        if (newUnitSeq != 0L && _initializedSlots)
        {
            for (int i = 0; i < _slots.Length; ++i)
            {
                if (_slots[i].gameObject.activeSelf && _slots[i].seq == newUnitSeq)
                {
                    EvriViaHeroSlot slot = _slots[i].slot;
                    slot.check = true;
                    slot.Refresh();
                    selectedSlot = _slots[i];
                }
            }
        }
    }

    public void AddUnitAtSlot(int slotNumber, long unitSeq)
    {
        // Positions outside 1 to 5 and seq 0 are ignored; ReleaseUnitAtSlot is the way to empty a
        // position.
        if (slotNumber < 1 || slotNumber > 5)
        {
            return;
        }
        if (unitSeq == 0)
        {
            return;
        }

        // The selection is dropped when its position is overwritten, so the check mark does not
        // stay on a replaced unit.
        if (selectedSlotNumber == slotNumber)
        {
            SelectUnitInParty(0L);
        }

        // Only the member array changes here; the caller must Refresh to redraw.
        long[] party = parentUI.GetPartyMembers(partyNumber);
        party[slotNumber-1] = unitSeq;
        parentUI.SetPartyMembers(partyNumber, party);
    }

    public void ReleaseUnitAtSlot(int slotNumber)
    {
        if (slotNumber < 1 || slotNumber > 5)
        {
            return;
        }
        long[] party = parentUI.GetPartyMembers(partyNumber);
        // An already empty position changes nothing, not even the selection.
        if (party[slotNumber-1] != 0)
        {
            if (selectedSlotNumber == slotNumber)
            {
                SelectUnitInParty(0L);
            }
            party[slotNumber-1] = 0;
            parentUI.SetPartyMembers(partyNumber, party);
        }
    }

    public void SwapSlots(int slotNumberA, int slotNumberB)
    {
        if (slotNumberA < 1 || slotNumberA > 5)
        {
            return;
        }
        if (slotNumberB < 1 || slotNumberB > 5)
        {
            return;
        }
        if (selectedSlotNumber == slotNumberA ||
            selectedSlotNumber == slotNumberB)
        {
            SelectUnitInParty(0L);
        }
        long[] party = parentUI.GetPartyMembers(partyNumber);
        // Swaps by 1-based number, e.g. SwapSlots(2, 4) exchanges party[1] and party[3]; equal
        // numbers leave the array as it was but still write it back.
        long temp = party[slotNumberA-1];
        party[slotNumberA-1] = party[slotNumberB-1];
        party[slotNumberB-1] = temp;
        parentUI.SetPartyMembers(partyNumber, party);
    }

    public void SetPrevParty()
    {
        SoundManager.PlaySFX("Click");
        // Cycles through parties 1 to 5: from 1 it wraps to 5 and from 6 it steps to 5, so cycling
        // never lands on party 6.
        if (--partyNumber <= 0)
        {
            partyNumber = 5;
        }
        SelectUnitInParty(0L);
        Refresh();
        parentUI.heroListView.Refresh();
    }

    public void SetNextParty()
    {
        SoundManager.PlaySFX("Click");
        // From 5 or 6 it wraps to 1.
        if (++partyNumber > 5)
        {
            partyNumber = 1;
        }
        SelectUnitInParty(0L);
        Refresh();
        parentUI.heroListView.Refresh();
    }

    public void OnTouchEmptyPartySlot(int slotNumber)
    {
        // An occupied position ignores the empty-slot touch; that slot's own component handles its
        // clicks.
        if (_slots[slotNumber-1].gameObject.activeSelf)
        {
            // 이미 있다. 없을리가 없다.
            return;
        }
        SoundManager.PlaySFX("Click");

        // A unit selected in the hero list is placed here; with none selected, the touch only
        // clears the party selection.
        long unitSeq = parentUI.heroListView.selectedUnitSeq;
        if (unitSeq != 0L)
        {
            bool added = parentUI.SetPartyMember(partyNumber, unitSeq, slotNumber);
            Refresh();
            // The list cell records whether the add succeeded, loses its focus and is redrawn, and
            // then the list selection is cleared.
            parentUI.heroListView.selectedHeroCellData.isJoined = added;
            parentUI.heroListView.selectedHeroCellData.focus = false;
            parentUI.heroListView.grid.UpdateCellData(parentUI.heroListView.selectedHeroCellData.Index);
            parentUI.heroListView.selectedHeroCellData = null;
        }
        else
        {
            SelectUnitInParty(0L);
        }
    }

    public void BreakupParty()
    {
        SoundManager.PlaySFX("Click");
        long[] newParty = parentUI.GetPartyMembers(partyNumber);
        // Zeroes the fetched array in place and stores it.
        for (int i=0; i<newParty.Length; i++) newParty[i] = 0;
        parentUI.SetPartyMembers(partyNumber, newParty);

        SelectUnitInParty(0L);
        parentUI.heroListView.Refresh();
        Refresh();
    }

    public void autoParty()
    {
        SoundManager.PlaySFX("Click");
        // Places units from the ranked lists, then clears the selection and redraws both views
        // from the stored result.
        _AurtoPartyFormation();

        SelectUnitInParty(0L);
        parentUI.heroListView.Refresh();
        Refresh();
    }

    /// <summary>
    /// Builds a new member array from the formation. Slot type 0 takes the best remaining unit of
    /// _defList and type 1 the best of _offList, and the taken unit is removed from the other list
    /// by seq so no unit fills two positions. Positions of any other type, or at an index not below
    /// _defList.Count, stay 0. E.g. types [0,1,1,0], def list A,B,C,D and off list B,E,A,F give A,
    /// then B, then E, then C.
    /// </summary>
    private void _AurtoPartyFormation()
    {
        int defCount = _defList.Count;
        int currentFormationId = EvriViaUserSettings.GetPartyFormation(partyNumber);
        long[] newParty = new long[4];

        int formationType = DataManager.instance.GdFormationInfo[currentFormationId].formationType;
        EvriViaUnitFormation.EvriViaFormation newTargetFormation = Global.playerFormations[formationType];
        List<int> posList = newTargetFormation.slotType;

        // Works on copies so the cached lists stay whole for the next auto-fill.
        List<SortData> originDef = new List<SortData>(this._defList);
        List<SortData> originOff = new List<SortData>(this._offList);

        for (int i = 0; i < posList.Count; i++)
        {
            if (posList[i] == 0)
            {
                if (i < defCount)
                {
                    SortData sortData = originDef[0];
                    newParty[i] = sortData.seq;
                    originDef.Remove(sortData);
                    foreach (SortData data in originOff)
                    {
                        if (data.seq.Equals(sortData.seq))
                        {
                            originOff.Remove(data);
                            break;
                        }
                    }
                }
            }
            else if (posList[i] == 1)
            {
                if (i < defCount)
                {
                    SortData sortData = originOff[0];
                    newParty[i] = sortData.seq;
                    originOff.Remove(sortData);
                    foreach (SortData data in originDef)
                    {
                        if (data.seq.Equals(sortData.seq))
                        {
                            originDef.Remove(data);
                            break;
                        }
                    }
                }
            }
        }

        // Drawing through _RefreshHeroSlots is also what stores the new array into the party.
        this._RefreshHeroSlots(newParty);
        this._RefreshBreakupBtn(newParty);
    }

    /// <summary>
    /// Ranking entry: id is the unit id used to skip duplicates, seq is the unit instance, and
    /// value is the text sort key.
    /// </summary>
    private struct SortData
    {
        public int id;
        public long seq;
        public string value;

        public SortData(int id, long seq, string value)
        {
            this.id = id;
            this.seq = seq;
            this.value = value;
        }
    }
    private List<SortData> _defList = new List<SortData>();
    private List<SortData> _offList = new List<SortData>();

    /// <summary>
    /// Ranks every owned unit twice: by a defensive score of HP plus Armor plus Resist, and by an
    /// offensive score of average damage times attack speed. It keeps the top four distinct unit
    /// ids of each in _defList and _offList. In Dimension game mode, units whose isAlive is "N" are
    /// left out.
    /// </summary>
    private void _SortingMemebers()
    {
        List<SortData> sortListDef = new List<SortData>();
        List<SortData> sortListOff = new List<SortData>();
        this._defList = new List<SortData>();
        this._offList = new List<SortData>();
        Dictionary<long, UdUnit>.ValueCollection values = DataManager.instance.UdUnitInfo.Values;
        foreach (UdUnit e in values)
        {
            if (Global.gameMode == GameMode.Dimension)
            {
                UdDimensionUnit udDimensionUnit = DataManager.instance.GetUdDimensionUnit(e.unitSeq);
                if ((udDimensionUnit.isAlive ?? "Y").Equals("N"))
                    continue;
            }
            CytaTec.StatInfo statInfo = e.GetStatInfo(true);
            double def = statInfo[CytaTec.StatType.HP] + statInfo[CytaTec.StatType.Armor] + statInfo[CytaTec.StatType.Resist];
            double off = (statInfo.minDamage + statInfo.maxDamage) / 2.0 * statInfo[CytaTec.StatType.AttackSpeed];

            // The key pads score, level, grade and id to fixed widths so text order follows the
            // numbers, e.g. def 1523.7, level 30, grade 4 and id 1001 give
            // "00001523_030_04_0001001"; ties on score fall to level, then grade, then id.
            string valDef = string.Format("{0:00000000}_{1:000}_{2:00}_{3:0000000}", (int)def, e.unitLevel, e.unitGrade, e.unitId);
            string valOff = string.Format("{0:00000000}_{1:000}_{2:00}_{3:0000000}", (int)off, e.unitLevel, e.unitGrade, e.unitId);
            sortListDef.Add(new SortData(e.unitId, e.unitSeq, valDef));
            sortListOff.Add(new SortData(e.unitId, e.unitSeq, valOff));
        }
        // Comparing b with a sorts in descending order, highest score first.
        sortListDef.Sort((SortData a, SortData b) => b.value.CompareTo(a.value));
        sortListOff.Sort((SortData a, SortData b) => b.value.CompareTo(a.value));

        int c = 0;
        Dictionary<int, SortData> cache = new Dictionary<int, SortData>();
        // Units that share an id count once, with the first and best one kept, and the loop stops
        // after four picks.
        foreach (SortData e in sortListDef)
        {
            if (!cache.ContainsKey(e.id))
            {
                this._defList.Add(e);
                cache.Add(e.id, e);
                c++;
            }

            if (c >= 4)
                break;
        }
        sortListDef.Clear();
        sortListDef = null;

        c = 0;
        cache = new Dictionary<int, SortData>();
        foreach (SortData e in sortListOff)
        {
            if (!cache.ContainsKey(e.id))
            {
                this._offList.Add(e);
                cache.Add(e.id, e);
                c++;
            }

            if (c >= 4)
                break;
        }
        sortListOff.Clear();
        sortListOff = null;
    }

    public void FormationEdit()
    {
        SoundManager.PlaySFX("Click");
        // Opens the formation editor for the current party, passing the dimension flag and the
        // root, then hides the party management root.
        EvriViaPartyChangeFormationUI partyChangeFormationUi = (EvriViaPartyChangeFormationUI)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.PartyManager_ChangeFormation);
        var parentUIRoot = this.parentUI;
        partyChangeFormationUi.Set(parentUIRoot.partyNumber, parentUIRoot.isDimensionMode, parentUIRoot);
        parentUIRoot.SetActive(false);
    }

    public void ChangeLeaderSkill()
    {
        // Shows the hero info screen for the user's leader unit.
        var heroInfo = (EvriViaUnitInfo)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.HeroInfo);
        heroInfo.Set(DataManager.instance.UdUserInfo.userLeaderUnit);
    }
}

/*
 * Runs the town screen: at start it loads the player's structures from the server, then their
 * placements, then attendance data. It keeps two DataManager dictionaries in step with every
 * server reply, both keyed by structureSeq: udTownStructureInfo holds each owned structure, and
 * UdTownInfo holds those currently placed in the town. It tells TownMgr to create, move, store or
 * refresh the matching building objects. Sub-panels in _ui are indexed by KIND and switched
 * through ShowSubUI, which records the open one in _nowKind. WorkManCount tracks builds in
 * progress for the worker label. Most request methods update data and visuals on code "0" and
 * otherwise pass the code to NetworkManager.APIError.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EvriViaTownMgr : EvriViaUI
{
    /// <summary>
    /// Each value is cast to int to index _ui, so the order of _ui entries must follow this enum.
    /// End means no sub-panel is open and is the resting value of _nowKind.
    /// </summary>
    public enum KIND
    {
        BuildShop = 0,
        TownInfo = 1,
        StructureInfo = 2,
        SubStructureInfo = 3,
        SubUpgradeInfo = 4,
        End,
    }

    /// <summary>
    /// 타운홀 아이디
    /// </summary>
    public static int TownHallID = 1010;

    // 보관함 리스트
    List<long> _listStorage = new List<long>();
    /// <summary>
    /// Owned structures that have no placement, computed again on each read: every seq in
    /// udTownStructureInfo that is missing from UdTownInfo.
    /// </summary>
    public List<long> ListStorage
    {
        get
        {
            // Clear acts on the previous instance, so a list handed out by an earlier read is
            // emptied before a fresh list replaces it.
            _listStorage.Clear();
            _listStorage = new List<long>();
            // 건설물 오브젝트가 없으면 보관함
            foreach (KeyValuePair<long, UdTownStructure> kvp in DataManager.instance.udTownStructureInfo)
            {
                // 건설물오브젝트가 있으면 스킵
                if (DataManager.instance.UdTownInfo.ContainsKey(kvp.Key))
                {
                    continue;
                }

                _listStorage.Add(kvp.Key);
            }
            return _listStorage;
        }
        private set { _listStorage = value; }
    }

    /// <summary>
    /// Sub-panels indexed by (int)KIND. ShowSubUI casts the TownInfo entry to EvriViaBuildInfo and
    /// the StructureInfo entry to EvriViaStructureInfo, so those slots must hold those types.
    /// </summary>
    public EvriViaUI[] _ui;
    KIND _nowKind = KIND.End;
    TownMgr _townMgr;
    /// <summary>
    /// Finds the scene object named "TownMgr" the first time it is read and caches it. If Find
    /// returns null, GetComponent throws, the catch returns null, and the lookup is tried again on
    /// the next read.
    /// </summary>
    public TownMgr TownMgr
    {
        get
        {
            if (_townMgr == null)
            {
                try
                {
                    _townMgr = GameObject.Find("TownMgr").GetComponent<TownMgr>();
                }
                catch
                {
                    return null;
                }
            }
            return _townMgr;
        }
        set { _townMgr = value; }
    }
    int _workManCount;
    /// <summary>
    /// 일하고 있는 사람
    /// </summary>
    public int WorkManCount
    {
        get { return _workManCount; }
        set
        {
            _workManCount = value;
            // Clamped at zero so extra decrements cannot push it negative. There is no upper
            // clamp.
            if (_workManCount < 0)
            {
                _workManCount = 0;
            }

            // The label is taken from the TownMainBtn UI on the first set and cached in
            // _labelWorkMan.
            if (_labelWorkMan == null)
            {
                _labelWorkMan = EvriViaUIManager.Inst.GetUI<EvriViaTownMainBtn>(EvriViaUIManager.Kind.TownMainBtn)._labelWorkman;
            }
            // Shows free workers out of the total. For example, with a total of 2 and one build
            // running, the label reads "1/2".
            _labelWorkMan.text = string.Format("{0}/{1}", Global.WORKMAN_COUNT - _workManCount, Global.WORKMAN_COUNT);
        }
    }
    UILabel _labelWorkMan;
    /// <summary>
    /// First party slot that ResetRoamingUnits fills. At its default of zero the loop starts at
    /// slot 0.
    /// </summary>
    int _tempUnitIdx;
    /// <summary>
    /// 구조물 확대중일때 는 못누르게뜀
    /// </summary>
    bool _isStructureZoomIn;

    List<EvriViaTownRoaming> _roamingUnitList = new List<EvriViaTownRoaming>();
    /// <summary>
    /// Ensures that roaming units are spawned once, when the first town hall record is processed.
    /// </summary>
    bool _initRoaming;

    static NetworkManager.APIHandler bah;

    void Awake()
    {
        AllHide();
    }

    /// <summary>
    /// Starts the load chain: ListTownStructure, then ListTown, then ContentAttention.
    /// </summary>
    void Start()
    {
        ListTownStructure();
    }

    void OnDestroy()
    {
        // Global.DicTownGold is shared static state, so it is emptied when this screen is
        // destroyed.
        Global.DicTownGold.Clear();
    }

    public override void InitData()
    {
        base.InitData();
        // Also clears the zoom lock, so a panel reopened after a zoom that never finished can
        // still be switched.
        _nowKind = KIND.End;
        _isStructureZoomIn = false;
    }

    public override void Back()
    {
        base.Back();

        // Chooses the close sound by the open panel. Every known case except TownInfo-over-shop
        // closes all sub-panels through ShowSubUI(KIND.End).
        switch (_nowKind)
        {
            case KIND.StructureInfo:
            case KIND.SubUpgradeInfo:
                SoundManager.PlaySFX("Snd_SE_Town_Build_Zoom");
                ShowSubUI(KIND.End);
                break;

            case KIND.BuildShop:
            case KIND.SubStructureInfo:
                SoundManager.PlaySFX("WindowClose");
                ShowSubUI(KIND.End);
                break;

            case KIND.TownInfo:
                // Opening TownInfo from inside the build shop leaves the shop active. Back then
                // hides only TownInfo and restores _nowKind to BuildShop, stepping back one level
                // instead of closing everything.
                if (_ui[(int)KIND.BuildShop].gameObject.activeSelf)
                {
                    _ui[(int)_nowKind].Hide();
                    _nowKind = KIND.BuildShop;
                }
                else
                {
                    ShowSubUI(KIND.End);
                }
                break;

            case KIND.End:
                ShowSubUI(KIND.End);
                break;

            default:
                Debug.LogError(string.Format("Error! {0}", _nowKind));
                break;
        }
    }

    public override void Show()
    {
        base.Show();
    }

    public override void Hide()
    {
        base.Hide();
        // Hides only the sub-panels that are active, then restores the main buttons that BuildShop
        // and StructureInfo turned off.
        for (int i = 0; i < _ui.Length; i++)
        {
            if (_ui[i].gameObject.activeSelf)
            {
                _ui[i].Hide();
            }
        }
        EvriViaUIManager.Inst.GetUI<EvriViaTownMainBtn>(EvriViaUIManager.Kind.TownMainBtn).SetActiveUI(true);
        // Reads the property once. A missing TownMgr yields null, so the focus animation is
        // stopped only when the object exists.
        TownMgr tmgr = this.TownMgr;
        if (tmgr != null)
        {
            tmgr.PlayFocusAnimation(false);
        };
        EvriViaUIManager.Inst.HidePressPopup();
    }

    /// <summary>
    /// Rebuilds the town's roaming party characters from party 1, one per filled slot up to
    /// Global.ROAMING_COUNT, which is set to 4 here.
    /// </summary>
    public void ResetRoamingUnits()
    {
        GameObject goNodeParent = GameObject.Find("A_/NodesNew");
        GameObject goPlayerResource = EvriViaResourceManager.Load("UI/Town/Path/Player") as GameObject;

        Global.ROAMING_COUNT = 4;
        long[] parties = EvriViaUserSettings.GetParty(1);
        // Old units are deactivated and destroyed before the list is replaced, so a reset never
        // leaves duplicates that are already in the list.
        foreach (EvriViaTownRoaming r in _roamingUnitList)
        {
            r.gameObject.SetActive(false);
            Destroy(r.gameObject);
        }
        _roamingUnitList = new List<EvriViaTownRoaming>();

        for (int i = _tempUnitIdx; i < Global.ROAMING_COUNT; i++)
        {
            // The loop variable is copied because the hero is created asynchronously. The callback
            // must see this iteration's slot, not the value i has when the callback finally runs.
            int idx = i;
            GdUnit gdu = new GdUnit();
            UdUnit udUnit = new UdUnit();
            // The unit data is read only when the slot exists and holds a positive seq. Otherwise
            // the freshly constructed GdUnit is kept and its id decides the skip below.
            if (parties != null && parties.Length > i && parties[i] > 0)
            {
                udUnit = DataManager.instance.UdUnitInfo[parties[i]];
                gdu = DataManager.instance.GdUnitInfo[udUnit.unitId];
            }

            // Slots with no unit, or whose table entry has id 0, are skipped, so ids of the
            // spawned units can have gaps (for example slots 0 and 2 only).
            if (gdu.id == 0)
            {
                continue;
            }

            // 이하 3D 오브젝트 관련 코드
            EvriViaObjectMaker.MakeHeroAsync(udUnit, goUnit =>
            {
                // A failed load logs the unit name and spawns nothing for that slot. The other
                // slots are unaffected.
                if (goUnit == null)
                {
                    Debug.LogError(udUnit.gdUnit.unitName);
                    return;
                }

                // 달리는 유닛객체
                GameObject goPlayer = Instantiate(goPlayerResource) as GameObject;
                // 래핑한 객체의 하위객체로 설정 + 각종 값 초기화
                goUnit.transform.parent = goPlayer.transform;
                goUnit.transform.localPosition = Vector3.zero;
                goUnit.transform.localScale = Vector3.one * 0.6f;

                goUnit.name = "Unit";

                EvriViaTownRoaming rm = goPlayer.GetComponent<EvriViaTownRoaming>();
                // 스크립트가 없으면 스크립트 붙여야됨
                if (rm == null)
                {
                    rm = goPlayer.AddComponent<EvriViaTownRoaming>();
                }
                rm.id = idx;
                rm.unitId = gdu.id;
                rm.NodeParent = goNodeParent;
                // Units join _roamingUnitList only when their callback runs, so the list grows
                // over time rather than all at once.
                _roamingUnitList.Add(rm);
            });
        }
    }

    /// <summary>
    /// Acts only for town-hall records. It copies the table level into TownMgr.TownHallLevel, which
    /// LevelUpTownStructure checks against levelUpLimitTown. It runs on the initial load and after
    /// each level-up completion.
    /// </summary>
    private void SetTownHallLv(UdTownStructure udTownStructure)
    {
        if (TownHallID == (udTownStructure.structureId / 1000))
        {
            GdTownStructure gds = DataManager.instance.GdTownStructureInfo[udTownStructure.structureId];
            TownMgr.TownHallLevel = gds.structureLevel;
            AstarPath.active.logPathResults = PathLog.OnlyErrors;
            // Roaming units need the town hall to be known first, so they are spawned here once
            // rather than in Start.
            if (!_initRoaming)
            {
                ResetRoamingUnits();
                _initRoaming = true;
            }
        }
    }

    /// <summary>
    /// Shows the build-complete or upgrade-complete banner for the given kind, unless the
    /// mission-clear UI is already on screen.
    /// </summary>
    private void BuildComplete(EvriViaUIManager.Kind kind)
    {
        EvriViaUI mission = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Mission_MissionClear);
        if (mission != null && mission.gameObject.activeSelf)
        {
            return;
        }
        
        // Hiding before Show restarts the banner if it is already open.
        EvriViaUI ngu = EvriViaUIManager.Inst.GetUI(kind);
        if (ngu != null)
        {
            ngu.Hide();
        }
        ngu = EvriViaUIManager.Inst.Show(kind);
        Animation ani = ngu.GetComponent<Animation>();
        // With an Animation present, the banner hides itself one second after the clip ends and
        // the completion sound plays. Without one, the banner stays up and no sound plays.
        if (ani != null)
        {
            ngu.StartHideRoutine(ani.clip.length + 1);
            SoundManager.PlaySFX("Snd_SE_Town_Build_End");
        }
    }

    /// <summary>
    /// First stage of loading: fills udTownStructureInfo, then calls ListTown. ListTown must run
    /// second because it looks up each placement's structure record.
    /// </summary>
    void ListTownStructure()
    {
        if (DataManager.instance.udTownStructureInfo.Count != 0)
        {
            DataManager.instance.udTownStructureInfo.Clear();
        }
        NetworkManager.ListTownStructure(DataManager.instance.UdUserInfo.sNo,
            (req, res) =>
            {
                NetworkManager.ListTownStructureResult rtn = res.GetData<NetworkManager.ListTownStructureResult>();
                if (rtn.Code.Equals("0"))
                {
                    for (int i = 0; i < rtn.udTownStructure.Length; ++i)
                    {
                        // Records with these two structure ids are dropped and never enter
                        // udTownStructureInfo.
                        if (rtn.udTownStructure[i].structureId == 1150010 ||
                            rtn.udTownStructure[i].structureId == 1160010)
                        {
                            continue;
                        }

                        UdTownStructure udt = rtn.udTownStructure[i];
                        // The indexer overwrites, so a seq repeated in the response keeps its last
                        // record.
                        DataManager.instance.udTownStructureInfo[udt.structureSeq] = udt;

                        // 마을 레벨 갱신
                        SetTownHallLv(udt);
                    }

                    ListTown();
                }
                else
                {
                    NetworkManager.APIError(rtn.Code, string.Empty);
                }
            });
    }

    /// <summary>
    /// Second stage of loading: rebuilds UdTownInfo from the server, creates each building through
    /// TownMgr, and counts builds in progress.
    /// </summary>
    void ListTown()
    {
        if (DataManager.instance.UdTownInfo.Count != 0)
        {
            DataManager.instance.UdTownInfo.Clear();
        }
        NetworkManager.ListTown(DataManager.instance.UdUserInfo.sNo,
            (req, res) =>
            {
                NetworkManager.ListTownResult rtn = res.GetData<NetworkManager.ListTownResult>();
                if (rtn.Code.Equals("0"))
                {
                    // Runs before the loop because GetMakeBuildingCount compares end times with
                    // EvriViaUserPointManager.dateTime.
                    EvriViaUserPointManager.Init(rtn.CurrentDate);
                    for (int i = 0; i < rtn.UdTown.Length; ++i)
                    {
                        UdTown ut = rtn.UdTown[i];
                        // Add throws on a duplicate seq in the response. Unlike the structure
                        // list, duplicates are not tolerated here.
                        DataManager.instance.UdTownInfo.Add(ut.structureSeq, ut);

                        UdTownStructure uts;
                        // A placement whose structure record is missing stays in UdTownInfo but
                        // gets no building object and is not counted as a worker.
                        if (!DataManager.instance.udTownStructureInfo.TryGetValue(ut.structureSeq, out uts))
                        {
                            Debug.Log(string.Format("KeyValue Error!  {0}", ut.structureSeq));
                            continue;
                        }

                        TownMgr.CreateStructure(ut, uts);
                        // Each placement still under construction or level-up occupies one worker.
                        if (GetMakeBuildingCount(rtn.UdTown[i], uts))
                        {
                            WorkManCount++;
                        }
                    }

                    // 출석 정보 갱신
                    NetworkManager.ContentAttention(DataManager.instance.UdUserInfo.sNo,
                        (req2, res2) =>
                        {
                            NetworkManager.ContentAttentionResult rtn2 = res2.GetData<NetworkManager.ContentAttentionResult>();
                            if (rtn2.Code.Equals("0"))
                            {
                                DataManager.instance.UdAttentionInfo = rtn2.UdAttention;
                            }
                            else
                            {
                                NetworkManager.APIError(rtn2.Code, string.Empty);
                            }
                        });

                }
                else
                {
                    NetworkManager.APIError(rtn.Code, string.Empty);
                }
                // This lookup runs after both the success and the error path. It only logs when
                // the camera object is absent.
                GameObject goCamreDummy = GameObject.Find("Camera Dummy/GameObject/Main Camera");
                if (goCamreDummy == null)
                {
                    Debug.LogError("Error!");
                    return;
                }
            });
    }

    //////////////////////////////////////////////////////////////////////////
    // 건설 취소 패킷 전송
    //
    // ====================================================================
    void CancelBuyTownStructure(string position, long structureSeq)
    {
        NetworkManager.CancelBuyTownStructure(DataManager.instance.UdUserInfo.sNo,
            Convert.ToInt32(position), structureSeq,
            (req, res) =>
            {
                NetworkManager.CancelBuyTownStructureResult rtn = res.GetData<NetworkManager.CancelBuyTownStructureResult>();
                if (rtn.Code.Equals("0"))
                {
                    // The cancelled build releases its worker.
                    WorkManCount--;
                    // 마을 내 자동생성객체 삭제 + 만든 자원 삭제
                    GdTownStructure gds = DataManager.instance.GdTownStructureInfo[DataManager.instance.udTownStructureInfo[structureSeq].structureId];
                                                          
                    TownMgr.DestoryObj(structureSeq ,gds, position);
                                      
                    // 자료 정리                          
                    if (DataManager.instance.UdTownInfo.ContainsKey(structureSeq))
                    {
                        DataManager.instance.UdTownInfo.Remove(structureSeq);
                    }
                                                      
                    if (DataManager.instance.udTownStructureInfo.ContainsKey(structureSeq))
                    {
                        DataManager.instance.udTownStructureInfo.Remove(structureSeq);
                    }

                    ShowSubUI(KIND.End);

                    // The progress gauge for this seq lives under ObjResource of the first UIRoot,
                    // named Gauge_{structureSeq}.
                    Transform tsf = UIRoot.list[0].transform.FindChild(string.Format("ObjResource/Gauge_{0}", structureSeq));
                    if (tsf != null)
                    {
                        Destroy(tsf.gameObject);
                    }
                }
                else
                {
                    NetworkManager.APIError(rtn.Code, string.Empty);
                }
            });
    }

    //////////////////////////////////////////////////////////////////////////
    // 레밸업 취소 패킷 전송
    //
    // ====================================================================
    void CancelLevelUpTownStructure(string position, long structureSeq)
    {
        NetworkManager.CancelLevelUpTownStructure(DataManager.instance.UdUserInfo.sNo,
            Convert.ToInt32(position), structureSeq,
            (req, res) =>
            {
                NetworkManager.CancelLevelUpTownStructureResult rtn = res.GetData<NetworkManager.CancelLevelUpTownStructureResult>();
                if (rtn.Code.Equals("0"))
                {
                    WorkManCount--;
                    EvriViaUserPointManager.Init(rtn.udTown.endBuildUpTime);
                    // udTown, udTownStructure 셋팅
                    if (DataManager.instance.UdTownInfo.ContainsKey(structureSeq))
                    {                                     
                        DataManager.instance.UdTownInfo[structureSeq] = rtn.udTown;
                    }

                    if (DataManager.instance.udTownStructureInfo.ContainsKey(structureSeq))
                    {
                        DataManager.instance.udTownStructureInfo[structureSeq] = rtn.udTownStructure;
                    }

                    ShowSubUI(KIND.End);

                    // BuildComplate followed by Init(3) is the same pair every completion path
                    // uses to put the building object back into its finished state.
                    TownBuildingInfo tb = TownMgr.GetBuildingInfo(structureSeq);
                    tb.BuildComplate();
                    tb.Init(3);
                }
                else if (rtn.Code.Equals("1016"))
                {
                    EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1016"), null, null);
                }
                else
                {
                    NetworkManager.APIError(rtn.Code, string.Empty);
                }
            });
    }

    //////////////////////////////////////////////////////////////////////////
    // 빠른 건설 패킷 전송
    //
    // ====================================================================
    void ImmediateBuyTownStructure(string position, long structureSeq)
    {
        NetworkManager.ImmediateBuyTownStructure(DataManager.instance.UdUserInfo.sNo,
            Convert.ToInt32(position), structureSeq,
            (req, res) =>
            {
                NetworkManager.ImmediateBuyTownStructureResult rtn = res.GetData<NetworkManager.ImmediateBuyTownStructureResult>();
                if (rtn.Code.Equals("0"))
                {
                    WorkManCount--;
                    // The point manager is reset only when the reply carries a real end time. An
                    // empty value or "0" leaves it as it was.
                    if (rtn.udTown.endBuildUpTime != string.Empty &&
                        rtn.udTown.endBuildUpTime != "0")
                    {
                        EvriViaUserPointManager.Init(rtn.udTown.endBuildUpTime);
                    }

                    if (DataManager.instance.UdTownInfo.ContainsKey(structureSeq))
                    {
                        DataManager.instance.UdTownInfo[structureSeq] = rtn.udTown;
                    }

                    if (DataManager.instance.udTownStructureInfo.ContainsKey(structureSeq))
                    {
                        DataManager.instance.udTownStructureInfo[structureSeq] = rtn.udTownStructure;
                    }

                    TownBuildingInfo tb = TownMgr.GetBuildingInfo(structureSeq);
                    tb.BuildComplate();
                    tb.Init(3);

                    // The diamond balances are overwritten only when their field name appears in
                    // the raw response text, so a field absent from the reply is not mistaken for
                    // a zero balance.
                    if (res.data.IndexOf("userDiaBonus") != -1)
                    {
                        DataManager.instance.UdUserInfo.userDiaBonus = rtn.userDiaBonus;
                        (EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop) as EvriViaCommonTopUI).RefreshLocoPoint();
                    }

                    if (res.data.IndexOf("userDiaPay") != -1)
                    {
                        DataManager.instance.UdUserInfo.userDiaPay = rtn.userDiaPay;
                        (EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop) as EvriViaCommonTopUI).RefreshLocoPoint();
                    }

                    ShowSubUI(KIND.End);
                    // Removes the construction gauge the same way the cancel path does.
                    Transform tsf = UIRoot.list[0].transform.FindChild(string.Format("ObjResource/Gauge_{0}", structureSeq));
                    if (tsf != null)
                    {
                        Destroy(tsf.gameObject);
                    }

                    EvriViaUIMissionCleared.CheckNewMission(rtn.MissionClearList);
                    BuildComplete(EvriViaUIManager.Kind.Obj_BuildComplete);
                }
                else if (rtn.Code.Equals("1016"))
                {
                    EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1016"), null, null);
                }
                else
                {
                    NetworkManager.APIError(rtn.Code, string.Empty);
                }
            });
    }

    //////////////////////////////////////////////////////////////////////////
    // 빠른 레밸업 패킷 전송
    //
    // ====================================================================
    void ImmediateLevelUpTownStructure(string position, long structureSeq)
    {
        NetworkManager.ImmediateLevelUpTownStructure(DataManager.instance.UdUserInfo.sNo,
            Convert.ToInt32(position), structureSeq,
            (req, res) =>
            {
                NetworkManager.ImmediateLevelUpTownStructureResult rtn = res.GetData<NetworkManager.ImmediateLevelUpTownStructureResult>();
                if (rtn.Code.Equals("0"))
                {
                    WorkManCount--;
                    SoundManager.PlaySFX("Snd_SE_Town_Build_Com");
                    if (DataManager.instance.UdTownInfo.ContainsKey(structureSeq))
                    {
                        DataManager.instance.UdTownInfo[structureSeq] = rtn.udTown;
                    }

                    if (DataManager.instance.udTownStructureInfo.ContainsKey(structureSeq))
                    {
                        DataManager.instance.udTownStructureInfo[structureSeq] = rtn.udTownStructure;
                    }

                    ShowSubUI(KIND.End);

                    EvriViaUserPointManager.Init(rtn.udTown.endBuildUpTime);

                    TownBuildingInfo tb = TownMgr.GetBuildingInfo(structureSeq);
                    tb.BuildComplate();
                    tb.Init(3);

                    // Here the diamond fields are applied when non-zero, unlike the raw-text test
                    // in ImmediateBuyTownStructure. A real balance of 0 therefore leaves the local
                    // value unchanged.
                    if (rtn.userDiaPay != 0)
                    {
                        DataManager.instance.UdUserInfo.userDiaPay = rtn.userDiaPay;
                        EvriViaUI tnr = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
                        (tnr as EvriViaCommonTopUI).RefreshLocoPoint(true);
                    }

                    if (rtn.userDiaBonus != 0)
                    {
                        DataManager.instance.UdUserInfo.userDiaBonus = rtn.userDiaBonus;
                        EvriViaUI tnr = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
                        (tnr as EvriViaCommonTopUI).RefreshLocoPoint(true);
                    }

                    // A finished town-hall upgrade raises TownMgr.TownHallLevel right away.
                    SetTownHallLv(rtn.udTownStructure);
                    EvriViaUIMissionCleared.CheckNewMission(rtn.MissionClearList);
                    BuildComplete(EvriViaUIManager.Kind.Obj_UpgradeComplete);
                }
                else
                {
                    NetworkManager.APIError(rtn.Code, string.Empty);
                }
            });
    }

    //////////////////////////////////////////////////////////////////////////
    // 건설 시작 패킷 전송
    //
    // ====================================================================
    public void BuyTownStructure(int position, int structureID)
    {
        NetworkManager.BuyTownStructure(DataManager.instance.UdUserInfo.sNo, position, structureID,
            (req, res) =>
            {
                NetworkManager.BuyTownStructureResult rtn = res.GetData<NetworkManager.BuyTownStructureResult>();
                if (rtn.Code.Equals("0"))
                {
                    // data 갱신
                    DataManager.instance.udTownStructureInfo.Add(rtn.udTownStructure.structureSeq, rtn.udTownStructure);
                    DataManager.instance.UdTownInfo.Add(rtn.udTown.structureSeq, rtn.udTown);

                    // Buying during tutorial step 18 moves the tutorial to step 19. Other steps
                    // are left unchanged.
                    if (DataManager.instance.UdUserInfo.statusTutorial == 18)
                    {
                        DataManager.instance.UdUserInfo.statusTutorial = 19;
                    }
                    EvriViaUserPointManager.Init(rtn.CurrentDate);
                    DataManager.instance.UpdateUdItemInfo(rtn.UdItem);
                    
                    ShowSubUI(KIND.End);
                    // 오브젝트 생성
                    this.TownMgr.BuyTownStructure(rtn.udTownStructure, rtn.udTown);
                    // 골드 갱신
                    DataManager.instance.UdUserInfo.userGold = rtn.userGold;
                    var t = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
                    (t as EvriViaCommonTopUI).RefreshGold(true);

                    // isConstruct "0" means the structure is still under construction, so it takes
                    // a worker. Otherwise it is complete on purchase and missions are checked at
                    // once.
                    if (rtn.udTownStructure.isConstruct == "0")
                    {
                        WorkManCount++;
                    }
                    else
                    {
                        EvriViaUIMissionCleared.CheckNewMission(rtn.MissionClearList);
                    }
                    SoundManager.PlaySFX("Snd_SE_Town_Build_Start");
                }
                else
                {
                    NetworkManager.APIError(rtn.Code, string.Empty);
                }
            });
    }

    /// <summary>
    /// Convenience overload that looks up the placement's position. It logs and does nothing when
    /// the seq is not placed.
    /// </summary>
    public void CompleteBuildUpTownStructure(long structureSeq, System.Action action = null)
    {
        UdTown ut;
        if (!DataManager.instance.UdTownInfo.TryGetValue(structureSeq, out ut))
        {
            Debug.LogError(string.Format("KeyValue Error! {0}", structureSeq));
            return;
        }
        CompleteBuildUpTownStructure(ut.position, structureSeq, action);
    }

    //////////////////////////////////////////////////////////////////////////
    // 건설 완료 패킷 전송
    //
    // ====================================================================
    public void CompleteBuildUpTownStructure(string position, long structureSeq, System.Action action = null)
    {
        NetworkManager.CompleteBuildUpTownStructure(DataManager.instance.UdUserInfo.sNo,
            Convert.ToInt32(position), structureSeq,
            (req, res) =>
            {
                NetworkManager.CompleteBuildUpTownStructureResult rtn = res.GetData<NetworkManager.CompleteBuildUpTownStructureResult>();
                if (rtn.Code.Equals("0"))
                {
                    WorkManCount--;
                    // Only the structure record is refreshed on success. The UdTown placement is
                    // kept as it was.
                    DataManager.instance.udTownStructureInfo[rtn.udTownStructure.structureSeq] = rtn.udTownStructure;

                    TownBuildingInfo tb = TownMgr.GetBuildingInfo(structureSeq);
                    tb.BuildComplate();
                    tb.Init(3);

                    ShowSubUI(KIND.End);
                    EvriViaUserPointManager.Init(rtn.CurrentDate);

                    EvriViaUIMissionCleared.CheckNewMission(rtn.MissionClearList);
                    BuildComplete(EvriViaUIManager.Kind.Obj_BuildComplete);
                }
                else if (rtn.Code.Equals("1066") || rtn.Code.Equals("1075"))
                {
                    EvriViaUserPointManager.Init(rtn.CurrentDate);
                    if (action != null)
                    {
                        action();
                    }
                    else
                    {
                        NetworkManager.APIError(rtn.Code, string.Empty);
                    }
                }
                else
                {
                    NetworkManager.APIError(rtn.Code, string.Empty);
                }
            });
    }

    //////////////////////////////////////////////////////////////////////////
    // 이동지으로 건물 지을 때 패킷 전송
    //
    // ====================================================================
    public void BuildUpTownStructure(int position, long structureSeq)
    {
        NetworkManager.BuildUpTownStructure(DataManager.instance.UdUserInfo.sNo,
         position, structureSeq,
         (req, res) =>
         {
             NetworkManager.BuildUpTownStructureResult rtn = res.GetData<NetworkManager.BuildUpTownStructureResult>();
             if (rtn.Code.Equals("0"))
             {
                 EvriViaUserPointManager.Init(rtn.CurrentDate);
                 // Add throws if the seq already has a placement, so this applies only to stored
                 // structures.
                 DataManager.instance.UdTownInfo.Add(rtn.udTown.structureSeq, rtn.udTown);
                 // 오브젝트 생성
                 this.TownMgr.BuyTownStructure(DataManager.instance.udTownStructureInfo[structureSeq], rtn.udTown);
                 SoundManager.PlaySFX("Snd_SE_Town_Build_Batch_01");
                 EvriViaUIMissionCleared.CheckNewMission(rtn.MissionClearList);
             }
             else
             {
                 NetworkManager.APIError(rtn.Code, string.Empty);
             }
         });
    }

    //////////////////////////////////////////////////////////////////////////
    // 이동지 이동
    //
    // ====================================================================
    public void MoveTownStructure(int position, long structureSeq)
    {
        NetworkManager.MoveTownStructure(DataManager.instance.UdUserInfo.sNo,
            position, structureSeq,
            (req, res) =>
            {
                NetworkManager.MoveTownStructureResult rtn = res.GetData<NetworkManager.MoveTownStructureResult>();
                if (rtn.Code.Equals("0"))
                {
                    // 위치값 변경
                    DataManager.instance.UdTownInfo[structureSeq] = rtn.udTown;

                    ShowSubUI(KIND.End);
                    // 이동
                    this.TownMgr.BuyTownStructure(DataManager.instance.udTownStructureInfo[structureSeq], rtn.udTown);
                }
                else
                {
                    NetworkManager.APIError(rtn.Code, string.Empty);
                }
            });
    }

    //////////////////////////////////////////////////////////////////////////
    // 보관함으로 이동할 때 패킷 전송
    //
    // ====================================================================
    public void StorageTownStructure(int position, long structureSeq)
    {
        NetworkManager.StorageTownStructure(DataManager.instance.UdUserInfo.sNo,
            position, structureSeq,
            (req, res) =>
            {
                // The reply is read through BuildUpTownStructureResult. Only its Code is used
                // here.
                NetworkManager.BuildUpTownStructureResult rtn = res.GetData<NetworkManager.BuildUpTownStructureResult>();
                if (rtn.Code.Equals("0"))
                {
                    DataManager.instance.UdTownInfo.Remove(structureSeq);
                    // 이동지 오브젝트 파괴
                    GdTownStructure gds = DataManager.instance.GdTownStructureInfo[DataManager.instance.udTownStructureInfo[structureSeq].structureId];

                    this.TownMgr.StorageTownStructure(gds, position, structureSeq);
                    ShowSubUI(KIND.End);
                }
                else
                {
                    NetworkManager.APIError(rtn.Code, string.Empty);
                }
            });
    }

    //////////////////////////////////////////////////////////////////////////
    //
    // 건물레벨업 요청
    // ====================================================================
    public void LevelUpTownStructure(int position = 0, long structureSeq = 0)
    {
        // A seq of 0 means the structure TownMgr currently has focused.
        if (structureSeq == 0)
        {
            structureSeq = this.TownMgr.NowFocusSeq;
        }

        // A position of 0 is filled from the placement, which must exist.
        if (position == 0)
        {
            UdTown utt;
            if (!DataManager.instance.UdTownInfo.TryGetValue(structureSeq, out utt))
            {
                Debug.LogError(string.Format("keyValue Error! {0}", structureSeq));
                return;
            }

            position = Convert.ToInt32(utt.position);
        }

        // 건물 정보
        UdTownStructure uts = DataManager.instance.udTownStructureInfo[structureSeq];
        GdTownLevelUp gdtlu = DataManager.instance.GdTownLevelUpInfo[uts.structureId];
        GdTownStructure gdts = DataManager.instance.GdTownStructureInfo[uts.structureId];
        GdTownLevelUp gdt = DataManager.instance.GdTownLevelUpInfo[uts.structureId];
        // 필요한 재료 정보
        int[] itemids = gdtlu.GetItems();
        int[] itemcounts = gdtlu.GetItemCount();
        // The material ids and counts are paired by index, so arrays of different lengths mean a
        // bad table row.
        if (itemids.Length != itemcounts.Length)
        {
            Debug.LogError("table Error!");
            return;
        }

        // 마을
        int la_TownlvHonor = this.TownMgr.TownHallLevel;
        if (gdt.levelUpLimitTown > la_TownlvHonor)
        {
            // The popup names the target level, current level + 1. For example, a level 3 building
            // reports "Lv.4" before the required town hall level.
            string la_string = string.Format("Lv.{0}{1}", (gdts.structureLevel + 1), string.Format(LocalizationManager.GT_Etc("30108"), gdt.levelUpLimitTown));

            EvriViaUIManager.Inst.ShowPopup(la_string, null, null);
            return;
        }


        // 명성
        if (gdt.levelUpLimitRank > DataManager.instance.UdUserInfo.userRank)
        {

            string la_string = string.Format("Lv.{0}{1}", (gdts.structureLevel + 1), string.Format(LocalizationManager.GT_Etc("30107"), gdt.levelUpLimitRank));

            EvriViaUIManager.Inst.ShowPopup(la_string, null, null);
            return;
        }

        // 재료 확인
        for (int i = 0; i < itemids.Length; i++)
        {
            if (!UdItem.IsCost(itemids[i], itemcounts[i]))
            {
                EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1011"), null, null);
                return;
            }
        }

        // 비용 확인
        if (gdtlu.costGold > DataManager.instance.UdUserInfo.userGold)
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1006"), null, null);
            return;
        }

        // 진행중인 레밸업 제한 확인
        if (!IsMakeBuilding())
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("30105"), null, null);
            return;
        }

        string la_button = string.Empty;
        // Structure type 1 is sent straight away. Type 3 and every other type first show a
        // confirmation, with different message keys.
        switch (gdts.structureType)
        {
            case 3:
                la_button = LocalizationManager.GT_Etc("30109");
                break;
            case 1:
                la_button = string.Empty;
                break;
            default:
                la_button = LocalizationManager.GT_Etc("30110");
                break;
        }

        if (la_button != string.Empty)
        {
            EvriViaUIManager.Inst.ShowPopup(la_button, LocalizationManager.GT_Etc("Yes"), action =>
            {
                SenderMsgLevelUpTownstructure(position, structureSeq);
            }
            , LocalizationManager.GT_Etc("No"), c =>
            {
                // Declining the confirmation steps back out of the panel.
                Back();
            });
        }
        else
        {
            SenderMsgLevelUpTownstructure(position, structureSeq);
        }
    }

    /// <summary>
    /// Sends the level-up request and, on success, starts the build on the local building object.
    /// </summary>
    private void SenderMsgLevelUpTownstructure(int position, long structureSeq)
    {
        NetworkManager.LevelUpTownStructure(DataManager.instance.UdUserInfo.sNo,
            position, structureSeq,
            (req, res) =>
            {
                NetworkManager.LevelUpTownStructureResult rtn = res.GetData<NetworkManager.LevelUpTownStructureResult>();
                if (rtn.Code.Equals("0"))
                {
                    SoundManager.PlaySFX("Snd_SE_Town_Build_Start");

                    // A running level-up takes a worker, which CompleteLevelUpTownStructure or a
                    // cancel or speed-up later returns.
                    WorkManCount++;
                    DataManager.instance.UdTownInfo[structureSeq] = rtn.udTown;
                    DataManager.instance.udTownStructureInfo[structureSeq] = rtn.udTownStructure;
                    EvriViaUserPointManager.Init(rtn.CurrentDate);
                    // Back runs after the records are stored and closes the panel that is open
                    // according to _nowKind.
                    Back();
                    // The timer length comes from the table entry of the structure id returned by
                    // the server.
                    GdTownLevelUp gds = DataManager.instance.GdTownLevelUpInfo[rtn.udTownStructure.structureId];

                    TownBuildingInfo tb = TownMgr.GetBuildingInfo(structureSeq);
                    tb._structureSeq = structureSeq;
                    // Init(0) puts the building into its building state. DestroyResource then
                    // clears the output it had produced.
                    tb.Init(0);
                    tb.BuildTime = gds.structureLevelUpTime;
                    tb.DestroyResource(structureSeq);

                    // Each returned item replaces the local entry with the same itemId, recording
                    // the spent materials.
                    for (int i = 0; i < rtn.UdItem.Length; i++)
                    {
                        DataManager.instance.UdItemInfo[rtn.UdItem[i].itemId] = rtn.UdItem[i];
                    }
                    DataManager.instance.UdUserInfo.userGold = rtn.userGold;
                    EvriViaUI ni = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
                    (ni as EvriViaCommonTopUI).RefreshGold(true);
                }
                else
                {
                    NetworkManager.APIError(rtn.Code, string.Empty);
                }
            });
    }

    //////////////////////////////////////////////////////////////////////////
    // 건물레벨업 완료 요청
    //
    // ====================================================================
    public void CompleteLevelUpTownStructure(long structureSeq)
    {
        UdTown ut;
        if (!DataManager.instance.UdTownInfo.TryGetValue(structureSeq, out ut))
        {
            Debug.LogError(string.Format("keyValue Error! {0}", structureSeq));
            return;
        }

        NetworkManager.CompleteLevelUpTownStructure(DataManager.instance.UdUserInfo.sNo,
            Convert.ToInt32(ut.position), structureSeq,
            (req, res) =>
            {
                NetworkManager.CompleteLevelUpTownStructureResult rtn = res.GetData<NetworkManager.CompleteLevelUpTownStructureResult>();
                if (rtn.Code.Equals("0"))
                {
                    SoundManager.PlaySFX("Snd_SE_Town_Build_Com");
                    WorkManCount--;
                    if (DataManager.instance.UdTownInfo.ContainsKey(structureSeq))
                    {
                        DataManager.instance.UdTownInfo[structureSeq] = rtn.udTown;
                    }

                    if (DataManager.instance.udTownStructureInfo.ContainsKey(structureSeq))
                    {
                        DataManager.instance.udTownStructureInfo[structureSeq] = rtn.udTownStructure;
                    }
                    EvriViaUserPointManager.Init(rtn.udTown.endBuildUpTime);

                    TownBuildingInfo tb = TownMgr.GetBuildingInfo(structureSeq);
                    tb.BuildComplate();
                    tb.Init(3);

                    SetTownHallLv(rtn.udTownStructure);
                    ShowSubUI(KIND.End);
                    EvriViaUIMissionCleared.CheckNewMission(rtn.MissionClearList);
                    BuildComplete(EvriViaUIManager.Kind.Obj_UpgradeComplete);
                }
                else if (rtn.Code.Equals("1066") || rtn.Code.Equals("1075"))
                {
                    if (rtn.udTown != null)
                    {
                        DataManager.instance.UdTownInfo[rtn.udTown.structureSeq] = rtn.udTown;
                    }

                    if (rtn.CurrentDate != null)
                    {
                        EvriViaUserPointManager.Init(rtn.CurrentDate);
                    }

                    EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1175"), null, null);
                }
                else
                {
                    NetworkManager.APIError(rtn.Code, string.Empty);
                }
            });
    }

    //////////////////////////////////////////////////////////////////////////
    //
    // 재화 수집 패킷전송
    // ====================================================================
    public void GainResourceTownStructure(long structureSeq)
    {
        UdTown ut;
        if (!DataManager.instance.UdTownInfo.TryGetValue(structureSeq, out ut))
        {
            Debug.LogError(string.Format("keyValue Error! {0}", structureSeq));
            return;
        }

        NetworkManager.GainResourceTownStructure(DataManager.instance.UdUserInfo.sNo,
            Convert.ToInt32(ut.position), structureSeq,
            (req, res) =>
            {
                NetworkManager.GainResourceTownStructureResult rtn = res.GetData<NetworkManager.GainResourceTownStructureResult>();
                if (rtn.Code.Equals("0"))
                {
                    TownMgr.FocusStrcture(structureSeq);

                    // uduser, udtown, uditem 저장
                    DataManager.instance.UdTownInfo[structureSeq] = rtn.udTown;
                    EvriViaUserPointManager.Init(rtn.CurrentDate);
                    TownBuildingInfo tb = TownMgr.GetBuildingInfo(structureSeq);
                    // DateTime.Parse throws if lastGainTime is not a parseable date.
                    tb.LastGainDate = DateTime.Parse(rtn.udTown.lastGainTime);
                    tb.SetGain(DataManager.instance.udTownStructureInfo[structureSeq].structureId);
                    TownMgr.GainResourceTownStructure(structureSeq);

                    // Components are byte values divided by 255 to fit Unity's 0–1 Color range.
                    // Green is the default, and it changes to yellow below when gold or diamonds
                    // were gained.
                    Color textColor = new Color(57f / 255f, 199f / 255f, 31f / 255f);
                    // As with the speed-up paths, a field counts as present only when its name
                    // occurs in the raw response text.
                    if (res.data.IndexOf("userGold") != -1)
                    {
                        DataManager.instance.UdUserInfo.userGold = rtn.userGold;
                        EvriViaUI tnr = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
                        (tnr as EvriViaCommonTopUI).RefreshGold(true);
                        textColor = new Color(172f / 255f, 163f / 255f, 28f / 255f);
                        SoundManager.PlaySFX("Snd_SE_Get_Gold");
                    }

                    if (res.data.IndexOf("userDiaBonus") != -1)
                    {
                        DataManager.instance.UdUserInfo.userDiaBonus = rtn.userDiaBonus;
                        EvriViaUI tnr = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
                        (tnr as EvriViaCommonTopUI).RefreshLocoPoint(true);
                        textColor = new Color(172f / 255f, 163f / 255f, 28f / 255f);
                        SoundManager.PlaySFX("Snd_SE_Get_Diamond");
                    }

                    if (res.data.IndexOf("UdItem") != -1)
                    {
                        // Item types 5 and 8 each have their own pickup sound. Other item types
                        // are stored silently.
                        if (rtn.UdItem.gdItem.itemType == 5)
                        {
                            SoundManager.PlaySFX("Snd_SE_Get_Stone");
                        }
                        else if (rtn.UdItem.gdItem.itemType == 8)
                        {
                            SoundManager.PlaySFX("Snd_SE_Get_Potion");
                        }
                        DataManager.instance.UdItemInfo[rtn.UdItem.itemId] = rtn.UdItem;
                    }

                    // Floating text shows gainCount above the building in the chosen color.
                    EvriViaUIManager.Inst.GetUI<EvriViaTownMainBtn>(EvriViaUIManager.Kind.TownMainBtn).HudText(TownMgr.GetBuildingInfo(structureSeq).transform, textColor, rtn.gainCount);

                    EvriViaUIMissionCleared.CheckNewMission(rtn.MissionClearList);
                }
                else if (rtn.Code.Equals("1070"))
                {
                    EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1070"), null, null);
                }
                else
                {
                    NetworkManager.APIError(rtn.Code, string.Empty);
                }
            });
    }

    //////////////////////////////////////////////////////////////////////////
    // structureSeq를 이용해 UdTown 가져오기
    //
    // ====================================================================
    public UdTown GetUDTown(long structureSeq = 0)
    {
        // 스킬 시퀀스 예외처리
        if (structureSeq == 0)
        {
            structureSeq = TownMgr.NowFocusSeq;
        }

        UdTown ut;
        if (!DataManager.instance.UdTownInfo.TryGetValue(structureSeq, out ut))
        {
            Debug.LogError(string.Format("KeyValue Error {0}", structureSeq));
        }
        return ut;
    }

    //////////////////////////////////////////////////////////////////////////
    // structureSeq를 이용해 UdTownStructure 가져오기
    //
    // ====================================================================
    public UdTownStructure GetUDTownStructure(long structureSeq = 0)
    {
        // 스킬 시퀀스 예외처리
        if (structureSeq == 0)
        {
            structureSeq = TownMgr.NowFocusSeq;
        }

        UdTownStructure uts;
        if (!DataManager.instance.udTownStructureInfo.TryGetValue(structureSeq, out uts))
        {
            Debug.LogError(string.Format("KeyValue Error {0}", structureSeq));
        }
        return uts;
    }

    //////////////////////////////////////////////////////////////////////////
    // structureSeq를 이용해 건물객체 가져오기
    //
    // ====================================================================
    public TownBuildingInfo GetBuildingInfo(long structureSeq = 0)
    {
        // 스킬 시퀀스 예외처리
        if (structureSeq == 0)
        {
            structureSeq = TownMgr.NowFocusSeq;
        }
        return TownMgr.GetBuildingInfo(structureSeq);
    }

    //////////////////////////////////////////////////////////////////////////
    // 같은 계열 건물의 보유 개수
    //
    // ====================================================================
    public int GetBuidlingCount(int structureID)
    {
        int count = 0;
        GdTownLevelUp gdtlu;
        // The family key is the table's parentStructureId. When that is 0, the structure's own id
        // serves as the key.
        int idx = DataManager.instance.GdTownLevelUpInfo[structureID].parentStructureId;
        if (idx == 0)
        {
            idx = structureID;
        }
        // A structure is counted when its own parentStructureId equals the key. Its own id is not
        // compared.
        foreach (KeyValuePair<long, UdTownStructure> kvp in DataManager.instance.udTownStructureInfo)
        {
            gdtlu = DataManager.instance.GdTownLevelUpInfo[kvp.Value.structureId];
            if (idx == gdtlu.parentStructureId)
            {
                count++;
            }
        }
        
        return count;
    }

    //////////////////////////////////////////////////////////////////////////
    // 건설중인 개수 - 건설 수 가능 개수
    //
    // ====================================================================
    public bool IsMakeBuilding()
    {
        int count = 0;
        UdTownStructure uts;
        foreach (KeyValuePair<long, UdTown> kvp in DataManager.instance.UdTownInfo)
        {
            if (!DataManager.instance.udTownStructureInfo.TryGetValue(kvp.Key, out uts))
            {
                uts = new UdTownStructure();
            }
            if (GetMakeBuildingCount(kvp.Value, uts))
            {
                count++;
            }
        }

        // The limit is fixed at 2 here. One running build still returns true, and two return
        // false.
        if (count >= 2)
        {
            return false;
        }
        return true;
    }

    //////////////////////////////////////////////////////////////////////////
    // 건설중인것을 카운트
    //
    // ====================================================================
    public bool GetMakeBuildingCount(UdTown udTown, UdTownStructure udTownStructure)
    {
        // An end time of "0" or an empty end time means nothing is pending.
        if (udTown.endBuildUpTime.Equals("0")
            ||
            udTown.endBuildUpTime.Equals(string.Empty))
        {
            return false;
        }

        // 레벨업 중
        if (udTownStructure.nextStructureId != 0)
        {
            return true;
        }

        // Otherwise the build is pending only while its end time lies after the synced current
        // time.
        if (DateTime.Parse(udTown.endBuildUpTime) > EvriViaUserPointManager.dateTime)
        {
            return true;
        }

        return false;
    }

    //////////////////////////////////////////////////////////////////////////
    // 전체 숨기기
    //
    // ====================================================================
    void AllHide()
    {
    }

    //////////////////////////////////////////////////////////////////////////
    // 구조물 눌렀을때 정보
    //
    // ====================================================================
    public void ShowSubUI(KIND kind, int structureID = 0, long structureSeq = 0)
    {
        if (_isStructureZoomIn)
        {
            return;
        }
        if (kind == _nowKind && kind != KIND.End)
        {
            return;
        }
        // _nowKind changes before the switch, so the cases below index _ui with the new kind.
        _nowKind = kind;
        // Gacha, Shop and Shop_Item windows are closed whenever a town panel changes, even when
        // closing.
        EvriViaUI ngu = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Gacha);
        if (ngu != null && ngu.gameObject.activeSelf)
        {
            ngu.Hide();
        }
        ngu = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Shop);
        if (ngu != null && ngu.gameObject.activeSelf)
        {
            ngu.Hide();
        }
        ngu = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Shop_Item);
        if (ngu != null && ngu.gameObject.activeSelf)
        {
            ngu.Hide();
        }
        switch (kind)
        {
            case KIND.TownInfo:
                _ui[(int)KIND.StructureInfo].Hide();
                ((EvriViaBuildInfo)_ui[(int)_nowKind]).StructureID = structureID;
                ((EvriViaBuildInfo)_ui[(int)_nowKind]).StructureSeq = structureSeq;
                _ui[(int)_nowKind].InitData();
                _ui[(int)_nowKind].Show();
                break;
            case KIND.BuildShop:
                _ui[(int)KIND.StructureInfo].Hide();
                _ui[(int)KIND.TownInfo].Hide();
                _ui[(int)_nowKind].InitData();
                _ui[(int)_nowKind].Show();
                // The main town buttons are hidden while the shop is open. Hide restores them.
                EvriViaUIManager.Inst.GetUI<EvriViaTownMainBtn>(EvriViaUIManager.Kind.TownMainBtn).SetActiveUI(false);
                break;

            case KIND.StructureInfo:
                _ui[(int)KIND.BuildShop].Hide();
                _ui[(int)KIND.TownInfo].Hide();
                // The panel index is captured because the zoom callback runs later, and _nowKind
                // may change before then.
                int temp = (int)_nowKind;
                // Locks further switches until TownMgr reports that the zoom on the structure has
                // finished.
                _isStructureZoomIn = true;
                TownMgr.OnClickStructure(()=> {
                    _isStructureZoomIn = false;
                    _nowKind = (KIND)temp;
                    EvriViaStructureInfo ngsi = (EvriViaStructureInfo)_ui[temp];
                    // structureSeq must name an owned structure. Its construction flag chooses
                    // which buttons the info panel shows.
                    UdTownStructure uts = DataManager.instance.udTownStructureInfo[structureSeq];
                    ngsi.NowPanelState = EvriViaStructureInfo.PanelState.Info;
                    // An unfinished building offers the speed-up and cancel controls; a finished one
                    // the option buttons (upgrade, move, storage) beside its info.
                    if (uts.isConstruct == "0")
                    {
                        ngsi.NowBtnState = EvriViaStructureInfo.BtnState.Upgrade;
                    }
                    else
                    {
                        ngsi.NowBtnState = EvriViaStructureInfo.BtnState.Info_Upgrade;
                    }
                    // 정보 셋팅
                    ngsi.StructureID = structureID;
                    ngsi.StructureSeq = structureSeq;
                    _ui[temp].InitData();
                    _ui[temp].Show();
                    EvriViaUIManager.Inst.GetUI<EvriViaTownMainBtn>(EvriViaUIManager.Kind.TownMainBtn).SetActiveUI(false);
                });
                break;

            case KIND.SubStructureInfo:
                // Both Sub kinds only reconfigure the already open StructureInfo panel's buttons
                // and content. No panel is shown or hidden.
                EvriViaStructureInfo iBtnInfo = (EvriViaStructureInfo)_ui[(int)KIND.StructureInfo];
                iBtnInfo.ShowBtn(EvriViaStructureInfo.BtnState.Info_Upgrade);
                iBtnInfo.ShowPanel(EvriViaStructureInfo.PanelState.Info);
                break;

            case KIND.SubUpgradeInfo:
                EvriViaStructureInfo iBtnUpgrade = (EvriViaStructureInfo)_ui[(int)KIND.StructureInfo];
                iBtnUpgrade.ShowBtn(EvriViaStructureInfo.BtnState.Info_Normal);
                iBtnUpgrade.ShowPanel(EvriViaStructureInfo.PanelState.Upgrade);
                break;




            // Closing runs Hide, which hides all sub-panels and restores the main buttons.
            case KIND.End:
                Hide();
                break;

            default:
                Debug.LogError(string.Format("Error! {0}", kind));
                break;
        }
    }

    //////////////////////////////////////////////////////////////////////////
    // 건물 아이디와 6자리 위치값 셋팅
    //
    // ====================================================================
    public void GetStrctureIDPosition(long seq, ref int structureID, ref string position)
    {
        structureID = DataManager.instance.udTownStructureInfo[seq].structureId;
        // The stored position is left-padded with zeros to six characters. Whatever the ref string
        // already held stays in front. For example, an empty input and a stored "1203" give
        // "001203"; a stored value of six or more characters is appended unpadded.
        for (int cnt = DataManager.instance.UdTownInfo[seq].position.Length; cnt < 6; cnt++)
        {
            position = position + "0";
        }
        position = position + DataManager.instance.UdTownInfo[seq].position;
    }

    //////////////////////////////////////////////////////////////////////////
    //
    //TownMgr.cs 의 OnClickStructurBuild(int structureid)
    //에서 지을 건물 또는 이동지하고 있는 건물 (보관함에서 선택한 건물)의 띄울 정보 셋팅
    //점검완료
    //
    // ====================================================================
    public void OnClickStructureBuild(int structureID)
    {
        TownMgr.OnClickStructureBuild(structureID);
    }

    //////////////////////////////////////////////////////////////////////////
    // 보관함에서 건설할 건축물 선택시
    //
    // ====================================================================
    public void BuildStorage(long strctureSeq)
    {
        UdTownStructure uts;
        if (!DataManager.instance.udTownStructureInfo.TryGetValue(strctureSeq, out uts))
        {
            Debug.LogError(string.Format("KeyValue Error! {0}", strctureSeq));
            return;
        }
        // 지으려는 건축대기객체 생성
        TownMgr.OnClickStorageObj(uts.structureId, strctureSeq);
        ShowSubUI(KIND.End);
    }

    //////////////////////////////////////////////////////////////////////////
    // 건축 취소
    //
    // ====================================================================
    public void BuildCancel()
    {
        UdTown ut;
        long seq = TownMgr.NowFocusSeq;
        UdTownStructure uts;
        if (!DataManager.instance.udTownStructureInfo.TryGetValue(seq, out uts))
        {
            Debug.LogError(string.Format("KeyValue Error! {0}", seq));
            return;
        }

        if (!DataManager.instance.UdTownInfo.TryGetValue(seq, out ut))
        {
            Debug.LogError(string.Format("KeyValue Error! {0}", seq));
            return;
        }

        if (uts.nextStructureId == 0)
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("30002"), LocalizationManager.GT_Etc("Yes"), res =>
            {
                CancelBuyTownStructure(ut.position, seq);
            }
            , LocalizationManager.GT_Etc("No"), null);
        }
        else
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("30002"), LocalizationManager.GT_Etc("Yes"), res =>
            {
                CancelLevelUpTownStructure(ut.position, seq);
            }
            , LocalizationManager.GT_Etc("No"), null);
        }
    }

    //////////////////////////////////////////////////////////////////////////
    // 해당 객체룰 이동지로 보내는 버튼에 대한 반응처리
    // 
    // ====================================================================
    public void OnClickMoveBtn()
    {
        TownMgr.OnClickMoveBtn();
    }

    //////////////////////////////////////////////////////////////////////////
    // 해당 객체 보관함으로 보내기
    // 
    // ====================================================================
    public void ToStorage()
    {
        UdTown ut;
        if (!DataManager.instance.UdTownInfo.TryGetValue(TownMgr.NowFocusSeq, out ut))
        {
            Debug.LogError(string.Format("KeyValue Error! {0}", TownMgr.NowFocusSeq));
            return;
        }

        UdTownStructure uts;
        if (!DataManager.instance.udTownStructureInfo.TryGetValue(TownMgr.NowFocusSeq, out uts))
        {
            Debug.LogError(string.Format("KeyValue Error! {0}", TownMgr.NowFocusSeq));
            return;
        }

        GdTownStructure gds = DataManager.instance.GdTownStructureInfo[uts.structureId];
        string la_string = string.Empty;

        if (gds.structureType == 4) // 심볼
        {
            la_string = LocalizationManager.GT_Etc("town_build_no_bonus");
        }
        else
        {
            la_string = LocalizationManager.GT_Etc("30001");
        }

        EvriViaUIManager.Inst.ShowPopup(la_string, LocalizationManager.GT_Etc("Yes"), res =>
        {
            // NowFocusSeq is read when Yes is pressed, not when the popup opened.
            StorageTownStructure(Convert.ToInt32(ut.position), TownMgr.NowFocusSeq);
        }
                , LocalizationManager.GT_Etc("No"), null);
    }

    //////////////////////////////////////////////////////////////////////////
    // 레벨업 시간 즉시 완료하기
    // 
    // ====================================================================
    public void ImmediateLevelUpTown(int diacount)
    {
        UdTown ut;
        long seq = TownMgr.NowFocusSeq;
        UdTownStructure uts;
        if (!DataManager.instance.udTownStructureInfo.TryGetValue(seq, out uts))
        {
            Debug.LogError(string.Format("KeyValue Error! {0}", seq));
            return;
        }

        if (!DataManager.instance.UdTownInfo.TryGetValue(seq, out ut))
        {
            Debug.LogError(string.Format("KeyValue Error! {0}", seq));
            return;
        }

        if (uts.nextStructureId == 0)
        {
            ImmediateBuyTownStructure(ut.position, seq);
        }
        else
        {
            // 레벨업 시간 알림 팝업
            TimeSpan ts = DateTime.Parse(ut.endBuildUpTime) - EvriViaUserPointManager.dateTime;
            if (ts.TotalSeconds < 0)
            {
                ts = new TimeSpan();
            }

            string str = string.Empty;

            // Only non-zero units are listed, each followed by its localized suffix and a space.
            // For example, 2 h 0 m 30 s lists the hours and the seconds only; a zero remainder
            // gives an empty string.
            if (ts.Days != 0)
            {
                str += string.Format("{0}{1} ", ts.Days, LocalizationManager.GT_Etc("413"));
            }
            if (ts.Hours != 0)
            {
                str += string.Format("{0}{1} ", ts.Hours, LocalizationManager.GT_Etc("410"));
            }
            if (ts.Minutes != 0)
            {
                str += string.Format("{0}{1} ", ts.Minutes, LocalizationManager.GT_Etc("411"));
            }
            if (ts.Seconds != 0)
            {
                str += string.Format("{0}{1} ", ts.Seconds, LocalizationManager.GT_Etc("412"));
            }
            str = string.Format(LocalizationManager.GT_Etc("30102"), str);
            str = string.Format("{0}\n\n{1}", str, string.Format(LocalizationManager.GT_Etc("30103"), diacount));

            EvriViaUIManager.Inst.ShowPopup(str, LocalizationManager.GT_Etc("Yes"), res =>
            {
                // 다이아 사용 가능 여부 확인
                long diaResult = DataManager.instance.UdUserInfo.userDiaBonus + DataManager.instance.UdUserInfo.userDia;

                if (!(diaResult < diacount))
                {
                    ImmediateLevelUpTownStructure(ut.position, seq);
                }
                else
                {
                    EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1016"), null, null);
                }

            }
            , LocalizationManager.GT_Etc("No"), null);
        }
    }

    //////////////////////////////////////////////////////////////////////////
    // structureSeq 가 Obj인지 판별
    // 
    // ====================================================================
    public bool IsUdTown(long structureID)
    {
        if (DataManager.instance.UdTownInfo.ContainsKey(structureID))
        {
            return true;
        }
        return false;
    }

    //////////////////////////////////////////////////////////////////////////
    // 건축물 모델 교체하기 (아이템 쓸 경우)
    // 
    // ====================================================================
    public void ChangeModel(long structureSeq, int structureID)
    {
        TownMgr.ChangeModel(structureSeq, structureID);
    }

    /// <summary>
    /// On code "0" the raid id is stored on TownMgr. The mission-clear UI is shown whatever code
    /// the server returned.
    /// </summary>
    private void _ContentRaidResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.ContentRaidResult rtn = res.GetData<NetworkManager.ContentRaidResult>();
        if (rtn.Code.Equals("0"))
        {
            TownMgr.raidId = rtn.UdRaidInfo.raidId;
        }

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Mission_MissionClear);
    }
}

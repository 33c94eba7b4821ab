/*
 * Builds the action bar for the town's first structure. Click listeners are wired to the Info,
 * Upgrade, Move and Storage children once, and each InitData pass then shows or hides buttons from
 * the structure data and the level-up data. Each click plays a sound, looks up the Town UI as
 * EvriViaTownMgr and passes the action to it. The upgrade click checks the max-level flag that
 * InitUI stored. ChangeBtn reads a flag set in that same InitUI pass, so InitData must run before
 * it.
 */
using UnityEngine;

public class EvriViaTownNormalOption : EvriViaUI
{
    #region Variables (Public)<<
    public GameObject _goInfoBtn = null;
    public GameObject _goUpgradeBtn = null;
    public GameObject _goStorage = null;
    public GameObject _goMove = null;
    public Transform _parentButton = null;
    #endregion>>


    #region Methods (Public)<<
    /// <summary>
    /// Base setup runs first, then listeners and button visibility; calling InitData again
    /// refreshes the flags that ChangeBtn and OnClickUpgrade read.
    /// </summary>
    public override void InitData()
    {
        base.InitData();
        Init();
    }


    public override void Show()
    {
        base.Show();

        int cnt = 0;
        for (int i=0; i<_parentButton.childCount; i++)
        {
            if (_parentButton.GetChild(i).gameObject.activeSelf == true)
            {
                cnt++;
            }
        }
    }


    /// <summary>
    /// Swaps between the info and upgrade buttons: true shows info and hides upgrade, and false
    /// does the reverse.
    /// </summary>
    public void ChangeBtn(bool isInfo)
    {
        _goInfoBtn.SetActive(isInfo);
        // When InitUI found no next level, the upgrade button stays hidden whatever isInfo is, so
        // only the info button toggles.
        if (_isUpgradeBtnActive == true)
        {
            _goUpgradeBtn.SetActive(!isInfo);
        }
    }
    #endregion>>


    #region Methods (Private)<<
    private void Init()
    {
        InitAddEvnet();
        InitUI();
    }


    private void InitUI()
    {
        // Reads structure index 0 from the town manager; the cast throws if the Town UI is not an
        // EvriViaTownMgr.
        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
        EvriViaTownMgr townMgr = (EvriViaTownMgr)ui;
        UdTownStructure structure = townMgr.GetUDTownStructure(0);
        GdTownStructure gdTownStructure = DataManager.instance.GdTownStructureInfo[structure.structureId];
        GdTownLevelUp gdTownLevelUp = DataManager.instance.GdTownLevelUpInfo[structure.structureId];
        // A level-up row with id 0 or a next structure id of 0 leaves nothing to upgrade to, so
        // the button is hidden and the flag records this for ChangeBtn.
        if (gdTownLevelUp.id == 0 || gdTownLevelUp.nextStructureId == 0)
        {
            _goUpgradeBtn.SetActive(false);
            _isUpgradeBtnActive = false;
        }
        else
        {
            _goUpgradeBtn.SetActive(true);
            _isUpgradeBtnActive = true;
        }

        // Structure type 1 hides both Storage and Move; any other type shows them.
        bool isNonActive = (gdTownStructure.structureType == 1) ? false : true;
        _goStorage.SetActive(isNonActive);
        _goMove.SetActive(isNonActive);
        // Drives OnClickUpgrade: at max level it shows a popup instead of opening the upgrade
        // info.
        _isMaxLv = gdTownLevelUp.nextStructureId == 0 ? true : false;
    }

    private void InitAddEvnet()
    {
        // The guard stops listeners from being set again on later InitData calls; onClick is
        // assigned rather than added, so a repeat would replace the handlers, not stack them.
        if (_isInit == true)
        {
            return;
        }

        _isInit = true;

        Transform t = null;

        // Missing children are skipped, so a prefab without one of these buttons still
        // initialises.
        t = gameObject.transform.FindChild("Button/Obj_1_Info");
        if (t != null)
        {
            UIEventListener.Get(t.gameObject).onClick = OnClickInfo;
        }

        t = gameObject.transform.FindChild("Button/Obj_2_UP");
        if (t != null)
        {
            UIEventListener.Get(t.gameObject).onClick = OnClickUpgrade;
        }

        t = gameObject.transform.FindChild("Button/Obj_3_Move");
        if (t != null)
        {
            UIEventListener.Get(t.gameObject).onClick = OnClickMove;
        }

        t = gameObject.transform.FindChild("Button/Obj_4_Storage");
        if (t != null)
        {
            UIEventListener.Get(t.gameObject).onClick = OnClickStorage;
        }
    }

    /// <summary>
    /// 이동!
    /// </summary>
    /// <param name="go"></param>
    private void OnClickMove(GameObject go)
    {
        SoundManager.PlaySFX("Click");
        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
        EvriViaTownMgr townMgr = (EvriViaTownMgr)ui;
        townMgr.OnClickMoveBtn();
    }

    /// <summary>
    /// 물품 보관!
    /// </summary>
    /// <param name="go"></param>
    private void OnClickStorage(GameObject go)
    {
        SoundManager.PlaySFX("Click");
        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
        EvriViaTownMgr townMgr = (EvriViaTownMgr)ui;
        townMgr.ToStorage();
    }

    /// <summary>
    /// 업그레이드 정보창
    /// </summary>
    /// <param name="go"></param>
    private void OnClickUpgrade(GameObject go)
    {
        SoundManager.PlaySFX("Click");
        // Relies on _isMaxLv from the last InitUI pass; the localized text is shown as a plain
        // popup.
        if (_isMaxLv == true)
        {
            // 최고 레벨 입니다.
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1034"));
        }
        else
        {
            EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
            EvriViaTownMgr townMgr = (EvriViaTownMgr)ui;
            townMgr.ShowSubUI(EvriViaTownMgr.KIND.SubUpgradeInfo);
        }
    }

    /// <summary>
    /// 정보창
    /// </summary>
    /// <param name="go"></param>
    private void OnClickInfo(GameObject go)
    {
        SoundManager.PlaySFX("Click");
        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
        EvriViaTownMgr townMgr = (EvriViaTownMgr)ui;
        townMgr.ShowSubUI(EvriViaTownMgr.KIND.SubStructureInfo);
    }
    #endregion>>


    #region Variables (Private)<<
    private bool _isInit = false;
    private bool _isMaxLv = false;	// 최고 레벨
    private bool _isUpgradeBtnActive = false;
    #endregion //>>Variables (Private)
}

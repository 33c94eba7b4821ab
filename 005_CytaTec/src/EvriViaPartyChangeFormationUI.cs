/*
 * Controls the formation change screen. It owns the selected party number and formation id, and
 * its two sub-views, the party layout and the formation list, read and write these through
 * SubViewBase, which forwards to parentUI. InitData links both sub-views and initialises them. Set
 * then loads a party and its saved formation. Hide detaches the sub-views and reopens the party
 * management screen with the party number last chosen here.
 */
using UnityEngine;

/// <summary>
/// ChangeFormation_UI의 컨트롤러.
/// </summary>
public class EvriViaPartyChangeFormationUI : EvriViaUI
{
    [SerializeField] public EvriViaPartyChangeFormationUIPartyManage partyManage;
    [SerializeField] public EvriViaPartyChangeFormationUIFormationList listView;

    public int partyNumber { get; set; }
    public int formationId { get; set; }

    /**
     * 차원 던전 생존 모드인지 확인한다.
     * 차원 던전 생존 모드: 현재 진행중인 차원 던전을 위해 선택된 영웅 파티
     */
    public bool isDimensionMode { get; private set; }
    public EvriViaPartyManagementUI partyMgrUI { get; private set; }

    public override void InitData()
    {
        base.InitData();

        // 생성 되어있는 UI의 가장 앞쪽에 오도록 하기 위해서 Z값을 고쳐줌.
        Vector3 localPos = transform.localPosition;
        localPos.z = -1500f;
        transform.localPosition = localPos;

        partyNumber = 0;
        formationId = 0;
        partyManage.parentUI = this;
        // Sub-views read partyNumber and formationId through parentUI, so parentUI must be
        // assigned before their Init runs.
        listView.parentUI = this;

        partyManage.Init();
        listView.Init();
    }
    
    public override void Hide()
    {
        // With parentUI cleared, the sub-view properties read 0 and their setters do nothing.
        partyManage.parentUI = null;
        listView.parentUI = null;
        if (partyMgrUI != null)
        {
            partyMgrUI.gameObject.SetActive(true);
            // The management screen is reactivated with the party number current at close, which
            // the previous and next buttons may have changed.
            partyMgrUI.Set(partyNumber, isDimensionMode);
            // Cleared so that a later Hide does not reopen the management screen again.
            partyMgrUI = null;
        }
        base.Hide();
    }

    /**
     * 백버튼 동작.
     */
    public override void Back()
    {
        Hide();
    }

    /**
     * 닫기 버튼 동작.
     */
    public void Close()
    {
        SoundManager.PlaySFX("Click");
        Back();
    }

    /**
     * 초기화 함수.
     */
    public void Set(int newPartyNumber = 1, bool newDimensionMode = false, EvriViaPartyManagementUI newPartyMgrUI = null)
    {
        partyNumber = newPartyNumber;
        // Assigned directly, without the 1 to 5 clamp of SubViewBase, so party 6 can be set here.
        formationId = EvriViaUserSettings.GetPartyFormation(partyNumber);
        isDimensionMode = newDimensionMode;

        partyMgrUI = newPartyMgrUI;

        partyManage.Refresh();
    }

    /**
     * 파티 정보를 리턴 함.
     */
    public long[] GetPartyMembers(int partyNumber)
    {
        // Live members from the management screen take priority; the saved party is used only when
        // Set received no management screen.
        if (partyMgrUI != null)
        {
            return partyMgrUI.GetPartyMembers(partyNumber);
        }
        return EvriViaUserSettings.GetParty(partyNumber);
    }

    /**
     * ChangeFormation_UI의 서브 클래스 기초.
     */
    public class SubViewBase : MonoBehaviour
    {
        public EvriViaPartyChangeFormationUI parentUI;

        /// <summary>
        /// -1 marks the count as not yet read. After the first read the count is cached, so later
        /// changes to Global.playerFormations are not seen.
        /// </summary>
        private int _formationCount = -1;

        public int formationCount
        {
            get
            {
                if (_formationCount == -1)
                {
                    _formationCount = Global.playerFormations.Count;
                }
                return _formationCount;
            }
        }

        /**
         * 편성 번호.
         */
        public int partyNumber
        {
            get { return parentUI != null ? parentUI.partyNumber : 0; }
            set
            {
                if (parentUI != null)
                {
                    // Clamped to 1..5: 0 becomes 1 and 6 becomes 5.
                    parentUI.partyNumber = Mathf.Clamp(value, 1, 5);
                }
            }
        }

        /**
         * 포메이션 번호.
         */
        public int formationId
        {
            get { return parentUI != null ? parentUI.formationId : 0; }
            set
            {
                if (parentUI != null)
                {
                    parentUI.formationId = value;
                }
            }
        }
    }
} // ChangeFormation_UI

/*
 * Shows the confirm dialog for an upgrade, a temper or a temper retry. An equipment panel
 * describes the item with a notice that matches temperType, and the text and buttons switch
 * between the first-attempt and retry forms. OnClickTemper sends the matching request through the
 * refinement screen, then closes the dialog.
 */
using UnityEngine;

/// <summary>
/// 아이템 각성 UI - 승급 및 담금질 확인
/// </summary>
public class EvriViaItemRefine_Confirm : EvriViaUI 
{
    public GameObject _goBtnTemper;
    public GameObject _goRetry;
    public UILabel _labelRetryCost;

    /// <summary>
    /// Created on the first Set and reused afterwards.
    /// </summary>
    EvriViaEquipPanel _equipPanel;
    long _equipSeq;
	int _temperType;
    bool _isRetry = false;

	/// <summary>
	/// 승급 및 담금질 확인 UI
	/// </summary>
    public void Set(long equipSeq, int equpType, bool isRetry = false)
    {
        _isRetry = isRetry;

        if (_equipPanel == null)
        {
            _equipPanel = GlobalFunc.CreateEquipPanel(gameObject, new Vector3(0, 14.0f, 0));
        }

        Show();
        _equipSeq = equipSeq;
        _temperType = equpType;

        UdEquip udEquip = DataManager.instance.UdEquipInfo[equipSeq];

        // 장비 좌측 섹션 표시
        _equipPanel.Show();
        _equipPanel.EquipSeq = equipSeq;
        _equipPanel.PanelDepth = 310;
        // Type 1 shows the upgrade notice, type 2 the random temper notice, and any other value,
        // including reserve type 3, the normal temper notice.
        switch(equpType)
		{
		case 1:	_equipPanel.NoticeType = EvriViaEquipPanel.NOTICE_TYPE.EquipUpGrade; break;
		case 2:	_equipPanel.NoticeType = EvriViaEquipPanel.NOTICE_TYPE.TemperRandom; break;
		default:		_equipPanel.NoticeType = EvriViaEquipPanel.NOTICE_TYPE.TemperNormal; break;
		}
        _equipPanel.InitData();

        // 담금질 재시도 처리
        _goBtnTemper.SetActive(!_isRetry);
        _goRetry.SetActive(_isRetry);

        Transform trans = null;
        UILabel label = null;        


        // 재시도 확인 UI 텍스트 변경
        string name = string.Empty;
        string text = string.Empty;

        if(_isRetry)
        {
            // Retry cost is read in diamonds from the next-grade row: costDia1 for type 2 and
            // costDia2 for type 3. Any other type leaves the token at 0 and the cost label empty.
            GdEquipTemperCost costTemper = GdEquipTemperCost.GetEquipTemperCost(udEquip.grade + 1);
            int token = 0;
            if(_temperType == 2)
            {
                token = costTemper.costDia1;
                name = costTemper.costDia1.ToString("N0");
            }
            else if(_temperType == 3)    // 예약형 재시도
            {
                token = costTemper.costDia2;
                name = costTemper.costDia2.ToString("N0");
            }
            _labelRetryCost.text = name;

            text = string.Format(LocalizationManager.GT_Etc("awake_equip_upgrade_retry"), token);
        }
        else
        {
            // Grades below 5 use the "awake_equip_upgrade_temper" text and others use
            // "awake_equip_upgrade"; the same word fills both the button label and the notice.
            name = udEquip.grade < 5 ? LocalizationManager.GT_Etc("awake_equip_upgrade_temper") : LocalizationManager.GT_Etc("awake_equip_upgrade");
            trans = _goBtnTemper.transform.FindChild("Label_Text");
            label = trans.GetComponent<UILabel>();
            label.text = string.Format(LocalizationManager.GT_Etc("awake_equip_upgrade_btn_name"), name);
            text = string.Format(LocalizationManager.GT_Etc("awake__equip_upgrade_temper_using_consume"), name);
        }

        trans = gameObject.transform.FindChild("Label_RefinementNotice");
        label = trans.GetComponent<UILabel>();

        label.text = text;
    }

    /// <summary>
    /// 닫기, 상위 UI 복구
    /// </summary>
    public void OnClose()
    {   
        Hide();
    }

    /// <summary>
    /// 담금질 선택시
    /// 네트워크 접속
    /// </summary>
    public void OnClickTemper()
    {
        // The retry flag from the last Set decides which request is sent.
        if(!_isRetry)
            EvriViaUIManager.Inst.GetUI<EvriViaItemRefine>(EvriViaUIManager.Kind.Obj_ItemRefinement).EquipTemper(_equipSeq, _temperType);
        else
            EvriViaUIManager.Inst.GetUI<EvriViaItemRefine>(EvriViaUIManager.Kind.Obj_ItemRefinement).RetryTemperEquip(_equipSeq, _temperType);
        Hide();
    }
}

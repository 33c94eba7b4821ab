using UnityEngine;

/// <summary>
/// 아이템 각성 UI - 승급 및 담금질 성공 확인
/// </summary>
public class EvriViaItemRefine_Result : EvriViaUI 
{
    /// <summary>
    /// 버튼 종류
    /// </summary>
    public enum BtnType
    {
        Normal = 0,     // 승급
        Temper = 1,     // 담금질
        End = 2,        // 종료
    }


    public GameObject[] _goBtnType;

    EvriViaEquipPanel _equipPanelBefore;
    EvriViaEquipPanel _equipPanelAfter;
    int _temperType;
    long _equipSeq;

	/// <summary>
	/// 담금질 결과 UI
	/// </summary>
    public void Set(UdEquip udEquipBefore, UdEquip udEquipAfter, int btnType, int temperType)
    {
        Show();
        _equipSeq = udEquipAfter.equipSeq;
        _temperType = temperType;

        // 버튼 종류 표시
        for (int i = 0; i < _goBtnType.Length; ++i)
        {
            _goBtnType[i].SetActive(btnType == i);
        }

        // 담금질 전 장비 표시
        if (_equipPanelBefore == null)
        {
            _equipPanelBefore = GlobalFunc.CreateEquipPanel(gameObject, new Vector3(-248.0f, 14.0f, 0.0f));
        }
        _equipPanelBefore.Show();
        _equipPanelBefore.UdEquipValue = udEquipBefore;
        _equipPanelBefore.PanelDepth = 210;
        _equipPanelBefore.InitData();

        // 담금질 후 장비 표시
        if (_equipPanelAfter == null)
        {
            _equipPanelAfter = GlobalFunc.CreateEquipPanel(gameObject, new Vector3(248.0f, 14.0f, 0.0f));
        }
        _equipPanelAfter.Show();
        _equipPanelAfter.UdEquipValue = udEquipAfter;
        _equipPanelAfter.PanelDepth = 210;
        _equipPanelAfter.InitData();
        
        // 텍스트 변경
        Transform trans = null;
        UILabel label = null;

        // btnType 0 picks the first label key; any other value picks the second.
        string name = btnType == 0 ? LocalizationManager.GT_Etc("awake_equip_upgrade_temper") : LocalizationManager.GT_Etc("awake_equip_upgrade");

        // 장비 담금질 성공/승급 성공 표시
        trans = gameObject.transform.FindChild("Sprite_TitleBack/Label_Success");
        label = trans.GetComponent<UILabel>();
        label.text = string.Format(LocalizationManager.GT_Etc("awake_equip_upgrade_success"), name);
    }

    /// <summary>
    /// 닫기, 상위 UI 복구
    /// </summary>
    public void OnBtnClose()
    {
        Hide();
    }

    /// <summary>
    /// 종료 선택시
    /// </summary>
    public void OnBtnEndTemper()
    {
        // Ends tempering on the server for the equipment last shown in this result.
        EvriViaUIManager.Inst.GetUI<EvriViaItemRefine>(EvriViaUIManager.Kind.Obj_ItemRefinement).EndTemperEquip(_equipSeq);
        Hide();
    }

    /// <summary>
    /// 다시 담금질 하기
    /// </summary>
    public void OnBtnRetry()
    {
        // The result stays open under the confirm screen, which then sends the retry with the same
        // temper type.
        EvriViaUIManager.Inst.GetUI<EvriViaItemRefine>(EvriViaUIManager.Kind.Obj_ItemRefinement).OnClickRetry(_equipSeq, _temperType);
    }
}

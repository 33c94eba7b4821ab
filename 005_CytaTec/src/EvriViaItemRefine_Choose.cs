/*
 * Lets the player choose normal (type 2) or reserve (type 3) tempering for one item, greying out
 * and disabling any option whose gold cost exceeds the player's gold. The choice is then passed to
 * the refinement screen's confirm step, and this dialog hides.
 */
using UnityEngine;

/// <summary>
/// 아이템 각성 UI - 담금질 선택
/// </summary>
public class EvriViaItemRefine_Choose : EvriViaUI 
{
    public UISprite[] _spriteBack;
    public UILabel[] _labelTitle;
    public UILabel[] _labelText;
    public UILabel[] _labelCost;
    public UISprite[] _spriteGold;
    public BoxCollider[] _collider;

    long _equipSeq;
    /// <summary>
    /// Label text color for an affordable option; unaffordable ones use gray.
    /// </summary>
    Color _colorText = new Color(0.9215686f, 0.8117647f, 0.5019608f);

	/// <summary>
	/// 어떤 장비 담금질할건지 넘겨줌.
	/// </summary>
    public void Set(long equipSeq)
    {
        Show();
        _equipSeq = equipSeq;
                
        UdEquip udEquip = new UdEquip();
        udEquip = DataManager.instance.UdEquipInfo[equipSeq];

        // Costs come from the row for the next grade, matching the gold check in the refinement
        // screen.
        GdEquipTemperCost costTemper = GdEquipTemperCost.GetEquipTemperCost(udEquip.grade + 1);
        _labelCost[0].text = costTemper.costGold1.ToString("N0");    // 비용 표시
        _labelCost[1].text = costTemper.costGold2.ToString("N0");


        bool[] isTemperable = {
									costTemper.costGold1 <= DataManager.instance.UdUserInfo.userGold	,	// 일반 비용
									costTemper.costGold2 <= DataManager.instance.UdUserInfo.userGold	// 예약 비용
							  };     // 비용 체크
        
        // Every array here needs at least two entries, index 0 for normal and 1 for reserve;
        // disabling the collider makes a greyed option unclickable.
        for (int i = 0; i < 2; ++i)
        {
            Color color = isTemperable[i] ? Color.white : Color.gray;

            _spriteBack[i].color = color;
            _labelTitle[i].color = color;
            _labelCost[i].color = color;
            _spriteGold[i].color = color;
            _labelText[i].color = isTemperable[i] ? _colorText : Color.gray;
            _collider[i].enabled = isTemperable[i];
        }
    }

    public void OnClickTemperNormal()
    {
        EvriViaUIManager.Inst.GetUI<EvriViaItemRefine>(EvriViaUIManager.Kind.Obj_ItemRefinement).OnClickUpgrade(_equipSeq, 2);
        Hide();
    }

    public void OnClickTemperReserve()
    {
        EvriViaUIManager.Inst.GetUI<EvriViaItemRefine>(EvriViaUIManager.Kind.Obj_ItemRefinement).OnClickUpgrade(_equipSeq, 3);
        Hide();
    }

    public void OnClickOk()
    {
        Hide(); 
    }
}

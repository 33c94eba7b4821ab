/*
 * Manages a fixed set of sub-panels, one per KIND value, from a single container. ShowSubPanel
 * shows one of them and records it in _nowState, and Back reads that state to decide what to
 * close. Back also releases the inventory's selected item, unless that item sits in the equip
 * grid. InitData places the container at a fixed depth and hides every sub-panel, so every
 * _uiPanel entry must be assigned before it runs.
 */
using UnityEngine;

public class EvriViaPanelCenter : EvriViaUI
{
	public enum KIND : int
    {
        HERO_EQUIP_INFO = 0,
        HERO_COMPARE_EQUIP,
        ITEM_SELL,
        ITEM_INFO,
        END,
    }
	
    /// <summary>
    /// Sized by END, with one slot per real KIND; END itself is only a count and a "nothing shown"
    /// marker, so passing it as an index would go out of range.
    /// </summary>
    public EvriViaUI[] _uiPanel = new EvriViaUI[(int)KIND.END];

    /// <summary>
    /// END means no sub-panel is current; ShowSubPanel sets this, and Back resets it for three of
    /// the kinds.
    /// </summary>
    private KIND _nowState = KIND.END;

    public EvriViaUI GetSubPanel(KIND kind)
    {
        return _uiPanel[(int)kind];
    }

    public override void InitData()
    {
        base.InitData();
        this.gameObject.transform.localPosition = new Vector3(0f, 0f, -1500f);

        AllHide();
    }

    public override void Back()
    {
        base.Back();

        // 인벤토리를 열린 상황에서 정보창을 껐을땐 심리스 대응을 위해 선택한 아이템을 풀어준다.
        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Inventory);

        if (ui != null)
        {
            GameObject go = ((Inventory)ui).active_Item;
            // Items whose parent is "Obj_EquipGrid" keep their selection; any other selected item
            // is deselected and active_Item is cleared.
            if (go && go.transform.parent.name != "Obj_EquipGrid")
            {
                go.GetComponent<InventoryItemSlot>().isSelected = false;
                ((Inventory)ui).active_Item = null;
            }
        }

        // HERO_COMPARE_EQUIP and END fall to default, so only the container hides; the sub-panel
        // stays active, _nowState keeps its value and no close sound plays.
        switch(_nowState)
        {
            case KIND.HERO_EQUIP_INFO:
            case KIND.ITEM_SELL:
            case KIND.ITEM_INFO:
                _uiPanel[(int)_nowState].Hide();
                this.Hide();
                _nowState = KIND.END;
                SoundManager.PlaySFX("WindowClose");
                break;
            default:
                this.Hide();
                break;
        }
    }

    public void AllHide()
    {
        for (int i = 0; i < (int)KIND.END; i++)
        {
            _uiPanel[i].Hide();
        }
    }

    public void HideUI (KIND kind)
    {
        // Hide is called only when the panel is active in the hierarchy; under an inactive parent
        // nothing is called.
        if (_uiPanel[(int)kind].gameObject.activeInHierarchy)
            _uiPanel[(int)kind].Hide ();
    }

    public EvriViaUI ShowSubPanel (KIND kind, bool isAllHide = true)
    {
        // With isAllHide false, other panels stay visible, yet _nowState records only this last
        // kind, so Back closes only that one.
        if (isAllHide) AllHide ();

        _uiPanel[(int)kind].Show ();

        _nowState = kind;
        return _uiPanel[(int)kind];
    }
	
	public bool IsInfoPanel()
	{
		// Uses activeSelf, so this is true even while the container itself is hidden.
		if(_uiPanel[(int)KIND.HERO_EQUIP_INFO].gameObject.activeSelf)
		{
			return true;
		}
		return false;
	} 
}

/*
 * Mirrors the current material selection as icons in a grid and sends taps on those icons back to
 * the material list. EvriViaStrength_ItemList creates, recounts and removes icons here by name as
 * its selection changes, and creating or removing an icon re-runs the grid layout. Press, release
 * and click on an item icon forward its id to that list's minus handlers, and a click on an
 * equipment icon deselects it. All of them do nothing while the upgrade is in progress.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows the currently selected materials. Each icon is named with the same key used in
/// EvriViaStrength_ItemList.DicMaterial, so lookups go by name.
/// </summary>
public class EvriViaStrength_ItemSelectList : EvriViaUI
{
	/// <summary>
	/// Edge length used for both the slot size and its Obj_Icon collider box.
	/// </summary>
	private const int ItemSize = 90;

	private GameObject goIconTemp;
	/// <summary>
	/// Loads the Obj_AllIcon prefab from Resources on first use and keeps it.
	/// </summary>
	public GameObject _goIcon
	{
		get
		{
			if (goIconTemp == null)
			{
				goIconTemp = Resources.Load("UI/Icon/Obj_AllIcon") as GameObject;
			}
			return goIconTemp;
		}
		set
		{ goIconTemp = value; }
	}
	public UIGrid _grid;

	private InventoryItemSlot _lastSlot;

	/// <summary>
	/// Holds the icons currently shown, in creation order. Name lookups stop at the first match.
	/// </summary>
	private List<InventoryItemSlot> _list = new List<InventoryItemSlot>();
	//-------------------------------------
	#region Public
	public override void InitData()
	{
		base.InitData();
		AllClear();
	}
	//-------------------------------------
	private void AllClear()
	{// 리스트 초기화
		// Destroys every icon object and empties the list. It does not re-run the layout.
		if (_list.Count != 0)
		{
			for (int i = 0; i < _list.Count; i++)
			{
				if (_list[i] != null)
					Destroy(_list[i].gameObject);
			}
			_list.Clear();
		}
	}
	//-------------------------------------
	private void Reposition()
	{
		// 정렬 후 포지션 잡기
		_grid.Reposition();
		_grid.repositionNow = true;
	}
	//-------------------------------------
	public void RemoveIcon(string itemSeq)
	{
		// Destroys the first icon whose name equals the key. When none matches, it logs an error
		// and leaves the layout untouched.
		bool success = false;
		for (int i = 0; i < _list.Count; i++)
		{
			if (_list[i].name == itemSeq)
			{
				success = true;
				GameObject go = null;
				go = _list[i].gameObject;

				_list.RemoveAt(i);
				Destroy(go);
				break;
			}
		}

		if(success == false)
		{
			Debug.LogError("Error!");
			return;
		}

		Reposition();
	}
	//-------------------------------------
	public void CreateIcon(string objName, long itemSeq, int value)
	{
		// Adds an item icon showing value units, wired so a tap removes one unit and a hold
		// repeats removal through the material list. The Obj_Icon collider is resized to ItemSize
		// so the touch area matches the resized slot.
		GdItem gdItem;
		gdItem = DataManager.instance.GdItemInfo[itemSeq.ToString()];

		// 리스트 생성
		GameObject icon = NGUITools.AddChild(_grid.gameObject, _goIcon);
		icon.name = objName;

		InventoryItemSlot slot = icon.GetComponent<InventoryItemSlot>();
		slot.SetSize(ItemSize);

		slot.onClick = () =>
		{
			OnClickIcon(itemSeq);
		};

		slot.SetItem(gdItem, value);
		slot.onPress = () =>
		{
			OnPressIcon(itemSeq);
		};

		slot.onRelease = () =>
		{
			OnReleaseIcon(itemSeq);
		};
		
		BoxCollider collider = slot.transform.Find("Obj_Icon").GetComponent<BoxCollider>();
		collider.size = new Vector3(ItemSize, ItemSize, 0);
		_list.Add(slot);
		Reposition();
	}
	//-------------------------------------
	public void CreateEquipIcon(string objName, long equipSeq, int value)
	{
		// Equipment icons get only a click handler, which deselects the equipment; they have no
		// hold behaviour.
		UdEquip item2 = DataManager.instance.UdEquipInfo[equipSeq];
		if (_goIcon == null)
		{
			_goIcon = Resources.Load("UI/Icon/Obj_AllIcon") as GameObject;
		}
		// 리스트 생성
		GameObject icon = NGUITools.AddChild(_grid.gameObject, _goIcon);
		icon.name = objName;

		InventoryItemSlot slot = icon.GetComponent<InventoryItemSlot>();
		slot.SetSize(ItemSize);

		long equipSeqTemp = equipSeq;
		slot.onClick = () =>
		{
			OnClickIcon(equipSeqTemp, false);
		};

		slot.SetItem(item2, false, true);

		BoxCollider collider = slot.transform.Find("Obj_Icon").GetComponent<BoxCollider>();
		collider.size = new Vector3(ItemSize, ItemSize, 0);
		_list.Add(slot);
		Reposition();
	}
	//-------------------------------------
	public void AddItem(string objName, int value)
	{
		// Updates the count on the first icon with this name and keeps it in _lastSlot. An unknown
		// name is ignored.
		for (int i = 0; i < _list.Count; i++)
		{
			if (_list[i].name == objName)
			{
				_list[i].SetUseCount(value);
				_lastSlot = _list[i];
				break;
			}
		}
	}
	//-------------------------------------
	public void StartFrameEffect()
	{
	}
	//-------------------------------------
	private void OnReleaseIcon(long key)
	{
		EvriViaStrength ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemUpgrade) as EvriViaStrength;
		if (ui.IsProgress)
			return;

		EvriViaUI subPanel = ui.GetSubPanel(EvriViaStrength.KIND.ITEM_LIST);
		(subPanel as EvriViaStrength_ItemList).OnReleaseItemMinus(key);
	}
	//-------------------------------------
	private void OnPressIcon(long key)
	{
		EvriViaStrength ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemUpgrade) as EvriViaStrength;
		if (ui.IsProgress)
			return;

		EvriViaUI subPanel = ui.GetSubPanel(EvriViaStrength.KIND.ITEM_LIST);
		(subPanel as EvriViaStrength_ItemList).OnPressItemMinus(key);
	}
	//-------------------------------------
	private void OnClickIcon(long key, bool isItem = true)
	{
		// isItem picks the item removal or the equipment deselection path in the material list.
		EvriViaStrength ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemUpgrade) as EvriViaStrength;
		if (ui.IsProgress)
			return;

		EvriViaUI subPanel = ui.GetSubPanel(EvriViaStrength.KIND.ITEM_LIST);
		if (isItem)
			(subPanel as EvriViaStrength_ItemList).OnClickItemMinus(key);
		else
			(subPanel as EvriViaStrength_ItemList).OnClickEquipMinus(key);
	}
	#endregion
}

/*
 * Lists the town's resource totals as rows cloned from a template under _grid. Rows are pooled:
 * Delete deactivates every shown row and moves it to _listTemp. Create reuses the last pooled row
 * before instantiating a new one. InitData and Hide both empty the visible list first.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaTownInfo_Resource : EvriViaUI
{
	public GameObject			_goResource;
	public GameObject			_grid;

	private List<GameObject>	_list			= new List<GameObject>();
	private List<GameObject>	_listTemp		= new List<GameObject>();

	GameObject Create()
	{
		GameObject go = null;
		if (_listTemp.Count != 0)
		{
			int last = _listTemp.Count - 1;
			go = _listTemp[last];
			_listTemp.RemoveAt(last);
		}
		else
		{
			go = NGUITools.AddChild(_grid, _goResource);
		}
		go.SetActive(true);
		_list.Add(go);
		return go;
	}

	void Delete()
	{
		for (int i = 0; i < _list.Count; i++)
		{
			_list[i].SetActive(false);
			_listTemp.Add(_list[i]);
		}
		_list.Clear();
	}

	public override void InitData ()
	{
		base.InitData ();

		Delete();

		List<stTownResource> list = UdTownStructure.GetTownAbility();

		GameObject go = null;
		UILabel label = null;
		Transform tm = null;
		for (int i = 0; i < list.Count; i++)
		{
			go = Create();
			go.name = i.ToString();
			// Rows stack 30 units apart downward, e.g. the third row (i = 2) sits at y = -60.
			go.transform.localPosition = Vector3.down * 30 * i;

			tm = go.transform.FindChild("Label");
			label = tm.GetComponent<UILabel>();
			label.text = GetType(list[i].id);

			tm = go.transform.FindChild("Label_Value");
			label = tm.GetComponent<UILabel>();
			label.text = string.Format("{0:#,##0.##}", list[i].value);
		}
	}

	public override void Hide()
	{
		base.Hide();
		Delete();
	}

	private string GetType(int id)
	{
		string str = string.Empty;

		// Ids 1 and 2 get localized labels, and any other id is read as an item id from
		// GdItemInfo.
		switch (id)
		{
		case 1: str = LocalizationManager.GT_Etc("gold"); break;
		case 2: str = LocalizationManager.GT_Etc("diamond"); break;
		default:
			GdItem item = DataManager.instance.GdItemInfo[id];
			str = item.name;
			break;
		}
		return str;
	}
}

/*
 * Runs unit enhancement: a target unit is picked, material units fill a grid of slots, and a
 * server request consumes them to enchant the target. Slots sit in _list while shown and wait
 * inactive in _listTemp for reuse. _isEffectProgress is set while the upgrade effect plays and
 * stops Back and Hide from closing panels until its callback ends.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 유닛 강화 
/// </summary>
public class EvriViaUnitEnhanced : EvriViaUI
{
	public EvriViaUnitEnhanced_TabMgr _tabMgr;
	public EvriViaUnitEnhanced_UnitInfo _unitInfo;
	public EvriViaUnitEnhanced_Confirm _confirm;
	public EvriViaUnitenhanced_Result _result;
	public UIGrid _grid;
	/// <summary>
	/// Index 0 shows while no materials are chosen, index 1 once at least one is.
	/// </summary>
	public GameObject[] _goEnchantBtn;

	List<EvriViaHeroSlot> _list = new List<EvriViaHeroSlot>();
	List<EvriViaHeroSlot> _listTemp = new List<EvriViaHeroSlot>();

	EvriViaHeroSlot _unitSlotResource;
	/// <summary>
	/// Increasing counter used as each new slot's name, which the alphabetic grid sort orders by.
	/// </summary>
	int _nowIdx = 0;
	bool _isEffectProgress = false;

	long _selectUnitSeq;

	public long SelectUnitSeq
	{
		get{return _selectUnitSeq;}
		set{_selectUnitSeq = value;}
	}

	public override void Back ()
	{
		base.Back ();

		// base.Back has run; during the effect nothing more happens, otherwise each press closes
		// confirm, then result, then the screen.
		if (_isEffectProgress)
			return;

		if( _confirm.gameObject.activeSelf == true )
		{
			_confirm.gameObject.SetActive (false);
            SoundManager.PlaySFX("WindowClose");
			return;
		}

		if( _result.gameObject.activeSelf == true )
		{
			_result.gameObject.SetActive (false);
            SoundManager.PlaySFX("WindowClose");
			return;
		}

		this.Hide ();
	}

	public override void Hide ()
	{
		base.Hide ();

		// base.Hide runs either way; during the effect only the sound, sub-panel closing and
		// side-menu update are skipped.
		if (_isEffectProgress)
			return;

        SoundManager.PlaySFX("WindowClose");

		if( _confirm.gameObject.activeSelf == true )
			_confirm.gameObject.SetActive (false);

		if( _result.gameObject.activeSelf == true )
			_result.gameObject.SetActive (false);

		EvriViaHeroMgr_UIMenu sideMenu = EvriViaUIManager.Inst.GetUI<EvriViaHeroMgr_UIMenu>(EvriViaUIManager.Kind.HeroSide);
		if (sideMenu != null)
		{
			sideMenu.ActiveBlackLayer(true);
		}
	}

	public override void InitData ()
	{
		base.InitData ();

		// Returns all material slots to the pool, so each opening starts with no materials.
		DeleteUnitSlot ();

		_isEffectProgress = false;

		// Init clears the target only while this object is inactive, so refreshing an open screen
		// keeps the selection.
		if(!gameObject.activeSelf)
			Init (); // 초기화

		if (_unitSlotResource == null) {
			GameObject resource = Resources.Load ("UI/Icon/Obj_HeroSlot_S") as GameObject;
			_unitSlotResource = resource.GetComponent<EvriViaHeroSlot> ();
		}

		Transform tr = null;
		tr = gameObject.transform.FindChild ("Obj_CloseBtn");
		// Assigning onClick replaces any earlier handler, so repeated calls do not stack.
		UIEventListener.Get (tr.gameObject).onClick = (go) => {
			Hide ();
		};


		_tabMgr.InitData ();
	}

	/// <summary>
	/// 초기화.
	/// </summary>
	void Init()
	{
		_selectUnitSeq = 0; // 선택한놈 초기화함

		_tabMgr.InitUnitSeq ();

		_unitInfo.Init ();

		_goEnchantBtn [0].SetActive (true);
		_goEnchantBtn [1].SetActive (false);
	}

	void Reposition()
	{
		_grid.sorting = UIGrid.Sorting.Alphabetic;

		_grid.Reposition ();
		_grid.repositionNow = true;
	}

	EvriViaHeroSlot CreateUnitSlot(GameObject goParent)
	{
		EvriViaHeroSlot unitslot = null;
		
		// Reuses the last pooled slot, else instantiates the prefab under goParent; a reused slot
		// keeps its earlier parent.
		if (_listTemp.Count != 0)
		{ 
			int lastIndex = _listTemp.Count - 1;
			
			unitslot = _listTemp[lastIndex];
			
			_listTemp.Remove(unitslot);
		}
		else
		{
			GameObject unitSlotObject = NGUITools.AddChild(goParent, _unitSlotResource.gameObject);
			unitslot = unitSlotObject.GetComponent<EvriViaHeroSlot>();
		}
	    
		if (unitslot.gameObject.activeSelf == false)
		{
			unitslot.gameObject.SetActive(true);
		}
		
		return unitslot;
	}

	public void DeleteUnitSlot()
	{
		for (int i = 0; i < _list.Count; i++)
		{
			_list[i].gameObject.SetActive(false);
			_listTemp.Add(_list[i]);
		}

		_list.Clear();
	}


	void DeleteUnitSlot(long unitSeq)
	{
		for (int i = 0; i < _list.Count; i++)
		{
			// Only the first slot with this unitSeq is pooled; the loop stops right after removing
			// it.
			if (_list[i].unitSeq == unitSeq)
			{
				_list[i].gameObject.SetActive(false);
				_listTemp.Add(_list[i]);

				_list.Remove(_list[i]);
				break;
			}
		}
	}

	/// <summary>
	/// 유닛 정보 보여주기
	/// </summary>
	public void SetUnitInfo()
	{
		if (_selectUnitSeq != 0)
		{
			_unitInfo.Set(_selectUnitSeq, DataManager.instance.UdUnitInfo[_selectUnitSeq].unitGrade);
		}
	}



	public bool IsMaterial(long unitSeq)
	{
		for (int i = 0; i < _list.Count; i++)
		{
			if (_list[i].unitSeq == unitSeq)
			{
				return true;
			}
		}

		return false;
	}

	#region ---------------------------------- 선택한 유닛 관련 ----------------------------------

	//selectSlot
	public void OnClickUnitSlot(long unitSeq)
	{
		_selectUnitSeq = unitSeq;
		_unitInfo.Set(unitSeq, DataManager.instance.UdUnitInfo[_selectUnitSeq].unitGrade);
	}

	//materialSlot
	public void OnClickMaterialSlot(long unitSeq)
	{
		if (IsMaterial(unitSeq))
		{
			DeleteUnit(unitSeq);
		}
		else
		{
			AddUnit(unitSeq);
		}
	}
	
	//게이지 꽉 찼는지 
	public bool IsGauge()
	{
		// True while the gauge is below 100, false once full.
		if(_unitInfo.NowGaugeValue >= 100)
		{
			return false;
		}

		return true;
	}

	//5개 채우고 있는지
	public bool IsCount()
	{
		// Likewise true while fewer than 5 materials are listed.
		if(_list.Count >= 5)
		{
			return false;
		}

		return true;
	}

	
	//재료 넣기
	public void AddUnit(long unitSeq)
	{
		EvriViaHeroSlot slot = null;
		long seq = unitSeq;
		
		slot = CreateUnitSlot(_grid.gameObject);
		slot.gameObject.name = _nowIdx.ToString();
		slot.transform.localScale = Vector3.one * 0.8f;

		UIEventListener.Get(slot.gameObject).onClick = (go) =>
		{
			_tabMgr.OnUnSelectUnit(unitSeq);
		};
		
		slot.Set(unitSeq, false, true);
		_list.Add(slot);

		// The info panel learns of the material, and the enchant buttons swap once the list is
		// non-empty.
		_unitInfo.AddUnit(unitSeq);
		
		Reposition();
		
		_nowIdx++;

		if (_list.Count > 0)
		{
			_goEnchantBtn[0].SetActive(false);
			_goEnchantBtn[1].SetActive(true);
		}
	}
	
	
	//재료 빼기
	public void DeleteUnit(long unitSeq)
	{
		DeleteUnitSlot(unitSeq);
		
		Reposition();
		
		_unitInfo.DeleteUnit(unitSeq);

		if (_list.Count == 0)
		{
			_goEnchantBtn[0].SetActive(true);
			_goEnchantBtn[1].SetActive(false);
		}
	}


	public void OnBtnClickEnchantUnit()
	{
        SoundManager.PlaySFX("Snd_UI_Button_Click");

		List<long> unitSeqList = new List<long>();
		for (int i = 0; i < _list.Count; i++)
		{
			unitSeqList.Add(_list[i].unitSeq);
		}

		// Both a target and a material are needed before the confirm panel opens.
		if (unitSeqList.Count == 0 || _selectUnitSeq == 0)
		{
			Debug.LogError("유닛을 선택해라");
			return;
		}

		_confirm.Set(_selectUnitSeq, unitSeqList.ToArray());

	}

	/// <summary>
	/// Only explains by popup what is missing, target first, then materials.
	/// </summary>
	public void OnBtnClickDisableEnchantUnit()
	{
		if (_selectUnitSeq == 0)
		{
			//강화할 유닛을 선택해 주세요!
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("unit_pleaseselect"));
			return;
		}

		List<long> unitSeqList = new List<long>();
		for (int i = 0; i < _list.Count; i++)
		{
			unitSeqList.Add(_list[i].unitSeq);
		}

		if (unitSeqList.Count == 0)
		{
			//재료는 최소 한개를 선택해야 합니다.
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("limit_please_select"));
			return;
		}
	}

	public void EnchantUnit(long totalGold)
	{

		string unitSeqs = string.Empty;
		List<long> listSeq = new List<long>();

		// Seqs 11 and 12 build "11_12_", and the trailing underscore is removed to give "11_12".
		for(int i=0; i<_list.Count; i++)
		{
			unitSeqs += string.Format("{0}_", _list[i].unitSeq.ToString());
			listSeq.Add(_list[i].unitSeq);
		}

		if (unitSeqs.Length > 0)
			unitSeqs = unitSeqs.Remove (unitSeqs.Length - 1, 1);

		if (unitSeqs == string.Empty || _selectUnitSeq == 0)
		{
			Debug.LogError("유닛을 선택해라");
			return;
		}
		
		NetworkManager.EnchantUnit(DataManager.instance.UdUserInfo.sNo, _selectUnitSeq, unitSeqs, (req, res) =>
		{ 
			NetworkManager.EnchantUnitResult result = res.GetData<NetworkManager.EnchantUnitResult>();

			if (result.Code.Equals("0"))
			{
				//유닛 강화 이펙트가 나와야 한다.
				_isEffectProgress = true;
				// Everything below runs in the upgrade effect's completion callback.
				EvriViaUI ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_UpgradeDirection);

				EvriViaUpGradeEffect effect = (EvriViaUpGradeEffect)ui;
				effect.SetUnit(EvriViaUpGradeEffect.EffectType.Unit, _selectUnitSeq, listSeq.ToArray(), () => { 

                    SoundManager.PlaySFX("Snd_SE_Get_Gold");

					_isEffectProgress = false;

					DataManager.instance.UdUserInfo.userGold = result.remainUserGold;
					
					ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
					if (ui != null)
					{
						((EvriViaCommonTopUI)ui).RefreshGold(true);
					}

					long[] selectedUnitSeq = listSeq.ToArray();
					string isEnchant = "N";
					if (result.isEnchant == "Y")
						isEnchant = result.isEnchant;



					// The old unit object is read before the server's unit replaces its entry, so
					// the result panel gets both states.
					UdUnit beforeUdUnit = DataManager.instance.UdUnitInfo[_selectUnitSeq];
					beforeUdUnit.check = true;
					DataManager.instance.UdUnitInfo[result.UdUnit.unitSeq] = result.UdUnit;

					_result.Set(beforeUdUnit, result.UdUnit, selectedUnitSeq, result.spendUnitSeq, isEnchant, totalGold, result.spendUserGold);

					// At the maximum enchant level the screen resets, clearing the target and the
					// material slots.
					if(result.UdUnit.unitEnchant >= Global.MAX_UNIT_ENCHANT)
					{
						//UI 초기화
						Init ();
						InitData ();
					}

					// Spent units leave the local unit data only after the result panel was
					// filled.
					for(int i=0; i<result.spendUnitSeq.Length; i++)
					{
						DataManager.instance.UdUnitInfo.Remove (result.spendUnitSeq [i]);
					}

					_tabMgr.Refresh (-10);


					//업적이 달성되었을 경우 처리
					EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList, false);
				});
			}
			else if(result.Code.Equals("1006"))
				EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1006"));
			else if(result.Code.Equals("1053"))
				EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1034"));
			else
				NetworkManager.APIError(result.Code);

			
		});
	}

	#endregion
}

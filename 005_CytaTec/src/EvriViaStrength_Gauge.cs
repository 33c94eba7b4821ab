/*
 * Animates an enhancement gauge of level (force) and experience toward a target as experience is
 * added or taken back. AddExp moves only the target, carrying experience across levels and keeping
 * any excess beyond the last level in _remainExp. Update then moves the shown gauge toward the
 * target each frame at _speed points per second, refreshes labels, fill and colour, and reports
 * level changes to the item upgrade window. InitData must run first, since it loads the grade
 * entry and copies SaveGauge into both gauges.
 */
using UnityEngine;

/// <summary>
/// A gauge position given as a level and the experience within it. The operators compare by value,
/// ordering by force first and by exp only when forces match, so force 3 with exp 0 is above force
/// 2 with exp 900.
/// </summary>
public class stGaugeInfo
{
	public int force;
	public float exp;
	public stGaugeInfo()
	{}
	public stGaugeInfo(int force, int exp)
	{
		this.force = force;
		this.exp = exp;
	}
	public stGaugeInfo(stGaugeInfo temp)
	{
		this.force = temp.force;
		this.exp = temp.exp;
	}

	public static bool operator ==(stGaugeInfo a, stGaugeInfo b)
	{
		if (a.exp == b.exp && a.force == b.force)
			return true;
		return false;
	}
	public static bool operator !=(stGaugeInfo a, stGaugeInfo b)
	{
		if (a.exp != b.exp || a.force != b.force)
			return true;
		return false;
	}

	public static bool operator >(stGaugeInfo a, stGaugeInfo b)
	{
		if (a.force > b.force)
			return true;
		if (a.force == b.force && a.exp > b.exp)
			return true;
		return false;
	}
	public static bool operator <(stGaugeInfo a, stGaugeInfo b)
	{
		if (a.force < b.force)
			return true;
		if (a.force == b.force && a.exp < b.exp)
			return true;
		return false;
	}
};

public class EvriViaStrength_Gauge : EvriViaUI {

	public UILabel _labelGaugeNow;
	public UILabel _labelTotalExp;
	public UILabel _labelRatio;
	public UILabel _labelPer;
	public UISprite _spriteGauge;

	private int _nowItemGrade;
	public int NowItemGrade
	{
		get { return _nowItemGrade; }
		set { _nowItemGrade = value; }
	}

	private bool _isOk;
	public bool IsOk
	{
		get { return _isOk; }
		set { _isOk = value; }
	}

	private GdEquipGrade _gdEquipGrade;

	private int _nowForceTemp;
	private int _remainExp;
	private int _saveGold;

	private float _destExp;
	private float _nowExp;
	private float _speed = 2000;

	private stGaugeInfo _saveGauge = new stGaugeInfo();
	public stGaugeInfo SaveGauge
	{
		get { return _saveGauge; }
		set { _saveGauge = value; }
	}


	private stGaugeInfo _nowGauge = new stGaugeInfo();
	private stGaugeInfo _destGauge = new stGaugeInfo();

	private EvriViaStrength _uiStrength;

	private bool _isFull = false;

	/// <summary>
	/// Holds one colour per force level and is indexed by the shown force in Update, so that force
	/// must stay within 0 to 7 when drawn.
	/// </summary>
	private Color[] _gaugeColor = { 
									new Color(0f, 1f, 1f), 
									new Color(0f, 0.98039216f, 0.6666667f),
									new Color(0f, 1f, 0f), 
									new Color(0.78431374f, 1f, 0f), 
									new Color(1f, 1f, 0f) , 
									new Color(1f, 0.54901963f, 0f) , 
									new Color(1f, 0.23529412f, 0f) ,
									new Color(1f, 0f, 0.54901963f)
								  };

	// Use this for initialization
	public override void InitData()
	{
		base.InitData();

		_remainExp = 0;
		_nowExp = 0;
		_destExp = 0;
		_labelTotalExp.text = "+0";
		_labelRatio.text = "0%";
		_isFull = false;
		_labelPer.text = string.Empty;

		_gdEquipGrade = DataManager.instance.GdEquipGradeInfo[_nowItemGrade];

		_nowGauge = new stGaugeInfo(_saveGauge);
		_destGauge = new stGaugeInfo(_saveGauge);
		_nowForceTemp = _nowGauge.force;
		int lenth = _gdEquipGrade.GetNeedExp(_nowForceTemp);
		// A needed experience of zero marks the item as fully enhanced: the gauge is shown full,
		// IsOk is cleared and _nowForceTemp is set to -1.
		if (lenth == 0)
		{
			Debug.Log("최대 강화한 아이템");
			_spriteGauge.fillAmount = 1;
			_isOk = false;
			_labelGaugeNow.text = string.Empty;
			_nowForceTemp = -1;
			_labelPer.text = "Max";
			_labelRatio.text = "100%";
			return;
		}
		_isOk = true;

		if (_nowGauge.exp == 0)
		{
			_spriteGauge.fillAmount = 0f;
		}
		else
		{
			// Fill is the share of the level's requirement already earned, e.g. 250 of 1000 gives
			// 0.25 and a 25% label.
			_spriteGauge.fillAmount = _saveGauge.exp / lenth;
		}
		_labelGaugeNow.text = string.Format("{0}/{1}", ((int)_nowGauge.exp).ToString("N0"), _gdEquipGrade.GetNeedExp(_nowForceTemp).ToString("N0"));
		_labelPer.text = string.Format("({0}/{1})", _nowGauge.force, Global.MAX_EQUIP_ENCHANT);
		float ratio = _nowGauge.exp / _gdEquipGrade.GetNeedExp(_nowGauge.force);
		_labelRatio.text = string.Format("{0}%", ((int)(ratio * 100)).ToString());
	}

	public bool AddExp(int value)
	{
		int lenth = _gdEquipGrade.GetNeedExp(_nowForceTemp);

		try
		{
			// Adding is refused once the target has reached the current requirement, and removing
			// is refused once its exp is negative. Both cases show a localized popup and return
			// false.
			if ((lenth <= _destGauge.exp && value > 0) ||
			     ((_destGauge.exp < 0) && (value < 0)))
			{
				Debug.Log("return!!!");
				EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1090"), null, null);
				return false;
			}
		}
		catch 
		{
			return false;
		}
		// Running total of every accepted value, including amounts absorbed by _remainExp; Update
		// shows it in the total label.
		_destExp += value;
		int tempValue = 0;
		tempValue = value;
		// A removal first uses up experience held beyond the last level. With _remainExp 300,
		// value -200 only lowers it to 100 and leaves the gauge alone, while value -500 empties it
		// and moves the gauge back by 200.
		if (tempValue < 0)
		{
			tempValue += _remainExp;
			if (tempValue >= 0)
			{
				_remainExp += value;
				return true;
			}
			_remainExp = 0;
		}

		_destGauge.exp += tempValue;
		// Carries the target across level boundaries in at most 100 steps. With force 2 needing
		// 1000 and the next level needing 1500, exp 900 plus 400 becomes force 3 with exp 300.
		for (int i = 0; i < 100; ++i)
		{
			if (_destGauge.exp >= lenth)
			{
				try
				{
					lenth = _gdEquipGrade.GetNeedExp(_nowForceTemp + 1);
					if (lenth != 0)
					{
						_destGauge.force++;
						lenth = _gdEquipGrade.GetNeedExp(_nowForceTemp);
						_destGauge.exp -= lenth;
						_nowForceTemp++;
						lenth = _gdEquipGrade.GetNeedExp(_nowForceTemp);
						continue;
					}
				}
				catch
				{
				}
				
				// When the next level has no requirement, the target is capped at the current one
				// and the overflow is kept for later removals.
				lenth = _gdEquipGrade.GetNeedExp(_nowForceTemp);
				_remainExp = (int)(_destGauge.exp - lenth);
				_destGauge.exp = lenth;

				Debug.Log("최대 경험치.");
				if (_uiStrength == null)
				{
					_uiStrength = (EvriViaStrength)EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemUpgrade);
				}
				break;
			}
			else if (_destGauge.exp < 0)
			{
				try
				{
					// Negative exp borrows the previous level's full requirement and steps the
					// target down a level.
					int temp = _gdEquipGrade.GetNeedExp(_nowForceTemp - 1);
					if (temp != 0)
					{
						_nowForceTemp--;
						_destGauge.force--;
						_destGauge.exp += _gdEquipGrade.GetNeedExp(_nowForceTemp);
					}
					continue;
				}
				catch
				{
				}
				Debug.LogError("Error!!!!");
			}
			else
			{
				break;
			}
		}

		if (_uiStrength == null)
		{
			_uiStrength = (EvriViaStrength)EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemUpgrade);
		}

		return true;
	}

	void Update()
	{
		if (_nowGauge == _destGauge)
		{
			return ;
		}

		if (_gdEquipGrade.id == 0)
		{
			return ;
		}
		float tempExp = _nowExp;

		if (_nowGauge < _destGauge)
		{
			// Rising: past the requirement the shown exp restarts at 0 on the next level, and on
			// reaching or passing the target it snaps to it exactly.
			_nowGauge.exp += Time.deltaTime * _speed;
			_nowExp += Time.deltaTime * _speed;

			if (_nowGauge.exp > _gdEquipGrade.GetNeedExp(_nowGauge.force))
			{
				_nowGauge.exp = 0;
				_nowGauge.force++;
				SetForceStatusInfo(_saveGauge.force, _nowGauge.force);
			}
			if (_nowGauge > _destGauge || _nowGauge == _destGauge)
			{
				_nowGauge.force = _destGauge.force;
				_nowGauge.exp = _destGauge.exp;
				_nowExp = _destExp;

				int tempForce = _nowGauge.force;
				// A target filled to the last level's requirement sets _isFull and reports one
				// level above the gauge's force.
				if (_nowGauge.exp >= _gdEquipGrade.GetNeedExp(_nowForceTemp))
				{
					tempForce = _nowGauge.force + 1;
					_isFull = true;
				}
				SetForceStatusInfo(_saveGauge.force, tempForce);
			}
		}
		else if (_nowGauge > _destGauge)
		{
			// Falling: below zero the gauge drops a level and refills to that level's requirement,
			// or stops at 0 when force reaches -1. It snaps to the target when it undershoots, and
			// is lifted back to SaveGauge if it ends below it.
			_nowGauge.exp -= Time.deltaTime * _speed;
			_nowExp -= Time.deltaTime * _speed;
			if (_isFull)
			{	
				_isFull = false;
				SetForceStatusInfo(_saveGauge.force, _nowGauge.force);
			}
			if (_nowGauge.exp < 0)
			{
				_nowGauge.force--;
				SetForceStatusInfo(_saveGauge.force, _nowGauge.force);

				if (_nowGauge.force == -1)
				{
					_nowGauge.exp = 0;
					_nowExp = 0;
				}
				else
				{
					_nowGauge.exp = _gdEquipGrade.GetNeedExp(_nowGauge.force);
				}
			}

			if (_nowGauge < _destGauge)
			{
				_nowGauge.force = _destGauge.force;
				_nowGauge.exp = _destGauge.exp;
				_nowExp = _destExp;
				SetForceStatusInfo(_saveGauge.force, _nowGauge.force);
			}
			else if (_nowGauge < _saveGauge)
			{
				_nowGauge.force = _saveGauge.force;
				_nowGauge.exp = _saveGauge.exp;
				_nowExp = 0;
				SetForceStatusInfo(_saveGauge.force, _nowGauge.force);
			}
		}
		else
		{
			_nowExp = _destExp;
		}

		float ratio = _nowGauge.exp / _gdEquipGrade.GetNeedExp(_nowGauge.force);
		int lenth = _nowGauge.force;
		// An exact level boundary with experience added shows the previous level at 100%, so force
		// 3, exp 0 and _nowExp 500 display level 2 at 100%.
		if (_nowExp != 0 && ratio == 0)
		{
			lenth--;
			ratio = 1;
		}
		if (_isFull)
		{
			lenth = Global.MAX_EQUIP_ENCHANT;
			_labelRatio.text = string.Format("Max");
			_labelPer.text = string.Format("(Max)");
			_spriteGauge.fillAmount = 1;
		}
		else
		{
			_labelRatio.text = string.Format("{0}%", ((int)(ratio * 100)).ToString());
			_labelPer.text = string.Format("({0}/{1})", lenth, Global.MAX_EQUIP_ENCHANT);
			_spriteGauge.fillAmount = ratio;
		}

		_spriteGauge.color = _gaugeColor[_nowGauge.force];
		_labelGaugeNow.text = string.Format("{0}/{1}", ((int)_nowGauge.exp).ToString("N0"), _gdEquipGrade.GetNeedExp(_nowForceTemp).ToString("N0"));
		_labelTotalExp.text = string.Format("+{0}", ((int)_nowExp).ToString("N0"));
	}

	/// <summary>
	/// Forwards the saved and shown levels to the item upgrade window looked up through the UI
	/// manager.
	/// </summary>
	void SetForceStatusInfo(int normalForce, int destForce)
	{
		EvriViaUI baseUI = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemUpgrade);
		EvriViaStrength uiStrength = (EvriViaStrength)baseUI;
		uiStrength.SetForceStatusInfo(normalForce, destForce);
	}
}

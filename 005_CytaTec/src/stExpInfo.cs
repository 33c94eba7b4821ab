/*
 * Animates an experience gauge one frame at a time. Each AddExp call advances nowExp by gaugeSpeed
 * per second and raises nowLevel when nowDataExp's cumulative threshold is passed, spawning a
 * level-up effect each time. It stops once the destination level and experience are reached. Entry
 * nowLevel - 1 of GdUnitLevelExpInfo gives the gauge's lower bound, and nowDataExp gives its upper
 * bound.
 */
#define USE_UTIL
using UnityEngine; 

internal class stExpInfo
{
	public UISprite spriteGauge;
	public UILabel labelLevel;
	public UILabel labelPercent;
	
	public int nowLevel;
	public float nowExp;

	public GdUnitLevelExp nowDataExp;
	public int destLevel;
	public float destExp;

	public float gaugeSpeed;
	public int itemcnt;

	public GoTween tween;

	public stExpInfo() {}
	
	private Vector3 _vLevelupAniPos = new Vector3(0.0f,-82.0f,0.0f);

	bool IsOver()
	{
		// Once both the level and the experience reach their targets, snaps to the targets
		// exactly.
		if( (nowLevel >= destLevel && nowExp >= destExp) )
		{
			nowLevel = destLevel;
			nowExp = destExp;

			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Returns true while the animation should continue. The caller must set nowDataExp before the
	/// first call, because it is read before it is refreshed.
	/// </summary>
	public bool AddExp()
	{
		nowExp += Time.deltaTime * gaugeSpeed;
		bool stat = false;
		long back_exp = 0;
		
		back_exp = DataManager.instance.GdUnitLevelExpInfo[nowLevel - 1].needExpSum;
		if( nowExp > nowDataExp.needExpSum )
		{
			nowLevel ++;
			back_exp = DataManager.instance.GdUnitLevelExpInfo[nowLevel - 1].needExpSum;
			
			if( nowLevel > destLevel )
			{
				back_exp = DataManager.instance.GdUnitLevelExpInfo[nowLevel-1-1].needExpSum;
				IsOver();

				SetSprite(back_exp);
				return false;
			}
			else
			{
				labelLevel.text = string.Format("Lv{0}", nowLevel);
				
				GameObject levelupEffection = null;
				float animLength = 0.0f;
				
				levelupEffection = NGUITools.AddChild(spriteGauge.transform.parent.gameObject,EvriViaResourceManager.Load("UI/Inventory/Obj_LevelUp_Ani") as GameObject);
				
				levelupEffection.transform.localPosition = _vLevelupAniPos;

				animLength = levelupEffection.GetComponent<Animation>().clip.length;
				Object.Destroy(levelupEffection,animLength+0.05f);
			}
		}


		nowDataExp = DataManager.instance.GdUnitLevelExpInfo[nowLevel];
		stat = IsOver();
		if( nowExp == 0.0f )
		{
			spriteGauge.fillAmount = 0.0f;
		}
		else
		{
			SetSprite(back_exp);
		}

		if( stat )
		{
			labelLevel.text = string.Format("Lv{0}", nowLevel);
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// The fill is progress from expBack to nowDataExp.needExpSum. For example, bounds 100 and 300
	/// with nowExp 250 give 0.75 and 75%. Level 1 measures from zero instead.
	/// </summary>
	void SetSprite(long expBack)
	{
		float per = 0f;
		
		if( nowLevel != 1 )
		{
			float need_exp = nowDataExp.needExpSum - expBack;

			if(need_exp != 0)
				per = (nowExp - expBack)/need_exp;
			else
				per = 0f;
		}
		else
		{
			per = nowExp/nowDataExp.needExpSum;
		}
		spriteGauge.fillAmount = per;
		labelPercent.text = string.Format("{0}%", (int)(per * 100f));
	}
}

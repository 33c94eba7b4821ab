/*
 * User profile window. InitData hides the nickname and unit popups and calls Refresh. Refresh
 * copies the nickname, rank, comment, experience progress and short serial number from the user
 * data, starts the unit image load and hides the PvP section. Back closes the first open popup in
 * the order name, unit, comment, and closes the window only when none is open. The Change*
 * handlers open those popups.
 */
using UnityEngine;

public class EvriViaUserOptionUI : EvriViaUI
{
	public override ShowEffect showEff { get { return ShowEffect.FadeScale; } }
	
	public UILabel commentLabel;
	public UILabel nicknameLabel;
	public UILabel levelLabel;
	public UILabel pvpRankLabel;
	public UILabel expLabel;
	public UILabel pvpExpLabel;
	public UISprite expSlider;
	public UISprite pvpExpSlider;
	public UITexture characterTexture;
	public UILabel snoLabel;

	public EvriViaUserOptionUI_PopupName popup1;
	public EvriViaUserOptionUI_ChangeUnit popup2;
	public EvriViaUserOptionUI_PopupComment popup3;
	
	private bool _loadingCharacterImage;
	private long _delegateUnit;

	#region overrides
	public override void InitData ()
	{
		base.InitData();

		this.popup1.Hide();
		this.popup2.Hide();
		
		this.Refresh();
		
		Vector3 pos = this.transform.localPosition;
		pos.z = -1450;
		this.transform.localPosition = pos;
	}

	public void Refresh()
	{
		UdUser info = DataManager.instance.UdUserInfo;
		
		this.nicknameLabel.text = info.nickname;
		this.levelLabel.text = info.userRank.ToString();

		UIInput input = this.commentLabel.GetComponent<UIInput>();
		if(input == null)
		{
			this.commentLabel.text = (info.userComment == null)? string.Empty : info.userComment;
		}
		else
		{
			input.selectAllTextOnFocus	= false;
			input.value = (info.userComment == null)? string.Empty : info.userComment;
		}
		
		this.LoadCharacterImage(info.userDelegateUnit);

		{
			// At or above the max rank, the exp table is not read and the bar shows full.
			if(info.userRank >= Global.MAX_USER_RANK)
			{
				expLabel.text = "MAX";
				expSlider.fillAmount = 1f;
			}
			else
			{
				// Progress is measured from the previous rank's total, so userRank must be at
				// least 1. For example, prev 100, next 250 and exp 160 give the label 60/150 and a
				// fill of 0.4.
				long prev = DataManager.instance.GdUserRankExpInfo[info.userRank-1].needExpSum;
				long next = DataManager.instance.GdUserRankExpInfo[info.userRank].needExpSum;
				expLabel.text = string.Format("{0}/{1}", info.userExp-prev, next-prev);
				expSlider.fillAmount = (float)(info.userExp-prev)/(float)(next-prev);
			}
		}

		this.snoLabel.text = info.GetShortSNo();
		
		// hide pvp rank
		var objPVPRank = base.transform.Find("Obj_UserInfo/Obj_RankGaugePVP");
		if(objPVPRank != null)
		{
			objPVPRank.gameObject.SetActive(false);
		}
		this.pvpRankLabel.text = string.Empty;
		this.pvpExpLabel.text = string.Empty;
		this.pvpExpSlider.fillAmount = 0f;
	}
	
	public void LoadCharacterImage(long delegateUnit)
	{
		// The same unit id skips reloading. _delegateUnit starts at 0, so a unit id of 0 does not
		// load.
		if(_delegateUnit == delegateUnit) return;
		_delegateUnit = delegateUnit;

		// If a load is still running, the new id is stored but no second load starts.
		if(_loadingCharacterImage) return;
		_loadingCharacterImage = true;
		this.characterTexture.mainTexture = null;
		// The texture is cleared and set to alpha 0 at once. The callback then assigns the loaded
		// image and fades it in over 0.1666 seconds.
		TweenAlpha.Begin (this.characterTexture.cachedGameObject, 0f, 0f);
			
		UdUnit udUnit = DataManager.instance.GetUdUnit(_delegateUnit);
		EvriViaResourceManager.LoadScenarioCutImageAsync(udUnit.unitId, udUnit.evolutionId, delegate(Texture2D scenarioCut) {
			_loadingCharacterImage = false;
			this.characterTexture.mainTexture = scenarioCut;
			TweenAlpha.Begin (this.characterTexture.cachedGameObject, 0.1666f, 1f);
		});
	}
	#endregion overrides

	#region methods
	public void Close()
	{
		SoundManager.PlaySFX("WindowClose");
		this.Back();
	}
	
	public override void Back()
	{
		if(this.popup1.isShowing) 
		{
			this.popup1.Hide();
		}
		else if(this.popup2.isShowing)
		{
			this.popup2.Hide();
		}
		else if(this.popup3.isShowing)
		{
			this.popup3.Hide();
		}
		else
		{
			this.Hide();
		}
		
	}

	public void ChangeNickname()
	{
		SoundManager.PlaySFX("Click");
		this.popup1.Show();
	}

	public void ChangeComment()
	{
		SoundManager.PlaySFX("Click");
		this.popup3.Show();
	}

	public void ChangeFace()
	{
		SoundManager.PlaySFX("Click");
		this.popup2.Show();
	}

	public void ChangeLeader()
	{

	}
	#endregion methods
}

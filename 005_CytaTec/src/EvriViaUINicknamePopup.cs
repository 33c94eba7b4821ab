/*
 * Nickname entry popup. Show plays a sound and resets the field. InitData clears the input, blocks
 * typed spaces and loads the filter word list once. Submit rejects a name if it is outside 4 to 10
 * characters, fails the Japanese character check, or contains any filter line, showing the same
 * error popup in each case. Otherwise it sends the name to the server; on code "0" it stores the
 * name, sets the tutorial status to 1 and hides. Hide calls onHide unless the UI manager is being
 * destroyed.
 */
using System;
using UnityEngine;

public class EvriViaUINicknamePopup : EvriViaUI
{
	public override ShowEffect showEff { get { return ShowEffect.FadeScale; } }
	
	public UIInput input;
	public UILabel lengthLabel;
	public UIButton okButton;

	public TextAsset filters;

	string[] _filters;

	public Action onHide;
	
	#region overrides
	public override void Show()
	{
		base.Show ();
		SoundManager.PlaySFX("Snd_SE_Open_Popup");
		
		this.InitData();
	}
	
	public override void InitData ()
	{
		base.InitData();
		
		input.defaultText = string.Empty;
		input.Set(string.Empty);
		input.onValidate = OnValidate;
		
		if(_filters == null)
		{
			char[] separator = { '\r', '\n' };
			// Splitting on both CR and LF with empty entries removed handles either line ending,
			// so each non-blank line becomes one filter.
			_filters = this.filters.text.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);
		}
		
		this.OnTextChange();
	}
	
	public override void Hide ()
	{
		base.Hide();
		// onHide is skipped during UI manager teardown, so the callback fires only on a normal
		// close.
		if(EvriViaUIManager.Inst.isDestroying) return;
		
		if(this.onHide != null)
		{
			this.onHide();
		}
	}
	
	#endregion overrides
	
	public void Submit()
	{
		SoundManager.PlaySFX("Click");
		
		string newNickname = input.value;
		// invalid length
		if(newNickname.Length < 4 || newNickname.Length > 10)
		{
			EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;
			info.title = LocalizationManager.GT_Etc("useroption_nick_text_error_title");
			info.message = LocalizationManager.GT_Etc("useroption_nick_text_error");
			EvriViaUIManager.Inst.ShowPopup(info);
			return;
		}

		// valid
		if(false == GlobalFunc.GetInstance().ValidateJapaneseCharacters(newNickname))
		{
			EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;
			info.title = LocalizationManager.GT_Etc("useroption_nick_text_error_title");
			info.message = LocalizationManager.GT_Etc("useroption_nick_text_error");
			EvriViaUIManager.Inst.ShowPopup(info);
			return;
		}

		
		// Filters match as substrings, so a filter "ab" rejects "xaby". The first match stops the
		// check.
		for(int i=0; i<_filters.Length; ++i)
		{
			string filter = _filters[i];
			if(newNickname.Contains(filter))
			{
				EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;
				info.title = LocalizationManager.GT_Etc("useroption_nick_text_error_title");
				info.message = LocalizationManager.GT_Etc("useroption_nick_text_error");
				EvriViaUIManager.Inst.ShowPopup(info);
				return;
			}
		}
		
		NetworkManager.CreateNickname(DataManager.instance.UdUserInfo.sNo, newNickname, delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			NetworkManager.CreateNicknameResult result = res.GetData<NetworkManager.CreateNicknameResult>();
			if(result.Code.Equals("0"))
			{
				// Local data changes only after the server accepts the name. A failure code goes
				// to APIError and the popup stays open.
				DataManager.instance.UdUserInfo.nickname = newNickname;
				DataManager.instance.UdUserInfo.statusTutorial = 1; // 닉네임 입력 팝업 ... 다음은 HOME_Notice (0매우 처음시작, 1닉네임작성끝나고, 2home공지닫기누름)

				Hide();
			}
			else
			{
				NetworkManager.APIError(result.Code, string.Empty);
			}
		});
	}
	
	public void OnTextChange()
	{
		// {0} is the current length, {1} the limit 10, and {2} the colour: ff4400 outside 4 to 10,
		// ffffff inside. For example, 3 characters gives [ff4400](3/10).
		this.lengthLabel.text = string.Format("[{2}]({0}/{1})", input.value.Length, 10, input.value.Length < 4 || input.value.Length > 10? "ff4400" : "ffffff");
	}
	
	/// <summary>
	/// Returning '\0' drops a typed space; every other character is kept.
	/// </summary>
	private char OnValidate(string str, int len, char ch)
	{
		if(ch == ' ')
		{
			return '\0';
		}
		return ch;
	}
}

/*
 * Hub panel that opens the event, jewel or class special dungeon screen after the server accepts a
 * daily dungeon content request. On success, each button hides this panel and shows the chosen
 * screen with _hideFunc as its hide event, so closing that screen brings this panel back.
 * _hideFunc is created by Init from InitData, so InitData has to run before a button is pressed.
 */
using UnityEngine;
using System;

public class EvriViaSpecialDugeon : EvriViaUI
{
	public enum DungeonType
	{
		Class = 1,
		Jewel = 2,
		Event = 3,
		Gold = 4,
	}

	/// <summary>
	/// Reactivates this panel; it is created once and shared by the three dungeon screens.
	/// </summary>
	private EvriViaUI.SimpleEventDelegate _hideFunc;

	public override void InitData ()
	{
		Init();
	}

	public override void Back ()
	{
		base.Back ();
		Hide();
	}

	void Init()
	{
		// Built only once, so repeated InitData calls reuse the same delegate.
		if(_hideFunc == null)
		{
			_hideFunc = () => {
				gameObject.SetActive(true);
			};
		}
	}

	public override void Show()
	{
		base.Show();

		SoundManager.PlaySFX("Snd_SE_Special_Enter", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3));
	}

	public void OnClickEventDungeon()
	{
		SoundManager.PlaySFX("Click", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3));

		_LoadDailyDungeon((bool success) => 
		{
			if(success)
			{
				gameObject.SetActive(false);
				EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.SpecialStage_EventDungeon, true).SetOnHideEvent(_hideFunc);
			}
		});
	}

	public void OnClickJewelDungeon()
	{
		SoundManager.PlaySFX("Click", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3));

		_LoadDailyDungeon((bool success) => 
		                  {
			if(success)
			{
				gameObject.SetActive(false);
				EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.SpecialStage_JewelDungeon, true).SetOnHideEvent(_hideFunc);
			}
		});
	}

	public void OnClickClassDungeon()
	{
		SoundManager.PlaySFX("Click", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3));

		_LoadDailyDungeon((bool success) => 
		                  {
			if(success)
			{
				gameObject.SetActive(false);
				EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.SpecialStage_ClassDungeon, true).SetOnHideEvent(_hideFunc);
			}
		});
	}

	/// <summary>
	/// Shows the loading indicator for the request. The callback hides it and passes true only for
	/// result code "0", reporting other codes through APIError first.
	/// </summary>
	void _LoadDailyDungeon(Action<bool> handler)
	{
		EvriViaUIManager.Inst.ShowLoadingIndicator();

		NetworkManager.ContentDailyDungeon(DataManager.instance.UdUserInfo.sNo,
		                                   (NetworkManager.APIRequest req, NetworkManager.APIResponse res) =>
		                                   {
			var success = false;
			var result = res.GetData<NetworkManager.ContentDailyDungeonResult>();
			if (result.Code.Equals("0"))
			{
				success = true;
			}
			else
			{
				NetworkManager.APIError(result.Code);
			}

			EvriViaUIManager.Inst.HideLoadingIndicator();
			
			if (handler != null)
				handler(success);
		});
	}
}

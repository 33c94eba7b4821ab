/*
 * Shows a confirmation panel for a store purchase. Show fills the image and message from the store
 * item, keeps both callbacks and activates the panel. OK or Cancel then passes a Result to the
 * matching callback, after which Hide clears both callbacks and deactivates the panel.
 */
using UnityEngine;

public class EvriViaShopBuyPopUp : MonoBehaviour 
{
	public UI2DSprite	sprite;
	public UILabel		labelMessage;

	private string 							_message;
	private System.Action<EvriViaUIPopup.Result> 	_okHandler;
	private System.Action<EvriViaUIPopup.Result> 	_cancelHandler;

	public void Hide()
	{
		_okHandler = null;
		_cancelHandler = null;

		gameObject.SetActive(false);
	}

	public bool Show(GdItemStore data, System.Action<EvriViaUIPopup.Result> okHandler = null, System.Action<EvriViaUIPopup.Result> cancelHandler = null)
	{
		// Returning false lets the caller know no confirmation is on screen, and Hide also drops
		// callbacks left over from an earlier Show.
		if(string.IsNullOrEmpty(data.popupImageFile) == true || sprite == null)
		{
			Hide();
			return false;
		}

		sprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasPopup(data.popupImageFile);

		if(labelMessage != null)
		{
			if (data.storeCost.costType == StoreCostType.ChargedDiamond) // 다이아 구입
			{
				var dia = DataManager.instance.UdUserInfo.userDia;
				var diaPay = DataManager.instance.UdUserInfo.userDiaPay;
				var diaBonus = DataManager.instance.UdUserInfo.userDiaBonus;

				var description = LocalizationManager.GT_Etc("shop_purchase_dia_detail");
				// The localized text gets the paid diamonds as {0} and the bonus diamonds as {1}.
				var message = string.Format(description,diaPay,diaBonus);
				
				labelMessage.text = message;
			}
			else
			{
				labelMessage.text = string.Empty;
			}
		}

		_okHandler = okHandler;
		_cancelHandler = cancelHandler;

		this.gameObject.SetActive(true);

		return true;
	}

	public void OK()
	{
		// Play FX Sound
		SoundManager.PlaySFX("Click");

		if(_okHandler != null)
		{
			EvriViaUIPopup.Result result = new EvriViaUIPopup.Result();
			{
				result.popup = null;
				result.result = true;
				result.parameter = null;
			}
			_okHandler(result);
		}

		// Hide runs after the callback and clears both handlers, so each callback fires at most
		// once per Show.
		Hide();
	}

	public void Cancel()
	{
		// Play FX Sound
		SoundManager.PlaySFX("Click");

		if(_cancelHandler != null)
		{
			EvriViaUIPopup.Result result = new EvriViaUIPopup.Result();
			{
				result.popup = null;
				result.result = false;
				result.parameter = null;
			}
			_cancelHandler(result);
		}

		Hide();
	}
}

/*
 * Opens a notice web page with a localized title when the target object is clicked. The type field
 * picks which fixed page opens, and END or any other value only logs an error.
 */
using UnityEngine;

public class EvriViaShopBanner : MonoBehaviour 
{
	public enum NOTICE_TYPE
	{
		CBT2 = 0,
		NOTICE2,
		END,
	}

	public NOTICE_TYPE type;
	public GameObject target;
	public string titleKey = "menu_notification_webview";

	// Use this for initialization
	public void Start ()
	{
		if(target != null)
		{
			// Assigning onClick replaces any click handler already set on target, and nothing is
			// hooked up when target is unassigned.
			UIEventListener.Get(target).onClick = _OpenURL;
		}
	}

	private void _OpenURL(GameObject go)
	{
		// Play FX Sound
		SoundManager.PlaySFX("Click");

		switch(type)
		{
			case NOTICE_TYPE.CBT2:
				GlobalFunc.ShowRENRELIAWebView("http://notice.example/info/detail?docid=9856339", LocalizationManager.GT_Etc(titleKey));
				break;

			case NOTICE_TYPE.NOTICE2:
				GlobalFunc.ShowRENRELIAWebView("http://notice.example/info/detail?docid=9850159", LocalizationManager.GT_Etc(titleKey));
				break;

			default:
				Debug.LogError(type);
				break;
		}
	}
}

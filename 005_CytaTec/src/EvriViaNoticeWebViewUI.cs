/*
 * Shows a web page in a panel. Show creates one WebViewObject component, keeps it hidden, and
 * hands links from the page to Application.OpenURL. Setting url stores the address and loads it,
 * but the load only happens once Show has created the view. Hide destroys the component, so the
 * next Show builds a fresh one.
 */
using UnityEngine;
using System;


public class EvriViaNoticeWebViewUI : EvriViaUI 
{
	WebViewObject _webViewObject;
	string _url = string.Empty;
	public string url
	{
		set
		{
			_url = value;
			OpenURL();
		}
		get
		{
			return _url;
		}
	}

	static Action<string> apt;
	public override void Show ()
	{
		base.Show ();
		
		if(_webViewObject == null) 
		{
			_webViewObject = (WebViewObject)gameObject.AddComponent<WebViewObject>();
			_webViewObject.Init((msg) => {
				Application.OpenURL(msg);
			});
			
			// The bottom margin is 13.888% of screen height, floored. For example, a 720 px screen
			// gives floor(99.99) = 99.
			_webViewObject.SetMargins(0, 0, 0, Mathf.FloorToInt(ResolutionManager.screenHeight*0.13888f));
			_webViewObject.SetVisibility(false);
			
		}		
		
		Vector3 pos = this.transform.localPosition;
		pos.z = -1450;
		this.transform.localPosition = pos;
	}

	public void OpenURL()
	{
		// A url set before Show is stored but not loaded. It loads when url is set again or
		// OpenURL is called after Show.
		if(_webViewObject != null 
		   && string.IsNullOrEmpty(_url) == false)
		{
			_webViewObject.SetVisibility(true);
			_webViewObject.LoadURL(_url);
		}
	}

	public override void Hide ()
	{
		base.Hide ();
		
		if(_webViewObject != null)
		{
			GameObject.Destroy(_webViewObject);
			_webViewObject = null;
		}
	}

	public override void Back()
	{
		Hide();
	}

	public void Close()
	{
		SoundManager.PlaySFX("Click");
		Back();
	}
	}

/*
 * Option window with tabs. InitData selects tab 0 and turns off toggling on every tab except
 * indices 0, 2 and 3. It attaches OnTabClick once per tab. Clicking any other tab shows a fade
 * popup instead of switching.
 */
using UnityEngine;

public class EvriViaOptionUI : EvriViaUI
{
	public override ShowEffect showEff { get { return ShowEffect.FadeScale; } }

	public UILabel titleLabel;
	public UIToggle[] tabs;
	
	private bool _initialized = false;
	
	#region default overrides
	public override void Back()
	{
		this.Hide();
	}
	#endregion default overrides

	public override void InitData ()
	{
		base.InitData();
		
		for(int i=0; i<this.tabs.Length; ++i)
		{
			if(this.tabs[i] != null)
			{
				// Tab 0 is switched on and every other tab is switched off each time the window is
				// initialized.
				this.tabs[i].Set(i == 0, true);
				if(i != 0 && i != 2 && i != 3)
				{
					UIToggledObjects to = tabs[i].GetComponent<UIToggledObjects>();
					tabs[i].enabled = false;
					to.enabled = false;
				}
				// The flag limits the handler assignment to the first InitData. Toggle resets and
				// z placement repeat on every call.
				if(_initialized == false)
				{
					UIEventListener.Get(this.tabs[i].gameObject).onClick = OnTabClick;
				}
			}
		}
		_initialized = true;
		
		Vector3 pos = this.transform.localPosition;
		pos.z = -1450;
		this.transform.localPosition = pos;
		
	}
	
	public void Close()
	{
		SoundManager.PlaySFX("WindowClose", false);
		this.Hide();
	}
	
	public void OnTabClick(GameObject go)
	{
		SoundManager.PlaySFX("Click", false);
		// tabs must have at least four entries, because indices 0, 2 and 3 are read here.
		if(go != this.tabs[0].gameObject && 
		   go != this.tabs[2].gameObject && 
		   go != this.tabs[3].gameObject)
		{
			EvriViaUIManager.Inst.ShowFadePopup(LocalizationManager.GT_Etc("1007", false));
		}
	}
}

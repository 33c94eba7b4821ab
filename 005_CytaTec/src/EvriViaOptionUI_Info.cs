/*
 * Info panel that shows the version. It adds a language picker only when the configured server
 * name contains "devserver" or "testserver". _Init runs once: it builds the version text and wires
 * one click handler per child of the language grid. Each handler strips "language_" from its label
 * key, saves the result as the user language and switches localization. Each OnEnable then checks
 * the toggle whose key matches the saved language. _toggles stays null when the picker is hidden,
 * which skips that step.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

class EvriViaOptionUI_Info : MonoBehaviour 
{
	public UILabel	versionLabel;

	public UIGrid languageGrid;
	public GameObject objLanguage;

	UIToggle[] _toggles = null;
	EvriViaLocalizationLabel[] _toggleLabels = null;
	bool _init = false;

	void _Init()
	{
		if(_init) 
		{
			return;
		}
		_init = true;

		//version label
		System.Text.StringBuilder __sb = new StringBuilder();
		__sb.Append("Version ");
		__sb.Append(EvriViaConfiguration.version);
		string __server = EvriViaConfiguration.server.ToString().ToLower();
		versionLabel.text = __sb.ToString();

		objLanguage.SetActive(__server.Contains("devserver") || __server.Contains("testserver"));
		if(objLanguage.activeSelf) 
		{
			List<Transform> __list = languageGrid.GetChildList();
			_toggles = new UIToggle[__list.Count];
			_toggleLabels = new EvriViaLocalizationLabel[__list.Count];
			for(int ii = 0, imax = __list.Count; ii < imax; ++ii) 
			{
				// The index is copied per iteration so each delegate captures its own value rather
				// than the shared loop variable.
				int idx = ii;
				_toggles[idx] = __list[idx].GetComponentInChildren<UIToggle>();
				_toggleLabels[idx] = __list[idx].GetComponentInChildren<EvriViaLocalizationLabel>();

				UIEventListener.Get(_toggles[idx].gameObject).onClick = delegate(GameObject go) {
					SoundManager.PlaySFX("Click", false);
					string __lang = _toggleLabels[idx].Key.Replace("language_", string.Empty); // ex) "language_ko" => "ko"
					EvriViaUserSettings.language = __lang;
					EvriViaUserSettings.Save();

					// language changed
					LocalizationManager.SetLanguage(__lang);
				};
			}
		}
	}

	public void OnEnable()
	{
		_Init();

		// toggle setting
		if(_toggles != null) 
		{
			for (int ii = 0, imax = _toggles.Length; ii < imax; ++ii) 
			{
				UIToggle __toggle = _toggles[ii];
				EvriViaLocalizationLabel __label = _toggleLabels[ii];

				// instantTween is restored after Set, so only this programmatic change skips the
				// animation.
				bool __prevInstant = __toggle.instantTween;
				__toggle.instantTween = true;	// ignore tween when initialzing
				// A toggle is on when its key equals "language_" plus the saved language, so
				// exactly the matching entries are checked.
				bool __on = __label.Key.Equals(string.Format("language_{0}", EvriViaUserSettings.language));
				__toggle.Set(__on);
				__toggle.instantTween = __prevInstant;
			}
		}

	}


}

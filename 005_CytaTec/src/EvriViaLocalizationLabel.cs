/*
 * Puts the localized text for its key on the sibling UILabel. It refreshes on enable and whenever
 * Key changes, and setting Key to null stores an empty string instead.
 */
using UnityEngine;

public class EvriViaLocalizationLabel : MonoBehaviour {
	[SerializeField]
	private string key;

	public string Key
	{
		get
		{
			return key;
		}
		set
		{
			if(key != value)
			{
				key = value ?? string.Empty;
				Refresh();
			}
		}
	}

	private UILabel _label;

	public UILabel label
	{
		get
		{
			if(_label == null)
			{
				_label = transform.GetComponent<UILabel>();
			}
			return _label;
		}
	}

	void OnEnable()
	{
		Refresh();
	}

	public void Refresh()
	{
		if(label != null && key != null)
		{
			label.text = LocalizationManager.GT_Etc(key);
		}
	}
}

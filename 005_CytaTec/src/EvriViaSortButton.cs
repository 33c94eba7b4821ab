/*
 * A sort control whose popup lists two options made from a template; choosing a different option
 * updates the button caption and raises onClick. Start names the cloned items "0" and "1", and
 * OnClickSort parses that name back into a SortOption. A background collider closes the popup.
 */
using UnityEngine;
using System;

public class EvriViaSortButton : MonoBehaviour
{


	public GameObject _goButton;
	public GameObject _goPoup;
	public GameObject _goSortPopupParent;
	public GameObject _goSortResource;

	public enum SortOption
	{
		All,
		MyDesign,
		End,
	}

	public Action onClick;
	
	private SortOption _nowSort;
	public SortOption NowSort
	{
		get { return _nowSort; }
	}

	/// <summary>
	/// Localization keys indexed by SortOption value; the build loop in Start makes exactly two
	/// items from it.
	/// </summary>
	private string[] sztemp = { "202", "production_havedesign" };


	/// <summary>
	/// The popup is closed whenever visibility is set.
	/// </summary>
	public void SetActive(bool isActive)
	{
		this.gameObject.SetActive(isActive);
		_goPoup.SetActive(false);
	}

	void Start()
	{
		_goPoup.SetActive(false);
		// The template stays hidden; only the clones are activated.
		if (_goSortResource.activeSelf) { _goSortResource.SetActive(false); }

		UILabel label = null;
		Transform textLabelTrans = null;
		for (int i = 0; i < 2; ++i)
		{
			GameObject newItem = NGUITools.AddChild(_goSortPopupParent, _goSortResource);
			newItem.SetActive(true);
			// The index name is parsed back by OnClickSort and also sets the popup grid's
			// alphabetic order.
			newItem.name = i.ToString();
			textLabelTrans = newItem.transform.FindChild("Label_Text");
			label = textLabelTrans.GetComponent<UILabel>();
			label.text = LocalizationManager.GT_Etc(sztemp[i], false);
			UIEventListener.Get(newItem).onClick = OnClickSort;

			if (i == 0)
			{
				// _nowSort starts as All (0), which matches this first toggle being on.
				newItem.GetComponent<UIToggle>().Set(true, true);
			}
		}

		UIEventListener.Get(_goButton).onClick = delegate (GameObject go)
		{
			_goPoup.SetActive(true);
			SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		};

		UIEventListener.Get(gameObject.transform.FindChild("Ob_AlignPopUp/SpriteBgCollider").gameObject).onClick = delegate (GameObject go)
		{
			_goPoup.SetActive(false);
			SoundManager.PlaySFX("WindowClose", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		};

		_goButton.transform.FindChild("Label_Align").GetComponent<UILabel>().text = LocalizationManager.GT_Etc(sztemp[0], false);

		var grid = _goSortPopupParent.GetComponent<UIGrid>();
		grid.sorting = UIGrid.Sorting.Alphabetic;
		grid.Reposition();
		grid.repositionNow = true;
	}

	void OnClickSort(GameObject go)
	{
		SoundManager.PlaySFX("Snd_UI_Button_Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);

		_goPoup.SetActive(false);

		SortOption sortOption = SortOption.End;
		int val = 0;
		// A name that is not a number is logged and ignored.
		if (false == int.TryParse(go.name, out val))
		{
			Debug.LogError("Error!");
			return;
		}

		sortOption = (SortOption)val;
		// Picking the current option again does not raise onClick.
		if (_nowSort == sortOption)
			return;

		_nowSort = sortOption;

		_goButton.transform.FindChild("Label_Align").GetComponent<UILabel>().text = LocalizationManager.GT_Etc(sztemp[val], false);

		if (onClick != null)
		{
			onClick();
		}
	}
}

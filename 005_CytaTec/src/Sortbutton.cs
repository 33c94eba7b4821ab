/*
 * Shows a popup listing the sort options, keeps the chosen option and direction, and turns a unit
 * into a name string. When UIGrid sorts those names alphabetically, the units appear in the chosen
 * order. Start builds the popup entries and wires the open and close clicks. OnClickSort and
 * OnClickSortOrder change the option or direction and call onClick, so the owner can rename its
 * slots through GetObjName and reposition.
 */
using System;
using UnityEngine;

/// <summary>
/// 저장된 영웅, 장비 등등을 정렬하는 방식
/// </summary>
public class Sortbutton : MonoBehaviour
{
    /// <summary>
    /// Positions matter: each value indexes _textValue and names the popup entry, and End is the
    /// number of options.
    /// </summary>
    public enum SortOption
    {
        Level,
        CreateTime,
        Grade,
        Job,
        Element,
        Gender,
        End
    }

    public GameObject _goButton;
    public GameObject _goPoup;

    public GameObject _goSortPopupParent;
    public GameObject _goSortResource;

    public Action onClick;

    private SortOption _nowSort;
    public SortOption NowSort
    {
        get
        {
            return _nowSort;
        }
    }

    public GameObject _goOrder;
    public UISprite _spriteOrderArrow;

    /// <summary>
    /// Localization keys in SortOption order, e.g. Level reads "limit_sort2".
    /// </summary>
    private string[] _textValue = new string[] 
    {
        "limit_sort2",
        "limit_sort1",
        "limit_sort3",
        "limit_sort4",
        "limit_sort5", 
        "limit_sort6",		
	};

    /// <summary>
    /// Showing or hiding the button always closes the popup too.
    /// </summary>
    public void SetActive(bool isActive)
    {
        gameObject.SetActive(isActive);
        _goPoup.SetActive(false);
    }

    /// <summary>
    /// Entries are named "0" to "5" so the alphabetic grid keeps enum order.
    /// </summary>
    void Start()
    {
        _goPoup.SetActive(false);
        if (_goSortResource.activeSelf)
        {
            _goSortResource.SetActive(false);
        }

        UILabel labelTemp = null;
        Transform childTemp = null;

        for (int i = 0; i < (int)SortOption.End; i++)
        {
            GameObject goTemp = NGUITools.AddChild(_goSortPopupParent, _goSortResource);
            goTemp.SetActive(true);
            goTemp.name = i.ToString();

            childTemp = goTemp.transform.FindChild("Label_Text");
            labelTemp = childTemp.GetComponent<UILabel>();
            labelTemp.text = LocalizationManager.GT_Etc(_textValue[i]);

            // Copies the loop variable so each click handler captures its own index.
            int idx = i;
            UIEventListener.Get(goTemp).onClick = delegate(GameObject go)
            {
                OnClickSort(idx);
            };

            // Marks the first entry chosen, matching the default _nowSort of Level.
            if (i == 0)
                goTemp.GetComponent<UIToggle>().Set(true, true);
        }

        UIEventListener.Get(_goButton).onClick = delegate(GameObject go)
        {
            _goPoup.SetActive(true);
            SoundManager.PlaySFX("Click");
        };

        // Clicking the popup background closes it.
        UIEventListener.Get(gameObject.transform.FindChild("Ob_AlignPopUp/SpriteBgCollider").gameObject).onClick = delegate(GameObject go)
        {
            _goPoup.SetActive(false);
            SoundManager.PlaySFX("WindowClose");
        };
        _goButton.transform.FindChild("Label_Align").GetComponent<UILabel>().text = LocalizationManager.GT_Etc(_textValue[0]);
        UIGrid uiGrid = _goSortPopupParent.GetComponent<UIGrid>();
        uiGrid.sorting = UIGrid.Sorting.Alphabetic;
        uiGrid.Reposition();
        uiGrid.repositionNow = true;
    }

    /// <summary>
    /// Builds the sort key after the prefix GetObjName adds. Ascending string order puts smaller
    /// fields first, so basic order subtracts values from 255 to put large ones first. Example with
    /// Level and basic order: level 30, unit 101, grade 2 gives "225_101_253_" followed by the
    /// seconds. The level is at least 1, and the grade is the larger of the unit's own grade and
    /// its data grade.
    /// </summary>
    private string BaseGetObjName(UdUnit udUnit, GdUnit gdUnit)
    {
        string result = string.Empty;

        int udLevel = Math.Max(udUnit.unitLevel, 1);
        int udGrade = Math.Max(udUnit.unitGrade, gdUnit.unitGrade);
        byte bTemp = 255;
        double dCreateDate = 0d;

        if (udUnit.createDate != null)
        {
            // Seconds from the creation date to DateTime.MaxValue, so a later date gives a smaller
            // number.
            TimeSpan createDateSpanTemp = (DateTime.MaxValue - DateTime.Parse(udUnit.createDate));
            dCreateDate = createDateSpanTemp.TotalSeconds;
        }

        int unitId = gdUnit.id;

        int levelMax = 60;

        levelMax = 255;

        switch (_nowSort)
        {
            case SortOption.CreateTime:
                if(_basicOrder)
                    result = string.Format("{0}_{1:000}", dCreateDate, unitId);
                else
                    result = string.Format("{0}_{1:000}", ((DateTime.MaxValue - DateTime.MinValue).TotalSeconds - dCreateDate), unitId);
                break;
            case SortOption.Level:
                if (_basicOrder)
                    // (255 - 유닛 최대 레벨), 유닛ID, (255 - 승급치), 생성일자
                    result = string.Format("{0:000}_{1:000}_{2:000}_{3}", levelMax - udLevel, unitId, bTemp - udGrade, dCreateDate);
                else
                    // (1 - 유닛 레벨), 유닛ID, 승급치, 생성일자
                    result = string.Format("{0:000}_{1:000}_{2:000}_{3}", udLevel, unitId, udGrade, dCreateDate);
                break;
            case SortOption.Grade:
                if (_basicOrder)
                    // (255 - 승급치), (255 - 유닛 최대 레벨), 유닛ID, 생성일자
                    result = string.Format("{0:000}_{1:000}_{2}_{3}", bTemp - udGrade, levelMax - udLevel, unitId, dCreateDate);
                else
                    // 승급치, (1 - 유닛 레벨), 유닛ID, 생성일자
                    result = string.Format("{0:000}_{1:000}_{2}_{3}", udGrade, udLevel, unitId, dCreateDate);
                break;
            case SortOption.Job:
                if (_basicOrder)
                    // 클래스,(255 - 승급치), (255 - 유닛 최대 레벨), 유닛ID, 생성일자
                    result = string.Format("{0:000}_{1:000}_{2:000}_{3}_{4}", gdUnit.classType, bTemp - udGrade, levelMax - udLevel, unitId, dCreateDate);
                else
                    // 클래스,승급치,(1 - 유닛 레벨), 유닛ID, 생성일자
                    result = string.Format("{0:000}_{1:000}_{2:000}_{3}_{4}", bTemp - gdUnit.classType, udGrade, udLevel, unitId, dCreateDate);
                break;
            case SortOption.Element:
                if (_basicOrder)
                    // 속성,(255 - 승급치), (255 - 유닛 최대 레벨), 유닛ID, 생성일자
                    result = string.Format("{0:000}_{1:000}_{2:000}_{3}_{4}", gdUnit.elementType, bTemp - udGrade, levelMax - udLevel, unitId, dCreateDate);
                else
                    // 속성,승급치,(1 - 유닛 레벨), 유닛ID, 생성일자
                    result = string.Format("{0:000}_{1:000}_{2:000}_{3}_{4}", bTemp - gdUnit.elementType, udGrade, udLevel, unitId, dCreateDate);
                break;
            case SortOption.Gender:
                if (_basicOrder)
                    // 성별, (255 - 승급치), (255 - 유닛 최대 레벨), 유닛ID, 생성일자
                    result = string.Format("{0:000}_{1:000}_{2:000}_{3}_{4}", gdUnit.gender, bTemp - udGrade, levelMax - udLevel, unitId, dCreateDate);
                else
                    // 성별, 승급치,(1 - 유닛 레벨), 유닛ID, 생성일자
                    result = string.Format("{0:000}_{1:000}_{2:000}_{3}_{4}", bTemp - gdUnit.gender, udGrade, udLevel, unitId, dCreateDate);
                break;
            default:
                // An unknown option logs an error, and the key is left empty.
                Debug.LogError(string.Format("sortError : {0}", _nowSort));
                break;
        }

        return result;
    }

    public string GetObjName(UdUnit udUnit, GdUnit gdUnit, bool isOk)
    {
        // Looks up party membership before building the name.
        return GetObjName(udUnit, gdUnit, isOk, EvriViaUserSettings.IsPartyMember(udUnit.unitSeq));
    }

    public string GetObjName(UdUnit udUnit, GdUnit gdUnit, bool isOk, bool isParty)
    {
        // Prefix fields sort first: valid units ("0") come before invalid ones, units whose check
        // is false before those marked true, and party members before others. Example: valid,
        // unchecked party member gives "0_0_0_" followed by the base key.
        return string.Format("{0}_{1}_{2}_{3}", isOk ? "0" : "1", udUnit.check ? "1" : "0",isParty ? "0":"1", BaseGetObjName(udUnit, gdUnit));
    }

    #region 정렬 관련 메서드
    /// <summary>
    /// Closes the popup. Choosing the option already active does nothing more; otherwise the label
    /// changes and onClick fires.
    /// </summary>
    private void OnClickSort(int clickIdx)
    {
        SoundManager.PlaySFX("WindowClose");
        _goPoup.SetActive(false);

        SortOption sOptionTemp = SortOption.End;
        sOptionTemp = (SortOption)clickIdx;

        if (_nowSort == sOptionTemp)
            return;

        _nowSort = sOptionTemp;
        _goButton.transform.FindChild("Label_Align").GetComponent<UILabel>().text = LocalizationManager.GT_Etc(_textValue[clickIdx]);

        if (onClick != null)
        {
            onClick();
        }
    }

    /// <summary>
    /// Flips the direction, turns the arrow 180 degrees when reversed, and always fires onClick.
    /// </summary>
    public void OnClickSortOrder()
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");


        _basicOrder = !_basicOrder;
        if (_spriteOrderArrow != null)
        {
            _spriteOrderArrow.transform.localEulerAngles = _basicOrder ? Vector3.zero : Vector3.forward * 180f;
        }

        // 정렬을 바꿔줌..
        if (onClick != null)
        {
            onClick();
        }
    }

    /// <summary>
    /// True means the default direction; BaseGetObjName reads it.
    /// </summary>
    bool _basicOrder = true;

    #endregion
}

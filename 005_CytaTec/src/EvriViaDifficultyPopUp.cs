/*
 * Builds a popup with five difficulty toggles laid out in a grid, and collects the daily dungeon
 * entries of one group, keyed by difficulty. Init has to run before Show, because Show reads the
 * toggle dictionary that Init creates. OnClick stores the picked difficulty, and the next Show
 * switches that toggle back on. Cancel only hides the popup.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class EvriViaDifficultyPopUp : MonoBehaviour
{
	/// <summary>
	/// Template that Init clones for each toggle; it is hidden once the clones exist.
	/// </summary>
	public EvriViaDifficultyButton cell;
    /// <summary>
    /// Toggles keyed by difficulty 1 to 5, one per key.
    /// </summary>
    Dictionary<int, EvriViaDifficultyButton> _cells;

    private GameObject _grid;
 
    private EvriViaSubStageInfo_StageInfo _info;
    private Dictionary<int, GdDailyDungeon> _dungeonList;
    private int _groupId = 0;

	private const float _width = 380f;
	private const float _height = -113f;
	private Vector3 _startPos = new Vector3(-190f, 127f, 0f);
    
    private int _currentDifficulty = 1;

    public void Show(EvriViaSubStageInfo_StageInfo info)
    {
        this._info = info;
        gameObject.SetActive(true);
        if (_cells.ContainsKey(_currentDifficulty))
            _cells[_currentDifficulty].toggle.Set(true, true);
    }

    public void Init(int groupId)
    {
        if (_cells == null)
            _cells = new Dictionary<int, EvriViaDifficultyButton>();

        if (_grid == null)
            _grid = transform.FindChild("Obj_DifficultyButtonList").gameObject;
        
        if (cell != null && _grid != null)
        {
            for (int i = 0; i < 5; ++i)
            {
                int __key = i+1;

                // Existing keys are skipped, so calling Init again does not add duplicate toggles.
                if (!_cells.ContainsKey(__key))
                {
                    EvriViaDifficultyButton toggle = NGUITools.AddChild(_grid, cell.gameObject).GetComponent<EvriViaDifficultyButton>();
                    toggle.Set(string.Empty, i, __key);
                    // i/3 picks the column and i%3 the row, so toggles fill columns of three: i=4
                    // gives column 1, row 1, which is (-190+380, 127-113) = (190, 14).
                    toggle.transform.localPosition = _startPos + new Vector3(_width*(i/3), _height*(i%3), 0f);
                    toggle.toggle.Set(__key == _currentDifficulty, true);
                    _cells.Add(__key, toggle);
                }
            }
            cell.gameObject.SetActive(false);
        }
        
        // The list is rebuilt only on the first call or when the group changes. A groupId of 0 or
        // less matches nothing and leaves the list empty, and for duplicate difficulties the first
        // entry wins.
        if (_groupId == 0 || _groupId != groupId)
        {
            _groupId = groupId;
            _dungeonList = new Dictionary<int, GdDailyDungeon>();
            foreach (GdDailyDungeon info in DataManager.instance.GdDailyDungeonInfo.list)
            {
                if (info.groupNo.Equals(groupId) && groupId > 0)
                {
                    if (!_dungeonList.ContainsKey(info.difficultyType))
                        _dungeonList.Add(info.difficultyType, info);
                }
            }
        }
    }

    public void OnClick(EvriViaDifficultyButton toggle)
    {
        _currentDifficulty = toggle.difficulty;
    }

    public void Cancel()
    {
        gameObject.SetActive(false);
    }

    public void Confirm()
    {
    }
}

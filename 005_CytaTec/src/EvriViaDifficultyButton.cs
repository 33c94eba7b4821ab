/*
 * Sets up one difficulty choice: Set fills the star grade and the localized label, renames the
 * GameObject and stores id and difficulty. The toggle property reuses the UIToggle on this object,
 * or adds one if there is none, and value reads its state.
 */
using UnityEngine;

public class EvriViaDifficultyButton : MonoBehaviour {

    public UILabel labelName;
    public EvriViaUIStarGrade starGrade;

    public bool value
    {
        get
        {
            return toggle.value;
        }
    }
    public UIToggle toggle
    {
        get
        {
            if (_toggle == null)
            {
                _toggle = gameObject.GetComponent<UIToggle>();
            }
            if (_toggle == null)
            {
                _toggle = gameObject.AddComponent<UIToggle>();
            }
            return _toggle;
        }
    }
    public int difficulty;
    public int id;
    private UIToggle _toggle = null;
    
    public void Set(string name, int id, int difficulty)
    {
        if (starGrade != null)
        {
            starGrade.Set(difficulty, 6f, EvriViaUIStarGrade.Alignment.Left);
        }
        if (labelName != null)
        {
            labelName.text = LocalizationManager.GT_Stage(string.Format("difficulty_{0}", difficulty), 0);
        }
        // The difficulty is zero-padded to two digits, so difficulty 3 gives "difficulty_03" and
        // the names of sibling objects order correctly by name.
        gameObject.name = string.Format("difficulty_{0:00}", difficulty);
        this.id = id;
        this.difficulty = difficulty;
    }
}

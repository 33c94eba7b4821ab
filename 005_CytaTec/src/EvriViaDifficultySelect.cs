/*
 * Shows a difficulty as stars out of six plus a localized name looked up by the key
 * "difficulty_N", and passes clicks to the handler given in Set.
 */
using System;
using UnityEngine;

public class EvriViaDifficultySelect : MonoBehaviour 
{
    public EvriViaUIStarGrade starGrade;
    public UILabel labelName;

    private Action _handler;
    private int _difficulty = 1;
    public int difficulty {
        get { return _difficulty; }
    }

    public void Set(int difficulty, Action handler)
    {
        _handler = handler;
        Change(difficulty);
    }

    public void Change(int difficulty)
    {
        _difficulty = difficulty;
        if (starGrade != null)
            starGrade.Set(_difficulty, 6, EvriViaUIStarGrade.Alignment.Left);

        if (labelName != null)
            labelName.text = LocalizationManager.GT_Stage(string.Format("difficulty_{0}", difficulty), 0);
    }

    public void OnClick()
    {
        if (_handler != null)
            _handler();
    }
}

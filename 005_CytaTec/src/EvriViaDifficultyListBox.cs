/*
 * Shows the boss dungeon difficulty as localized text.
 */
using UnityEngine;

public class EvriViaDifficultyListBox : MonoBehaviour
{
	public UILabel _labelDifficulty;

	private string[] _difficulty = {
		"stage_level_easy"
		, "stage_level_normal"
		, "stage_level_hell"};

	//-------------------------------------
	void Start ()
	{
	}

	//-------------------------------------
	public void Set ()
	{
		string strTemp = string.Empty;
		// Global.bossDungeondiffculty is 1-based: 1 picks the easy key and 3 picks the hell key.
		// Any other value indexes out of range and throws.
		strTemp = LocalizationManager.GT_Etc (_difficulty [Global.bossDungeondiffculty - 1]);
		_labelDifficulty.text = strTemp;

	}
}

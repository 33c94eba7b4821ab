using UnityEngine;

/// <summary>
/// Plain data holder for a sub-stage button.
/// </summary>
public class EvriViaSubStageInfo_StageBtn : MonoBehaviour 
{
	public int nSubStageID;					// 	서브스테이지  아이디
	public int nSubStageRound;				//	서브스테이지  회차
	public bool isClear = false;			//	클리어   했는지  여부
	public string szSubStageObj = string.Empty;	// 	객체 이름
}

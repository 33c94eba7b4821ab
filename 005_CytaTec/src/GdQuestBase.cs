using UnityEngine;

/// <summary>
/// Quest record: a quest has up to three battle stages, and each stage field names a stage.
/// </summary>
public interface GdQuestBase : GdBase
{
	// 퀘스트 이름
	string questNameKey { get; set; }					// 스트링테이블의 키값 입니다.
	/// <summary>
	/// round is kept beside the three stage fields; how the two relate is not set here.
	/// </summary>
	int round { get; set; }
	string battleStage1 { get; set; }					// 배틀스테이지1
	string battleStage2 { get; set; }					// 배틀스테이지2
	string battleStage3 { get; set; }					// 배틀스테이지3

	int needStamina { get; set; }						// 필요 스테미나
	int itemDropSet { get; set; }						// 아이템드랍셋
	int rewardGold { get; set; }
	int randomDropSet { get; set; }						// 랜덤드랍셋
	int rewardRankExp { get; set; }						// 지급 랭크 경험치
	int rewardUnitExp { get; set; }						// 지급 유닛 경험치
}

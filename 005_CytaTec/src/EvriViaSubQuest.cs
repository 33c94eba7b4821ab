/*
 * Tracks one optional stage objective and reports success only when the stage is cleared and the
 * objective's own condition holds. SetSubQuest copies the condition from a GdQuestSub, resets both
 * flags and subscribes to the game controller events that fit the objective type. Some objectives
 * start as met and are lost on an event. Others are settled at setup or when the game-clear event
 * arrives.
 */
using System.Collections.Generic;
using System.Linq;

public class EvriViaSubQuest
{
	public enum SubQuestType
	{
		None,
		Clear_Counting,
		No_Death,
		NoCC,
		Not_Using_Skill,
		Personnel_Limit,
		Time_Limit,
		Class_Limit,
		Using_Skill,
	}

	/// <summary>
	/// _success is each objective's own verdict, and _stageClear is set only by the game-clear
	/// event.
	/// </summary>
	bool _success			= false;
	bool _stageClear		= false;

	public SubQuestType	type		{ get; private set; }
	
	//주어진 서브 퀘스트 조건을 만족하는지 체크한다.
	public bool success			{ get { return _stageClear && _success; } }

	//서브 퀘스트에 표시할 정보
	public int currentValue		{ get; private set; }
	public int targetValue		{ get; private set; }
	public int id				{ get; private set; }
	public float progress		{ get; private set; }

	//게임 컨트롤러 접근자 : 서브 퀘스트에서 체크하는 게임 정보들은 대체로 게임 컨트롤러를 참고해서 작성
	public EvriViaController gameController		{ get { return EvriViaController.sharedInstance; } }

	public GdQuestSub gdQuestSub				{ get; private set; }

	/// <summary>
	/// 서브 퀘스트 컨디션 설정
	/// </summary>
	/// <param name="data">퀘스트 조건</param>
	public void SetSubQuest(GdQuestSub data)
	{
		gdQuestSub = data;
		id = gdQuestSub.id;
		type = (SubQuestType)gdQuestSub.subQuestType;
		targetValue = gdQuestSub.subQuestTypeValue;
		_success = false;
		_stageClear = false;

		// The clear handler is added for every type, since success needs the clear flag for all
		// and Clear_Counting and Time_Limit are decided only when the stage ends.
		gameController.onGameClear += new EvriViaController.GameClearEventDelegate(_OnGameClear);
		// None and any unlisted value add no handler, so _success stays false and success is never
		// reached.
		switch (type)
		{
		case SubQuestType.Clear_Counting:
			// currentValue starts from the clears already stored for this stage: the event dungeon
			// table is used in that mode and the quest table otherwise, and the value stays 0 when
			// the key is absent.
			int stageKey = Global.GetCurrentModeStageID();
			currentValue = 0;
			switch (Global.gameMode)
			{
			case GameMode.EventDungeon:
				if (DataManager.instance.UdEventDungeonInfo.ContainsKey(stageKey))
				{
					currentValue = DataManager.instance.UdEventDungeonInfo[stageKey].clearCount;
				}							
				break;
			default:
				if (DataManager.instance.UdQuestInfo.ContainsKey(stageKey))
				{
					currentValue = DataManager.instance.UdQuestInfo[stageKey].clearCount;
				}
				break;
			}
			break;
		case SubQuestType.No_Death:
			// Objectives of the never-happens kind start true and their handler turns them false.
			_success = true;
			gameController.onUnitDie += new EvriViaUnit.DieEventDelegate(_NoDeath);
			break;
		case SubQuestType.NoCC:
			_success = true;
			gameController.onStartCC += new EvriViaUnit.CrowdControlEventDelegate(_NoCC);
			break;
		case SubQuestType.Not_Using_Skill:
			_success = true;
			gameController.onStartSkill += new EvriViaUnit.SkillEventDelegate(_NotUsingSkill);
			break;
		case SubQuestType.Personnel_Limit:
			// Decided once at setup: e.g. a party of 4 with a target of 5 succeeds.
			currentValue = gameController.playManager.myParty.members.Count;
			_success = (currentValue <= targetValue);
			break;
		// Left false here; _OnGameClear compares playTime with targetValue.
		case SubQuestType.Time_Limit:
			break;
		case SubQuestType.Class_Limit:
			_success = true;
			// targetValue holds a job code, and one party member of that job fails the objective.
			List<EvriViaUnit> party = gameController.playManager.myParty.members;
			foreach(EvriViaUnit unit in party)
			{
				//이 클래스가 섞여 있으면 실패!!
				if(unit.job == (CytaTec.JobType)targetValue)
					_success = false;
			}
			break;
		case SubQuestType.Using_Skill:
			currentValue = 0;
			_success = false;
			gameController.onStartSkill += new EvriViaUnit.SkillEventDelegate(_UsingSkill);
			break;
		}

	}

	private void _OnGameClear(bool clear)
	{
		_stageClear = clear;
		// A failed clear sets _stageClear false, which alone makes success false.
		if (!clear)
			return;

		if (type == SubQuestType.Clear_Counting)
		{
			// This clear is counted too: with 2 stored clears and a target of 3, 2 + 1 >= 3
			// succeeds.
			_success = currentValue + 1 >= targetValue; 
		}
		else if (type == SubQuestType.Time_Limit)
		{
			_success = gameController.playManager.playTime <= targetValue;
		}
	}

	private void _NoDeath(EvriViaUnit me, EvriViaUnit from)
	{
		if (CheckPlayerUnit(me) == false)
			return;
		_success = false;
	}

	private void _NotUsingSkill(EvriViaUnit me, int skillID, EvriViaUnit.SkillTargetBufferInfo info, bool isCritical)
	{
		if (CheckPlayerUnit(me) == false)
			return;
		// Only the unit's two active skill slots count; other skill ids leave the result
		// unchanged.
		if (me.activeSkillId01 == skillID || me.activeSkillId02 == skillID)
		{
			_success = false;
		}
	}

	private void _UsingSkill(EvriViaUnit me, int skillID, EvriViaUnit.SkillTargetBufferInfo info, bool isCritical)
	{
		if (CheckPlayerUnit(me) == false)
			return;
		if (me.activeSkillId01 == skillID || me.activeSkillId02 == skillID)
		{
			currentValue++;
			// e.g. with a target of 2, the second matching cast sets success.
			_success = currentValue >= targetValue;
		}
	}

	private void _NoCC(EvriViaUnit me, EvriViaUnit.CrowdControlType cc)
	{
		if (CheckPlayerUnit(me) == false)
			return;

		//듀러블과 무적은 실패로 처리하지 않는다.
		if (cc != EvriViaUnit.CrowdControlType.Durable &&
			cc != EvriViaUnit.CrowdControlType.Invincible)
		{
			_success = false;
		}	
	}

	/// <summary>
	/// 플레이어의 유닛인가?
	/// </summary>
	/// <param name="unit">체크할 유닛</param>
	/// <returns>조건을 통과했다면 true</returns>
	private bool CheckPlayerUnit(EvriViaUnit unit)
	{
		//매혹된 유닛과 미니언은 제외 시킨다
		return unit.IsPlayerUnit() && unit.isCharmed == false && unit.IsMinion() == false;
	}
}

using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security;
using System.Security.Cryptography;

using Newtonsoft.Json;


/// <summary>
/// 게임에 사용되는 데이터 목록을 가진다.
/// 단, Resources 폴더를 사용하지 않는형태로 아이템을 제작한다.
/// </summary>
public class DataManager : MonoBehaviour {

	#region User

	public UdUser				UdUserInfo;					// 유저 정보			
	public UdStamina			UdStaminaInfo;				// 스테미나 정보
	public UdBooster			UdBoosterInfo;				// 부스터 정보
	public UdLastPlayed			UdLastPlayedInfo;			// 마지막 플레이 정보 
	public UdMaxPlayed			UdMaxPlayedInfo;				// 최대 플레이 정보
	public UdAttention			UdAttentionInfo;				// 세력도 정보
	public UdDimension			UdDimensionInfo;				// 차원 던전 정보
	/// <summary>
	/// Kept sorted by unitSeq by InitUdDimensionUnitInfo, because GetUdDimensionUnit
	/// binary-searches it; assigning it directly without sorting breaks those lookups.
	/// </summary>
	public UdDimensionUnit[]	UdDimensionUnitInfo = null;			// 차원 던전의 유닛 정보
	public UdDailyDungeonSchedule UdDailyDungeonScheduleInfo = null;// 일일 던전 스캐줄 정보
	public UdRaid				UdRaid;						// 레이드 정보
	public UdRaidInfo			UdRaidInfo;					// 레이드 상세 정보
	public UdBoss				UdBoss;						// 보스 정보
	public UnitStoreList[]		UdUnitStoreListInfo = null;			// 유닛 상점 목록 정보
	public GdItemStore[]		UdItemStoreListInfo = null;			// 아이템 상점 목록 정보
	public GdEquipStore[]		UdEquipStoreListInfo = null;		// 장비 상점 목록 정보
	public UdMissionGeneral[]	UdMissionGeneralInfo = null;		// 일반 미션 목록 정보
	public UdMissionPeriod[]	UdMissionPeriodInfo = null;			// 기간 미션 목록 정보
	public UdIntrusion			UdIntrusionInfo;				// 침공 정보
	public BravelyChronicle.InviteIntrusion inviteIntrusionInfo = null; // 침공 초대 정보
	public UdArena				UdArenaInfo;					// 아레나 정보
	public int					userArenaScore = 0;					// 아레나의 유저 점수
	public int					userArenaRanking = 0;				// 아레나의 유저 랭킹
	public int					userArenaAddScore = 0;				// 아레나의 추가될 유저 점수
	public ArenaMatchInfo		arenaMatchInfo = null;				// 아레나 상대 정보
	/// <summary>
	/// Read by CheckOpenContent, which matches entries by their lowercased contentName; it must be
	/// assigned before that call.
	/// </summary>
	public ContentButtonInfo[] openContentButton = null;
	#endregion
	#region Game

	/// <summary>
	/// Each table collection below is filled by InitGameData under its lowercase table name and
	/// starts empty, so lookups made before loading return default rows.
	/// </summary>
	public GdDataCollection<GdClassEquip>			GdClassEquipInfo = new GdDataCollection<GdClassEquip>();						// 아이템 클래스 정보
	public GdDataCollection<GdEquip>				GdEquipInfo = new GdDataCollection<GdEquip>();									// 장비 정보
	public GdDataCollection<GdEquipAttr>			GdEquipAttrInfo = new GdDataCollection<GdEquipAttr>();							// 장비 속성 정보
	public GdDataCollection<GdEquipGrade>			GdEquipGradeInfo = new GdDataCollection<GdEquipGrade>();						// 등급별 장비 정보
	public GdDataCollection<GdEquipProduction>		GdEquipProductionInfo = new GdDataCollection<GdEquipProduction>();				// 장비 제작 정보
	public GdDataCollection<GdEquipSpecialAttrList>	GdEquipSpecialAttrListInfo = new GdDataCollection<GdEquipSpecialAttrList>();	// 특수 옵션 리스트 정보
	public GdDataCollection<GdTownLevelUp>			GdTownLevelUpInfo = new GdDataCollection<GdTownLevelUp>();						// 성 레벨 업 정보
	public GdDataCollection<GdTownMarket>			GdTownMarketInfo = new GdDataCollection<GdTownMarket>();						// 상점 정보
	public GdDataCollection<GdTownStructure>		GdTownStructureInfo = new GdDataCollection<GdTownStructure>();					// 건축물 정보
	public GdDataCollection<GdTownStructureAbility>	GdTownStructureAbilityInfo = new GdDataCollection<GdTownStructureAbility>();	// 건축물 능력치 정보
	public GdDataCollection<GdTownStructureLimit>	GdTownStructureLimitInfo = new GdDataCollection<GdTownStructureLimit>();		// 건축물 등급 제한 정보
	/// <summary>
	/// Its per-difficulty last-zone cache is filled only by InitCache, which needs this table,
	/// GdStageInfo and GdQuestInfo already loaded.
	/// </summary>
	public GdZoneCollection							GdZoneInfo = new GdZoneCollection();											// 지역 정보
	public GdDataCollection<GdStage>				GdStageInfo = new GdDataCollection<GdStage>();									// 스테이지 정보
	public GdDataCollection<GdQuest>				GdQuestInfo = new GdDataCollection<GdQuest>();									// 퀘스트 정보
	public GdDataCollection<GdQuestSub>				GdQuestSubInfo = new GdDataCollection<GdQuestSub>();							// 서브 퀘스트 정보
	public GdDataCollection<GdScenarioSetting>		GdScenarioSettingInfo = new GdDataCollection<GdScenarioSetting>();				// 시니러스 설정 정보
	public GdDataCollection<GdDailyDungeon>			GdDailyDungeonInfo = new GdDataCollection<GdDailyDungeon>();					// 일일 던전 정보
	public GdDataCollection<GdDungeonLimitedRank>	GdDungeonLimitedRankInfo = new GdDataCollection<GdDungeonLimitedRank>();		// 던전제한 랭크 정보
	public GdDataCollection<GdRaidDungeon>			GdRaidDungeonInfo = new GdDataCollection<GdRaidDungeon>();						// 레이드 던전 정보
	public GdDataCollection<GdRaidDungeonList>		GdRaidDungeonListInfo = new GdDataCollection<GdRaidDungeonList>();				// 레이드 던전 목록 정보
	public GdDataCollection<GdSpecialDungeonSchedule> GdSpecialDungeonScheduleInfo = new GdDataCollection<GdSpecialDungeonSchedule>();	// 스페셜 던전 스캐줄 정보
	public GdDataCollection<GdDailyDungeonSchedule>	GdDailyDungeonScheduleInfo = new GdDataCollection<GdDailyDungeonSchedule>();		// 일일 던전 스캐줄 정보
	public GdDataCollection<GdDailyDungeonPlayCount> GdDailyDungeonPlayCount = new GdDataCollection<GdDailyDungeonPlayCount>();			// 일일 던전 입장 횟수 정보
	public GdDataCollection<GdItem>					GdItemInfo = new GdDataCollection<GdItem>();									// 아이템 정보
	public GdDataCollection<GdDropSet>				GdDropSetInfo = new GdDataCollection<GdDropSet>();								// 드랍 정보
	public GdDataCollection<GdItemStore>			GdItemStoreInfo = new GdDataCollection<GdItemStore>();							// 아이템 상점 정보
	public GdDataCollection<GdUnit>					GdUnitInfo = new GdDataCollection<GdUnit>();									// 유닛 정보
	public GdDataCollection<GdUnitEvolution>		GdUnitEvolutionInfo = new GdDataCollection<GdUnitEvolution>();					// 유닛 진화 정보
	public GdDataCollection<GdUnitGradeCost>		GdUnitGradeCostInfo = new GdDataCollection<GdUnitGradeCost>();					// 유닛 등급 비용 정보
	public GdDataCollection<GdUnitLevelExp>			GdUnitLevelExpInfo = new GdDataCollection<GdUnitLevelExp>();					// 유닛 레벨 획득경험치 정보
	public GdDataCollection<GdUnitSkillCost>		GdUnitSkillCostInfo = new GdDataCollection<GdUnitSkillCost>();					// 유닛 스킬 등급 비용 정보
	public GdDataCollection<GdUnitStatusValue>		GdUnitStatusValueInfo = new GdDataCollection<GdUnitStatusValue>();				// 유닛 능력치 상한 정보
	public GdDataCollection<GdUnitSell>				GdUnitSellInfo = new GdDataCollection<GdUnitSell>();							// 유닛 판매 정보
	public GdDataCollection<GdFriendUnit>			GdFriendUnitInfo = new GdDataCollection<GdFriendUnit>();						// 지원 유닛 정보
	public GdDataCollection<GdNpc>					GdNpcInfo = new GdDataCollection<GdNpc>();										// Npc 정보
	public GdDataCollection<GdMonsterGroup>			GdMonsterGroupInfo = new GdDataCollection<GdMonsterGroup>();					// 몬스터 그룹 정보
	public GdDataCollection<GdMonsterWave>			GdMonsterWaveInfo = new GdDataCollection<GdMonsterWave>();						// 몬스터 WAVE 정보
	public GdDataCollection<GdUserRankExp>			GdUserRankExpInfo = new GdDataCollection<GdUserRankExp>();						// 유저 랭크 정보
	public GdDataCollection<GdStaminaMax>			GdStaminaMaxInfo = new GdDataCollection<GdStaminaMax>();						// 유저 스테미나 횟수 정보
	public GdDataCollection<GdUnitGroup>			GdUnitGroupInfo = new GdDataCollection<GdUnitGroup>();							// 유닛 그룹 정보
	public GdDataCollection<GdEquipGroup>			GdEquipGroupInfo = new GdDataCollection<GdEquipGroup>();						// 장비 그룹 정보
	public GdDataCollection<GdStoreEquipData>		GdStoreEquipDataInfo = new GdDataCollection<GdStoreEquipData>();				// 인벤토리에 장비 데이터.
	/// <summary>
	/// Adds diaList and packageList filtered views beside the normal id lookup.
	/// </summary>
	public GdStoreDiaCollection						GdStoreDiaInfo = new GdStoreDiaCollection();									// 상점 다이아 정보
	public GdDataCollection<GdEvent>				GdEventInfo = new GdDataCollection<GdEvent>();									// 이벤트
	public GdDataCollection<GdUnitStore>			GdUnitStoreInfo = new GdDataCollection<GdUnitStore>();							// 유닛 스토어
	public GdDataCollection<GdEquipStore>			GdEquipStoreInfo = new GdDataCollection<GdEquipStore>();						// 장비 스토어
	/// <summary>
	/// Besides the id lookup, its Set also builds a stage numbering over the nextStageId chain.
	/// </summary>
	public GdDimensionCollection					GdDimensionInfo = new GdDimensionCollection();									// 차원 스테이지 정보
	public GdDataCollection<GdDimensionUnitList>	GdDimensionUnitListInfo = new GdDataCollection<GdDimensionUnitList>();			// 차원 스테이지 정보
	public GdDataCollection<GdMissionPeriod>		GdMissionPeriodInfo = new GdDataCollection<GdMissionPeriod>();					// 기간 미션 정보
	public GdDataCollection<GdMissionGeneral>		GdMissionGeneralInfo = new GdDataCollection<GdMissionGeneral>();				// 일반 미션 정보
	public GdDataCollection<GdBossDungeon>			GdBossDungeonInfo = new GdDataCollection<GdBossDungeon>();						// 보스 던전 정보
	public GdDataCollection<GdBossDungeonList>		GdBossDungeonListInfo = new GdDataCollection<GdBossDungeonList>();				// 보스 던전 목록 정보
	public GdDataCollection<GdFormation>			GdFormationInfo = new GdDataCollection<GdFormation>();							// 포메이션 정보
	public GdDataCollection<GdFormationSet>			GdFormationSetInfo = new GdDataCollection<GdFormationSet>();					// 포메이션 기본설정 정보
	public GdDataCollection<GdUnitInven>			GdUnitInvenInfo = new GdDataCollection<GdUnitInven>();							// 유닛 가방 정보
	public GdDataCollection<GdEquipTemperCost>		GdEquipTemperCostInfo = new GdDataCollection<GdEquipTemperCost>();				// 장비 물방 정보
	public GdDataCollection<GdUnitEnchant>			GdUnitEnchantInfo = new GdDataCollection<GdUnitEnchant>();						// 대장간 소재정보
	public GdDataCollection<GdUnitEnchantCost>		GdUnitEnchantCostInfo = new GdDataCollection<GdUnitEnchantCost>();				// 대장간 가격정보
	public GdDataCollection<GdIntrusion>			GdIntrusionInfo = new GdDataCollection<GdIntrusion>();							// 침공 이벤트 정보
	public GdDataCollection<GdIntrusionRewardRate>	GdIntrusionRewardRateInfo = new GdDataCollection<GdIntrusionRewardRate>();		// 침공 이벤트 보상 등급 정보
	public GdDataCollection<GdAttention>			GdAttentionInfo = new GdDataCollection<GdAttention>();							// 세력도 정보
	/// <summary>
	/// Also offers IsValid and Filter for checking or masking chat text against the loaded words.
	/// </summary>
	public GdMessageFilterCollection 				GdMessageFilterInfo = new GdMessageFilterCollection();							// 파티 채팅 금지 문자 
	public GdDataCollection<GdMessage>				GdMessageInfo = new GdDataCollection<GdMessage>();								// 메세지 정보
	public GdDataCollection<GdBannerOption>			GdBannerOptionInfo = new GdDataCollection<GdBannerOption>();					// 배너 정보
	public GdDataCollection<GdRankingReward>		GdRankingRewardInfo = new GdDataCollection<GdRankingReward>();					// 랭킹 보상 정보
	public GdDataCollection<GdShortCut>				GdShortCutInfo = new GdDataCollection<GdShortCut>();							// 바로가기 정보
	public GdDataCollection<GdArena>				GdArenaInfo = new GdDataCollection<GdArena>();									// 아레나 정보
	public GdDataCollection<GdArenaScore>			GdArenaScoreInfo = new GdDataCollection<GdArenaScore>();						// 아레나 점수 정보
	#endregion
	#region User

	/// <summary>
	/// Filled by UpdateUdEvent, which also copies type 1 and type 5 events into stepUpUnitData and
	/// stepUpEquipData.
	/// </summary>
	public Dictionary<long, UdEvent>				UdEventInfo = new Dictionary<long, UdEvent>();									// 이벤트
	public Dictionary<long, UdUnit>					UdUnitInfo = new Dictionary<long, UdUnit>(8);									// 유저 보유 유닛 정보 키는 unitSeq
	public Dictionary<int, UdZone>					UdZoneInfo = new Dictionary<int, UdZone>();										// 유저 지역 정보
	public Dictionary<int, UdStage>					UdStageInfo = new Dictionary<int, UdStage>();									// 유저 스테이지 정보
	public Dictionary<int, UdQuest>					UdQuestInfo = new Dictionary<int, UdQuest>();									// 유저 퀘스트 정보
	/// <summary>
	/// Each list holds one quest's sub-quests and is kept sorted by questSubId by
	/// UpdateUdQuestSubInfo.
	/// </summary>
	public Dictionary<int, List<UdQuestSub>>		UdQuestSubInfo = new Dictionary<int, List<UdQuestSub>>();						// 유저 서브 퀘스트 정보
	/// <summary>
	/// Keyed by itemId rather than a sequence number, so each item id has one entry whose itemCount
	/// is the amount held.
	/// </summary>
	public Dictionary<long, UdItem>					UdItemInfo = new Dictionary<long, UdItem>();									// 컨슘 정보
	public Dictionary<long, UdEquip>				UdEquipInfo = new Dictionary<long, UdEquip>();									// 유저 보유 장비 정보
	public Dictionary<int, UdScroll>				UdScrollInfo = new Dictionary<int, UdScroll>();									// 스크롤 정보
	public Dictionary<long, UdTownStructure> 		udTownStructureInfo = new Dictionary<long, UdTownStructure>();					// 유저가 보유하고 있는 모든 건축물 정보
	public Dictionary<long, UdTown>					UdTownInfo = new Dictionary<long, UdTown>();									// 유저가 보유하고 있는 도시 정보
	public Dictionary<SPDungeonType, UdDailyDungeonSchedule> UdDailyDungeonScheduleList = new Dictionary<SPDungeonType, UdDailyDungeonSchedule>();	// 일일 던전 계산된 정보 계산 끝난 후 정보가 들어감
	public Dictionary<int, UdFormation>				UdFormationInfo = new Dictionary<int, UdFormation>();							// 유저 포메이션 정보 키는 formationId
	public Dictionary<string, UdFriend>				UdFriendInfo = new Dictionary<string, UdFriend>();								// 유저 친구 정보
	/// <summary>
	/// Rebuilt by SetUdBattleFriendInfo; the entry under key "0" gets its unit from
	/// GdFriendUnitInfo.
	/// </summary>
	public Dictionary<string, UdFriend>				UdBattleFriendInfo = new Dictionary<string, UdFriend>();						// 배틀용 유저 친구(지원자) 정보
	public Dictionary<string, UdFriend>				UdFriendRequestList = new Dictionary<string, UdFriend>();						// 유저 친구신청 리스트
	public Dictionary<string, UdFriend>				UdFriendWaitingList = new Dictionary<string, UdFriend>();						// 유저 친구요청 리스트
	public Dictionary<string, UdIntrusionMember>	UdIntrusionMemberList = new Dictionary<string, UdIntrusionMember>();			// 침공 멤버 리스트
	public Dictionary<string, UdIntrusionMemberDomain>	UdIntrusionMemberDomainList = new Dictionary<string, UdIntrusionMemberDomain>();				// 침공 멤버 진영 리스트
	public Dictionary<int, UdDungeonSchedule>		udEventDungeonSchedule = new Dictionary<int, UdDungeonSchedule>();				// 이벤트 던전 관련 정보
	public Dictionary<int, UdEventDungeon>			UdEventDungeonInfo = new Dictionary<int, UdEventDungeon>();						// 이벤트 던전 정보
	
	/// <summary>
	/// 유닛(전투)과 UdUnit 정보 바인딩 정보
	/// 키 : EvriViaUnit.id, 값 : UdUnit
	/// </summary>
	private Dictionary<int, UdUnit>					_UdUnitBindInfo = new Dictionary<int, UdUnit>();
	/// <summary>
	/// Same role as _UdUnitBindInfo but for NPC rows; a unit id is bound in at most one of the two
	/// maps, because both Bind methods remove it from both first.
	/// </summary>
	private Dictionary<int, GdNpc>					_GdNpcUnitBindInfo = new Dictionary<int, GdNpc>();
	/// <summary>
	/// Filled by UpdateUdEvent with type 1 events keyed by eventId; InitUdEvent only resets
	/// UdEventInfo, so entries here persist across reloads.
	/// </summary>
	public Dictionary<int, UdEvent> stepUpUnitData = new Dictionary<int, UdEvent>();
	public Dictionary<int, UdEvent> stepUpEquipData = new Dictionary<int, UdEvent>();
	/// <summary>
	/// Built lazily from GdEventInfo on the first GetUnitStepUpGdEventData call and not rebuilt
	/// afterwards, so it reflects the event table as loaded at that moment.
	/// </summary>
	public Dictionary<int, GdEvent> gdStepUpUnitData = null;
	public Dictionary<int, GdEvent> gdStepUpEquipData = null;

	#endregion
	
	#region static,instance

	/// <summary>
	/// Set by the instance getter and cleared in OnDestroy; static so every caller shares one
	/// manager.
	/// </summary>
	static DataManager _instance;
	/// <summary>
	/// Filled by deviceUuid on first read.
	/// </summary>
	static string _deviceUuid;
	/// <summary>
	/// Persistent data path with a trailing slash, cached once and shared by every file helper.
	/// </summary>
	static string _devicePath;

	/// <summary>
	/// Resolves the manager lazily: first a DataManager already present in the loaded scenes,
	/// otherwise a new hidden GameObject.
	/// </summary>
	public static DataManager instance {
		get {
			if(_instance == null) {
				_instance = UnityEngine.Object.FindObjectOfType<DataManager>();

                if (_instance == null)
                {
					var inst = new GameObject("DataManager");
					inst.hideFlags = HideFlags.HideInHierarchy;
					// Only a manager created here is marked to survive scene loads; one found in a
					// scene keeps that scene's lifetime.
					DontDestroyOnLoad(inst);
					_instance = inst.AddComponent<DataManager>();
				}
			}

			return _instance;
		}
	}

	#endregion


	/// <summary>
	/// Null JSON values are skipped instead of assigned, so table rows keep their default field
	/// values wherever the data holds null.
	/// </summary>
	private static JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings {
		NullValueHandling = NullValueHandling.Ignore
	};

	/// <summary>
	/// Mixed into the text that Key and Salt build for deriving the file cipher key; changing it
	/// makes every stored game-data file unreadable.
	/// </summary>
	private const string _secureKey = "SECURE_KEY_PLACEHOLDER";
	
	/// <summary>
	/// 컨텐츠 오픈 여부를 확인하는 함수.
	/// </summary>
	/// <param name="content">Content.</param>
	public bool CheckOpenContent(UdEventDungeon.Contents content)
	{
		// Scans linearly; the first entry whose lowercased contentName equals the enum member's
		// name text decides the result, and no match gives false.
		for(int i = 0; i < openContentButton.Length; i++){
			if(openContentButton[i].contentName.ToLower() == content.ToString()){
				return openContentButton[i].IsOpen();
			}
		}
		return false;
	}

	/// <summary>
	/// EvriViaUnit.name 값과 JSON 키에 해당하는 UdUnit.UnitName  값이 미묘하게 다른 경우가 있기 때문에
	/// 임시방편으로 바인딩 정보를 따로 가지고 있어야 한다. EvriViaUnit.id 값을 키로 한다.
	/// </summary>
	public void BindUnitAndUdUnitInfo(EvriViaUnit unit, UdUnit udUnit) {
		// A null unit is ignored. Both bindings are removed before adding, so rebinding a unit id
		// to a UdUnit drops any NPC binding it had, and a udUnit with unitId 0 only clears.
		if(unit != null) {
			_UdUnitBindInfo.Remove(unit.id);
			_GdNpcUnitBindInfo.Remove(unit.id);
			if(udUnit.unitId != 0) {
				_UdUnitBindInfo[unit.id] = udUnit;
			}
		}
	}
	
	/// <summary>
	/// 전투에 등장한 EvriViaUnit 에 해당하는 UdUnit 정보를 얻는다
	/// </summary>
	public UdUnit GetUdUnitOfUnit(EvriViaUnit unit) {
		UdUnit udUnit = default(UdUnit);
		// TryGetValue leaves default(UdUnit) on a miss, so unbound or NPC-bound units give a value
		// whose unitId is 0.
		_UdUnitBindInfo.TryGetValue(unit.id, out udUnit);
		return udUnit;
	}

	/// <summary>
	/// EvriViaUnit.name 값과 JSON 키에 해당하는 GdNpc.key.eng  값이 미묘하게 다른 경우가 있기 때문에
	/// 임시방편으로 바인딩 정보를 따로 가지고 있어야 한다. EvriViaUnit.id 값을 키로 한다.
	/// </summary>
	public void BindUnitAndGdNpcInfo(EvriViaUnit unit, GdNpc gdNpc) {
		// Mirror of BindUnitAndUdUnitInfo: clears both maps for the unit id, then stores the NPC
		// only when gdNpc.id is nonzero.
		if(unit != null) {
			_UdUnitBindInfo.Remove(unit.id);
			_GdNpcUnitBindInfo.Remove(unit.id);
			if(gdNpc.id != 0) {
				_GdNpcUnitBindInfo[unit.id] = gdNpc;
			}
		}
	}
	
	/// <summary>
	/// 전투에 등장한 EvriViaUnit 에 해당하는 GdNpc 정보를 얻는다
	/// </summary>
	public GdNpc GetGdNpcOfUnit(EvriViaUnit unit) {
		GdNpc gdNpc = default(GdNpc);
		// A miss leaves default(GdNpc), whose id is 0.
		_GdNpcUnitBindInfo.TryGetValue(unit.id, out gdNpc);
		return gdNpc;
	}
	
	#region Init/Insert/Update UdFriendInfo
	
	/// <summary>
	/// Rebuilds the friend list from three server arrays: friends first, then each unit and equip
	/// is attached to the friend whose friendSNo it carries.
	/// </summary>
	public void SetUdFriendInfo(UdFriend[] friends, UdUnit[] units, UdEquip[] equips) {
		UdFriendInfo.Clear();
		if(friends != null) {
			foreach(var data in friends) {
				// Dictionary.Add throws on a repeated friendSNo, so the server list must hold each
				// friend once.
				UdFriendInfo.Add(data.friendSNo, data);
			}
		}
		
		if(units != null && UdFriendInfo != null) {
			foreach(var data in units) {
				// Units with an empty friendSNo or one not in the friend list are dropped.
				if(!string.IsNullOrEmpty(data.friendSNo) && UdFriendInfo.ContainsKey(data.friendSNo)) {
					UdFriend udFriend = UdFriendInfo[data.friendSNo];
					udFriend.SetUnit(data);
					// Storing back keeps the change when UdFriend is a value type, since the
					// dictionary read returns a copy.
					UdFriendInfo[data.friendSNo] = udFriend;
				}
			}
		}
		
		if(equips != null && UdFriendInfo != null) {
			foreach(var data in equips) {
				if(!string.IsNullOrEmpty(data.friendSNo) && UdFriendInfo.ContainsKey(data.friendSNo)) {
					UdFriend udFriend = UdFriendInfo[data.friendSNo];
					// AddEquip is called per equip, so one friend can collect several equips from
					// the array.
					udFriend.AddEquip(data);
					UdFriendInfo[data.friendSNo] = udFriend;
				}
			}
		}
	}

	/// <summary>
	/// Same rebuild as SetUdFriendInfo but for battle support candidates, with an extra step that
	/// fills the entry keyed "0" from the friend unit table.
	/// </summary>
	public void SetUdBattleFriendInfo(UdFriend[] friends, UdUnit[] units, UdEquip[] equips) {
		UdBattleFriendInfo.Clear();
		if(friends != null) {
			foreach(var data in friends) {
				UdBattleFriendInfo.Add(data.friendSNo, data);
			}
		}

		if(UdBattleFriendInfo.ContainsKey("0")) {
			UdFriend myUdFriend = UdBattleFriendInfo["0"];
			// Linear scan of GdFriendUnitInfo for the first row whose unitId equals the entry's
			// unitId; that row is converted to UdUnit and set as the entry's unit, and with no
			// match the entry stays as received.
			for(int idx = 0; idx < GdFriendUnitInfo.Count; idx++) {
				GdFriendUnit fu = DataManager.instance.GdFriendUnitInfo.list[idx];
				if(fu.unitId == myUdFriend.unitId) {
					myUdFriend.SetUnit((UdUnit)fu);
					break;
				}
			}
			// Written back before the server units below are applied, so a server unit with the
			// same friendSNo can still replace it.
			UdBattleFriendInfo["0"] = myUdFriend;
		}

		if(units != null) {
			foreach(var data in units) {
				// Same attach rule as in SetUdFriendInfo: empty or unknown friendSNo values are
				// dropped.
				if(!string.IsNullOrEmpty(data.friendSNo) && UdBattleFriendInfo.ContainsKey(data.friendSNo)) {
					UdFriend udFriend = UdBattleFriendInfo[data.friendSNo];
					udFriend.SetUnit(data);
					UdBattleFriendInfo[data.friendSNo] = udFriend;
				}
			}
		}
		
		if(equips != null) {
			foreach(var data in equips) {
				if(!string.IsNullOrEmpty(data.friendSNo) && UdBattleFriendInfo.ContainsKey(data.friendSNo)) {
					UdFriend udFriend = UdBattleFriendInfo[data.friendSNo];
					udFriend.AddEquip(data);
					UdBattleFriendInfo[data.friendSNo] = udFriend;
				}
			}
		}
	}
	
	/// <summary>
	/// Replaces the list wholesale; a null array leaves it empty, and a repeated friendSNo throws
	/// from Dictionary.Add.
	/// </summary>
	public void SetUdFriendRequestList(UdFriend[] friends) {
		UdFriendRequestList.Clear();
		if(friends != null) {
			foreach(var data in friends) {
				UdFriendRequestList.Add(data.friendSNo, data);
			}
		}
	}
	
	/// <summary>
	/// Same rebuild rule as SetUdFriendRequestList, for the other pending list.
	/// </summary>
	public void SetUdFriendWaitingList(UdFriend[] friends) {
		UdFriendWaitingList.Clear();
		if(friends != null) {
			foreach(var data in friends) {
				UdFriendWaitingList.Add(data.friendSNo, data);
			}
		}
	}
	
	/// <summary>
	/// True when sNo appears in any of the waiting, request or friend lists, checked in that order.
	/// </summary>
	public bool CheckContainsFriendList(string sNo) {
		if(UdFriendWaitingList != null && UdFriendWaitingList.ContainsKey(sNo)) {
			return true;
		}
		if(UdFriendRequestList != null && UdFriendRequestList.ContainsKey(sNo)) {
			return true;
		}
		if(UdFriendInfo != null && UdFriendInfo.ContainsKey(sNo)) {
			return true;
		}

		return false;
	}
	
	#endregion

	/// <summary>
	/// Loads one table by name; the switch compares the lowercased name, while the spelling as
	/// given is passed on and becomes the file name. An unknown name does nothing.
	/// </summary>
	public void InitGameData(string tableName) {
		switch(tableName.ToLower()) {
		case "gdclassequip":				_LoadGameData(tableName, GdClassEquipInfo			); break;
		case "gdequip":						_LoadGameData(tableName, GdEquipInfo				); break;
		case "gdequipattr":					_LoadGameData(tableName, GdEquipAttrInfo			); break;
		case "gdequipgrade":				_LoadGameData(tableName, GdEquipGradeInfo			); break;
		case "gdequipproduction":			_LoadGameData(tableName, GdEquipProductionInfo		); break;
		case "gdequipspecialattrlist":		_LoadGameData(tableName, GdEquipSpecialAttrListInfo	); break;
		case "gditem":						_LoadGameData(tableName, GdItemInfo					); break;
		case "gddropset":					_LoadGameData(tableName, GdDropSetInfo				); break;
		case "gditemstore":					_LoadGameData(tableName, GdItemStoreInfo			); break;
		case "gdtownlevelup":				_LoadGameData(tableName, GdTownLevelUpInfo			); break;
		case "gdtownmarket":				_LoadGameData(tableName, GdTownMarketInfo			); break;
		case "gdtownstructure":				_LoadGameData(tableName, GdTownStructureInfo		); break;
		case "gdtownstructureability":		_LoadGameData(tableName, GdTownStructureAbilityInfo	); break;
		case "gdtownstructurelimit":		_LoadGameData(tableName, GdTownStructureLimitInfo	); break;
		case "gdzone":						_LoadGameData(tableName, GdZoneInfo					); break;
		case "gdstage":						_LoadGameData(tableName, GdStageInfo				); break;
		case "gdquest":						_LoadGameData(tableName, GdQuestInfo				); break;
		case "gdquestsub":					_LoadGameData(tableName, GdQuestSubInfo				); break;
		case "gdscenariosetting":			_LoadGameData(tableName, GdScenarioSettingInfo		); break;
		case "gddailydungeon":				_LoadGameData(tableName, GdDailyDungeonInfo			); break;
		case "gddungeonlimitedrank":		_LoadGameData(tableName, GdDungeonLimitedRankInfo	); break;
		case "gdraiddungeon":				_LoadGameData(tableName, GdRaidDungeonInfo			); break;
		case "gdraiddungeonlist":			_LoadGameData(tableName, GdRaidDungeonListInfo		); break;
		case "gdspecialdungeonschedule":	_LoadGameData(tableName, GdSpecialDungeonScheduleInfo); break;
		case "gddailydungeonschedule":		_LoadGameData(tableName, GdDailyDungeonScheduleInfo	); break;
		case "gddailydungeonplaycount":		_LoadGameData(tableName, GdDailyDungeonPlayCount	); break;
		case "gdunit":						_LoadGameData(tableName, GdUnitInfo					); break;
		case "gdunitevolution":				_LoadGameData(tableName, GdUnitEvolutionInfo		); break;
		case "gdunitgradecost":				_LoadGameData(tableName, GdUnitGradeCostInfo		); break;
		case "gdunitlevelexp":				_LoadGameData(tableName, GdUnitLevelExpInfo			); break;
		case "gdunitskillcost":				_LoadGameData(tableName, GdUnitSkillCostInfo		); break;
		case "gdunitstatusvalue":			_LoadGameData(tableName, GdUnitStatusValueInfo		); break;
		case "gdunitsell":					_LoadGameData(tableName, GdUnitSellInfo				); break;
		case "gdfriendunit":				_LoadGameData(tableName, GdFriendUnitInfo			); break;
		case "gdnpc":						_LoadGameData(tableName, GdNpcInfo					); break;
		case "gdmonstergroup":				_LoadGameData(tableName, GdMonsterGroupInfo			); break;
		case "gdmonsterwave":				_LoadGameData(tableName, GdMonsterWaveInfo			); break;
		case "gduserrankexp":				_LoadGameData(tableName, GdUserRankExpInfo			); break;
		case "gdstaminamax":				_LoadGameData(tableName, GdStaminaMaxInfo			); break;
		case "gdunitgroup":					_LoadGameData(tableName, GdUnitGroupInfo			); break;
		case "gdequipgroup":				_LoadGameData(tableName, GdEquipGroupInfo			); break;
		case "gdstoreequipdata":			_LoadGameData(tableName, GdStoreEquipDataInfo		); break;
		case "gdstoredia":					_LoadGameData(tableName, GdStoreDiaInfo				); break;
		case "gddimension":					_LoadGameData(tableName, GdDimensionInfo			); break;
		case "gddimensionunitlist":			_LoadGameData(tableName, GdDimensionUnitListInfo	); break;
		case "gdmissionperiod":				_LoadGameData(tableName, GdMissionPeriodInfo		); break;
		case "gdmissiongeneral":			_LoadGameData(tableName, GdMissionGeneralInfo		); break;
		case "gdbossdungeon":				_LoadGameData(tableName, GdBossDungeonInfo			); break;
		case "gdbossdungeonlist":			_LoadGameData(tableName, GdBossDungeonListInfo		); break;
		case "gdformation":					_LoadGameData(tableName, GdFormationInfo			); break;
		case "gdformationset":				_LoadGameData(tableName, GdFormationSetInfo			); break;
		case "gdunitinven":					_LoadGameData(tableName, GdUnitInvenInfo			); break;
		case "gdequiptempercost":			_LoadGameData(tableName, GdEquipTemperCostInfo		); break;
		case "gdunitenchant":				_LoadGameData(tableName, GdUnitEnchantInfo			); break;
		case "gdunitenchantcost":			_LoadGameData(tableName, GdUnitEnchantCostInfo		); break;
		case "gdintrusion":					_LoadGameData(tableName, GdIntrusionInfo			); break;
		case "gdintrusionrewardrate":		_LoadGameData(tableName, GdIntrusionRewardRateInfo	); break;
		case "gdattention":					_LoadGameData(tableName, GdAttentionInfo			); break;
		case "gdmessagefilter":				_LoadGameData(tableName, GdMessageFilterInfo		); break;
		case "gdmessage":					_LoadGameData(tableName, GdMessageInfo				); break;
		case "gdevent":						_LoadGameData(tableName, GdEventInfo				); break;
		case "gdunitstore":					_LoadGameData(tableName, GdUnitStoreInfo			); break;
		case "gdequipstore":				_LoadGameData(tableName, GdEquipStoreInfo			); break;
		case "gdbanneroption":				_LoadGameData(tableName, GdBannerOptionInfo			); break;
		case "gdrankingreward":				_LoadGameData(tableName, GdRankingRewardInfo		); break;
		case "gdshortcut":					_LoadGameData(tableName, GdShortCutInfo				); break;
		case "gdarena":						_LoadGameData(tableName, GdArenaInfo				); break;
		case "gdarenascore":				_LoadGameData(tableName, GdArenaScoreInfo			); break;
		}
	}
	
	/// <summary>
	/// The collection is replaced, not merged: JSON that deserializes to null leaves it with a null
	/// list and Count 0.
	/// </summary>
	private void _LoadGameData<T>(string tableName, GdDataCollection<T> dict) where T : struct, GdBase {
		// Reads GameData/<tableName>.bin under the device path and decrypts it with tableName as
		// the key text.
		string json = LoadFileGameData("GameData/", tableName, "bin");
		var container = JsonConvert.DeserializeObject<NetworkManager.ListGameDataResult<T>>(json, _jsonSerializerSettings);
		// Set sorts the rows by id, which every indexer lookup depends on.
		dict.Set(container != null ? container.list : null);
	}
	
	/// <summary>
	/// Reverses SaveFileGameData: raw bytes, then decryption keyed by fileName, then UTF-8 text.
	/// </summary>
	public string LoadFileGameData(string directory, string fileName, string extension = "bin") {
		byte[] savedData = LoadFileBinary(directory, fileName, extension);
		byte[] loadedData = Decode(savedData, fileName);
		string json = Encoding.UTF8.GetString(loadedData);
		return json;
	}
	
	/// <summary>
	/// Encodes the text as UTF-8, encrypts it with a key derived from fileName and writes it under
	/// the GameData/ folder.
	/// </summary>
	public void SaveFileGameData(string newData, string savePath, string fileName, string extension = "bin") {
		byte[] jsonData = Encoding.UTF8.GetBytes(newData);
		byte[] encodedData = Encode(jsonData, fileName);
		this.SaveFileBinary(encodedData, "GameData/", fileName, extension);
	}

	/// <summary>
	/// Key text is the lowercased secret, an underscore, then the uppercased name, so "GdUnit" and
	/// "gdunit" give the same key ending in "_GDUNIT".
	/// </summary>
	public string Key(string key) {
		return string.Format("{0}_{1}", _secureKey.ToLower(), key.ToUpper());
	}
	
	/// <summary>
	/// Salt swaps the case rule: the lowercased name, an underscore, then the uppercased secret, so
	/// it too ignores the name's case.
	/// </summary>
	public string Salt(string key) {
		return string.Format("{0}_{1}", key.ToLower(), _secureKey.ToUpper());
	}
	
	/// <summary>
	/// Rijndael at its default 128-bit block, CBC mode and PKCS7 padding; PBKDF2
	/// (Rfc2898DeriveBytes, 100 iterations) over the Key and Salt texts supplies 48 bytes, the
	/// first 32 as the 256-bit key and the next 16 as the IV.
	/// </summary>
	public byte[] Encode(byte[] data, string key)
	{
		var serviceProvider = new RijndaelManaged();
		string resKey = Key(key);
		string resSalt = Salt(key);
		var deriveBytes = new Rfc2898DeriveBytes(resKey, System.Text.Encoding.UTF8.GetBytes(resSalt), 100);
		// The two GetBytes calls continue one derived stream and must stay in this order; Decode
		// draws them the same way, so changing the order on either side breaks decryption.
		var encryptor = serviceProvider.CreateEncryptor(deriveBytes.GetBytes(32), deriveBytes.GetBytes(16));
		var outputStream = new MemoryStream();
		var inputStream = new CryptoStream(outputStream, encryptor, CryptoStreamMode.Write);
		inputStream.Write(data, 0, data.Length);
		// FlushFinalBlock emits the padded last block; without it the output would lack that block
		// and could not be decrypted.
		inputStream.FlushFinalBlock();
		
		var binaryData = outputStream.ToArray();
		outputStream.Close();
		inputStream.Close();
		return binaryData;
	}
	
	/// <summary>
	/// Inverse of Encode with the same derivation, so the key string must match the one used when
	/// encrypting, apart from letter case.
	/// </summary>
	public byte[] Decode(byte[] data, string key)
	{
		var serviceProvider = new RijndaelManaged();
		string resKey = Key(key);
		string resSalt = Salt(key);
		var deriveBytes = new Rfc2898DeriveBytes(resKey, System.Text.Encoding.UTF8.GetBytes(resSalt), 100);
		var decryptor = serviceProvider.CreateDecryptor(deriveBytes.GetBytes(32), deriveBytes.GetBytes(16));
		var inputStream = new MemoryStream(data);
		var outputStream = new CryptoStream(inputStream, decryptor, CryptoStreamMode.Read);
		// Padding only adds bytes, so the ciphertext length bounds the plaintext; the buffer is
		// then trimmed to the count Read returned.
		var binaryData = new byte[data.Length];
		int readedLength = outputStream.Read(binaryData, 0, binaryData.Length);
		Array.Resize(ref binaryData, readedLength);
		inputStream.Close();
		outputStream.Close();
		return binaryData;
	}
		
	/// <summary>
	/// Returns the Base64 SHA-256 of the file at device path + savePath + fileName + "." +
	/// extension, or an empty string when opening or reading throws an IOException, which includes
	/// a missing file.
	/// </summary>
	public string GetFileHash(string savePath, string fileName, string extension = "bin") {
		string filePath = string.Format("{0}{1}{2}.{3}", this.GetDevicePath(), savePath, fileName, extension);
		var sha256 = SHA256.Create();
		try {
			var fileStream = new FileStream(filePath, FileMode.Open);
			var hash = sha256.ComputeHash(fileStream);
			fileStream.Close();
			return Convert.ToBase64String(hash);
		} catch (IOException ioe) {
			if(Global.useDebugLog) Debug.LogException(ioe);
			return string.Empty;
		}
	}
	
	/// <summary>
	/// 지역 정보를 이용하여 해당 지역 정보에 맞는 스테이지 정보 리스트를 이어서 리턴한다.
	/// </summary>
	/// <param name="difficultyType">난이도 타입</param>
	/// <param name="zoneId">지역 ID</param>
	/// <returns>GdStage[]</returns>
	public GdStage[] GetGdStages(byte difficultyType, int zoneId) {
		GdZone zone = instance.GdZoneInfo[zoneId];
		int stageId = 0;
		if(difficultyType == 1) {
			stageId = zone.easyStageId;
		} else if(difficultyType == 2) {
			stageId = zone.normalStageId;
		} else if(difficultyType == 3) {
			stageId = zone.hardStageId;
		} else if(difficultyType == 4) {
			stageId = zone.sHardStageId;
		}
		List<GdStage> stages = new List<GdStage>();
		int nextId = stageId;
		// At most 100 stages. Example: easyStageId 10, stage 10 has questId 100, quest 100 has
		// stageId 10 and questNext 101, quest 101 has stageId 11, so stage 10 is added and stage
		// 11 is visited next.
		for(int i = 0; i < 100; i++) {
			GdStage stage = instance.GdStageInfo[nextId];
			// Ends on a missing stage (default row, id 0) or once the chain has crossed into
			// another zone.
			if(stage.id == 0 || stage.zoneId != zoneId) {
				break;
			}
			int nextQuestId = stage.questId;
			// The quest walk is capped at 100 steps; the first quest belonging to a different
			// stage names the next stage.
			for(int j = 0; j < 100; j++) {
				GdQuest quest = instance.GdQuestInfo[nextQuestId];
				if(quest.stageId != nextId) {
					nextId = quest.stageId;
					break;
				}
				nextQuestId = quest.questNext;
			}
			stages.Add(stage);
		}

		return stages.ToArray();
	}
	
	/// <summary>
	/// 스테이지 정보,를 이용하여 해당 스테이지 정보에 맞는 퀘스트 정보 리스트를 이어서 리턴한다.
	/// </summary>
	/// <param name="stageId">스테이지 ID</param>
	/// <returns>GdQuest[]</returns>
	public GdQuest[] GetGdQuests(int stageId) {
		var quests = new List<GdQuest>();
		GdStage stage = GdStageInfo[stageId];
		if(stage.questId != 0) {
			int nextId = stage.questId;
			for(int i = 0; i < 100; i++) {
				GdQuest quest = GdQuestInfo[nextId];
				if(quest.id == 0 || quest.stageId != stageId) {
					break;
				}
				quests.Add(quest);
				nextId = quest.questNext;
			}
		}
		return quests.ToArray();
	}
	
	/// <summary>
	/// 퀘스트 정보,를 이용하여 해당 서브퀘스트 정보 리스트를 이어서 리턴한다.
	/// </summary>
	/// <param name="questId">퀘스트 ID</param>
	/// <returns>GdQuestSub[]</returns>
	public GdQuestSub[] GetGdQuestSubs(int questId) {
		GdQuest quest = GdQuestInfo[questId];
		var subs = new List<GdQuestSub>(3);
		if(quest.subQuestId01 != 0) {
			subs.Add(GdQuestSubInfo[quest.subQuestId01]);
		}
		if(quest.subQuestId02 != 0) {
			subs.Add(GdQuestSubInfo[quest.subQuestId02]);
		}
		if(quest.subQuestId03 != 0) {
			subs.Add(GdQuestSubInfo[quest.subQuestId03]);
		}

		return subs.ToArray();
	}
	
	/// <summary>
	/// 드랍셋 정보를 이용하여 해당 드랍셋 정보 리스트를 이어서 리턴한다.
	/// </summary>
	/// <param name="dropSetId">드랍셋 정보</param>
	/// <returns>GdDropSet[]</returns>
	public GdDropSet[] GetGdDropSets(int dropSetId) {
		var dropSets = new List<GdDropSet>();
		bool needReSort = false;
		for(int i = 0, loopTo = GdDropSetInfo.Count; i < loopTo; i++) {
			if(GdDropSetInfo.list[i].dropSetId == dropSetId) {
				dropSets.Add(GdDropSetInfo.list[i]);
				if(dropSets.Count >= 2) {
					// Example: matches with ids 5, 9, 7; at 7 the previous id 9 is larger, so the
					// flag is set and the result becomes 5, 7, 9.
					needReSort = needReSort || dropSets[dropSets.Count - 2].id > GdDropSetInfo.list[i].id;
				}
			}
		}
		if(needReSort) dropSets.Sort(delegate(GdDropSet a, GdDropSet b) { return a.id.CompareTo(b.id); } );
		return dropSets.ToArray();
	}
	
	/// <summary>
	/// 유저의 스테미나 최대치을 리턴한다.
	/// </summary>
	/// <param name="userRank"></param> 
	/// <returns></returns>
	public int GetStaminaMax(int userRank = 0) {
		if(userRank == 0)
			userRank = this.UdUserInfo.userRank;
		int staminaMax = this.GdStaminaMaxInfo[userRank].staminaMax;
		// A missing rank row reads as staminaMax 0, and any value at or below 0 is raised to 1;
		// e.g. a rank absent from the table gives 1.
		if(staminaMax <= 0)
			staminaMax = 1;
		return staminaMax;
	}
	
	/// <summary>
	/// 유저의 마지막 난이도 정보를 리턴한다.
	/// </summary>
	/// <returns></returns>
	public byte GetLastDifficultyType() {
		return this.UdMaxPlayedInfo.difficultyType;
	}
	
	/// <summary>
	/// 유저의 마지막 Zone 정보를 리턴한다.
	/// </summary>
	/// <param name="difficultyType">(Optional) 난이도 타입입니다. 기본값 MaxPlayed에 설정된 값 사용</param>
	/// <returns></returns>
	public int GetLastZone(byte difficultyType = 0) {
		// Needs the zone table loaded, as its first row is read here; both branches below then
		// overwrite the value.
		int lastZone = instance.GdZoneInfo.list[0].id;
		var maxPlayed = instance.UdMaxPlayedInfo;
		if(difficultyType == 0) {
			difficultyType = maxPlayed.difficultyType;
		}
		if(difficultyType == maxPlayed.difficultyType) {
			lastZone = maxPlayed.zoneId;
		} else {
			lastZone = GdZoneInfo.GetLastZoneId(difficultyType);
		}
		return lastZone;
	}

	/// <summary>
	/// Clears the units and reinserts them in init mode, so every loaded unit gets check set.
	/// </summary>
	public void InitUdUnitInfo(UdUnit[] list) {
		this.UdUnitInfo.Clear();
		this.UpdateUdUnitInfo(list, true);
	}
	
	public UdUnit GetUdUnit(long unitSeq) {
		UdUnit udUnit = default(UdUnit);
		if(UdUnitInfo.ContainsKey(unitSeq))
			udUnit = this.UdUnitInfo[unitSeq];
		return udUnit;
	}

	/// <summary>
	/// 유저 유닛 정보를 갱신해준다.
	/// </summary>
	/// <param name="list">유저 유닛 정보</param>
	/// <param name="init">true : 첫전투 후 reauthRequest등 많은 정보가 넘어 올 때 클라가 쓸데없는 작업을 줄이기 위함 (reauthRequest의 경우 "check"이 true인게 많아 서버에 updateUnitListAndEquipListRequest를 보냄), false : 누적된 작업</param>
	public void UpdateUdUnitInfo(UdUnit[] list, bool init = false) {
		if(list != null) {
			for(int i = 0, loopTo = list.Length; i < loopTo; i++) {
				if(list[i].unitSeq != 0) {
					if(init || this.UdUnitInfo.ContainsKey(list[i].unitSeq))
						list[i].check = true;
					this.UdUnitInfo[list[i].unitSeq] = list[i];
				}
			}
		}
	}

	/// <summary>
	/// 유저 유닛 정보 하나를 갱신해준다.
	/// </summary>
	/// <param name="udUnit">유저 유닛 정보</param>
	/// <param name="init">true : 첫전투 후 reauthRequest등 많은 정보가 넘어 올 때 클라가 쓸데없는 작업을 줄이기 위함 (reauthRequest의 경우 "check"이 true인게 많아 서버에 updateUnitListAndEquipListRequest를 보냄), false : 누적된 작업</param>
	public void UpdateUdUnitInfo(UdUnit udUnit, bool init = false) {
		// Same rule as the array overload for one unit; seq 0 is ignored.
		if(udUnit.unitSeq != 0) {
			if(init || UdUnitInfo.ContainsKey(udUnit.unitSeq))
				udUnit.check = true;
			UdUnitInfo[udUnit.unitSeq] = udUnit;
		}
	}
	
	/// <summary>
	/// Clears the items and reinserts in replace mode, so each itemId holds exactly the count sent.
	/// </summary>
	public void InitUdItemInfo(UdItem[] list) {
		UdItemInfo.Clear();
		this.UpdateUdItemInfo(list, false);
	}
	
	/// <summary>
	/// 유저 아이템 정보를 갱신해준다.
	/// </summary>
	/// <param name="list">유저 아이템 정보</param>
	/// <param name="append">true : append, false : replace(default)</param>
	public void UpdateUdItemInfo(UdItem[] list, bool append = false) {
		if(list != null) {
			for(int i = 0, loopTo = list.Length; i < loopTo; i++) {
				if(list[i].itemId != 0) {
					if( append ) {
						if(UdItemInfo.ContainsKey(list[i].itemId)) {
							UdItem item = UdItemInfo[list[i].itemId];
							item.itemCount += list[i].itemCount;
							UdItemInfo[item.itemId] = item;
						}
					} else {
						UdItemInfo[list[i].itemId] = list[i];
					}
				}
			}
		}
	}

	/// <summary>
	/// 유저 아이템 정보 하나를 갱신해준다.
	/// </summary>
	/// <param name="udItem">유저 아이템 정보</param>
	public void UpdateUdItemInfo(UdItem udItem) {
		// Overwrites one item by itemId; itemId 0 is ignored.
		if(udItem.itemId != 0)
			this.UdItemInfo[udItem.itemId] = udItem;
	}
	
	/// <summary>
	/// Clears equips and reinserts them in init mode, setting check on each.
	/// </summary>
	public void InitUdEquipInfo(UdEquip[] list) {
		UdEquipInfo.Clear();
		this.UpdateUdEquipInfo(list, true);
	}

	/// <summary>
	/// 유저 장비 정보를 갱신해준다.
	/// </summary>
	/// <param name="list">유저 장비 정보</param>
	/// <param name="init">true : 첫전투 후 reauthRequest등 많은 정보가 넘어 올 때 클라가 쓸데없는 작업을 줄이기 위함 (reauthRequest의 경우 "check"이 true인게 많아 서버에 updateUnitListAndEquipListRequest를 보냄), false : 누적된 작업</param>
	public void UpdateUdEquipInfo(UdEquip[] list, bool init = false) {
		if(list != null) {
			for(int i = 0, loopTo = list.Length; i < loopTo; i++) {
				if(list[i].equipSeq != 0) {
					if(init || UdEquipInfo.ContainsKey(list[i].equipSeq))
						list[i].check = true;
					UdEquipInfo[list[i].equipSeq] = list[i];
				}
			}
		}
	}
	
	/// <summary>
	/// 유저 장비 정보를 갱신해준다.
	/// </summary>
	/// <param name="udEquip">유저 장비 정보</param>
	/// <param name="init">true : 첫전투 후 reauthRequest등 많은 정보가 넘어 올 때 클라가 쓸데없는 작업을 줄이기 위함 (reauthRequest의 경우 "check"이 true인게 많아 서버에 updateUnitListAndEquipListRequest를 보냄), false : 누적된 작업</param>
	public void UpdateUdEquipInfo(UdEquip udEquip, bool init = false) {
		if(udEquip.equipSeq != 0) {
			if(init || UdEquipInfo.ContainsKey(udEquip.equipSeq))
				udEquip.check = true;
			UdEquipInfo[udEquip.equipSeq] = udEquip;
		}
	}
	
	/// <summary>
	/// 유저 스크롤 정보를 초기화해준다.
	/// </summary>
	/// <param name="list"></param>
	public void InitUdScrollInfo(UdScroll[] list) {
		this.UdScrollInfo.Clear();
		this.UpdateUdScrollInfo(list);
	}

	/// <summary>
	/// 유저 스크롤 정보를 갱신해준다.
	/// </summary>
	/// <param name="list">유저 스크롤 정보</param>
	public void UpdateUdScrollInfo(UdScroll[] list) {
		if(list != null) {
			for(int i = 0, loopTo = list.Length; i < loopTo; i++) {
				UdScrollInfo[list[i].scrollId] = list[i];
			}
		}
	}

	/// <summary>
	/// 유저 이벤트 던전 스캐줄 정보를 갱신해준다.
	/// </summary>
	/// <param name="list">유저 이벤트 던전 스캐줄 정보</param>
	public void UpdateUdEventDungeonInfo(UdEventDungeon[] list) {
		if(list != null) {
			for(int i = 0, loopTo = list.Length; i < loopTo; i++) {
				UdEventDungeonInfo[list[i].dungeonId] = list[i];
			}
		}
	}
	
	
	/// <summary>
	/// 유저 도시 건축물의 정보를 초기화 해준다.
	/// </summary>
	/// <param name="list"></param>
	public void InitUdTownStructureInfo(UdTownStructure[] list) {
		udTownStructureInfo.Clear();
		this.UpdateUdTownStructureInfo(list);
	}

	/// <summary>
	/// 유저 도시 건축물의 정보를 갱신해준다.
	/// </summary>
	/// <param name="list">유저 건축물 정보</param>
	public void UpdateUdTownStructureInfo(UdTownStructure[] list) {
		if(list != null) {
			for(int i = 0, loopTo = list.Length; i < loopTo; i++) {
				if(list[i].structureSeq != 0) {
					udTownStructureInfo[list[i].structureSeq] = list[i];
				}
			}
		}
	}
	
	/// <summary>
	/// Created on the first UpdateTownStatInfo and updated in place afterwards.
	/// </summary>
	public CytaTec.CytaTecTownStat userTownStatInfo = null;
	/// <summary>
	/// Recomputes town stats from UdTownInfo and udTownStructureInfo, so both must be loaded first
	/// for current values.
	/// </summary>
	public void UpdateTownStatInfo() {
		if(userTownStatInfo == null) {
			userTownStatInfo = new CytaTec.CytaTecTownStat(UdTownInfo, udTownStructureInfo);
		} else {
			userTownStatInfo.Update(UdTownInfo, udTownStructureInfo);
		}
	}

	/// <summary>
	/// 유닛을 가지고있는 유저 장비 정보를 리턴한다.
	/// </summary>
	/// <param name="unitSeq">유닛 Seq</param>
	/// <returns>유닛을 가지고있는 유저 장비 정보</returns>
	public UdEquip GetUdEquipOfUnit(long unitSeq, UdEquipDummyType dummyType) {
		var ret = default(UdEquip);
		foreach(var data in UdEquipInfo) {
			if(data.Value.unitSeq == unitSeq) {
				if(data.Value.dummyType == (byte)dummyType) {
					ret = data.Value;
					break;
				}
			}
		}
		return ret;
	}
	
	/// <summary>
	/// 유저 지역 정보를 초기화해준다.
	/// </summary>
	/// <param name="list">유저 지역 정보</param>
	public void InitUdZoneInfo(UdZone[] list) {
		UdZoneInfo.Clear();
		this.UpdateUdZoneInfo(list);
	}

	/// <summary>
	/// 유저 지역 정보를 갱신해준다.
	/// </summary>
	/// <param name="list">유저 지역 정보</param>
	public void UpdateUdZoneInfo(UdZone[] list) {
		if(list != null) {
			for(int i = 0, loopTo = list.Length; i < loopTo; i++) {
				UdZoneInfo[list[i].zoneId] = list[i];
			}
		}
	}
	
	/// <summary>
	/// 유저 스테이지 정보를 초기화해준다.
	/// </summary>
	/// <param name="list">유저 스테이지 정보</param>
	public void InitUdStageInfo(UdStage[] list) {
		UdStageInfo.Clear();
		this.UpdateUdStageInfo(list);
	}

	/// <summary>
	/// 유저 스테이지 정보를 갱신해준다.
	/// </summary>
	/// <param name="list">유저 스테이지 정보</param>
	public void UpdateUdStageInfo(UdStage[] list) {
		if(list != null) {
			for(int i = 0, loopTo = list.Length; i < loopTo; i++) {
				UdStageInfo[list[i].stageId] = list[i];
			}
		}
	}
	
	/// <summary>
	/// 유저 퀘스트 정보를 초기화해준다.
	/// </summary>
	/// <param name="list">유저 퀘스트 정보</param>
	public void InitUdQuestInfo(UdQuest[] list) {
		UdQuestInfo.Clear();
		this.UpdateUdQuestInfo(list);
	}

	/// <summary>
	/// 유저 퀘스트 정보를 갱신해준다.
	/// </summary>
	/// <param name="list">유저 퀘스트 정보</param>
	public void UpdateUdQuestInfo(UdQuest[] list) {
		if(list != null) {
			for(int i = 0, loopTo = list.Length; i < loopTo; i++) {
				UdQuestInfo[list[i].questId] = list[i];
			}
		}
	}
	
	/// <summary>
	/// 유저 서브 퀘스트 정보를 초기화해준다.
	/// </summary>
	/// <param name="list">유저 서브 퀘스트 정보</param>
	public void InitUdQuestSubInfo(UdQuestSub[] list) {
		UdQuestSubInfo.Clear();
		this.UpdateUdQuestSubInfo(list);
	}

	/// <summary>
	/// 유저 서브 퀘스트 정보를 갱신해준다.
	/// </summary>
	/// <param name="list">유저 서브 퀘스트 정보</param>
	public void UpdateUdQuestSubInfo(UdQuestSub[] list) {
		if(list != null) {
			var touchedQuestIds = new HashSet<int>();
			for(int i = 0, loopTo = list.Length; i < loopTo; i++) {
				UdQuestSub sub = list[i];
				List<UdQuestSub> questSubList = null;
				if(!UdQuestSubInfo.TryGetValue(sub.questId, out questSubList)) {
					questSubList = new List<UdQuestSub>(3);
					UdQuestSubInfo[sub.questId] = questSubList;
				}
				// maxIdx is read before the loop, so reaching idx == maxIdx means no match and the
				// sub is appended once. Example: list [1, 3] with incoming 2 becomes [1, 3, 2],
				// which the sort below turns into [1, 2, 3].
				for(int idx = 0, maxIdx = questSubList.Count; idx <= maxIdx; idx ++) {
					if(idx == maxIdx) {
						questSubList.Add(sub);
					} else if(questSubList[idx].questSubId == sub.questSubId) {
						questSubList[idx] = list[i];
						break;
					}
				}
				// Collecting quest ids in a set sorts each list once even when many of its subs
				// arrive in one call.
				touchedQuestIds.Add(sub.questId);
			}
			foreach(int id in touchedQuestIds) {
				var questSubList = UdQuestSubInfo[id];
				questSubList.Sort(delegate(UdQuestSub a, UdQuestSub b) { return a.questSubId.CompareTo(b.questSubId); });
			}
		}
	}
	
	/// <summary>
	/// 유저가 보유한 산하세력 정보로 유저 퀘스트에 따른 서브퀘스트의 정보를 리턴한다.
	/// </summary>
	/// <param name="questId">초기화 할 서브퀘스트의 해당 퀘스트 아이디</param>
	/// <returns></returns>
	public UdQuestSub[] GetUdQuestSubs(int questId) {
		List<UdQuestSub> list = null;
		UdQuestSub[] retList = null;
		if(UdQuestSubInfo.TryGetValue(questId, out list)) {
			retList = list.ToArray();
		} else {
			retList = new UdQuestSub[0];
		}

		return retList;
	}
	
	/// <summary>
	/// 유저가 보유한 이벤트 던전에 진행한 퀘스트 정보.
	/// </summary>
	/// <param name="dungeonId"></param>
	/// <returns></returns>
	public int[] GetUdEventDungeon(int dungeonId) {
		int[] retList = null;
		if(UdEventDungeonInfo.ContainsKey(dungeonId)){
			UdEventDungeon sub = instance.UdEventDungeonInfo[dungeonId];
			List<int> newList = new List<int>();
			if(sub.subQuestId01 != 0) {
				newList.Add(sub.subQuestId01);
			}
			if(sub.subQuestId02 != 0) {
				newList.Add(sub.subQuestId02);
			}
			if(sub.subQuestId03 != 0) {
				newList.Add(sub.subQuestId03);
			}
			retList = newList.ToArray();
		}else{
			retList = new int[0];
		}
		
		return retList;
	}
	
	/// <summary>
	/// 유저 퀘스트 아이디에 해당하는 서브퀘스트 정보의 개수를 리턴한다.
	/// </summary>
	/// <param name="questId">퀘스트 아이디</param>
	/// <returns></returns>
	public int GetUdQuestSubsCount(int questId) {
		List<UdQuestSub> list = null;
		if(UdQuestSubInfo.TryGetValue(questId, out list)) {
			return list.Count;
		}
		return 0;
	}
	
	/// <summary>
	/// 유저의 퀘스트아이디, 서브퀘스트아이디를 가진 서브 퀘스트 정보를 리턴한다.
	/// </summary>
	/// <param name="questId">퀘스트 아이디</param>
	/// <param name="questSubId">서브 퀘스트 아이디</param>
	/// <returns></returns>
	public UdQuestSub GetUdQuestSub(int questId, int questSubId) {
		UdQuestSub sub = default(UdQuestSub);
		if(questId != 0 && questSubId != 0) {
			List<UdQuestSub> list = null;
			if(UdQuestSubInfo.TryGetValue(questId, out list)) {
				for(int i = 0, loopTo = list.Count; i < loopTo; i++) {
					if(list[i].questSubId == questSubId) {
						sub = list[i];
						break;
					}
				}
			}
		}

		return sub;
	}

	/// <summary>
	/// 유저 컨슘 정보를 얻어온다.
	/// </summary>
	/// <param name="id">유저 컨슘 정보 id</param>
	/// <returns>유저 컨슘 정보</returns>
	public UdItem GetUdItem(int id) {
		UdItem item = default(UdItem);
		if(UdItemInfo.ContainsKey(id))
			item = UdItemInfo[id];
		
		return item;
	}

	public UdScroll GetUdScroll(int id) {
		UdScroll item = default(UdScroll);
		if(UdScrollInfo.ContainsKey(id))
			item = UdScrollInfo[id];
		
		return item;
	}

	/// <summary>
	/// 유저 장비 정보를 얻어온다.
	/// </summary>
	/// <param name="equipSeq">유저 장비 정보</param>
	/// <returns>유저 장비 정보</returns>
	public UdEquip GetUdEquip(long equipSeq) {
		UdEquip equip = default(UdEquip);
		if(UdEquipInfo.ContainsKey(equipSeq))
			equip = UdEquipInfo[equipSeq];
		
		return equip;
	}
	
	public UdZone GetUdZone(int zoneId) {
		UdZone zone = default(UdZone);
		if(UdZoneInfo.ContainsKey(zoneId))
			zone = UdZoneInfo[zoneId];
		
		return zone;
	}
	
	public UdStage GetUdStage(int stageId) {
		UdStage stage = default(UdStage);
		if(UdStageInfo.ContainsKey(stageId))
			stage = UdStageInfo[stageId];
		
		return stage;
	}
	
	public UdQuest GetUdQuest(int questId) {
		UdQuest quest = default(UdQuest);
		if(UdQuestInfo.ContainsKey(questId))
			quest = UdQuestInfo[questId];
		
		return quest;
	}
	
	public UdEventDungeon GetUdEventdungeon(int dungeonId){
		UdEventDungeon eventDungeon = default(UdEventDungeon);
		if(UdEventDungeonInfo.ContainsKey(dungeonId))
			eventDungeon = UdEventDungeonInfo[dungeonId];
		return eventDungeon;
	}
	
	/// <summary>
	/// 유저 장비 정보를 삭제한다.
	/// </summary>
	/// <param name="equipSeq">유저 장비 Seq</param>
	public void RemoveUdEquip(long equipSeq) {
		if(UdEquipInfo.ContainsKey(equipSeq))
			UdEquipInfo.Remove(equipSeq);	
	}

	/// <summary>
	/// 유저 유닛 정보를 삭제한다.
	/// </summary>
	/// <param name="unitSeq">유저 유닛 Seq</param>
	public void RemoveUdUnit(long unitSeq) {
		if(UdUnitInfo.ContainsKey(unitSeq))
			UdUnitInfo.Remove(unitSeq);	
	}

	/// <summary>
	/// Stores the given array and sorts it in place by unitSeq for GetUdDimensionUnit's binary
	/// search; the caller's array is reordered too.
	/// </summary>
	public void InitUdDimensionUnitInfo(UdDimensionUnit[] list) {
		this.UdDimensionUnitInfo = list;
		Array.Sort(UdDimensionUnitInfo, delegate(UdDimensionUnit a, UdDimensionUnit b) {
			return a.unitSeq.CompareTo(b.unitSeq);
		});
	}

	/// <summary>
	/// 차원던전 유닛 정보를 얻어온다.
	/// </summary>
	/// <param name="unitSeq">유닛 Seq</param>
	/// <returns>차원던전 유닛 정보</returns>
	public UdDimensionUnit GetUdDimensionUnit(long unitSeq) {
		UdDimensionUnit item = default(UdDimensionUnit);
		int pickedIndex = -1;
		if(UdDimensionUnitInfo != null) {
			int min = 0;
			int max = UdDimensionUnitInfo.Length - 1;
			while(min <= max) {
				int mid = (min + max) / 2;
				long seq = UdDimensionUnitInfo[mid].unitSeq;
				if(seq == unitSeq) {
					pickedIndex = mid;
					break;
				} else if(seq > unitSeq){
					max = mid - 1;
				} else {
					min = mid + 1;
				}
			}
		}

		if(pickedIndex != -1) {
			item = UdDimensionUnitInfo[pickedIndex];
		}
		return item;
	}

	/// <summary>
	/// Builds level 1, grade 1 units from four fixed unit table rows, with skill 1 at level 1 and
	/// the table stats rounded to the nearest integer, e.g. a unitStr of 12.6 becomes 13. A missing
	/// row yields a unit with id 0 and zero stats.
	/// </summary>
	public UdUnit[] GetTutorialUdUnits() {
		GdUnit[] guys = new GdUnit[4];
		guys[0] = GdUnitInfo[   1];
		guys[1] = GdUnitInfo[  39];
		guys[2] = GdUnitInfo[  40];
		guys[3] = GdUnitInfo[  41];

		UdUnit[] targets = new UdUnit[guys.Length];
		for(int i = 0; i < guys.Length; i ++) {
			UdUnit target = new UdUnit();
			GdUnit guy = guys[i];
			target.unitId = guy.id;
			target.unitLevel = 1;
			target.unitGrade = 1;
			target.unitStr = Mathf.RoundToInt(guy.unitStr);
			target.unitDex = Mathf.RoundToInt(guy.unitDex);
			target.unitInt = Mathf.RoundToInt(guy.unitInt);
			target.unitCon = Mathf.RoundToInt(guy.unitCon);
			target.skill01Lv = 1;
			targets[i] = target;
		}
		return targets;
	}

	/// <summary>
	/// Only UdEventInfo is reset before reloading; the step-up maps keep the entries they already
	/// hold.
	/// </summary>
	public void InitUdEvent(UdEvent[] list) {
		this.UdEventInfo.Clear();
		UdEventInfo = new Dictionary<long, UdEvent>();
		this.UpdateUdEvent(list);
	}

	/// <summary>
	/// Stores the event by eventId and also files type 1 events under stepUpUnitData and type 5
	/// events under stepUpEquipData, overwriting any entry with the same id.
	/// </summary>
	public void UpdateUdEvent(UdEvent data) {
		this.UdEventInfo[data.eventId] = data;
		if(data.eventType == 1) {
			stepUpUnitData[data.eventId] = data;
		} else if(data.eventType == 5) {
			stepUpEquipData[data.eventId] = data;
		}
	}

	/// <summary>
	/// Skips entries with eventId 0; a null array does nothing.
	/// </summary>
	public void UpdateUdEvent(UdEvent[] list) {
		if(list != null) {
			for(int i = 0, loopTo = list.Length; i < loopTo; i++) {
				if(list[i].eventId != 0) {
					this.UpdateUdEvent(list[i]);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the first step-up unit event, in dictionary enumeration order, whose CheckDate
	/// accepts EvriViaUserPointManager.dateTime, or default(UdEvent) with eventId 0 when none does.
	/// </summary>
	public UdEvent GetUnitStepUpEventData() {
		if(stepUpUnitData != null && stepUpUnitData.Count > 0) {
			foreach(KeyValuePair<int, UdEvent> pair in this.stepUpUnitData) {
				UdEvent eventData = pair.Value;
				if(eventData.CheckDate(EvriViaUserPointManager.dateTime))
					return pair.Value;
			}
		}
		return default(UdEvent);
	}

	public UdEvent GetEquipStepUpEventData() {
		if(stepUpEquipData != null && stepUpEquipData.Count > 0) {
			foreach(KeyValuePair<int, UdEvent> pair in this.stepUpEquipData) {
				UdEvent eventData = pair.Value;
				if(eventData.CheckDate(EvriViaUserPointManager.dateTime))
					return pair.Value;
			}
		}
		
		return default(UdEvent);
	}

	/// <summary>
	/// Builds the type 1 table event cache on first use, then returns the first cached event whose
	/// CheckDate accepts the current time, or default(GdEvent).
	/// </summary>
	public GdEvent GetUnitStepUpGdEventData() {
		if(gdStepUpUnitData == null) {
			gdStepUpUnitData = new Dictionary<int, GdEvent>();
			foreach (GdEvent data in GdEventInfo.list) {
				if(data.eventType == 1) {
					gdStepUpUnitData[data.id] = data;
				}
			}
		}
		foreach(KeyValuePair<int, GdEvent> pair in gdStepUpUnitData) {
			GdEvent eventData = pair.Value;
			if(eventData.CheckDate(EvriViaUserPointManager.dateTime))
				return pair.Value;
		}
		return default(GdEvent);
	}
	
	/// <summary>
	/// Type 5 counterpart of GetUnitStepUpGdEventData with its own lazily built cache.
	/// </summary>
	public GdEvent GetEquipStepUpGdEventData() {
		if(gdStepUpEquipData == null) {
			gdStepUpEquipData = new Dictionary<int, GdEvent>();
			foreach (GdEvent data in GdEventInfo.list) {
				if(data.eventType == 5) {
					gdStepUpEquipData[data.id] = data;
				}
			}
		}
		foreach(KeyValuePair<int, GdEvent> pair in gdStepUpEquipData) {
			GdEvent eventData = pair.Value;
			if(eventData.CheckDate(EvriViaUserPointManager.dateTime))
				return pair.Value;
		}
		
		return default(GdEvent);
	}
	
	/// <summary>
	/// Picks the unit store offer for the current step-up step. With no purchases, the store comes
	/// from the user's event row if any, else from the last type 1 table event whose store is open
	/// now; after one or two purchases it is the nextId of the user's current storeId; from three
	/// on nothing is chosen. It is returned only if it exists and its event is inside its time
	/// window.
	/// </summary>
	public GdUnitStore GetUnitStepUpStoreData() {
		var udEventData = instance.GetUnitStepUpEventData();
		var gdEventData = instance.GetUnitStepUpGdEventData();
		var gdStoreData = default(GdUnitStore);
		int tempStoreId = 0;
		int buyCount = udEventData.buyCount;
		// buyCount is 0 both when nothing was bought and when no user event was found, since the
		// default event has buyCount 0.
		if(buyCount == 0) {
			if(GdEventInfo != null) {
				if(udEventData.eventId != 0) {
					tempStoreId = instance.GdEventInfo[udEventData.eventId].eventId01;
				} else {
					// Every type 1 event is checked, and the last one whose store is inside its
					// time window wins.
					foreach(GdEvent data in GdEventInfo.list) {
						if(data.eventType == 1) {
							var store = GdUnitStoreInfo[data.eventId01];
							if(store.id > 0 && store.startTime <= EvriViaUserPointManager.dateTime && store.endTime >= EvriViaUserPointManager.dateTime)
								tempStoreId = data.eventId01;
						}
					}
				}
			}
			// tempStoreId can still be 0 here; the 0 lookup returns a default store with id 0,
			// which the check below rejects.
			gdStoreData = DataManager.instance.GdUnitStoreInfo[tempStoreId];
		} else if(buyCount < 3) {
			int storeId = udEventData.storeId;
			if(storeId > 0) {
				tempStoreId = DataManager.instance.GdUnitStoreInfo[storeId].nextId;
				if(tempStoreId > 0)
					gdStoreData = DataManager.instance.GdUnitStoreInfo[tempStoreId];
			}
		}
		if(gdStoreData.id > 0) {
			// When the user has an event row, its table event replaces the cached active one for
			// the time check.
			if(udEventData.eventId > 0)
				gdEventData = DataManager.instance.GdEventInfo[udEventData.eventId];
			// Example: store 30 found and the current time lies between the event's startTime and
			// endTime, so store 30 is returned; outside that window default(GdUnitStore) is
			// returned.
			if(gdEventData.id > 0 && gdEventData.startTime <= EvriViaUserPointManager.dateTime && gdEventData.endTime >= EvriViaUserPointManager.dateTime)
				return gdStoreData;
		}
		
		return default(GdUnitStore);
	}
	
	/// <summary>
	/// Equipment counterpart of GetUnitStepUpStoreData using type 5 events and GdEquipStoreInfo;
	/// here every nonzero buyCount follows nextId, with no purchase cap.
	/// </summary>
	public GdEquipStore GetEquipStepUpStoreData() {
		var udEventData = instance.GetEquipStepUpEventData();
		var gdEventData = instance.GetEquipStepUpGdEventData();
		var gdStoreData = default(GdEquipStore);
		int tempStoreId = 0;
		int buyCount = udEventData.buyCount;
		if(buyCount == 0) {
			if(GdEventInfo != null) {
				if(udEventData.eventId != 0) {
					tempStoreId = instance.GdEventInfo[udEventData.eventId].eventId01;
				} else {
					foreach(GdEvent data in GdEventInfo.list) {
						if(data.eventType == 5) {
							var store = GdEquipStoreInfo[data.eventId01];
							if(store.id > 0 && store.startTime <= EvriViaUserPointManager.dateTime && store.endTime >= EvriViaUserPointManager.dateTime)
								tempStoreId = data.eventId01;
						}
					}
				}
			}
			gdStoreData = DataManager.instance.GdEquipStoreInfo[tempStoreId];
		} else {
			int storeId = udEventData.storeId;
			if(storeId > 0) {
				tempStoreId = DataManager.instance.GdEquipStoreInfo[storeId].nextId;
				if(tempStoreId > 0)
					gdStoreData = DataManager.instance.GdEquipStoreInfo[tempStoreId];
			}
		}
		if(gdStoreData.id > 0) {
			if(udEventData.eventId > 0)
				gdEventData = DataManager.instance.GdEventInfo[udEventData.eventId];
			if(gdEventData.id > 0 && gdEventData.startTime <= EvriViaUserPointManager.dateTime && gdEventData.endTime >= EvriViaUserPointManager.dateTime)
				return gdStoreData;
		}
		
		return default(GdEquipStore);
	}
	
	/// <summary>
	/// Returns the first table event whose eventId01 equals the store's id, or default(GdEvent)
	/// with id 0.
	/// </summary>
	public GdEvent FindEventData(GdStoreBase data) {
		foreach(GdEvent eventData in GdEventInfo.list) {
			if(eventData.eventId01 == data.id) {
				return eventData;
			}
		}
		return default(GdEvent);
	}

	/// <summary>
	/// Maps a store through FindEventData to the user's event row, giving default(UdEvent) when the
	/// user holds no row for that event.
	/// </summary>
	public UdEvent FindUdEventData(GdStoreBase data) {
		UdEvent evt = default(UdEvent);
		GdEvent gdEvent = FindEventData(data);
		if(UdEventInfo.ContainsKey(gdEvent.id)) {
			evt = UdEventInfo[gdEvent.id];
		}
		return evt;
	}
	
	/// <summary>
	/// Items without an event can always be bought; an event outside its time window blocks with
	/// popup error_code_1081; otherwise the user's buyCount must stay below limitedSellCount,
	/// failing with error_code_1225. showPopUp false suppresses the popups, not the result.
	/// </summary>
	public bool CheckEnablePurchaseStoreItem(GdStoreBase data, bool showPopUp = true) {
		var _udEventData = default(UdEvent);
		GdEvent _gdEventData = FindEventData(data);
		if(_gdEventData.id > 0) {
			if(_gdEventData.startTime > EvriViaUserPointManager.dateTime || _gdEventData.endTime < EvriViaUserPointManager.dateTime) {
				if(showPopUp) EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1081"));
				return false;
			} else {
				if(UdEventInfo.ContainsKey(_gdEventData.id)) {
					_udEventData = UdEventInfo[_gdEventData.id];
					// Example: limitedSellCount 3 with buyCount 2 gives true, buyCount 3 gives
					// false. A user with no row for the event has bought nothing and is allowed.
					bool result = _udEventData.buyCount < _gdEventData.limitedSellCount;
					if(!result) {
						if(showPopUp) EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1225"));
					}
					return result;
				}
				return true;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Appends one StatInfo per nonzero stat in this fixed order, with localized names and the
	/// Default value type; zero stats are left out and existing list entries stay.
	/// </summary>
	public void GetStatus(CytaTec.StatBuffer stat, ref List<StatInfo> list) {
		if(stat[CytaTec.StatType.Strength     ] != 0) list.Add(new StatInfo(LocalizationManager.GT_Etc("st_str"     ), StatInfo.ValueType.Default, (float)stat[CytaTec.StatType.Strength     ], 0));
		if(stat[CytaTec.StatType.Dexterity    ] != 0) list.Add(new StatInfo(LocalizationManager.GT_Etc("st_dex"     ), StatInfo.ValueType.Default, (float)stat[CytaTec.StatType.Dexterity    ], 0));
		if(stat[CytaTec.StatType.Intelligence ] != 0) list.Add(new StatInfo(LocalizationManager.GT_Etc("st_int"     ), StatInfo.ValueType.Default, (float)stat[CytaTec.StatType.Intelligence ], 0));
		if(stat[CytaTec.StatType.Constitution ] != 0) list.Add(new StatInfo(LocalizationManager.GT_Etc("st_con"     ), StatInfo.ValueType.Default, (float)stat[CytaTec.StatType.Constitution ], 0));
		if(stat[CytaTec.StatType.HP           ] != 0) list.Add(new StatInfo(LocalizationManager.GT_Etc("st_hp"      ), StatInfo.ValueType.Default, (float)stat[CytaTec.StatType.HP           ], 0));
		if(stat[CytaTec.StatType.Dodge        ] != 0) list.Add(new StatInfo(LocalizationManager.GT_Etc("st_dodge"   ), StatInfo.ValueType.Default, (float)stat[CytaTec.StatType.Dodge        ], 0));
		if(stat[CytaTec.StatType.Armor        ] != 0) list.Add(new StatInfo(LocalizationManager.GT_Etc("st_armor"   ), StatInfo.ValueType.Default, (float)stat[CytaTec.StatType.Armor        ], 0));
		if(stat[CytaTec.StatType.Resist       ] != 0) list.Add(new StatInfo(LocalizationManager.GT_Etc("st_resist"  ), StatInfo.ValueType.Default, (float)stat[CytaTec.StatType.Resist       ], 0));
		if(stat[CytaTec.StatType.CriticalRate ] != 0) list.Add(new StatInfo(LocalizationManager.GT_Etc("st_cri_rate"), StatInfo.ValueType.Default, (float)stat[CytaTec.StatType.CriticalRate ], 0));
		if(stat[CytaTec.StatType.CriticalDamage] != 0) list.Add(new StatInfo(LocalizationManager.GT_Etc("st_cri_damage"), StatInfo.ValueType.Default, (float)stat[CytaTec.StatType.CriticalDamage], 0));
		if(stat[CytaTec.StatType.HitRating    ] != 0) list.Add(new StatInfo(LocalizationManager.GT_Etc("st_accuracy_rate"), StatInfo.ValueType.Default, (float)stat[CytaTec.StatType.HitRating    ], 0));
		if(stat[CytaTec.StatType.AttackPower  ] != 0) list.Add(new StatInfo(LocalizationManager.GT_Etc("st_atk"      ), StatInfo.ValueType.Default, (float)stat[CytaTec.StatType.AttackPower  ], 0));
		if(stat[CytaTec.StatType.ArmorPenetration] != 0) list.Add(new StatInfo(LocalizationManager.GT_Etc("st_armor_penetration"), StatInfo.ValueType.Default, (float)stat[CytaTec.StatType.ArmorPenetration], 0));
		if(stat[CytaTec.StatType.SpellPower   ] != 0) list.Add(new StatInfo(LocalizationManager.GT_Etc("st_magic"       ), StatInfo.ValueType.Default, (float)stat[CytaTec.StatType.SpellPower   ], 0));
		if(stat[CytaTec.StatType.SpellPenetration] != 0) list.Add(new StatInfo(LocalizationManager.GT_Etc("st_magic_penetration"), StatInfo.ValueType.Default, (float)stat[CytaTec.StatType.SpellPenetration], 0));
	}

	/// <summary>
	/// Reads SystemInfo.deviceUniqueIdentifier once and keeps it in a static field for the rest of
	/// the process.
	/// </summary>
	public string deviceUuid {
		get {
			if(_deviceUuid == null) {
				_deviceUuid = SystemInfo.deviceUniqueIdentifier;
			}
			return _deviceUuid;
		}
	}

	/// <summary>
	/// Fills the path cache early; GetDevicePath would otherwise fill it on first use.
	/// </summary>
	public void Awake() {
		_devicePath = GetDevicePath();
	}

	/// <summary>
	/// A DataManager that is not the registered instance destroys its GameObject here, so a manager
	/// placed in a scene survives only if instance already resolved to it before its Start runs.
	/// </summary>
	public void Start() {
		if(_instance != this) {
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Clears the static reference only for the registered instance, so the next instance call
	/// finds or creates another manager.
	/// </summary>
	public void OnDestroy() {
		if(_instance == this) {
			_instance = null;
		}
	}

	/// <summary>
	/// Converts a loosely typed object such as a parsed dictionary into T by a JSON round trip;
	/// output of two characters or fewer, such as "{}" or "[]", returns default(T).
	/// </summary>
	public T JsonToObject<T>(object dsJson) {
		string json = JsonConvert.SerializeObject(dsJson);
		if(json.Length <= 2) {
			return default(T);
		}
		return JsonConvert.DeserializeObject<T>(json);
	}

	/// <summary>
	/// Loads skills and buffs into the global tables, creating only the skill table when it is
	/// missing. Entries with id 0 are dropped and the first entry for an id wins, so reloading
	/// never replaces existing ones.
	/// </summary>
	public void InitSkillTriggerData(Dictionary<string, object> data) {
		if(Global.skillTriggerData == null) {
			Global.skillTriggerData = new Dictionary<int, EvriViaSkill>();
		}
		// These casts throw if the key is missing or its value is not a list of dictionaries.
		var skills = (List<object>)data["skills"];
		foreach(Dictionary<string, object> skillData in skills) {
			EvriViaSkill skill = EvriViaSkill.ParseData(skillData);
			if(skill.id != 0 && !Global.skillTriggerData.ContainsKey(skill.id)) {
				Global.skillTriggerData.Add(skill.id, skill);
			}
		}
		Debug.Log("Skill Trigger Data Load Complete!!" + Global.skillTriggerData.Count.ToString());

		var buffs = (List<object>)data["buffs"];
		foreach(Dictionary<string, object> buffData in buffs) {
			EvriViaSkillBuff buff = EvriViaSkillBuff.ParseData(buffData);
			// Global.skillBuffData is used as it is, so it must already exist before this call.
			if(buff.id != 0 && !Global.skillBuffData.ContainsKey(buff.id)) {
				Global.skillBuffData.Add(buff.id, buff);
			}
		}
		Debug.Log("Skill Buff Data Load Complete!!" + Global.skillBuffData.Count.ToString());
	}

	/// <summary>
	/// Adds boss sound effects from "bosssfx" to the global table; the first entry per id wins and
	/// no id is filtered out.
	/// </summary>
	public void InitSfxTriggerData(Dictionary<string, object> data) {
		var sfxList = (List<object>)data["bosssfx"];
		foreach(Dictionary<string, object> sfxData in sfxList) {
			EvriViaSfx sfx = EvriViaSfx.ParseData(sfxData);
			if(!Global.sfxTriggerData.ContainsKey(sfx.id)) {
				Global.sfxTriggerData.Add(sfx.id, sfx);
			}
		}
		Debug.Log("Sfx Trigger Data Load Complete!!" + Global.sfxTriggerData.Count.ToString());
	}

	/// <summary>
	/// Replaces the enemy and player formation tables with new dictionaries and clears the gimmick
	/// table in place, then fills each from its list; a repeated id keeps the first formation and
	/// logs the id as an error.
	/// </summary>
	public void InitFormationData(Dictionary<string, object> data) {
		Global.enemyFormations.Clear();
		Global.enemyFormations = new Dictionary<int, EvriViaUnitFormation.EvriViaFormation>();
		var formations = (List<object>)data["EnemyFormations"];
		foreach(Dictionary<string, object> formationData in formations) {
			var formation = new EvriViaUnitFormation.EvriViaFormation(formationData);
			if(!Global.enemyFormations.ContainsKey(formation.id)) {
				Global.enemyFormations.Add(formation.id, formation);
			} else {
				Debug.LogError(formation.id);
			}
		}
		Debug.Log("Formation Data Load Complete!!" + Global.enemyFormations.Count.ToString());

		Global.playerFormations.Clear();
		Global.playerFormations = new Dictionary<int, EvriViaUnitFormation.EvriViaFormation>();
		formations = (List<object>)data["PlayerFormations"];
		foreach(Dictionary<string, object> formationData in formations) {
			var formation = new EvriViaUnitFormation.EvriViaFormation(formationData);
			if(!Global.playerFormations.ContainsKey(formation.id)) {
				Global.playerFormations.Add(formation.id, formation);
			} else {
				Debug.LogError(formation.id);
			}
		}
		Debug.Log("Formation Data Load Complete!!" + Global.playerFormations.Count.ToString());

		Global.gimmickFormations.Clear();
		formations = (List<object>)data["GimmickFormations"];
		foreach(Dictionary<string, object> formationData in formations) {
			var formation = new EvriViaUnitFormation.EvriViaFormation(formationData);
			if(!Global.gimmickFormations.ContainsKey(formation.id)) {
				Global.gimmickFormations.Add(formation.id, formation);
			} else {
				Debug.LogError(formation.id);
			}
		}
		Debug.Log("Formation Data Load Complete!!" + Global.gimmickFormations.Count.ToString());
	}

	/// <summary>
	/// Returns persistentDataPath plus a slash, computed once. Every path below appends directory,
	/// file name, a dot and the extension directly, so directories need their own trailing slash:
	/// "GameData/" with "gdunit" gives &lt;persistent&gt;/GameData/gdunit.bin.
	/// </summary>
	public string GetDevicePath() {
		if(_devicePath == null) {
			string path = string.Format("{0}/", Application.persistentDataPath);
			_devicePath = path;
		}
		return _devicePath;
	}

	/// <summary>
	/// Creates the folder when needed and overwrites any existing file with the bytes; exceptions
	/// reach the caller after the finally block closes the stream.
	/// </summary>
	public void SaveFileBinary(byte[] bytes, string savePath, string fileName, string extension = "bin") {
		string filePath = string.Format("{0}{1}{2}.{3}", GetDevicePath(), savePath, fileName, extension);
		FileStream fileStream = null;
		try {
			var dirInfo = new DirectoryInfo(string.Format("{0}{1}", GetDevicePath(), savePath));
			if(!dirInfo.Exists) {
				dirInfo.Create();
			}
			fileStream = File.Create(filePath);
			fileStream.Write(bytes, 0, bytes.Length);
			fileStream.Close();
			if(Global.useDebugLog) Debug.Log(string.Format("@ Binary Saved.. ({0})", filePath));
		} finally {
			if(fileStream != null) fileStream.Close();
		}
	}

	/// <summary>
	/// Returns the file's bytes, an empty array when the file does not exist, or null when reading
	/// throws, which is logged only with debug logging on.
	/// </summary>
	public byte[] LoadFileBinary(string directory, string fileName, string extension = "bin") {
		string filePath = string.Format("{0}{1}{2}.{3}", GetDevicePath(), directory, fileName, extension);
		byte[] bytes = null;
		try {
			if(!File.Exists(filePath)) {
				bytes = new byte[0];
			} else {
				bytes = File.ReadAllBytes(filePath);
			}
		} catch(Exception e) {
			if(Global.useDebugLog) Debug.LogError(e.Message);
		}
		return bytes;
	}

	/// <summary>
	/// Serializes obj to JSON with Newtonsoft's default settings and writes it as UTF-8, replacing
	/// any existing file; failures reach the caller after the stream is closed.
	/// </summary>
	public void SaveFileObject(object obj, string savePath, string fileName, string extension = "bin") {
		string filePath = string.Format("{0}{1}{2}.{3}", GetDevicePath(), savePath, fileName, extension);
		FileStream fileStream = null;
		try {
			var dirInfo = new DirectoryInfo(string.Format("{0}{1}", GetDevicePath(), savePath));
			if(!dirInfo.Exists) {
				dirInfo.Create();
			}
			fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
			var writer = new StreamWriter(fileStream, Encoding.UTF8);
			writer.Write(JsonConvert.SerializeObject(obj));
			writer.Flush();
		} finally {
			if(fileStream != null) fileStream.Close();
		}
	}

	/// <summary>
	/// Reads the whole file as UTF-8 JSON into T; a missing file or any read or parse failure gives
	/// default(T), with failures logged only in debug mode.
	/// </summary>
	public T LoadFileObject<T>(string loadPath, string fileName, string extension = "bin") {
		string filePath = string.Format("{0}{1}{2}.{3}", GetDevicePath(), loadPath, fileName, extension);
		FileStream fileStream = null;
		try {
			if(!File.Exists(filePath)) {
				return default(T);
			}
			fileStream = File.Open(filePath, FileMode.Open);
			var reader = new StreamReader(fileStream, Encoding.UTF8);
			T obj = JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
			return obj;
		} catch(Exception e) {
			if(Global.useDebugLog) Debug.LogError(e.Message + " " + fileName);
		} finally {
			if(fileStream != null) fileStream.Close();
		}
		return default(T);
	}

	/// <summary>
	/// Writes saveObject's text form as UTF-8, replacing any existing file; errors are caught and
	/// logged only in debug mode.
	/// </summary>
	public int SaveFileText(object saveObject, string directory, string fileName, string extension = "txt") {
		string filePath = string.Format("{0}{1}{2}.{3}", GetDevicePath(), directory, fileName, extension);
		int result = -1;
		FileStream fileStream = null;
		try {
			var dirInfo = new DirectoryInfo(string.Format("{0}{1}", GetDevicePath(), directory));
			if(!dirInfo.Exists) {
				dirInfo.Create();
			}
			fileStream = File.Create(filePath);
			var writer = new StreamWriter(fileStream, Encoding.UTF8);
			writer.Write(saveObject);
			writer.Close();
			if(Global.useDebugLog) Debug.Log(string.Format("@ Text Saved.. ({0})", filePath));
		} catch(Exception e) {
			if(Global.useDebugLog) Debug.LogError(e.Message);
		} finally {
			if(fileStream != null) fileStream.Close();
		}
		return result;
	}

	/// <summary>
	/// Returns the file's text, or null when it is missing or cannot be read.
	/// </summary>
	public string LoadFileText(string directory, string fileName, string extension = "txt") {
		string filePath = string.Format("{0}{1}{2}.{3}", GetDevicePath(), directory, fileName, extension);
		string text = null;
		FileStream fileStream = null;
		try {
			if(!File.Exists(filePath)) {
				return text;
			}
			fileStream = File.Open(filePath, FileMode.Open);
			var reader = new StreamReader(fileStream, Encoding.UTF8);
			text = reader.ReadToEnd();
			reader.Close();
			if(Global.useDebugLog) Debug.Log(string.Format("@ Text Loaded.. ({0})", filePath));
		} catch(Exception e) {
			if(Global.useDebugLog) Debug.LogError(e.Message);
		} finally {
			if(fileStream != null) fileStream.Close();
		}
		return text;
	}

	/// <summary>
	/// Deletes the file if present; a missing file is not an error and failures are only logged.
	/// </summary>
	public void DeleteFile(string directory, string fileName, string extension = "bin") {
		string filePath = string.Format("{0}{1}{2}.{3}", GetDevicePath(), directory, fileName, extension);
		try {
			if(File.Exists(filePath)) {
				File.Delete(filePath);
			}
		} catch(Exception e) {
			if(Global.useDebugLog) Debug.LogError(e.Message);
		}
	}
	
	/// <summary>
	/// Read-only table of struct rows sorted by id. Set replaces the array and sorts it; lookups
	/// binary-search it and return default(T) when the id is 0, absent, or the table is not loaded.
	/// </summary>
	public class GdDataCollection<T> where T : struct, GdBase {
		public T[] list;

		public GdDataCollection() {
		}

		public int Count {
			get {
				return this.list != null ? this.list.Length : 0;
			}
		}

		/// <summary>
		/// id 0 is never searched and always gives default(T), so chained lookups through a zero
		/// link end on a row whose id is 0.
		/// </summary>
		public T this[int id] {
			get {
				var t = default(T);
				if(id != 0 && this.list != null) {
					var index = this.IndexOf(id);
					if(index != -1)
						t = this.list[index];
				}
				return t;
			}
		}
		
		/// <summary>
		/// Text that does not parse as an int gives id 0 and so default(T).
		/// </summary>
		public T this[string idStr] {
			get {
				int id = 0;
				int.TryParse(idStr, out id);
				var t = default(T);
				if(id != 0 && this.list != null) {
					var index = this.IndexOf(id);
					if(index != -1)
						t = this.list[index];
				}
				return t;
			}
		}

		/// <summary>
		/// Relies on the ascending order Set establishes. Example: ids [3, 7, 9] searching 7: mid 1
		/// matches at once; searching 8: mid 1 sets min 2, mid 2 sets max 1, the loop ends and -1
		/// is returned.
		/// </summary>
		public int IndexOf(int id) {
			int result = -1;
			if(list != null) {
				int min = 0;
				int max = list.Length - 1;
				while(min <= max) {
					int mid = (min + max) / 2;
					int val = list[mid].id;
					if(val == id) {
						result = mid;
						break;
					} else if(val > id){
						max = mid - 1;
					} else {
						min = mid + 1;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Sorting in place reorders the caller's array too, and a null array leaves the collection
		/// empty; Array.Sort is not stable, so rows sharing an id have no fixed order and IndexOf
		/// may land on any of them.
		/// </summary>
		public virtual void Set(T[] other) {
			list = other;
			if(list != null) {
				Array.Sort(list, delegate(T a, T b) { return a.id.CompareTo(b.id); } );
			}
		}
	}

	/// <summary>
	/// Adds a per-difficulty cache of the last zone reached by following stage and quest chains
	/// across zones.
	/// </summary>
	public class GdZoneCollection : GdDataCollection<GdZone> {
		private Dictionary<byte, int> _lastZoneIds = new Dictionary<byte, int>();
		public GdZoneCollection() {}

		/// <summary>
		/// Must run after zones, stages and quests are loaded, since InitGameData does not call it;
		/// fills difficulties 1 to 4.
		/// </summary>
		public void InitCache(GdDataCollection<GdStage> GdStageInfo, GdDataCollection<GdQuest> GdQuestInfo) {
			_InitLastZoneId(1, GdStageInfo, GdQuestInfo);
			_InitLastZoneId(2, GdStageInfo, GdQuestInfo);
			_InitLastZoneId(3, GdStageInfo, GdQuestInfo);
			_InitLastZoneId(4, GdStageInfo, GdQuestInfo);
		}

		/// <summary>
		/// From the lowest zone, follows the difficulty's stage chain until it enters another zone,
		/// then continues from that zone; a chain leading to zone 0 or a lower zone id caches the
		/// current zone. Example: zone 1's chain enters zone 2, and zone 2's last quest has
		/// questNext 0, whose default quest has stageId 0 and default stage zoneId 0, so zone 2 is
		/// cached.
		/// </summary>
		private void _InitLastZoneId(byte difficultyType, GdDataCollection<GdStage> GdStageInfo, GdDataCollection<GdQuest> GdQuestInfo) {
			// An unloaded zone table leaves the cache empty, and GetLastZoneId then returns 1.
			if(list == null || list.Length == 0) return;
			int zoneId = list[0].id;
			// At most Count zone steps, so the zone walk always ends.
			for(int i = 0, loop = Count; i < loop; i ++) {
				int stageId = 0;
				if(difficultyType == 1) {
					stageId = this[zoneId].easyStageId;
				} else if(difficultyType == 2) {
					stageId = this[zoneId].normalStageId;
				} else if(difficultyType == 3) {
					stageId = this[zoneId].hardStageId;
				} else if(difficultyType == 4) {
					stageId = this[zoneId].sHardStageId;
				}
				// Stays 1 when the stage walk never leaves the current zone.
				int nextZoneId = 1;

				int nextId = stageId;
				for(int j = 0; j < 100; j++) {
					if(nextId == 0) {
						break;
					}
					int questId = 0;
					int nextQuestId = GdStageInfo[nextId].questId;
					for(int k = 0; k < 100; k++) {
						if(nextQuestId == 0) {
							break;
						}
						// These step forward along questNext and read the stage
						// of that next quest; the first quest whose stage differs from the current
						// one gives the stage that follows.
						int followingQuestId = GdQuestInfo[nextQuestId].questNext;
						// A questNext of 0 reads the default quest, whose stageId 0 differs from
						// any real stage and so marks the end of the chain.
						int followingStageId = GdQuestInfo[followingQuestId].stageId;
						if(followingStageId != nextId) {
							questId = followingStageId;
							break;
						}
						nextQuestId = followingQuestId;
					}
					
					// questId holds a stage id here; it is 0 when no following stage was found,
					// and the default stage row then reports zoneId 0.
					int _prevZoneId = GdStageInfo[questId].zoneId;
					if(_prevZoneId != zoneId) {
						nextZoneId = _prevZoneId;
						break;
					}
					nextId = questId;
				}
				if(nextZoneId != zoneId) {
					// Reaching zone 0 or a lower zone id ends the walk and records the current
					// zone for this difficulty.
					if(nextZoneId == 0 || nextZoneId < zoneId) {
						_lastZoneIds[difficultyType] = zoneId;
						break;
					} else {
						zoneId = nextZoneId;
					}
				}
			}
		}

		/// <summary>
		/// Returns 1 when InitCache never recorded a zone for the difficulty.
		/// </summary>
		public int GetLastZoneId(byte difficultyType) {
			int zoneId = 1;
			if(_lastZoneIds.ContainsKey(difficultyType)) { 
				zoneId = _lastZoneIds[difficultyType];
			}
			return zoneId;
		}
	}

	/// <summary>
	/// Adds stage numbering on top of id lookup: Set walks dimensions from id 1 along nextStageId
	/// and groups each stageType 1 row with the rows that follow it.
	/// </summary>
	public class GdDimensionCollection : GdDataCollection<GdDimension> {
		private Dictionary<int, int> _stageNumberDict;
		private List<_Sequence> _sequence;

		public GdDimensionCollection() {}

		public int StageCount {
			get {
				return this._sequence != null ? this._sequence.Count : 0;
			}
		}

		/// <summary>
		/// Rebuilds both caches on every Set. A stageType 1 row starts a new numbered stage; a
		/// later row of another type becomes that stage's reward box, the last such row winning;
		/// rows before the first stage get no number. Example: 1 (type 1), 2 (type 2), 3 (type 1),
		/// then 0 gives stages [{1, 2}, {3, 0}] and numbers 1 to 1, 2 to 1, 3 to 2.
		/// </summary>
		public override void Set(GdDimension[] other) {
			base.Set(other);
			if(this._sequence == null) {
				this._sequence = new List<_Sequence>(this.Count / 2);
			} else {
				this._sequence.Clear();
			}
			if(this._stageNumberDict == null) {
				this._stageNumberDict = new Dictionary<int, int>(this.Count / 2);
			} else {
				this._stageNumberDict.Clear();
			}
			var curSeq = new _Sequence();
			int endOfDimensions = this.Count;
			int nextId = 1;
			int curDimensionNumber = 0;
			// Bounded by Count steps, and stops early on a missing id or nextStageId 0.
			for(int i = 0; i < endOfDimensions; i ++) {
				GdDimension data = this[nextId];
				if(data.id != 0) {
					if(data.stageType == 1) {
						curSeq = new _Sequence();
						curSeq.stageId = nextId;
						this._sequence.Add(curSeq);
						curDimensionNumber ++;
					} else if(curDimensionNumber > 0) {
						curSeq.rewardBoxId = nextId;
						// _Sequence is a struct, so the list holds a copy; the updated curSeq is
						// written back to its slot.
						this._sequence[curDimensionNumber - 1] = curSeq;
					}
					if(curDimensionNumber != 0)
						this._stageNumberDict[data.id] = curDimensionNumber;
					nextId = data.nextStageId;
					if(nextId == 0) {
						break;
					}
				} else {
					break;
				}
			}
		}
		
		/// <summary>
		/// Returns the 1-based stage number of a dimension row, or 0 when the walk did not reach
		/// that row.
		/// </summary>
		public int GetStageNumber(int dimensionId) {
			int stageNumber = 0;
			if(this._stageNumberDict != null) {
				_stageNumberDict.TryGetValue(dimensionId, out stageNumber);
			}
			return stageNumber;
		}

		/// <summary>
		/// Stage numbers are 1-based; zero, negative or too large numbers return 0.
		/// </summary>
		public int GetStageDimensionId(int stageNumber) {
			int dimensionId = 0;
			if(this._sequence != null && stageNumber > 0 && this._sequence.Count >= stageNumber) {
				dimensionId = this._sequence[stageNumber - 1].stageId;
			}
			return dimensionId;
		}

		/// <summary>
		/// Same range rule; a stage with no following non-stage row returns 0.
		/// </summary>
		public int GetRewardBoxDimensionId(int stageNumber) {
			int dimensionId = 0;
			if(this._sequence != null && stageNumber > 0 && this._sequence.Count >= stageNumber) {
				dimensionId = this._sequence[stageNumber - 1].rewardBoxId;
			}
			return dimensionId;
		}

		private struct _Sequence {
			public int stageId;
			public int rewardBoxId;
		}
	}

	public class GdMessageFilterCollection : GdDataCollection<GdMessageFilter> {
		public GdMessageFilterCollection() {}

		/// <summary>
		/// A null or empty message is valid. Otherwise the first filter word, in table order, found
		/// as a case-sensitive ordinal substring makes it invalid and is returned in filterStr.
		/// </summary>
		public bool IsValid(string msg, out string filterStr) {
			bool isValid = true;
			filterStr = null;
			if(!string.IsNullOrEmpty(msg)) {
				for(int i = 0; i < Count; ++ i) {
					string f = list[i].message;
					if(f != null && msg.Contains(f)) {
						isValid = false;
						filterStr = f;
						break;	
					}
				}
			}
			return isValid;
		}

		/// <summary>
		/// Returns null for null input; otherwise replaces every occurrence of each filter word
		/// with as many asterisks, word by word in table order. Example: filter "bad" turns "so
		/// bad" into "so ***".
		/// </summary>
		public string Filter(string msg) {
			if(msg == null) return null;
			var sb = new StringBuilder(msg);
			StringBuilder masking = new StringBuilder(8);
			for(int i = 0; i < Count; ++ i) {
				string f = list[i].message;
				if(f != null) {
					int length = f.Length;
					if(masking.Length > 0) masking.Remove(0, masking.Length);
					// Rebuilds the mask to the current word's length, so a 3-letter word gives
					// "***".
					while (length -- > 0) { masking.Append('*'); }
					sb.Replace(f, masking.ToString());
				}
			}
			return sb.ToString();
		}
	}

	public class GdStoreDiaCollection : GdDataCollection<GdStoreDia> {
		public GdStoreDiaCollection() {}
		/// <summary>
		/// Entries with osType 2, a nonzero amount and no package item; rows matching neither this
		/// nor packageList appear in neither view.
		/// </summary>
		public GdStoreDia[] diaList {
			get {
				var list = new List<GdStoreDia>();
				for(int i = 0; i < Count; i ++) {
					GdStoreDia data = this.list[i];
					if(data.osType == 2 && data.amount != 0 && data.packageItemId == 0) {
						list.Add(data);
					}
				}
				return list.ToArray();
			}
		}

		/// <summary>
		/// Entries with osType 2, amount 0 and a package item set.
		/// </summary>
		public GdStoreDia[] packageList {
			get {
				var list = new List<GdStoreDia>();
				for(int i = 0; i < Count; i ++) {
					GdStoreDia data = this.list[i];
					if(data.osType == 2 && data.amount == 0 && data.packageItemId != 0) {
						list.Add(data);
					}
				}
				return list.ToArray();
			}
		}
	}
	
	/// <summary>
	/// 아레나 입장하여 상대 정보를 받아오고 보관하는 정보.
	/// </summary>
	public class ArenaMatchInfo
	{
		/// <summary>
		/// Copies the opponent's data from the start-arena result, looks up the leader and delegate
		/// units in GdUnitInfo (default rows when absent) and computes the opponent's town stats
		/// from their towns and structures.
		/// </summary>
		public ArenaMatchInfo(NetworkManager.StartArenaResult data)
		{
			this.sNo = data.targetSNo;
			this.nickname = data.targetNickname;
			this.arenaRanking = data.targetRanking;
			this.arenaScore = data.targetScore;
			this.leaderUnitId = data.targetLeaderUnit;
			this.leaderUnit = DataManager.instance.GdUnitInfo[this.leaderUnitId];
			this.delegateUnitId = data.targetDelegateUnit.unitId;
			this.delegateUnit = DataManager.instance.GdUnitInfo[this.delegateUnitId];
			this.delegateUdUnit = data.targetDelegateUnit;
			this.party = data.targetParty;
			this.formation = data.targetFormation;
			this.unitList = data.targetUnitList;
			this.equipList = data.targetEquipList;
			this.townList = data.targetTownList;
			this.structureList = data.targetTownStructureList;
			this.townStat = new CytaTec.CytaTecTownStat(this.townList, this.structureList);
		}
		
		public string sNo;						// 사용자 시리얼 정보
		public string nickname;					// 사용자 닉네임
		public int arenaRanking;				// 아레나에서의 사용자 랭킹
		public int arenaScore;					// 아레나에서의 사용자 점수
		public int leaderUnitId = 0;			// 리더 유닛 ID
		public int delegateUnitId = 0;			// 대표 유닛 ID
		public UdParty party;					
		public UdFormation formation;
		public UdUnit[] unitList = null;
		public UdEquip[] equipList = null;
		public UdTown[] townList = null;
		public UdTownStructure[] structureList = null;
		public GdUnit leaderUnit;
		public GdUnit delegateUnit;
		public UdUnit delegateUdUnit;
		public CytaTec.CytaTecTownStat townStat = null;
		
		public void Reset()
		{
			this.sNo = string.Empty;
			this.nickname = string.Empty;
			this.arenaRanking = 0;
			this.arenaScore = 0;
			this.leaderUnitId = 0;
			this.delegateUnitId = 0;
			this.party = new UdParty();
			this.formation = new UdFormation();
			this.unitList = null;
			this.equipList = null;
			this.townList = null;
			this.structureList = null;
			this.leaderUnit = new GdUnit();
			this.delegateUnit = new GdUnit();
			this.townStat = null;
		}
	}

	/// <summary>
	/// 스탯 정보
	/// </summary>
	public struct StatInfo {
		public string name;
		public ValueType valueType;
		public float value;
		public float append;
		public StatInfo(string newName, ValueType newValType, float newValue, float newAppend) {
			this.name = newName;
			this.valueType = newValType;
			this.value = newValue;
			this.append = newAppend;
		}

		/// <summary>
		/// 스탯 값 문자열을 얻어옴
		/// </summary>
		/// <returns></returns>
		public string GetValueString() {
			switch(valueType) {
			case ValueType.Percentage:
				return string.Format("{0:0}%", value * 100);
			default:
				return value.ToString("N0");
			}
		}
		
		/// <summary>
		/// 스탯 보조 값 문자열을 얻어옴
		/// </summary>
		/// <returns></returns>
		public string GetAppendValueString() {
			switch(valueType) {
			case ValueType.Percentage:
				return string.Format("(+{0:0}%)", append * 100);
			default:
				return string.Format("(+{0:0})", append);
			}
		}
		
		/// <summary>
		/// Second has no case of its own in the two formatting methods and is shown like Default.
		/// </summary>
		public enum ValueType {
			/// <summary>
			/// 그 자체 값
			/// </summary>
			Default,
			/// <summary>
			/// 밸류에 100을 곱한 값에 % 붙여주면 정상 표시
			/// </summary>
			Percentage,
			/// <summary>
			/// 밸류 자체를 표시해주면 되는 값
			/// </summary>
			Second
		}
	}
}

/*
 * Holds static state that lives for the whole process and is shared across scenes: the game mode,
 * a stage ID for each mode, stage rewards, battle toggles, skill and formation lookup tables, and
 * notification flags. SetModeStageID switches the mode and stores IDs in that mode's private
 * fields, and GetModeStageID reads them back. InitStageVariables reads the current mode and its
 * stage ID, so the mode must be set before it runs. It then resets reward counters and chooses the
 * auto-skill, scenario and speed toggles. The NewMail and NewChat setters raise events, and
 * subStageAssetBundles rebuilds its set on every read.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using EVDANO.Renrelia;

using ProtoBuf;

/// <summary>
/// Selects which private ID field GetModeStageID and SetModeStageID use; modes with no case there
/// read back 1 and store nothing.
/// </summary>
public enum GameMode
{
	Quest,
	Tutorial,
	Daily,
	Raid,
	Suppress,
    CoOpSuppress,
    Monthly,
    Arena,
    Dimension,
    BestArenaAsatault,
    BestArenaDefense,
    CoOpBestAsault,
    CoOpBestDefense,
    Intrusion,
    EventDungeon
}

/// <summary>
/// GOLD starts at 1, so SPGOLD is 2, STONE 3, EXP_MEDAL 4 and EQUIP 5; NONE is -1 and is ItemKind's
/// starting value.
/// </summary>
public enum ITEM_KIND
{
	GOLD = 1,
	SPGOLD,		// 勲章
	STONE,		// 魔石（いしころ）
	EXP_MEDAL,	// 経験値メダル

	EQUIP,
	NONE = -1,
}



public static class Global
{
	public const int MAX_USER_RANK = 60;
	public const int MAX_UNIT_LEVEL = 60;
	public const int MIN_CHAT_RANK = 5;

    public const string URL_PRIVILIX_NOTICE = "https://game.example/bravery/info/list";
	public const string URL_PRIVILIX_EVENT  = "http://fan.example/index";


    public const string URL_UNIT_ENCHANT_GUIDE = "http://game.example/bravery/info/detail?docid=10069288";
    public const string URL_UNIT_UPGRADE_GUIDE = "http://game.example/bravery/info/detail?docid=10069291";
    public const string URL_UNIT_EQUIP_GUIDE = "http://game.example/bravery/info/detail?docid=10067699&page=2";
    public const string URL_EQUIP_MAKE_GUIDE = "http://game.example/bravery/info/detail?docid=10069292";
    public const string URL_EQUIP_UPGRADE_GUIDE = "http://game.example/bravery/info/detail?docid=10069293";
    public const string URL_EQUIP_TEMPER_GUIDE = "http://game.example/bravery/info/detail?docid=10069294";
    public const string URL_DIMENSION_GUIDE = "http://game.example/bravery/info/detail?docid=10067781&page=2";
    public const string URL_RAID_GUIDE = "http://game.example/bravery/info/detail?docid=10069286&page=1";
    public const string URL_SPDUNGEON_GUIDE = "http://game.example/bravery/info/detail?docid=10067788&page=2";
    public const string URL_BOSS_DUNGEON_GUIDE = "http://game.example/bravery/info/detail?docid=10067782&page=2";
    public const string URL_BOSS_DUNGEON_RANKING_GUIDE = "http://game.example/bravery/info/detail?docid=10076550&page=1";
    public const string URL_EQUIP_ENCHANT_GUIDE = "http://game.example/bravery/info/detail?docid=10069293&page=1";
    public const string URL_UNIT_SKILL_GUIDE = "http://game.example/bravery/info/detail?docid=10086237";
    public const string URL_MENU_GUIDE = "http://game.example/bravery/info/detail?docid=10067790&page=2";
    public const string URL_UNIT_SELL_GUIDE = "http://game.example/bravery/info/detail?docid=10154329";
    public const string URL_EVENT_DUNGEON_GUIDE = "http://game.example/bravery/info/detail?docid=10168289&page=1";


    public const string URL_PRIVILIX_TWITTER = "https://twitter.com/example_game";
	public const string URL_PRIVILIX_CBT2 = "http://game.example/bravery/info/detail?docid=9856339";
	public const string URL_PRIVILIX_NOTICE2 = "http://game.example/bravery/info/detail?docid=9850159";

	public const string URL_PRIVILIX_APPSTORE = "https://itunes.apple.com/jp/app/id0000000000";
	public const string URL_PRIVILIX_GOOGLEPLAY = "https://play.google.com/store/apps/details?id=com.example.game";
	
	
	public static string stageIndex;

	public const int TUTORIAL_BASTET_ID	                        = 990102;
	public const int TUTORIAL_ITEM_POTION_ID                    = 80001;
	public const int TUTORIAL_ITEM_EXP_BOOSTER_ID               = 41001;
	public const int TUTORIAL_TOWN_ARMORY_ID                    = 1070010; // 武器屋
	public const int TUTORIAL_TOWN_CLASS_ID                     = 1080010;
	public const int TUTORIAL_QUEST_ID_1_6                      = 10106;

	/// <summary>
	/// readonly fixes only the array references; their elements can still be overwritten.
	/// </summary>
	public static readonly  int[] TUTORIAL_UNIT_ID	            = { 900001, 900002, 900003, 900004 };
	public static readonly  int[] TUTORIAL_NPC_ID				= { 990104, 990103, 990104 };
	public static readonly  int[] TUTORIAL_NPC_ID_2				= { 990106, 990105, 990105, 990105, 990106 };

	public static bool IsTestVer = true;

	public static bool useDebugLog = false;
    public static  bool isTestMode = false;
    public static bool isLevelEditorMode = false;
    /// <summary>
    /// Unlike the const limits above, these are mutable static fields, so any code can change them
    /// at run time.
    /// </summary>
    public static int MAX_PARTY_SEQUENCE = 3;
	public static int MAX_HERO_EQUIP_KIND = 3;
	public static int MAX_ROUND_COUNT = 3;
	public static int MAX_USER_EQUIP = 80;
	public static int MAX_EQUIP_OPTION = 2;
	public static int MAX_PARTY_MEMBER = 4;
	public static int MAX_UNIT_ENCHANT = 5;
	public static int MAX_EQUIP_ENCHANT = 5;
	public static int UniversalRune = 10099;

	public static int ClickItem = 0;
	public static ITEM_KIND ItemKind = ITEM_KIND.NONE;

	public static Color _colorGray = new Color( 0.2f, 0.2f, 0.2f );
	/// <summary>
	/// Starts as three zeros until something assigns grades.
	/// </summary>
	public static int[] SKILL_OPEN_UNIT_GRADE = new int[3];
	public static int[] UNIT_ACC_OPEN_GRADE = { 5, 6 };
	public static int SKILLBOOK = 30001;
	public static int WORKMAN_COUNT = 2;
	public static int ROAMING_COUNT = 5;

	/// <summary>
	/// GetModeStageID returns this for Quest until SetModeStageID stores another ID.
	/// </summary>
	static int _questID		= 1;
	public static bool isTutorialMode
	{
		// && binds tighter than ||, so the null check guards only the scenario test; Tutorial mode
		// alone is enough to return true.
		get { return gameMode == GameMode.Tutorial || EvriViaScenarioUI.current != null && EvriViaScenarioUI.current.isTutorialScript; }
	}

	public static string prevSceneName = "Main";
	public static GameObject lastStageObj = null;

	public static bool isServerBusy = false;

	public static Dictionary<int, EvriViaSkill> skillTriggerData = new Dictionary<int, EvriViaSkill>();
	public static Dictionary<int, EvriViaSkillBuff> skillBuffData = new Dictionary<int, EvriViaSkillBuff>();
	public static Dictionary<string, EvriViaSfx> sfxTriggerData = new Dictionary<string, EvriViaSfx>();

	public static Dictionary<int, EvriViaUnitFormation.EvriViaFormation> enemyFormations = new Dictionary<int, EvriViaUnitFormation.EvriViaFormation>();
	public static Dictionary<int, EvriViaUnitFormation.EvriViaFormation> playerFormations = new Dictionary<int, EvriViaUnitFormation.EvriViaFormation>();
    public static Dictionary<int, EvriViaUnitFormation.EvriViaFormation> gimmickFormations = new Dictionary<int, EvriViaUnitFormation.EvriViaFormation>();

	static bool _skillAuto = false;
	static bool _autoQuestRepeat = false;
	static bool _speed2x = false;
	static bool _isHoldMove = false;
	static bool _scenarioOn = true;

	public static long leaderUnitSeq	= 0;
	public static int partyNumber		= 0;
	public static int partyFormationId	= 0;

	public static int ModelRenderQueue	= 4000;

	public static Dictionary<long, GameObject> DicTownGold = new Dictionary<long, GameObject>();

	public static bool ClearBoss = false;
	
	static int _dailyDungeonID = 1;
	static int _dailyDungeonGroupID = 1;
    static int _dailyDungeonType = 0;

    static int _raidID = 1;
    static int _raidDugeonID = 1;

	static int _intrusionId = 1;
	
    static int _bossDungeonId = 1;
	static int _bossDungeonListId = 1;
	static int _bossDungeondiffculty = 1;
    static int _eventdungeonId;
    public static int bossIdx = 1;
    public static int BossDungeonMaxScore = 0;
    static CytaTec.SecureValue _bossDungeonAtkReductionRate = new CytaTec.SecureValue( 0.0f );
	static CytaTec.SecureValue _bossDungeonDefReductionRate = new CytaTec.SecureValue( 0.0f );
	public static string stageUUID		= null;
	public static int stageRewardGold	= 0;
	public static int stageRewardGetGold= 0;
	public static Dictionary<int, int> stageRewardItem;
	public static int stageRewardGetItem= 0;
	public static Dictionary<int, int> stageRewardEquip;
	public static int stageRewardGetEquip = 0;
	public static int guestPoint        = 0;
	public static int friendPoint       = 0;

	public static bool isTutorialEXPBooster;

	public static Action<OpenContents> actionStart;
	public static Action actionEnd;
	public static Action actionCloseAttendanceCheck;

	/// <summary>
	/// The setter is private, so the mode changes only through SetGameMode or SetModeStageID.
	/// </summary>
	public static GameMode gameMode
	{
		get; private set;
	}

	public static void SetGameMode( GameMode mode )
	{
		gameMode = mode;
	}

	public static int GetCurrentModeStageID()
	{
		return GetModeStageID( gameMode );
	}

	/// <summary>
	/// Daily returns the dungeon ID rather than the group ID, and Raid returns the raid dungeon ID
	/// rather than the raid ID. Suppress returns the list ID, and Dimension is read from
	/// DataManager on every call. The default label sits mid-switch, but C# matches cases
	/// regardless of their order.
	/// </summary>
	public static int GetModeStageID( GameMode mode )
	{
		switch( mode )
		{
		case GameMode.Quest:
			return _questID;
			
		case GameMode.Daily	:
			return _dailyDungeonID;

		case GameMode.Dimension	:
			return DataManager.instance.UdDimensionInfo.dimensionId;
			
        case GameMode.Raid	:
			 return _raidDugeonID;
            
        default				: return 1;
			
		case GameMode.Suppress	:
			return _bossDungeonListId;
		case GameMode.Intrusion	:
			return _intrusionId;
            
        case GameMode.EventDungeon:
            return _eventdungeonId;
		}
	}

	public static void SetCurrentModeStageID( int id, int dungeonId = 1 )
	{
		SetModeStageID( gameMode, id, dungeonId );
	}

	/// <summary>
	/// Also sets gameMode, so naming a mode other than the current one switches modes. For example,
	/// SetModeStageID(Daily, 3, 12) stores group 3 and dungeon 12, and GetModeStageID(Daily) then
	/// returns 12. dungeonId is used only by Daily and Raid. Suppress writes id to both the list
	/// and boss dungeon fields.
	/// </summary>
	public static void SetModeStageID( GameMode mode, int id, int dungeonId = 1 )
	{
		gameMode = mode;
		
		switch( mode )
		{
		case GameMode.Quest:
			_questID = id;
			break;
			
		case GameMode.Daily	:
			_dailyDungeonGroupID	= id;
			_dailyDungeonID			= dungeonId;
			break;

		case GameMode.Dimension	:
			break;
			
        case GameMode.Raid	:
			_raidID			        = id;
			_raidDugeonID			= dungeonId;
            break;
		
		case GameMode.Suppress	:
			_bossDungeonListId	= id;
			_bossDungeonId		= id;
			break;
			
        case GameMode.Intrusion	:
			_intrusionId		= id;
            break;

        case GameMode.EventDungeon:
            _eventdungeonId = id;
            break;
        }
	}

	/// <summary>
	/// Assignments are discarded; the value changes only through SetModeStageID with
	/// GameMode.Daily.
	/// </summary>
	public static int dailyDungeonID
	{
		get { return _dailyDungeonID; }
		set {}
	}

	/// <summary>
	/// Assignments are discarded; it is set only as the id argument of SetModeStageID with
	/// GameMode.Daily.
	/// </summary>
	public static int dailyDungeonGroupID
	{
		get { return _dailyDungeonGroupID; }
		set {}
	}
    public static int dailyDungeonType
    {
        get { return _dailyDungeonType; }
        set { _dailyDungeonType = value; }
    }


    /// <summary>
    /// Assignments are discarded; SetModeStageID with GameMode.Raid is the only writer.
    /// </summary>
    public static int raidID
    {
        get { return _raidID; }
        set {}
    }

    /// <summary>
    /// Assignments are discarded; it holds the dungeonId passed to SetModeStageID for Raid, which
    /// GetModeStageID returns.
    /// </summary>
    public static int raidDugeonID
    {
        get { return _raidDugeonID; }
        set { }
    }

    /// <summary>
    /// Read-only; it is written only by SetModeStageID with GameMode.Intrusion.
    /// </summary>
    public static int intrusionId
    {
	    get { return _intrusionId; }
    }
    
	/// <summary>
	/// Direct assignment works here, but a later SetModeStageID for Suppress overwrites it with the
	/// list ID.
	/// </summary>
	public static int bossDungeonId
	{
		get { return _bossDungeonId; }
		set { _bossDungeonId = value; }
	}

    /// <summary>
    /// Shares its field with GetModeStageID for EventDungeon, so assigning here changes the current
    /// stage ID in that mode.
    /// </summary>
    public static int EventdungeonId
    {
        get { return _eventdungeonId; }
        set { _eventdungeonId = value; }
    }
	/// <summary>
	/// Setting this changes what GetModeStageID returns for Suppress.
	/// </summary>
	public static int bossdungeonListId
	{
		get { return _bossDungeonListId; }
		set { _bossDungeonListId = value; }
	}
	
	public static int bossDungeondiffculty
	{
		get { return _bossDungeondiffculty; }
		set { _bossDungeondiffculty = value; }
	}
	
	/// <summary>
	/// Reads and writes go through the SecureValue's floatValue and start at 0.
	/// </summary>
	public static float bossDungeonAtkReductionRate
	{
		get { return _bossDungeonAtkReductionRate.floatValue; }
		set { _bossDungeonAtkReductionRate.floatValue = value; }
	}
	
	public static float bossDungeonDefReductionRate
	{
		get { return _bossDungeonDefReductionRate.floatValue; }
		set { _bossDungeonDefReductionRate.floatValue = value; }
	}
	


	public static bool skillAuto
	{
		get { return _skillAuto; }
		set { _skillAuto = value; }
	}
	
	public static bool autoQuestRepeat
	{
		get	{ return _autoQuestRepeat; }
		set	{ _autoQuestRepeat = value; }
	}

	public static bool speed2x
	{
		get	{ return _speed2x; }
		set	{ _speed2x = value; }
	}
	
	public static bool isHoldMove
	{
		get	{ return _isHoldMove; }
		set	{ _isHoldMove = value; }
	}
	
	public static bool scenarioOn
	{
		get	{ return _scenarioOn; }
		set	{ _scenarioOn = value; }
	}
	
	/// <summary>
	/// The backing set is cleared and refilled on each read of subStageAssetBundles.
	/// </summary>
	static HashSet<string> _subStageAssetBundles = new HashSet<string>();

	/// <summary>
	/// Each read runs four resource-manager queries and returns the same set instance. A reference
	/// kept from an earlier read therefore changes on the next read, and paths repeated across the
	/// queries appear once.
	/// </summary>
	public static HashSet<string> subStageAssetBundles
	{
		get
		{
			_GetSubStageAssetBundles();
			return _subStageAssetBundles;
		}
	}

	static void _GetSubStageAssetBundles()
	{
		_subStageAssetBundles.Clear();
		
		foreach( string path in EvriViaResourceManager.GetSubStageLevelSceneAssetBundlePaths() )
		{
			_subStageAssetBundles.Add( path );
		}
		
		foreach( string path in EvriViaResourceManager.GetActivePartyHeroAssetBundlePaths() )
		{
			_subStageAssetBundles.Add( path );
		}
		
		foreach( string path in EvriViaResourceManager.GetSubStageNPCAssetBundlePaths() )
		{
			_subStageAssetBundles.Add( path );
		}
		
		foreach( string path in EvriViaResourceManager.GetGameplayAssetBundlePaths() )
		{
			_subStageAssetBundles.Add( path );
		}
	}

	/// <summary>
	/// InitStageVariables copies this into battleFriend and then resets it to default, so a
	/// selection applies to one stage start only.
	/// </summary>
	public static UdFriend selectedBattleFriend
	{
		get; set;
	}

	/// <summary>
	/// Written only by InitStageVariables, from selectedBattleFriend.
	/// </summary>
	public static UdFriend battleFriend
	{
		get; private set;
	}

	public static MainUIState mainUIState = MainUIState.None;

	public static int openContents = 0;

	public static string titleVoice = null;

	public static bool showAttention = false;
        
    public static bool showsNoticeWebViewOnLaunching = true;
        
    static bool _NewMail = false;
    /// <summary>
    /// The setter stores the value, then notifies subscribers, if any, with it, even when the value
    /// is unchanged.
    /// </summary>
    public static bool NewMail
    {
        get
        {
            return _NewMail;
        }
        set
        {
			_NewMail = value;
			if (onNewMail != null)
            {
				onNewMail(_NewMail);
			}
        }
    }

    public static event Action<bool> onNewMail;

    static bool _NewChat = false;
    /// <summary>
    /// Same pattern as NewMail: the value is stored first, then onNewChat subscribers receive it on
    /// every assignment.
    /// </summary>
    public static bool NewChat
    {
        get
        {
            return _NewChat;
        }
        set
        {
            _NewChat = value;
			if ( onNewChat != null )
			{
				onNewChat(_NewChat);
            }
        }
    }
	public static event Action<bool> onNewChat;


        
	public static string nonce
	{
		get; set;
	}
	
	/// <summary>
	/// Formatted anew on each read from plugin values and the user's sNo, so DataManager's user
	/// info must already be loaded.
	/// </summary>
	public static string URL_PRIVILIX_INQUIRY
	{
		get
		{
			string path = string.Format( "https://support.example/inquiry?cpid=HA&gid={0}&sno={1}&gver={2}&pver={3}&addcont=",
				RENRELIAUnityPlugin.GameId,
				DataManager.instance.UdUserInfo.sNo,
				RENRELIAUnityPlugin.GameVersion,
				RENRELIAUnityPlugin.Version);
			return path;
		}
	}

	public static float AGGRO_MAGNIFICATION = 1.8f;
	

	public static bool LoginCheck
	{
		get; set;
	}

	public static bool RisemaraCheck
	{
		get; set;
	}

	/// <summary>
	/// Call after the mode and stage ID are set, because quest and event dungeon records are looked
	/// up by GetCurrentModeStageID. Reward counters return to zero and the reward dictionaries are
	/// replaced with new empty ones. The battle friend is taken from selectedBattleFriend, and
	/// partyNumber resets to 1.
	/// </summary>
	public static void InitStageVariables()
	{
		ResultCleared = null;
		ContinueDia = 0;
		ResultChangedFriendPoint = false;

		stageRewardGold = 0;
		stageRewardGetGold = 0;
		stageRewardItem = new Dictionary<int, int>();
		stageRewardGetItem = 0;
		stageRewardEquip = new Dictionary<int, int>();
		stageRewardGetEquip = 0;

		leaderUnitSeq = DataManager.instance.UdUserInfo.userLeaderUnit;
		partyNumber = 1;
		partyFormationId = 0;

		// Taken from user settings first; the Arena branch below overrides it with false.
		speed2x = EvriViaUserSettings.speed2x;

		// 서버가 스테이지 시작 패킷에서 친구 정보를 보내주므로 클라이언트는 보관했다가 넘긴다
		battleFriend = selectedBattleFriend;
		selectedBattleFriend = default(UdFriend);

		if( gameMode == GameMode.Quest )
		{
			UdQuest quest = DataManager.instance.GetUdQuest( GetCurrentModeStageID() );
			// A record whose questId is 0 counts as never cleared. With clearCount 0 scenarioOn is
			// forced true; with clearCount 2 it follows the user's scenarioOn setting.
			bool isClearOnce = quest.questId != 0 && quest.clearCount > 0;
			skillAuto = EvriViaUserSettings.skillAuto;
			scenarioOn = ! isClearOnce || EvriViaUserSettings.scenarioOn;
		}
        else if (gameMode == GameMode.EventDungeon)
        {
            UdEventDungeon eventDungeon = DataManager.instance.GetUdEventdungeon(GetCurrentModeStageID());
            // Same rule as Quest: an event dungeon not yet cleared always shows its scenario.
            bool isClearOnce = eventDungeon.dungeonId != 0 && eventDungeon.clearCount > 0;
            skillAuto = EvriViaUserSettings.skillAuto;
            scenarioOn = !isClearOnce || EvriViaUserSettings.scenarioOn;
        }
		else if( gameMode == GameMode.Arena )
		{
			// Arena forces auto skills on and the scenario and double speed off, whatever the user
			// settings are.
			skillAuto = true;
			scenarioOn = false;
			speed2x = false;
		}
		else
		{
			// All remaining modes turn auto skills and scenarios off but keep speed2x from user
			// settings.
			skillAuto = false;
			scenarioOn = false;
		}
	}

	/// <summary>
	/// Set to null by InitStageVariables at each stage start, with ContinueDia reset to 0 and
	/// ResultChangedFriendPoint to false.
	/// </summary>
	public static NetworkManager.ClearedQuestResult ResultCleared;

	public static int					ContinueDia;

	public static bool					ResultChangedFriendPoint;

    /// <summary>
    /// These collections are never cleared in this class, so their contents persist across scenes
    /// for the whole process.
    /// </summary>
    public static List<int> newPeriodMission = new List<int>();
    public static List<int> newGenerlaMission = new List<int>();

    public static Dictionary<int, int> dicTownMarketNewObj = new Dictionary<int, int>();
}

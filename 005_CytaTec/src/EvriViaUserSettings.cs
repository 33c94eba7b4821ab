/*
 * Keeps user game settings and saved parties in static fields, persisted as Base64-encoded UTF-8
 * JSON under the application's persistent data path. Getters load the file on first use, but
 * setters change only memory, so Save must run to persist anything. A party is five unit sequence
 * numbers with 0 as an empty slot, stored under a key built from the game mode or from a party
 * number. Each access through _GetParty clears slots holding units the data manager does not know,
 * and repeated units. A missing or unreadable file is replaced by one holding the current values.
 */
using UnityEngine;
using MiniJSON;
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;

/// <summary>
/// ユーザーゲーム設定
/// </summary>
public static class EvriViaUserSettings
{
	/// <summary>
	/// Fixed length of every stored party array; loading, setting and saving pad or cut parties to
	/// this size.
	/// </summary>
	public const int MAX_PARTY_MEMBERS = 5;
	public const int PARTY_NUMBER_ARENA = 6;
	public const int PARTY_NUMBER_DIMENISON = 101;

	/// <summary>
	/// ユーザーゲーム設定保存用ファイルパス
	/// </summary>
	public static string dataPath { get { return Path.Combine(Application.persistentDataPath,"UserData/settings.loco").Replace("\\","/"); } }

	#region 共通

	#region フィールド

	/// <summary>
	/// Null until loaded or set; Save falls back to the configured default language when it is null
	/// or empty.
	/// </summary>
	private static string _language = null;
	private static int _framerate = 30;
	private static int _graphicsQuality = 2;
	private static bool _bgmOn = true;
	private static bool _sfxOn = true;
	private static float _bgmVolume = 0.7f;
	private static float _sfxVolume = 1.0f;
	private static bool _unitHud = false;
	private static bool _cutIn = true;
	private static bool _skillAuto = false;
	private static bool _speed2x = false;
	private static bool _showElemental = false;
	private static bool _scenarioOn = false;
	private static int _prologue = 0;
	private static int _partyNumber = 1;
	private static bool _cbt2StageAnnounce = false;
	private static bool _doubleTapMove = false;
	/// <summary>
	/// Set at the start of Load, so after the first attempt, successful or not, the lazy Load
	/// checks are skipped.
	/// </summary>
	private static bool _loaded = false;

	#endregion

	/// <summary>
	/// ユーザーゲーム設定パーティ辞書。
	/// </summary>
	static Dictionary<string, long[]> _partyDict = new Dictionary<string, long[]>(); 

	/// <summary>
	/// ユーザーゲーム設定陣形辞書。
	/// </summary>
	static Dictionary<string, int> _partyFormationDict = new Dictionary<string, int>();

	/// <summary>
	/// ユーザー操作パーティ。
	/// </summary>
	/// <value>The active party.</value>
	public static long[] activeParty
	{
		// Each read goes through GetParty, so it returns a fresh validated copy of the party for
		// the current mode and stage ID.
		get
		{
			if(!_loaded) Load();
			
			long[] party = null;
			
			if( Global.gameMode == GameMode.Daily )
			{
				party = GetParty( Global.gameMode, Global.GetCurrentModeStageID() );
			}
			else
			{
				party = GetParty( Global.gameMode, Global.GetCurrentModeStageID() );
			}

			return party;
		}
	}

	#region プロパティ

	/// <summary>
	/// A value set before the first read is replaced when Load later runs and the file holds that
	/// key.
	/// </summary>
	public static int framerate
	{
		get { if(!_loaded) Load(); return _framerate; }
		// Clamped to 15 to 60, which also applies to values read from the file: a stored 120
		// becomes 60.
		set { _framerate = Mathf.Clamp(value,15,60); }
	}
	public static int graphicsQuality
	{
		get { if(!_loaded) Load(); return _graphicsQuality; }
		set { _graphicsQuality = value; }
	}
	public static bool bgmOn
	{
		get { if(!_loaded) Load(); return _bgmOn; }
		set { _bgmOn = value; }
	}
	public static bool sfxOn
	{
		get { if(!_loaded) Load(); return _sfxOn; }
		set { _sfxOn = value; }
	}
	public static float bgmVolume
	{
		get { if(!_loaded) Load(); return _bgmVolume; }
		set { _bgmVolume = Mathf.Clamp01(value); }
	}
	public static float sfxVolume
	{
		get { if(!_loaded) Load(); return _sfxVolume; }
		set { _sfxVolume = Mathf.Clamp01(value); }
	}
	public static bool unitHud
	{
		get { if(!_loaded) Load(); return _unitHud; }
		set { _unitHud = value; }
	}
	public static bool cutIn
	{
		get { if(!_loaded) Load(); return _cutIn; }
		set { _cutIn = value; }
	}
	public static bool skillAuto
	{
		get { if(!_loaded) Load(); return _skillAuto; }
		set { _skillAuto = value; }
	}
	public static bool speed2x
	{
		get { if(!_loaded) Load(); return _speed2x; }
		set { _speed2x = value; }
	}
	public static bool showElemental
	{
		get { if(!_loaded) Load(); return _showElemental; }
		set { _showElemental = value; }
	}
	public static bool scenarioOn
	{
		get { if(!_loaded) Load(); return _scenarioOn; }
		set { _scenarioOn = value; }
	}
	public static string language
	{
		get { if(!_loaded) Load(); return _language; }
		set { _language = value; }
	}
	public static int prologue
	{
		get { if(!_loaded) Load(); return _prologue; }
		set { _prologue = value; }
	}
	public static int partyNumber
	{
		get { if(!_loaded) Load(); return _partyNumber; }
		set { _partyNumber = Mathf.Clamp(value,1,5); }
	}
	public static bool cbt2StageAnnounce
	{
		get { if(!_loaded) Load(); return _cbt2StageAnnounce; }
		set { _cbt2StageAnnounce = value; }
	}
	public static bool doubleTapMove
	{
		get { if(!_loaded) Load(); return _doubleTapMove; }
		set { _doubleTapMove = value; }
	}
	#endregion

	#region メソッド

	/// <summary>
	/// データをロードする
	/// </summary>
	public static void Load()
	{
		string path = dataPath;
		
		// Marked as loaded before reading, so Save and _GetParty, both reached from the failure
		// path, do not call Load again.
		_loaded = true;
		
		try
		{
			string text = File.ReadAllText(path);
			
			string jsonText = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(text));
			
			var dict = (Dictionary<string,object>)Json.Deserialize(jsonText);
			
			_LoadActiveParty(dict);
			
			_LoadGameSettings(dict);
		}
		catch(Exception exception)
		{
			// Any failure, such as a missing file or bad Base64 or JSON, resets the quest party to
			// unit 1 and writes a new file from the current fields; settings already read keep
			// their loaded values.
			Debug.LogException(exception);
			
			long[] party = new long[] { 1, };
			
			SetPartyMembers( GameMode.Quest, 0, party );
			
			Save();
		}
	}

	/// <summary>
	/// アクティブパーティそのものの情報を読み込む
	/// </summary>
	private static void _LoadActiveParty(Dictionary<string,object> dict)
	{
		// ユーザーゲーム設定パーティ辞書。

		if(dict.ContainsKey("party"))
		{
			// Stored parties are dropped only when the file has a party section; otherwise the
			// in-memory dictionary is kept.
			_partyDict.Clear();

			var dictParty = dict["party"] as Dictionary<string,object>;

			if(dictParty != null)
			{
				foreach( var pair in dictParty )
				{
					string key = pair.Key;

					var list = pair.Value as List<object>;
					
					// Every key gets five slots: a list of "12" and "34" becomes {12,34,0,0,0},
					// entries past five are ignored, and a non-list value leaves all slots 0.
					long[] party = new long[EvriViaUserSettings.MAX_PARTY_MEMBERS];

					if( list != null )
					{
						for( int i = 0; i < EvriViaUserSettings.MAX_PARTY_MEMBERS; ++i )
						{
							if( i < list.Count )
							{
								object o = list[i];
								
								long x = 0;
								
								if( o != null )
								{
									// Entries that do not parse as long stay 0, which the rest of
									// the class treats as an empty slot.
									long.TryParse( o.ToString(), out x );
								}
								
								party[i] = x;
							}
							else
							{
								party[i] = 0;
							}
						}
					}
			
					_partyDict[key] = party;
				}
			}
		}

		if(dict.ContainsKey("party_formation"))
		{
			// ユーザーゲーム設定陣形辞書。
			
			_partyFormationDict.Clear();

			var dictFormation = dict["party_formation"] as Dictionary<string,object>;

			if(dictFormation != null)
			{
				foreach( var pair in dictFormation )
				{
					string key = pair.Key;
					
					object value = pair.Value;
					
					int x = 0;
					
					if( value != null )
					{
						// Unparseable formation values are stored as 0, which GetPartyFormation
						// reports as 1.
						int.TryParse( value.ToString(), out x );
					}
					
					_partyFormationDict[key] = x;
				}
			}
		}
	}

	/// <summary>
	/// ゲーム設定のそのものを読み込む。
	/// </summary>
	private static void _LoadGameSettings(Dictionary<string,object> dict)
	{
		// Assignments go through the property setters, so clamps apply; a missing or invalid key
		// keeps the current field value, except language, which falls back to the configured
		// default.
		framerate = _Get<int>(dict,"framerate",_framerate);
		
		graphicsQuality = _Get<int>(dict,"quality",_graphicsQuality);

		bgmOn = _Get<bool>(dict,"bgm",_bgmOn);

		bgmVolume = _Get<float>(dict,"bgm_volume",_bgmVolume);

		sfxOn = _Get<bool>(dict,"sfx",_sfxOn);

		sfxVolume = _Get<float>(dict,"sfx_volume",_sfxVolume);

		unitHud =_Get<bool>(dict,"unit_hud",_unitHud);
		
		cutIn =_Get<bool>(dict,"cut_in",_cutIn);

		skillAuto =_Get<bool>(dict,"skill_auto",_skillAuto);

		speed2x =_Get<bool>(dict,"speed_2x",_speed2x);
		
		showElemental = _Get<bool>(dict,"show_elemental",_showElemental);
		
		scenarioOn = _Get<bool>(dict,"scenario_on",_scenarioOn);

		language = _Get<string>(dict,"language",EvriViaConfiguration.defaultLangauge);

		doubleTapMove = _Get<bool>(dict,"double_tap_move",_doubleTapMove);

		prologue = _Get<int>(dict,"prologue",_prologue);

		cbt2StageAnnounce = _Get<bool>(dict,"cbt2_stage_announce1",_cbt2StageAnnounce);

		partyNumber = _Get<int>(dict,"party_number",_partyNumber);
	}
	
	/// <summary>
	/// Converts the stored value through its string form with the TypeDescriptor converter for T,
	/// returning defaultValue when the key is missing or null, or the string is not valid for T.
	/// </summary>
	private static T _Get<T>( Dictionary<string,object> dict, string key, T defaultValue )
	{
		T value = defaultValue;
		
		if( dict.ContainsKey(key) && dict[key] != null )
		{
			TypeConverter converter = TypeDescriptor.GetConverter( typeof(T) );
			
			string s = dict[key].ToString();
			
			if( converter != null && converter.IsValid(s) )
			{
				value = (T)converter.ConvertFromString(s);
			}
		}
		
		return value;
	}

	/// <summary>
	/// Stores the party for the current mode and stage, validates the active party, then writes the
	/// file.
	/// </summary>
	public static void Save(long[] party)
	{
		// バトルにクエスト順位でメンバに入っているユニットを登録する
		SetPartyMembers( Global.gameMode, Global.GetCurrentModeStageID(), party );

		ValidatePartyMembers();

		Save();
	}
	
	/// <summary>
	/// データをセーブする
	/// </summary>
	public static void Save()
	{
		// Loading first keeps a save made before any read from overwriting stored parties with the
		// empty in-memory dictionary.
		if(!_loaded) Load();
		
		var dict = new Dictionary<string,object>();
		var dictParty = new Dictionary<string,object>();

		foreach( var pair in _partyDict )
		{
			string key = pair.Key;

			long[] value = pair.Value;

			var list = new List<object>();
			
			for( int i = 0; i < EvriViaUserSettings.MAX_PARTY_MEMBERS; ++i )
			{
				list.Add( value[i] );
			}

			dictParty[key] = list;
		}
		
		// The default language is also kept in memory, so later reads see it.
		if( string.IsNullOrEmpty(_language) )
		{
			_language = EvriViaConfiguration.defaultLangauge;
		}
		
		dict["party"] = dictParty;
		dict["party_formation"] = _partyFormationDict;
		dict["party_number"] = _partyNumber;
		dict["framerate"] = _framerate;
		dict["quality"] = _graphicsQuality;
		dict["bgm"] = _bgmOn;
		dict["bgm_volume"] = _bgmVolume;
		dict["sfx"] = _sfxOn;
		dict["sfx_volume"] = _sfxVolume;
		dict["unit_hud"] = _unitHud;
		dict["cut_in"] = _cutIn;
		dict["skill_auto"] = _skillAuto;
		dict["speed_2x"] = _speed2x;
		dict["show_elemental"] = _showElemental;
		dict["scenario_on"] = _scenarioOn;
		dict["language"] = _language;
		dict["prologue"] = _prologue;
		dict["cbt2_stage_announce1"] = _cbt2StageAnnounce;
		dict["double_tap_move"] = _doubleTapMove;
		
		try
		{
			string jsonText = Json.Serialize(dict);
			
			string text = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(jsonText));
			
			string directoryPath = Path.GetDirectoryName(dataPath);
			
			if( !Directory.Exists(directoryPath) )
			{
				Directory.CreateDirectory(directoryPath);
			}
			
			File.WriteAllText(dataPath,text);
		}
		catch(Exception exception)
		{
			// Write failures are logged and not rethrown; the in-memory settings stay as they are.
			Debug.LogException(exception);
		}
	}

	/// <summary>
	/// パーティ辞書のキーを取得する
	/// </summary>
	/// <returns>The party key.</returns>
	/// <param name="gameMode">Game mode.</param>
	/// <param name="id">Identifier.</param>
	public static string GetPartyKey(GameMode gameMode, int id)
	{
		// Daily parties are kept per stage, so Daily with id 3 gives daily_3; other modes share
		// one party and ignore id, so Quest gives quest.
		if( gameMode == GameMode.Daily )
		{
			return string.Format( "{0}_{1}", gameMode.ToString().ToLower(), id ); 
		}
		else
		{
			return string.Format( "{0}", gameMode.ToString().ToLower() ); 
		}
	}

	public static string GetPartyKey(long partyNumber)
	{
		// For example, 2 gives party_2; these keys share _partyDict with the mode keys.
		string key = string.Format( "party_{0}", partyNumber );

		return key;
	}

	/// <summary>
	/// ゲームモードに該当するパーティ情報を取り出す
	/// </summary>
	/// <returns>The party.</returns>
	public static long[] GetParty(GameMode gameMode, int id)
	{
		// Returns a copy that callers can edit without touching the stored party; changes go back
		// through SetPartyMembers.
		long[] party = _GetParty( GetPartyKey(gameMode,id) );

		long[] copy = new long[party.Length];

		for( int i = 0; i < copy.Length; ++i )
		{
			copy[i] = party[i];
		}

		return copy;
	}

	public static long[] GetParty(int partyNumber)
	{
		long[] party = _GetParty( GetPartyKey(partyNumber) );

		long[] copy = new long[party.Length];

		for( int i = 0; i < copy.Length; ++i )
		{
			copy[i] = party[i];
		}

		return copy;
	}

	/// <summary>
	/// Creates and stores an empty five-slot party for an unknown key, then validates the stored
	/// array in place, so merely reading a party can clear its slots.
	/// </summary>
	private static long[] _GetParty(string partyKey)
	{
		if(!_loaded) Load();
		
		long[] party = null;
		
		if( !_partyDict.TryGetValue(partyKey,out party) )
		{
			party = new long[MAX_PARTY_MEMBERS];
			
			_partyDict[partyKey] = party;
		}
		
		ValidatePartyMembers(party);
		
		return party;
	}

	/// <summary>
	/// 現在のゲームモード、現在のモードに対するIDによるバトルメンバーを登録する
	/// </summary>
	/// <param name="newMembers">New members.</param>
	public static void SetPartyMembers(long[] newMembers)
	{
		SetPartyMembers( Global.gameMode, Global.GetCurrentModeStageID(), newMembers );
	}

	public static void SetPartyMembers(int partyNumber, long[] newMembers)
	{
		_SetPartyMembers( GetPartyKey( partyNumber ), newMembers );
	}
	
	/// <summary>
	/// ゲームモード、モードに対するIDによるバトルメンバーを登録する
	/// </summary>
	/// <param name="gameMode">Game mode.</param>
	/// <param name="id">Identifier.</param>
	/// <param name="newMembers">New members.</param>
	public static void SetPartyMembers(GameMode gameMode, int id, long[] newMembers)
	{
		_SetPartyMembers( GetPartyKey(gameMode,id), newMembers );
	}

	/// <summary>
	/// Overwrites the stored array in place: a null or short input leaves the remaining slots 0,
	/// and a longer one is cut at five. Nothing reaches disk until Save.
	/// </summary>
	private static void _SetPartyMembers(string partyKey, long[] newMembers)
	{
		long[] party = _GetParty(partyKey);
		
		for( int i = 0; i < MAX_PARTY_MEMBERS; ++i )
		{
			party[i] = newMembers != null && newMembers.Length > i ? newMembers[i] : 0;
		}

		ValidatePartyMembers(party);
	}

	/// <summary>
	/// 現在のパーティメンバのfirstメンバのIDを取得する
	/// </summary>
	/// <returns>The party first member.</returns>
	public static long GetPartyFirstMember()
	{
		if(!_loaded) Load();

		ValidatePartyMembers();

		// Returns the first non-zero slot, or 0 when every slot is empty.
		for( int i = 0; i < activeParty.Length; ++i )
		{
			if( activeParty[i] != 0  )
			{
				return activeParty[i];
			}
		}
		
		return 0;
	}

	public static long GetPartyFirstMember(int partyNumber)
	{
		if(!_loaded) Load();

		ValidatePartyMembers();

		// The validation call above checks the active party; this numbered party is validated
		// inside GetParty.
		long[] party = EvriViaUserSettings.GetParty(partyNumber);
		
		for( int i = 0; i < party.Length; ++i )
		{
			if( party[i] != 0  )
			{
				return party[i];
			}
		}
		
		return 0;
	}

	/// <summary>
	/// ゲームモードに該当するパーティのfirstメンバのIDを取得する
	/// </summary>
	/// <returns>The party first member.</returns>
	public static long GetPartyFirstMember(GameMode gameMode, int id)
	{
		if(!_loaded) Load();

		ValidatePartyMembers();

		long[] party = GetParty(gameMode,id);
		
		for( int i = 0; i < party.Length; ++i )
		{
			if( party[i] != 0  )
			{
				return party[i];
			}
		}
		
		return 0;
	}

	/// <summary>
	/// バトルのパーティメンバ数を取得する
	/// </summary>
	/// <returns>The party member count.</returns>
	public static int GetPartyMemberCount()
	{
		if(!_loaded) Load();

		ValidatePartyMembers();

		int count = 0;
		
		for( int i = 0; i < activeParty.Length; ++i )
		{
			if( activeParty[i] != 0 )
			{
				++count;
			}
		}

		return count;
	}

	/// <summary>
	/// バトルのパーティメンバを取得する
	/// </summary>
	/// <returns>The party members.</returns>
	public static long[] GetPartyMembers()
	{
		if(!_loaded) Load();

		ValidatePartyMembers();

		List<long> members = new List<long>();
		
		// Drops empty slots but keeps slot order: {0,7,0,9,0} gives {7,9}.
		for( int i = 0; i < activeParty.Length; ++i )
		{
			if( activeParty[i] != 0 )
			{
				members.Add( activeParty[i] );
			}
		}

		return members.ToArray();
	}
	
	/// <summary>
	/// 指定したユニットがパーティメンバに含まれているかを取得する
	/// </summary>
	/// <returns><c>true</c>, if party member was ised, <c>false</c> otherwise.</returns>
	/// <param name="unitId">Unit identifier.</param>
	public static bool IsPartyMember(long unitId)
	{
		// Searches every stored party of every mode and number, not only the active one.
		foreach( var pair in _partyDict )
		{
			for( int i = 0; i < pair.Value.Length; ++i )
			{
				if( unitId == pair.Value[i] )
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	public static bool IsPartyMember(long[] party, long unitSeq)
	{
		for( int i = 0; i < party.Length; ++i )
		{
			if( party[i] == unitSeq )
			{
				return true;
			}
		}
		
		return false;
	}
	
	public static string GetPartyMemberSequence(long[] party)
	{
		if(!_loaded) Load();

		ValidatePartyMembers();

		System.Text.StringBuilder builder = new System.Text.StringBuilder();
		
		// Joins the non-zero IDs of the given array with commas, so {7,0,9} gives 7,9; the
		// validation call above checks the active party, not this array.
		for( int i = 0; i < party.Length; ++i )
		{
			if( party[i] != 0 )
			{
				builder.AppendFormat( "{0}{1}", builder.Length == 0 ? string.Empty : ",", party[i] );
			}
		}
		
		return builder.ToString();
	}

	public static int GetPartyFormation(int partyNumber)
	{
		string key = GetPartyKey(partyNumber);

		int formation = 0;

		_partyFormationDict.TryGetValue(key,out formation);

		// A missing or zero formation reads as 1.
		if( formation == 0 )
		{
			return 1;
		}
		else
		{
			return formation;
		}
	}

	public static void SetPartyFormation(int partyNumber, int formation)
	{
		string key = GetPartyKey(partyNumber);

		// Stays in memory only, until the next Save.
		_partyFormationDict[key] = formation;
	}

	/// <summary>
	/// Validates the party members.
	/// </summary>
	/// <param name="party">Party.</param>
	public static void ValidatePartyMembers(long[] party = null)
	{
		if( party == null )
		{
			// This is the copy returned by activeParty; the stored active party was already
			// validated in place by _GetParty on the way.
			party = EvriViaUserSettings.activeParty;
		}

		for( int i = 0; i < party.Length; ++i )
		{
			long unitSeq = party[i];

			if( unitSeq != 0 )
			{
				// A slot is cleared when the data manager's unit for that sequence number has
				// unitId 0.
				if( DataManager.instance.GetUdUnit(unitSeq).unitId == 0 )
				{
					party[i] = 0;
				}
				else
				{
					// Keeps the first occurrence of a known unit and clears later repeats without
					// shifting slots: {5,5,8,0,5} with units 5 and 8 known becomes {5,0,8,0,0}.
					for( int j = i + 1; j < party.Length; ++j )
					{
						if( party[j] == party[i] )
						{
							party[j] = 0;
						}
					}
				}
			}
		}
	}
	
	#endregion
	
	#endregion
}

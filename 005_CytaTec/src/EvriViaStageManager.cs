/*
 * Loads a stage by name from an asset bundle in three steps: lighting and fog, then the map
 * prefab, then map and camera settings. Each step reads JSON when it is present and otherwise
 * falls back to older key-value data. The lighting step sets legacyMap and lightmapSettings, which
 * the map object step reads, so the order of the steps matters. Once everything is loaded, spawn
 * transforms are placed from the start points and the map is reset to the origin. The class also
 * keeps fixed battle formation offsets and forwards enemy, player and gimmick placement to a
 * formation component, returning the zero vector whenever settings are missing.
 */
using UnityEngine;
using System.IO;
using System;
using System.Globalization;
using System.Collections.Generic;
using Newtonsoft.Json;

public class EvriViaStageManager : MonoBehaviour {
	/// <summary>
	/// 현재 플레이 중인 게임 스테이지의 맵 셋팅
	/// </summary>
	public EvriViaStageMapSettings mapSettings {
		get;
		private set;
	}

	/// <summary>
	/// 화면(라이팅,그림자 등 포함) 세팅
	/// </summary>
	public EvriViaStageLightmapSettings lightmapSettings {
		get;
		private set;
	}

	/// <summary>
	/// 전투전 초기 카메라 세팅
	/// </summary>
	public EvriViaStageMapSettings.CamSettings startCam {
		get;
		private set;
	}

	/// <summary>
	/// Reads from startCam, which only the legacy settings loader assigns; Clear does not reset it.
	/// </summary>
	public Vector3 camStartPos {
		get { return startCam.pos; }
	}
	public Vector3 camStartAngle {
		get { return startCam.rot; }
	}
	public float camStartDist {
		get { return startCam.dist; }
	}
	public float camStartFOV {
		get { return startCam.fov; }
	}

	/// <summary>
	/// 전투시 기본 카메라 세팅
	/// </summary>
	public Vector3 camBattlePos {
		// Reads mapSettings.battleCam, so a map must be loaded; after Clear, mapSettings is null.
		get { return mapSettings.battleCam.pos; }
	}
	public Vector3 camBattleAngle {
		get { return mapSettings.battleCam.rot; }
	}
	public float camBattleDist {
		get { return mapSettings.battleCam.dist; }
	}
	public float camBattleFOV {
		get { return mapSettings.battleCam.fov; }
	}

	/// <summary>
	/// 현재 로드된 맵 이름
	/// </summary>
	public string mapName {
		get;
		private set;
	}

	/// <summary>
	/// 현재 로드된 맵 오브젝트
	/// </summary>
	public GameObject mapObject {
		get;
		private set;
	}

	/// <summary>
	/// 예전 형식의 맵 데이터 사용 여부
	/// </summary>
	public bool legacyMap {
		// True when no JSON lighting asset was found and the older fog and lightmap data were
		// used; _LoadMapObject reads it to choose the light mask and whether to add the ground
		// collider.
		get;
		private set;
	}

	/// <summary>
	/// Raised for the load failures handled in this class; the message is taken from localized
	/// text.
	/// </summary>
	public class StageLoadException : System.Exception {
		public StageLoadException(string message) : base(message) {
		}
	}
	/// <summary>
	/// 히어로 시작 위치
	/// </summary>
	public Transform heroDefaultPosition;
	/// <summary>
	/// 적 시작 위치
	/// </summary>
	public Transform enemyDefaultPosition;
	/// <summary>
	/// 보스 등장 위치
	/// </summary>
	public Transform bossAppearPosition;

	// 유닛 형태 설정
	public Vector3[] heroStartFormation;
	public Vector3[] heroFormationA;
	public Vector3[] enemyFormationA;
	/// <summary>
	/// Five-slot battle offsets chosen by GetBattleFormationList.
	/// </summary>
	private Vector3[] _battleFormationA;
	private Vector3[] _battleFormationC;
	private Vector3[] _battleFormationC_Raid;

	/// <summary>
	/// Added on the first Awake and used by the enemy, player and gimmick position queries.
	/// </summary>
	private EvriViaUnitFormation _formationManager;

	#region Load MapData ( Map Object, Map Settings, Light Settings)
	public void Awake() {
		_InitDefaultFormations();
	}

	/// <summary>
	/// Adds the formation component only while the field is still null, then initializes it.
	/// </summary>
	private void _InitDefaultFormations() {
		if( _formationManager == null ) {
			_formationManager = gameObject.AddComponent<EvriViaUnitFormation>();
		}
		if( _formationManager != null ) {
			_formationManager.Init();
		}

		// Slot 0 sits at the origin and the other four form pairs mirrored on x at negative z,
		// e.g. slots 1 and 2 at x = 1 and -1, z = -3.
		heroStartFormation = new Vector3[5];
		heroStartFormation[0] = new Vector3( 0, 0, 0 );
		heroStartFormation[1] = new Vector3( 1, 0, -3 );
		heroStartFormation[2] = new Vector3( -1, 0, -3 );
		heroStartFormation[3] = new Vector3( 2, 0, -6 );
		heroStartFormation[4] = new Vector3( -2, 0, -6 );

		heroFormationA = new Vector3[5];
		heroFormationA[0] = new Vector3( 0, 0, 0 );
		heroFormationA[1] = new Vector3( 2, 0, -4 );
		heroFormationA[2] = new Vector3( -2, 0, -2 );
		heroFormationA[3] = new Vector3( 4, 0, -8 );
		heroFormationA[4] = new Vector3( -4, 0, -6 );

		// Same offsets as heroFormationA with x negated, e.g. slot 1 is (-2,0,-4) against the
		// hero's (2,0,-4).
		enemyFormationA = new Vector3[5];
		enemyFormationA[0] = new Vector3( 0, 0, 0 );
		enemyFormationA[1] = new Vector3( -2, 0, -4 );
		enemyFormationA[2] = new Vector3( 2, 0, -2 );
		enemyFormationA[3] = new Vector3( -4, 0, -8 );
		enemyFormationA[4] = new Vector3( 4, 0, -6 );

		_battleFormationA = new Vector3[5];
		_battleFormationA[0] = new Vector3( 0, 0, 0 );
		_battleFormationA[1] = new Vector3( 2, 0, -2 );
		_battleFormationA[2] = new Vector3( -2, 0, -2 );
		_battleFormationA[3] = new Vector3( 4, 0, -4 );
		_battleFormationA[4] = new Vector3( -4, 0, -4 );

		// Slot 0 sits ahead at positive z, with the other four placed as mirrored pairs around it.
		_battleFormationC = new Vector3[5];
		_battleFormationC[0] = new Vector3( -0.018f, 0f, 2.599f );
		_battleFormationC[1] = new Vector3( 2.838f, 0f, 0.532f );
		_battleFormationC[2] = new Vector3( -2.867f, 0f, 0.520f );
		_battleFormationC[3] = new Vector3( 1.755f, 0f, -2.824f );
		_battleFormationC[4] = new Vector3( -1.771f, 0f, -2.831f );

		// Same shape as _battleFormationC with a tighter spread, e.g. slot 1 at x 1.37 against
		// 2.838.
		_battleFormationC_Raid = new Vector3[5];
		_battleFormationC_Raid[0] = new Vector3( -0.020f, 0f, 1.380f );
		_battleFormationC_Raid[1] = new Vector3( 1.370f, 0f, 0.330f );
		_battleFormationC_Raid[2] = new Vector3( -1.370f, 0f, 0.330f );
		_battleFormationC_Raid[3] = new Vector3( 0.760f, 0f, -1.180f );
		_battleFormationC_Raid[4] = new Vector3( -0.760f, 0f, -1.180f );
	}


	/// <summary>
	/// 맵 파일을 읽어드림
	/// </summary>
	public void Load(string newMapName, int roundNum) {

		// A null or empty name fails before anything is cleared, so the current stage stays
		// loaded.
		if(string.IsNullOrEmpty(newMapName)) {
			if( Global.useDebugLog ) Debug.LogError("Map name cannot be null.");
			throw new StageLoadException(LocalizationManager.GT_Etc("battle_error_null_stagename"));
		}

		// Asking for the same name returns at once and keeps the loaded stage, even if roundNum
		// differs.
		if(mapName != null && mapName.Equals(newMapName)) {
			if( Global.useDebugLog ) Debug.Log( string.Format("Same map name({0}) is specified. Uses current one.", mapName) );
			return;
		}

		// Clearing first removes the old map object and global lighting before any new assets are
		// read.
		Clear();

		try {
			mapName = newMapName;

			string abName = EvriViaResourceManager.GetLevelSceneAssetBundlePath(mapName);
			// Lighting must load first, because it sets legacyMap and lightmapSettings and
			// _LoadMapObject reads both.
			_LoadLightmapSettings(abName, roundNum);
			_LoadMapObject(abName); // Map Object Load
			_LoadMapSettings(abName);

			// Spawn Points
			Transform trSpawnPoints = this.mapObject.transform.Find("StageSettings/SpawnPoints");

			// The prefab must contain StageSettings/SpawnPoints with children PlayerDefault,
			// EnemyDefault and BossAppear; a missing one raises a null reference rather than a
			// StageLoadException.
			heroDefaultPosition = trSpawnPoints.transform.Find("PlayerDefault");
			enemyDefaultPosition = trSpawnPoints.transform.Find("EnemyDefault");
			bossAppearPosition = trSpawnPoints.transform.Find("BossAppear");

			// Loaded 된 Map 기준으로 위치 값 조정
			heroDefaultPosition.localPosition = this.GetStartPoint(0);
			// Start point indexes follow the append order used by the legacy loader, so a missing
			// LeftPoint shifts the others down; an index past the list gives zero.
			enemyDefaultPosition.localPosition = this.GetStartPoint(1);
			bossAppearPosition.localPosition = this.GetStartPoint(2);

			// Map and spawn root go to the origin with no rotation, so the spawn children's local
			// positions match world positions as long as the map root is unscaled.
			this.mapObject.transform.position = Vector3.zero;
			trSpawnPoints.transform.localPosition = Vector3.zero;
			this.mapObject.transform.rotation = Quaternion.identity;
			trSpawnPoints.transform.rotation = Quaternion.identity;
		} catch(StageLoadException e) {
			Clear();
			throw e;
		}
	}

	#region Load Light Settings
	/// <summary>
	/// Builds lightmapSettings from the JSON asset if present, else from the older fog and lightmap
	/// files, and records which path was taken in legacyMap.
	/// </summary>
	private void _LoadLightmapSettings( string abName, int roundNum = 1 ) {

		// Starts from an empty instance so the legacy path has lists and fog fields to fill.
		lightmapSettings = new EvriViaStageLightmapSettings();

		// The key is the bundle path plus the lower-cased map name, e.g. map St_A gives
		// <bundle>:lightmapsettings$st_a.
		string key = string.Format("{0}:lightmapsettings${1}", abName, mapName.ToLower() );
		TextAsset jsonFile = (TextAsset)EvriViaResourceManager.Load<TextAsset>(key);
		if( jsonFile != null ) {
			try {
				JsonSerializerSettings settings = new JsonSerializerSettings();
				// Ignoring nulls keeps the list initializers, so a JSON null for a list leaves an
				// empty list rather than null.
				settings.NullValueHandling = NullValueHandling.Ignore;
				var lightmapSettingsFromJson = JsonConvert.DeserializeObject<EvriViaStageLightmapSettings>(jsonFile.text, settings);
				lightmapSettings = lightmapSettingsFromJson;

			} 
			catch {
				throw new StageLoadException(string.Format(LocalizationManager.GT_Etc("battle_error_init_mapsettings"), mapName, "Parse:LightmapSettings"));
			}

			// 라이트 맵 설정
			if( lightmapSettings.lightmapDatas.Count > 0 ) {
				int near = 0;
				int far = 0;
				List<LightmapData> lightmaps = new List<LightmapData>();
				for( int i = 0; i < lightmapSettings.lightmapDatas.Count; i++ ) {
					EvriViaStageLightmapSettings.LightmapData td = lightmapSettings.lightmapDatas[i];
					LightmapData lightmap = new LightmapData();
					if( td.lightmapFar != null ) {
						string tex_key = string.Format("{0}:lightmap${1}${2}", abName, mapName.ToLower(), td.lightmapFar.ToLower() );
						Texture2D tex = EvriViaResourceManager.Load<Texture2D>(tex_key);
						lightmap.lightmapFar = tex;
						far += 1;
					}
					if( td.lightmapNear != null ) {
						string tex_key = string.Format("{0}:lightmap${1}${2}", abName, mapName.ToLower(), td.lightmapNear.ToLower() );
						Texture2D tex = EvriViaResourceManager.Load<Texture2D>(tex_key);
						lightmap.lightmapNear = tex;
						near += 1;
					}
					lightmaps.Add(lightmap);
				}
				LightmapSettings.lightmaps = lightmaps.ToArray();
				// Directional mode needs both kinds: if no entry has a near texture or none has a
				// far one, the mode is non-directional. E.g. three entries with far only give near
				// = 0, so NonDirectional.
				LightmapSettings.lightmapsMode = near == 0 || far == 0 ? LightmapsMode.NonDirectional : LightmapsMode.CombinedDirectional;
			}

			// Fog is applied even when there are no lightmap entries.
			SetFogSettings(true);

			legacyMap = false;
		} else {
			// legacy
			_LoadLightmapSettingsLegacy(abName, 1);
			legacyMap = true;
		}
	}
	/// <summary>
	/// Reads fog values from a key-value dictionary and one pair of lightmap textures; the fog mode
	/// is always Linear here.
	/// </summary>
	private void _LoadLightmapSettingsLegacy( string abName, int roundNum = 1 ) {

		Dictionary<string, object> fogDatas = EvriViaResourceManager.LoadLevelSceneFogData(mapName);
		if( fogDatas == null ) {
			// Falls back to one fixed map's fog data; if that is also missing, the load fails.
			fogDatas = EvriViaResourceManager.LoadLevelSceneFogData("St_01_HeroTestGateway");
			if( fogDatas == null ) {
				if( Global.useDebugLog ) Debug.LogError("@ Map Settings File Load Error..(LevelScene/FogDatas.txt)");
				throw new StageLoadException(string.Format(LocalizationManager.GT_Etc("battle_error_init_mapsettings"), mapName, "Parse:FogDatas"));
			}
		}

		try {
			// The colour defaults to opaque white when no colour key matches.
			string[] arrFogColors = new string[] {"1", "1", "1", "1"};
			// fogColor wins over the round keys; otherwise only the key for the given round is
			// used, e.g. round 2 with fogColor1 and fogColor2 present reads fogColor2.
			if( fogDatas.ContainsKey("fogColor") ) {
				arrFogColors = fogDatas["fogColor"].ToString().Split(',');
			} else if( fogDatas.ContainsKey("fogColor1") && roundNum == 1 ) {
				arrFogColors = fogDatas["fogColor1"].ToString().Split(',');
			} else if( fogDatas.ContainsKey("fogColor2") && roundNum == 2 ) {
				arrFogColors = fogDatas["fogColor2"].ToString().Split(',');
			} else if( fogDatas.ContainsKey("fogColor3") && roundNum == 3 ) {
				arrFogColors = fogDatas["fogColor3"].ToString().Split(',');
			}

			lightmapSettings.fogInfo.fog = true;
			// The colour string needs four comma-separated invariant-culture numbers, e.g.
			// "0.5,0.6,0.7,1" gives r 0.5 through a 1; fewer parts throw and end up as a
			// StageLoadException.
			lightmapSettings.fogInfo.r = Convert.ToSingle(arrFogColors[0], CultureInfo.InvariantCulture);
			lightmapSettings.fogInfo.g = Convert.ToSingle(arrFogColors[1], CultureInfo.InvariantCulture);
			lightmapSettings.fogInfo.b = Convert.ToSingle(arrFogColors[2], CultureInfo.InvariantCulture);
			lightmapSettings.fogInfo.a = Convert.ToSingle(arrFogColors[3], CultureInfo.InvariantCulture);
			lightmapSettings.fogInfo.fogMode = FogMode.Linear;
			// A missing density or distance key leaves that field at zero.
			if( fogDatas.ContainsKey("fogDensity") )
				lightmapSettings.fogInfo.fogDensity = Convert.ToSingle(fogDatas["fogDensity"], CultureInfo.InvariantCulture);
			if( fogDatas.ContainsKey("fogStartDistance") )
				lightmapSettings.fogInfo.fogStartDistance = Convert.ToSingle(fogDatas["fogStartDistance"], CultureInfo.InvariantCulture);
			if( fogDatas.ContainsKey("fogEndDistance") )
				lightmapSettings.fogInfo.fogEndDistance = Convert.ToSingle(fogDatas["fogEndDistance"], CultureInfo.InvariantCulture);			
		} 
		catch {
			throw new StageLoadException(string.Format(LocalizationManager.GT_Etc("battle_error_init_mapsettings"), mapName, "Parse:FogDatas"));
		}

		// 라이트 맵 설정
		int lightmapCnt = 1;
		LightmapData[] lightmaps = new LightmapData[lightmapCnt];
		List<Texture2D> texgs = EvriViaResourceManager.LoadLevelSceneLightMaps(mapName, lightmapCnt);
		for( int i = 0; i < lightmapCnt; i++ ) {
			lightmaps[i] = new LightmapData();
			if( texgs.Count > (i * 2) + 0 ) {
				lightmaps[i].lightmapFar = texgs[(i * 2) + 0];
			}
			if( texgs.Count > (i * 2) + 1 ) {
				lightmaps[i].lightmapNear = texgs[(i * 2) + 1];
			}
		}
		LightmapSettings.lightmaps = lightmaps;
		// The mode is set to combined directional whatever textures were found.
		LightmapSettings.lightmapsMode = LightmapsMode.CombinedDirectional;

		SetFogSettings( true );
	}

	//! 맵의 Fog 셋팅을 새로고침
	public void SetFogSettings(bool enabled) {
		if(lightmapSettings != null) {
			var fog = lightmapSettings.fogInfo;
			RenderSettings.fog = fog.fog && enabled;
			RenderSettings.fogColor = new Color(fog.r, fog.g, fog.b, fog.a);
			RenderSettings.fogMode = fog.fogMode;
			RenderSettings.fogDensity = fog.fogDensity;
			RenderSettings.fogStartDistance = fog.fogStartDistance;
			RenderSettings.fogEndDistance = fog.fogEndDistance;
		}
	}
	#endregion
	#region Load Map Object
	/// <summary>
	/// 맵 오브젝트가 실제로 사용할게 아니라서 (mapObject는 파괴됨), API에서 오브젝트를 반환할 필요 없이 전부 멤버 필드로 저장
	/// </summary>
	private void _LoadMapObject(string abName) {

		GameObject go = EvriViaResourceManager.LoadLevelSceneObject(mapName);
		if( go != null ) {
			mapObject = (GameObject)MonoBehaviour.Instantiate(go);
		}
		// Clear has already nulled mapObject, so a missing prefab leaves it null and fails here.
		if( mapObject == null ) {
			if( Global.useDebugLog ) Debug.LogError(string.Format("@ Map Object Load Error..(LevelScene/{0})", mapName));
			throw new StageLoadException(string.Format(LocalizationManager.GT_Etc("battle_error_init_mapobject"), mapName));
		}

		mapObject.tag = "Stage";

		//! 맵오브젝트에서 조명이 여러개 있을 수 있으니 필드명 빛은 사용 X
		Light mapMainLight = null;
		// Inactive children are included, so a disabled light can still be chosen; it is switched
		// on below.
		Light[] arrLights = mapObject.transform.GetComponentsInChildren<Light>( true );
		// Check lights
		for( int i = 0; i < arrLights.Length; i++ ) {
			// Candidates are directional lights whose name does not contain "bake" in any case.
			// The first candidate is taken, and any later one ending in _ch (case-sensitive)
			// replaces it, e.g. Sun, Bake_Dir, Key_ch gives Key_ch.
			if( arrLights[i].type == LightType.Directional && arrLights[i].name.ToLower().Contains( "bake" ) == false ) {
				if( mapMainLight == null || arrLights[i].name.EndsWith( "_ch" ) ) {
					mapMainLight = arrLights[i];
				}
			}
		}

		if( mapMainLight != null ) {
			mapMainLight.gameObject.SetActive( true );
			mapMainLight.enabled = true;
			// Layers 0, 8, 13, 14 and 31 are added to the mask and 11, 16 and 17 are removed;
			// layer 10 depends on legacyMap.
			mapMainLight.cullingMask |= (1 << 0);
			mapMainLight.cullingMask |= (1 << 8);

			// Non-legacy maps drop layer 10, the layer the collider below is placed on; legacy
			// maps keep it.
			if( legacyMap == false ) {
				mapMainLight.cullingMask &= ~(1 << 10); // Infinity는 무조건 true인데... 맵을 쓸때는 똑같어야 함.
			} else {
				mapMainLight.cullingMask |= (1 << 10);
			}

			mapMainLight.cullingMask &= ~(1 << 11);
			mapMainLight.cullingMask |= (1 << 14);
			mapMainLight.cullingMask |= (1 << 13);
			mapMainLight.cullingMask &= ~(1 << 16);
			mapMainLight.cullingMask &= ~(1 << 17);
			mapMainLight.cullingMask |= (1 << 31);
			mapMainLight.shadows = LightShadows.None; // Directional 이라서 배치로는 끔.
		}

		// 씬 세팅 : 라이트맵
		if( lightmapSettings.lightmapInfos.Count > 0 ) {
			Transform trMap = mapObject.transform;
			Transform[] trMapChilds = mapObject.GetComponentsInChildren<Transform>(true);

			//! 이곳에서 static 속성을 끄지 말 것 -> scene에 모든 데이터 리빌드 시 static 속성들을 재설정하는데 이때 GameObjectUtility.IsMarkedStaticRecursively 에서 자식 Object가 하나라도 켜져있으면 전체 오브젝트 레이어가 static 으로 찝힘
			HashSet<string> hsLightmapInfos = new HashSet<string>();
			for( int i = 0; i < lightmapSettings.lightmapInfos.Count; i++ ) {
				EvriViaStageLightmapSettings.LightmapInfo li = lightmapSettings.lightmapInfos[i];
				Renderer r = null;

				if( string.IsNullOrEmpty(li.name) == false ) {
					if( !hsLightmapInfos.Contains( li.name ) ) {
						hsLightmapInfos.Add( li.name );
						Transform re = trMap.Find( li.name );
						if( re != null ) {
							r = re.GetComponent<Renderer>();
						}
					}
				}

				// A childIndex at or past the transform count is skipped rather than failing.
				if( r == null && trMapChilds.Length > li.childIndex ) {
					r = trMapChilds[li.childIndex].GetComponent<Renderer>();
				}

				if( r != null ) {
					// The scale-offset takes x, y, z and w in the order they are stored in the
					// entry.
					r.lightmapIndex = li.index;
					r.lightmapScaleOffset = new Vector4( li.x, li.y, li.z, li.w );
				}
			}
		}

		// Adds a flat 150 by 150 box collider at the map origin on layer 10, then runs static
		// batching on the map root.
		if( legacyMap == false ) {
			GameObject mapCollider = new GameObject( "_collider" );
			mapCollider.layer = 10;
			mapCollider.transform.parent = mapObject.transform;
			mapCollider.transform.localPosition = Vector3.zero;
			mapCollider.transform.localRotation = Quaternion.identity;
			mapCollider.transform.localScale = Vector3.one;

			BoxCollider boxCollider = mapCollider.AddComponent<BoxCollider>();
			boxCollider.center = Vector3.zero;
			boxCollider.size = new Vector3( 150f, 0f, 150f );

			StaticBatchingUtility.Combine( mapObject );
		}
	}
	#endregion
	#region Load Map Settings
	/// <summary>
	/// 맵 파일을 읽어드림
	/// </summary>
	private void _LoadMapSettings(string abName) {
		
		string key = string.Format("{0}:mapsettings${1}", abName, mapName.ToLower() );
		TextAsset jsonFile = (TextAsset)EvriViaResourceManager.Load<TextAsset>(key);
		if( jsonFile != null ) {
			try {
				JsonSerializerSettings settings = new JsonSerializerSettings();
				settings.NullValueHandling = NullValueHandling.Ignore;
				var mapSettingsFromJson = JsonConvert.DeserializeObject<EvriViaStageMapSettings>(jsonFile.text, settings);
				mapSettings = mapSettingsFromJson;

			} catch {
				throw new StageLoadException(string.Format(LocalizationManager.GT_Etc("battle_error_init_mapsettings"), mapName, "Parse:MapSettings"));				
			}
		} else {
			_LoadMapSettingsLegacy(abName);
		}
	}

	/// <summary>
	/// Builds mapSettings from a string-keyed dictionary, trying the map's own data first and then
	/// a shared default asset; any absent key leaves its value at zero or an empty list.
	/// </summary>
	private void _LoadMapSettingsLegacy(string abName) {

		Dictionary<string, object> mapDatas = EvriViaResourceManager.LoadLevelSceneMapSettings(mapName);
		if( mapDatas == null ) {
			TextAsset jsonFile = (TextAsset)EvriViaResourceManager.Load<TextAsset>("LevelScene/LevelScene_Common:MapSettings/default");
			if( jsonFile != null ) {
				mapDatas = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonFile.text);
			}
			if( mapDatas == null ) {
				throw new StageLoadException(string.Format(LocalizationManager.GT_Etc("battle_error_init_mapsettings"), mapName, "Load:MapSettings"));
			}
		}

		// ▷ 맵 셋팅 정보 가져오기.

		mapSettings = new EvriViaStageMapSettings();
		mapSettings.name = mapName;

		// Setup Battle Cam
		EvriViaStageMapSettings.CamSettings battleCam;
		{
			battleCam = new EvriViaStageMapSettings.CamSettings();
			if( mapDatas.ContainsKey( "BattleCamPos" ) ) {
				battleCam.pos = _StringToVector3( mapDatas["BattleCamPos"] );
			}
			if( mapDatas.ContainsKey( "BattleCamRot" ) ) {
				battleCam.rot = _StringToVector3( mapDatas["BattleCamRot"] );
			}
			if( mapDatas.ContainsKey( "BattleCamDistance" ) ) {
				// TryParse writes 0 on failure, so a bad number reads as a zero distance rather
				// than raising an error.
				float.TryParse( mapDatas["BattleCamDistance"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out battleCam.dist );
			}
			if( mapDatas.ContainsKey( "BattleCamFov" ) ) {
				float.TryParse( mapDatas["BattleCamFov"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out battleCam.fov );
			}

			// Only battleCam is resolved; CamSettings.Resolve has nothing to do in the struct form.
			battleCam.Resolve();
			mapSettings.battleCam = battleCam;
		}

		// Setup StartCam
		EvriViaStageMapSettings.CamSettings startCam;
		{
			startCam = new EvriViaStageMapSettings.CamSettings();
			if( mapDatas.ContainsKey( "StartCamPos" ) ) {
				startCam.pos = _StringToVector3( mapDatas["StartCamPos"] );
			}
			if( mapDatas.ContainsKey( "StartCamRot" ) ) {
				startCam.rot = _StringToVector3( mapDatas["StartCamRot"] );
			}
			if( mapDatas.ContainsKey( "StartCamDistance" ) ) {
				float.TryParse( mapDatas["StartCamDistance"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out startCam.dist );
			}
			if( mapDatas.ContainsKey( "StartCamFov" ) ) {
				float.TryParse( mapDatas["StartCamFov"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out startCam.fov );
			}
			// Stored on the manager rather than in mapSettings, where the camStart properties read
			// it.
			this.startCam = startCam;
		}

		// Setup Waypoint
		if( mapDatas.ContainsKey( "WayPoints" ) ) {
			// WayPoints holds a JSON list of vector strings; each is parsed by _StringToVector3
			// and converted to Vec3.
			List<string> wayPoints = DataManager.instance.JsonToObject<List<string>>( mapDatas["WayPoints"] );
			for( int index = 0, limit = wayPoints.Count; index < limit; ++index ) {
				mapSettings.wayPoints.Add( _StringToVector3( wayPoints[index] ) );
			}
		}

		// Set Enemy Start Points
		if( mapDatas.ContainsKey( "LeftPoint" ) ) {
			mapSettings.startPoints.Add( _StringToVector3( mapDatas["LeftPoint"] ) );
		}
		if( mapDatas.ContainsKey( "RightPoint" ) ) {
			mapSettings.startPoints.Add( _StringToVector3( mapDatas["RightPoint"] ) );
		}
		if( mapDatas.ContainsKey( "BossPoint" ) ) {
			mapSettings.startPoints.Add( _StringToVector3( mapDatas["BossPoint"] ) );
		}

		// Set Spawn Point
		if( mapDatas.ContainsKey( "EnemyPositions" ) ) {
			List<string> points = DataManager.instance.JsonToObject<List<string>>( mapDatas["EnemyPositions"] );
			if( points != null ) {
				for( int i = 0, cnt = points.Count; i < cnt; ++i ) {
					mapSettings.enemyPositions.Add( _StringToVector3( points[i] ) );
				}
			}
		}
	}

	/// <summary>
	/// 스테이지에서 사용되었던 맵 관련 데이터를 메모리에서 제거함.
	/// </summary>
	public void Clear() {
		if( mapObject != null ) {
			DestroyImmediate( mapObject ); // 하이라키의 mapObject 제거
			this.mapObject = null;
		}

		this.lightmapSettings = null;
		this.mapSettings = null;

		// Std Game Data
		RenderSettings.fog = false;
		LightmapSettings.lightmaps = new LightmapData[0];
		LightmapSettings.lightmapsMode = LightmapsMode.NonDirectional;

		// Resetting the name lets a later Load of the same map load it again instead of returning
		// early.
		mapName = null;
	}

	/// <summary>
	/// Strips parentheses and spaces, then splits on commas; missing or unparsable parts become
	/// zero. E.g. "(1.5, 2, -3)" gives (1.5, 2, -3) and "(4,5)" gives (4, 5, 0); null gives the
	/// zero vector.
	/// </summary>
	private Vector3 _StringToVector3(object value) {
		if( value != null ) {

			//Divide the given string into an array of string values.
			string[] tempVector = value.ToString().Replace( "(", string.Empty ).Replace( ")", string.Empty ).Replace( " ", string.Empty ).Split( ',' );

			Vector3 calculateValue = Vector3.zero;
			if( tempVector.Length > 0 ) {
				float.TryParse( tempVector[0], NumberStyles.Float, CultureInfo.InvariantCulture, out calculateValue.x );
			}
			if( tempVector.Length > 1 ) {
				float.TryParse( tempVector[1], NumberStyles.Float, CultureInfo.InvariantCulture, out calculateValue.y );
			}
			if( tempVector.Length > 2 ) {
				float.TryParse( tempVector[2], NumberStyles.Float, CultureInfo.InvariantCulture, out calculateValue.z );
			}

			return calculateValue;
		} else {
			return Vector3.zero;
		}
	}
	#endregion
	#endregion

	/// <summary>
	/// An idx at or past the list length gives the zero vector.
	/// </summary>
	public Vector3 GetBattleFormation( PartyFormation type, int idx ) {
		Vector3[] list = GetBattleFormationList( type );
		if( list.Length > idx ) {
			return list[idx];
		}
		return Vector3.zero;
	}

	public Vector3[] GetBattleFormationList( PartyFormation type ) {
		// Default and Loose use formation C, Raid and Phalanx use the raid set, and every other
		// value uses formation A.
		switch( type ) {
			case PartyFormation.Default:
			case PartyFormation.Loose:
				return _battleFormationC;
			case PartyFormation.Raid:
			case PartyFormation.Phalanx:
				return _battleFormationC_Raid;
			default:
				return _battleFormationA;
		}
	}

	public Vector3 GetStartPoint(int idx) {
		// Gives the zero vector when no map is loaded; an index past the list also gives zero.
		return mapSettings != null ? mapSettings.GetStartPoint(idx) : Vector3.zero;
	}

	public Vector3 GetWayPoint(int idx) {
		// Casts the int to STAGE_WAYPOINT, which is then used as a list index.
		return mapSettings != null ? mapSettings.GetWayPoint((STAGE_WAYPOINT)idx) : Vector3.zero;
	}

	public Vector3 GetWayPoint( STAGE_WAYPOINT wp ) {
		return mapSettings != null ? mapSettings.GetWayPoint( wp ) : Vector3.zero;
	}

	public Vector3 GetEnemyPosition(int idx) {
		// Uses formation id 0.
		return GetEnemyPosition( 0, idx );
	}

	public Vector3 GetEnemyPosition( int formationId, int idx ) {
		// Gives the zero vector unless a map is loaded, the id exists in Global.enemyFormations
		// and the formation component exists.
		if( mapSettings == null || !Global.enemyFormations.ContainsKey( formationId ) || _formationManager == null ) return Vector3.zero;

		Vector3 leftPoint = mapSettings.GetStartPoint( 0 );
		Vector3 rightPoint = mapSettings.GetStartPoint( 1 );
		// Passes the right start point before the left one.
		return _formationManager.GetFormationPosition( rightPoint, leftPoint, formationId, idx );
	}

	public Vector3 GetPlayerPosition( Vector3 pos, Vector3 direction, int formationId, int idx ) {
		// Only checks that a map is loaded; the placement itself uses the given position and
		// direction, not the map's points.
		if( mapSettings == null || !Global.playerFormations.ContainsKey( formationId ) || _formationManager == null ) return Vector3.zero;

		return _formationManager.GetPlayerFormationPosition( pos, direction, formationId, idx );
	}

	public Vector3 GetGimmickPosition( int formationId ) {
		if( mapSettings == null || !Global.gimmickFormations.ContainsKey( formationId ) || _formationManager == null ) return Vector3.zero;

		Vector3 leftPoint = mapSettings.GetStartPoint( 0 );
		Vector3 rightPoint = mapSettings.GetStartPoint( 1 );
		return _formationManager.GetGimmickFormationPosition( rightPoint, leftPoint, formationId );
	}

}

/*
 * Starts a test run of a stage from a small UI. Awake seeds the stage input and wires the start
 * button to Load, while the toggles and the input set the mode and stage. Load stores these in
 * Global and requests game data from the network. The response is handed to GameDataLoader, and
 * its completion starts the _Load coroutine. That coroutine builds placeholder units, loads the
 * sub-stage asset bundles and data read from them, loads the same bundle list again one by one,
 * and then opens LevelScene, polling a flag to wait for each callback.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using NUnit.Framework;
using System;


public class EvriViaTestLoader : MonoBehaviour
{
	public UIInput stageIndexInput;
	public UIButton startButton;

	public int stageIndex;
	public GameMode gameMode;
	
	public UIToggle[] toggles;

	NetworkManager.ListGameDataResult<NetworkManager.RevGameDataInfo> _revGameData;
	string[] _newGameDatas;

	private void Awake()
	{
		// A stage ID already stored for Quest mode takes precedence over the serialized
		// stageIndex.
		if(Global.GetModeStageID(GameMode.Quest) > 0)
			stageIndex = Global.GetModeStageID(GameMode.Quest);
		
		EventDelegate evt = new EventDelegate(this, "Load");
		stageIndexInput.value = stageIndex.ToString();
		
		
		// The delegate refers to Load by its method-name string, so renaming Load would unbind the
		// button.
		EventDelegate.Add(startButton.onClick, evt);
		
		EvriViaResourceManager.Init(null);
	}
	
	public void ToggleGameMode(UIToggle toggle)
	{
		// Only toggles that are switched on count. The mode comes from matching the toggle's name
		// to the enum name, and any other name leaves gameMode unchanged.
		if(toggle != null && toggle.value)
		{
			if ((toggle).name.Equals(GameMode.Quest.ToString()))
			{
				gameMode = GameMode.Quest;
				
			}
			else if((toggle).name.Equals(GameMode.Raid.ToString()))
			{
				gameMode = GameMode.Raid;
			}
		}
	}

	public void Load()
	{
		// Stage indices below 1 fall back to stage 1.
		if(stageIndex <= 0)
			stageIndex = 1;
		
		Global.SetGameMode(gameMode);
		Global.SetModeStageID(gameMode, stageIndex, stageIndex);

		Global.partyFormationId = 1;
		Global.isTestMode = true;

        // Disables every toggle in UIToggle's shared list, not only this loader's, while loading
        // runs.
        for (int i = 0; i < UIToggle.list.size; i++) {
            UIToggle.list[i].enabled = false;
        }

        if (startButton.GetComponentInChildren<UILabel>()) {
            startButton.GetComponentInChildren<UILabel>().text = "Loading...";
        }

		LoadGameData();
	}

	IEnumerator _Load()
	{
        var udUnitList = new List<UdUnit>();
        // Builds fifty units with IDs and sequence numbers 1 to 50, level and grade 1, all four
        // stats at 50 and each skill at level 1.
        int max = 50;

        for (int idx = 0; idx < max; idx++) {
            UdUnit udUnit = new UdUnit(); {
                udUnit.unitId = idx + 1;
                udUnit.unitSeq = idx + 1;
                udUnit.unitLevel = 1;
                udUnit.unitGrade = 1;
                var x = 50;
                udUnit.unitInt = x;
                udUnit.unitCon = x;
                udUnit.unitDex = x;
                udUnit.unitStr = x;
                udUnit.skill01Lv = 1;
                udUnit.skill02Lv = 1;
                udUnit.skill03Lv = 1;
                udUnit.skill04Lv = 1;

                udUnitList.Add(udUnit);
            }
        }

        DataManager.instance.InitUdUnitInfo(udUnitList.ToArray());
        
		var loadTriggerData = false;
        
        // The text assets below are read from these bundles, which is why they are loaded inside
        // the completion callback.
        EvriViaResourceManager.LoadAssetBundlesAsync(new List<string>(Global.subStageAssetBundles).ToArray(), null, (success, failed) =>
        {
            var textAsset = EvriViaResourceManager.Load<TextAsset>("Gameplay/SkillTriggerData:SkillTriggerData");
            DataManager.instance.InitSkillTriggerData(Json.Deserialize(textAsset.text) as Dictionary<string, object>);

            textAsset = EvriViaResourceManager.Load<TextAsset>("Gameplay/Formation:Formation");
            DataManager.instance.InitFormationData(Json.Deserialize(textAsset.text) as Dictionary<string, object>);

            LocalizationManager.Init(true);

			GlobalFunc.InitSFXsInAssetBundle("Sound/Battle");
            
			// Registers a level-1 formation for each player formation key, overwriting any
			// existing entry with the same ID.
			foreach(int formationId in Global.playerFormations.Keys)
			{
				// store we have the formation that we can use
				var formation = new UdFormation();
				formation.formationId = formationId;
				formation.formationLevel = 1;

				DataManager.instance.UdFormationInfo[formationId] = formation;
			}
            
            
			
			loadTriggerData = true;
        });

        // Polls every quarter second until the callback above sets the flag, so nothing after this
        // runs before the data exists.
        while (!loadTriggerData)
            yield return new WaitForSeconds(0.25f);

        Debug.Log("Loaded game datas!");

		var loadedStageAssetBundle = false;
        _LoadSubStageAssetBundlesAndInit(new List<string>(Global.subStageAssetBundles), 0, () =>
        {
            loadedStageAssetBundle = true;
        });

        while (!loadedStageAssetBundle)
            yield return new WaitForSeconds(0.5f);

        Debug.Log("Loaded asset bundles!");

        Debug.Log("Done");
        UnityEngine.SceneManagement.SceneManager.LoadScene("LevelScene");
	}

	/// <summary>
	/// Loads list[idx] and recurses from its callback with the next index, so bundles load strictly
	/// one after another. The handler runs after the last one, whatever each success value was.
	/// </summary>
	private void _LoadSubStageAssetBundlesAndInit(List<string> list, int idx, System.Action completionHandler)
	{
		EvriViaResourceManager.LoadAssetBundleAsync(list[idx], null, (success) => 
        {
            if (++ idx >= list.Count)
            {
                if (null != completionHandler)
                {
                    completionHandler();
                }
            }
            else
            {
                this._LoadSubStageAssetBundlesAndInit(list, idx, completionHandler);
            }
        });
	}
	
	public void SubmitStageIndex()
	{
		var curIndex = stageIndex;
		// Leaves stageIndex unchanged when the input isn't a valid integer.
		if(Int32.TryParse(UIInput.current.value, out curIndex))
			stageIndex = curIndex;
	}

	public void LoadGameData()
	{				
		NetworkManager.ListGameData("RevGameData", _RevGameDataResponse);
	}

	private void _RevGameDataResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		var result = res.GetData<NetworkManager.ListGameDataResult<NetworkManager.RevGameDataInfo>>();
		
		// Stores the result only when Code is "0", but passes result.list on to GameDataLoader in
		// either case.
		if(result.Code.Equals("0"))
			_revGameData = result;
		
		var handlerInfo = new GameDataLoader.HandlerInfo();
		handlerInfo.complete = _GameDataDownloadComplete;
		GameDataLoader.GameDataRequest(result.list, null, handlerInfo);
	}
	
	private void _GameDataDownloadComplete(bool success, string code, Exception e)
	{
		// Starts loading regardless of the success flag, code or exception.
		StartCoroutine(_Load());
	}
}

/*
 * Downloads changed game-data tables from the server, writes them to local files, then loads every
 * selected table into the DataManager, reporting progress and completion through caller-supplied
 * handlers. GameDataRequest filters the revision list and compares it with the stored revision
 * file. Tables that need refreshing are downloaded one at a time, each network callback starting
 * the next download. A background coordinator thread then runs two pools of worker threads, first
 * for saving and then for loading. Static state links these stages, and the `_loadingGameData`
 * flag blocks a second request until the current one ends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

public static class GameDataLoader
{
	public delegate void DownloadStartHandler(NetworkManager.RevGameDataInfo[] downloadList);
	public delegate void DownloadProgressHandler(int current, int total);
	public delegate void SaveProgressHandler(int current, int total);
	public delegate void LoadProgressHandler(int current, int total);
	public delegate void CompletionHandler(bool success, string code, Exception e);
	/// <summary>
	/// Bundle of optional callbacks; any member may be null and is then skipped.
	/// </summary>
	public struct HandlerInfo
	{
		public DownloadStartHandler downloadStart;
		public DownloadProgressHandler downloadProgress;
		public SaveProgressHandler saveProgress;
		public LoadProgressHandler loadProgress;
		public CompletionHandler complete;
	}
	/// <summary>
	/// Copied from the request and read by every later stage and worker thread.
	/// </summary>
	static HandlerInfo _handlerInfo;
	/// <summary>
	/// Revision list in the shape stored as JSON in the RevGameData file; a null list means nothing
	/// is recorded.
	/// </summary>
	[Serializable]
	class _RevInfo
	{
		public NetworkManager.RevGameDataInfo[] list = null;
		public _RevInfo() { }
		/// <summary>
		/// Copies the entries into a new array so the caller's array is not shared; a null input
		/// leaves `list` null.
		/// </summary>
		public _RevInfo(NetworkManager.RevGameDataInfo[] newList)
		{
			if (newList == null)
				return;
			list = new NetworkManager.RevGameDataInfo[newList.Length];
			for (int i = 0, total = list.Length; i < total; ++i) {
				list[i] = newList[i];
			}
		}
		/// <summary>
		/// Keeps entries whose lower-cased tableName is in tableNames, or keeps every entry when
		/// tableNames is null or empty.
		/// </summary>
		public _RevInfo(NetworkManager.RevGameDataInfo[] newList, HashSet<string> tableNames)
		{
			if (newList == null)
				return;

			var arrList = new List<NetworkManager.RevGameDataInfo>();
			for (int i = 0, total = newList.Length; i < total; ++i) {
				if (tableNames == null || tableNames.Count == 0 || tableNames.Contains(newList[i].tableName.ToLower()))
					arrList.Add(newList[i]);
			}
			list = arrList.ToArray();
		}
	}
	/// <summary>
	/// Revision list for this request; worker threads write fresh hashes into it, and it is saved
	/// as the new RevGameData file.
	/// </summary>
	static _RevInfo _revGameData;
	static bool _loadingGameData = false;
	/// <summary>
	/// Parallel arrays: the table at index i of `_newGameDataRevs` has its downloaded payload at
	/// index i of `_newGameDatas`.
	/// </summary>
	static NetworkManager.RevGameDataInfo[] _newGameDataRevs;
	static string[] _newGameDatas;
	/// <summary>
	/// Next unclaimed indices for the save and load workers, taken under `_lock`.
	/// </summary>
	static int _gameDataSaveIdx;
	static int _gameDataLoadIdx;
	/// <summary>
	/// Finished-item counts used only for progress reports, guarded by `_cntLock`.
	/// </summary>
	static int _gameDataSaveComplete;
	static int _gameDataLoadComplete;
	/// <summary>
	/// Number of worker threads that have exited, which the coordinator polls to detect the end of
	/// each phase.
	/// </summary>
	static int _numCompleteSaveThread;
	static int _numCompleteLoadThread;
	static object _lock = new object();
	static object _cntLock = new object();
	static DataManager _dm;
	static bool _saveGameDataFailed = false;
	static bool _loadGameDataFailed = false;
	public static void GameDataRequest(NetworkManager.RevGameDataInfo[] list, HashSet<string> tableNames, HandlerInfo handlerInfo)
	{
		if (list == null) {
			try {
				// With no list supplied, the stored revision list is reused, so every locally
				// recorded table is checked and loaded again.
				string gdJson = DataManager.instance.LoadFileGameData("GameData/", "RevGameData", "bin");
				_RevInfo revGameData = JsonConvert.DeserializeObject<_RevInfo>(gdJson);
				list = revGameData.list;
			} catch {
				// ignored
			}
			// This null check runs before the busy check, so a bad argument throws even while a
			// load is in progress.
			if (list == null)
				throw new ArgumentNullException("parameter is null.");
		}
		// A second request during a load is dropped without calling any handler.
		if (_loadingGameData) {
			Debug.LogWarning("GameDataLoader.GameDataRequest() : Already loading game datas...");
			return;
		}

		// Loom is initialised here on the calling thread, before the worker threads queue handler
		// calls through it.
		Loom.Initialize();

		HashSet<string> lTableNames = null;
		if (tableNames != null) {
			lTableNames = new HashSet<string>();
			foreach (string name in tableNames)
				if (name != null)
					lTableNames.Add(name.ToLower());
		}
		// Filter names are lower-cased to match the lower-cased comparison in the _RevInfo
		// filtering constructor.
		_revGameData = new _RevInfo(list, lTableNames);
		_handlerInfo = handlerInfo;
		_loadingGameData = true;
		_ValidateCurrentGameDatas();
	}
	static void _ValidateCurrentGameDatas()
	{
		_RevInfo currentRevInfo = null;
		try {
			// Get the current data revisions
			string gdJson = DataManager.instance.LoadFileGameData("GameData/", "RevGameData", "bin");
			currentRevInfo = JsonConvert.DeserializeObject<_RevInfo>(gdJson);
		} catch (Exception) {
			// The file may not exist or is invalid.
			currentRevInfo = new _RevInfo();
		}

		var lstDownload = new List<NetworkManager.RevGameDataInfo>();
		for (int i = 0; i < _revGameData.list.Length; i++) {
			var newData = _revGameData.list[i];
			// Deserialising an empty file can give null, so a missing or unreadable record sends
			// every table to download.
			if (currentRevInfo != null && currentRevInfo.list != null) {
				bool newDataFound = false;
				for (int j = 0; j < currentRevInfo.list.Length; j++) {
					try {
						NetworkManager.RevGameDataInfo oldData = currentRevInfo.list[j];
						// Table names are matched exactly here, with case kept.
						if (newData.tableName.Equals(oldData.tableName)) {
							string tableHash = DataManager.instance.GetFileHash("GameData/", newData.tableName, "bin");
							// Downloads when the stored hash is empty, the server copy is newer,
							// or the file on disk no longer matches the stored hash. For example,
							// equal times and equal hashes keep the local file.
							if (String.IsNullOrEmpty(oldData.hash)
							    || newData.lastUpdateTime > oldData.lastUpdateTime
							    || !oldData.hash.Equals(tableHash)) {
								lstDownload.Add(newData);
							} else
								_revGameData.list[i].hash = tableHash;
							newDataFound = true;
							break;
						}
					} catch {
						// Any failure during comparison, such as hashing a missing file, queues
						// the table for download.
						lstDownload.Add(newData);
						newDataFound = true;
						break;
					}
				}
				if (!newDataFound)
					lstDownload.Add(newData);
			} else
				lstDownload.Add(newData);
		}
		_newGameDataRevs = lstDownload.ToArray();
		_newGameDatas = new string[_newGameDataRevs.Length];
		// downloadStart runs only when at least one table must be fetched, but the process always
		// continues to save and load.
		if (_newGameDataRevs.Length > 0 && _handlerInfo.downloadStart != null) {
			_handlerInfo.downloadStart(_newGameDataRevs);
		}

		_DownloadGameDatas(0);
	}
	static void _DownloadGameDatas(int idx)
	{
		// Downloads run strictly in sequence: each success callback calls this method again with
		// idx + 1.
		if (idx < _newGameDataRevs.Length) {
			NetworkManager.ListGameData(_newGameDataRevs[idx].tableName, (req, res) => {
				var data = res.GetData<NetworkManager.APIResultData>();
				// A non-"0" result code stops the whole request, clears the busy flag and passes
				// the server code to the complete handler.
				if (data.Code.Equals("0")) {
					_newGameDatas[idx] = res.data;
					int nextIdx = idx + 1;
					if (_handlerInfo.downloadProgress != null) {
						_handlerInfo.downloadProgress(nextIdx, _newGameDataRevs.Length);
					}
					_DownloadGameDatas(nextIdx);
				} else {
					_loadingGameData = false;
					if (_handlerInfo.complete != null) {
						_handlerInfo.complete(false, data.Code, null);
					}
				}
			});
		} else {
			// After the last download, saving and loading move off the calling thread.
			_SaveAndLoadGameDatas();
		}
	}
	static void _SaveAndLoadGameDatas()
	{
		// Cached here so worker threads use one DataManager reference.
		_dm = DataManager.instance;
		// Indices, counters and failure flags are reset before any worker starts, because the
		// workers read them as soon as they run.
		_gameDataSaveIdx = _gameDataLoadIdx = 0;
		_gameDataSaveComplete = _gameDataLoadComplete = 0;
		_numCompleteSaveThread = _numCompleteLoadThread = 0;
		_saveGameDataFailed = _loadGameDataFailed = false;
		var th = new Thread(_ThreadSaveAndLoadGameData);
		th.Start();
	}
	static void _ThreadSaveAndLoadGameData()
	{
		var tsStart_ = DateTime.UtcNow;
		// Multi-thread for faster Save/Load file
		int numThread = Mathf.Clamp(Environment.ProcessorCount, 1, 15);
		Debug.Log("Number of threads : " + numThread);
		var threads = new Thread[numThread];
		// With nothing downloaded, no save workers start and the wait is skipped.
		if (_newGameDatas.Length > 0) {
			// Save game data from thread
			for (int i = 0; i < numThread; i++) {
				var th = new Thread(_ThreadSaveGameData);
				threads[i] = th;
				th.Start();
			}
			// Each worker adds one to `_numCompleteSaveThread` on exit, so this polls every 25 ms
			// until all workers have returned.
			while (_numCompleteSaveThread < numThread) {
				Thread.Sleep(25);
			}
		}

		// The revision file is written only after every table saved, so it never records hashes
		// for a save that failed.
		if (!_saveGameDataFailed) {
			try {
				// Save current data revisions
				_dm.SaveFileGameData(JsonConvert.SerializeObject(_revGameData), "GameData/", "RevGameData", "bin");
			} catch (Exception e) {
				Debug.LogException(e);
				_saveGameDataFailed = true;
			}
		}

		// The load phase loads every table in the filtered list, not just the ones that were
		// downloaded.
		if (!_saveGameDataFailed) {
			// Load game data from thread
			for (int i = 0; i < numThread; i++) {
				var th = new Thread(_ThreadLoadGameData);
				threads[i] = th;
				th.Start();
			}

			while (_numCompleteLoadThread < numThread) {
				Thread.Sleep(25);
			}

			// The zone cache is built from stage and quest data, so it waits until all tables have
			// loaded.
			if (!_loadGameDataFailed) {
				DataManager.instance.GdZoneInfo.InitCache(DataManager.instance.GdStageInfo, DataManager.instance.GdQuestInfo);
			}

			var tsEnd_ = DateTime.UtcNow;
			Debug.Log(String.Format("Load : {0:0.000}s", (tsEnd_ - tsStart_).TotalSeconds));
		}
		// The busy flag is cleared before the completion call is queued, so a handler may start a
		// new request.
		GC.Collect();
		_loadingGameData = false;
		if (_handlerInfo.complete != null) {
			// The outcome is captured before queueing. The main-thread callback always receives
			// code "20001" here, whether or not the load succeeded.
			bool success = !_saveGameDataFailed && !_loadGameDataFailed;
			Loom.QueueOnMainThread(() => {
				_handlerInfo.complete(success, "20001", null); 
			});
		}
	}
	static void _ThreadSaveGameData()
	{
		// Each worker repeatedly claims the next index under `_lock` and stops once the indices
		// run out or any worker has failed.
		int idx = 0;
		for (;;) {
			lock (_lock) {
				idx = _gameDataSaveIdx;
				// Counting the exit inside the same lock means the coordinator sees each thread
				// finish exactly once.
				if (_saveGameDataFailed || idx >= _newGameDatas.Length) {
					_numCompleteSaveThread++;
					break;
				}
				_gameDataSaveIdx++;
			}
			try {
				_dm.SaveFileGameData(_newGameDatas[idx], "GameData/", _newGameDataRevs[idx].tableName, "bin");
				// Update hash data
				for (int i = 0; i < _revGameData.list.Length; i++) {
					if (_revGameData.list[i].tableName.Equals(_newGameDataRevs[idx].tableName)) {
						_revGameData.list[i].hash = _dm.GetFileHash("GameData/", _newGameDataRevs[idx].tableName, "bin");
						break;
					}
				}
				// Save complete count inc
				lock (_cntLock) {
					// Counter and values are read under `_cntLock` and copied into locals, so each
					// queued callback reports the count at that moment.
					_gameDataSaveComplete++;
					if (_handlerInfo.saveProgress != null) {
						int current = _gameDataSaveComplete;
						int total = _revGameData.list.Length;
						Loom.QueueOnMainThread(() => {
							_handlerInfo.saveProgress(current, total); 
						});
					}
				}
			} catch (Exception e) {
				Debug.LogException(e);
				// Setting the flag makes every worker stop at its next claim, and skips the
				// revision save and the load phase.
				_saveGameDataFailed = true;
			}
		}
	}

	static void _ThreadLoadGameData()
	{
		int idx = 0;
		for (;;) {
			lock (_lock) {
				idx = _gameDataLoadIdx;
				// Uses the same claim-and-exit pattern as the save workers, over the whole
				// filtered table list.
				if (_loadGameDataFailed || idx >= _revGameData.list.Length) {
					_numCompleteLoadThread++;
					break;
				}
				_gameDataLoadIdx++;
			}
			try {
				// The DataManager loads the table by name from the saved file.
				_dm.InitGameData(_revGameData.list[idx].tableName);
				// Load complete count inc
				lock (_cntLock) {
					_gameDataLoadComplete++;
					if (_handlerInfo.loadProgress != null) {
						int current = _gameDataLoadComplete;
						int total = _revGameData.list.Length;
						Loom.QueueOnMainThread(() => {
							_handlerInfo.loadProgress(current, total); 
						});
					}
				}
			} catch (Exception e) {
				Debug.Log("Failed to load " + _revGameData.list[idx].tableName);
				Debug.LogException(e);
				// One failed table fails the whole request, but tables already loaded stay in the
				// DataManager.
				_loadGameDataFailed = true;
			}
		}
	}
}

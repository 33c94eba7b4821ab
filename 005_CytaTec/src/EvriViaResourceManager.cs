/*
 * Loads, caches and unloads game assets from Unity asset bundles and the Resources folder, and
 * downloads updated bundles. LoadAssetBundleAsync first tries the downloaded copy under
 * persistentDataPath/GameAssets, then falls back to the bundled copy under streamingAssets; either
 * way the bundle ends up in the static _assetBundleDict under its logical path, such as
 * "UI/AtlasCH". Asset loads go through EvriViaAssetCache first and fall back along per-kind chains
 * (stage bundle, common bundle, Resources). All coroutines run on one hidden, persistent
 * MonoBehaviour created on demand. Init must run before bundle loads so that CRC lookups and
 * caching are enabled.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Newtonsoft.Json;
using BestHTTP;
using BestHTTP.Authentication;

/// <summary>
/// 에셋번들 & 리소스 로드를 관리하는 클래스.
/// 로드된 리소스들을 캐쉬하여 재사용(메모리 최적화 기능도 수행)
/// EX) Load("Character/Ch/Ch_01_NewbieAdventurer/Ch_01_Nb_01");
/// </summary>
public class EvriViaResourceManager : MonoBehaviour
{
    //
    // 타입 정의
    //
    public delegate void AssetBundleLoadHandler(bool success);
    /// <summary>
    /// Reports, once every bundle has been tried, which bundle names loaded and which did not.
    /// </summary>
    public delegate void AssetBundleMultipleLoadHandler(string[] success, string[] failed);
    /// <summary>
    /// Receives load progress for one bundle, from 0 up to 1.
    /// </summary>
    public delegate void AssetBundleProgressHandler(string abName, float progress);
    /// <summary>
    /// Receives progress for the bundle at position idx of abNames during a sequential multi-bundle
    /// load.
    /// </summary>
    public delegate void AssetBundleMultipleProgressHandler(string[] abNames, int idx, float progress);
    /// <summary>
    /// Holds every progress and completion handler waiting on one in-flight bundle load, so a
    /// second request for the same path joins the running load instead of starting another.
    /// </summary>
    public class _AssetBundleLoadingInfo
    {
        public string abName;
        public List<AssetBundleProgressHandler> abProgressHandlers;
        public List<AssetBundleLoadHandler> abLoadHandlers;
        public _AssetBundleLoadingInfo(string abName)
        {
            this.abName = abName;
            this.abProgressHandlers = new List<AssetBundleProgressHandler>();
            this.abLoadHandlers = new List<AssetBundleLoadHandler>();
        }
    }

    /// <summary>
    /// Receives download progress for one bundle; progress is downloadedSize divided by totalSize.
    /// </summary>
    public delegate void AssetBundleDownloadProgressHandler(string abName, float progress, long downloadedSize, long totalSize);
    /// <summary>
    /// Called once for each bundle download, on success or on failure.
    /// </summary>
    public delegate void AssetBundleDownloadCompleteHander(_AssetBundleDownloadCompleteInfo info);
    /// <summary>
    /// Describes the outcome of one bundle download: success flag, the exception on failure,
    /// elapsed seconds and final file size.
    /// </summary>
    public class _AssetBundleDownloadCompleteInfo
    {
        public string abName = null;
        public bool success = false;
        public Exception e = null;
        public float sec = 0;
        public long fileSize = 0;

        /// <summary>
        /// Builds a multi-line text with name, success, size in bytes and time with three decimals,
        /// followed by the exception text when there is one.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("abName : {0}\n", this.abName);
            sb.AppendFormat("success : {0}\n", this.success);
            sb.AppendFormat("size : {0:0} bytes\n", this.fileSize);
            sb.AppendFormat("time : {0:0.000}s\n", this.sec);
            if ( this.e != null )
                sb.Append(this.e.ToString());
            return sb.ToString();
        }
    };

    //
    // 변수
    //
    public static bool initialized { get; private set; }
    /// <summary>
    /// When true, every asset loaded from a bundle or from Resources is stored in EvriViaAssetCache
    /// and later loads return the cached object.
    /// </summary>
    public static bool cacheAssets { get; private set; }
    /// <summary>
    /// Upper limit on asset loads that the async coroutines run at the same time; further requests
    /// wait in 0.1 second steps.
    /// </summary>
    public const int MAX_LOAD_ASYNC_COUNT = 4;
    /// <summary>
    /// Character object names: two lowercase letters, an optional "_" plus capital-and-lowercase
    /// pair, "_" and a name body, and an optional two-digit "_NN" suffix, for example
    /// "ch_Nb_Adventurer_01".
    /// </summary>
    public const string REGEX_OBJ_CH = "^([a-z]{2}(_[A-Z][a-z])?_[0-9a-zA-Z-]+(_[0-9]{2})?)$";
    /// <summary>
    /// Map object names: a capitalized word with two digits, "_", a body that ends in two digits,
    /// then an optional "_" capital letter with optional two digits and one lowercase letter, for
    /// example "Se01_Nm01_A01d".
    /// </summary>
    public const string REGEX_OBJ_MAP = "^([A-Z][a-zA-Z]+[0-9]{2}_[0-9a-zA-Z-]+[0-9]{2}(_[A-Z]([0-9]{2}([a-z])?)?)?)$";

    //
    // 변수
    //
    private static EvriViaResourceManager _sharedInstance;
    /// <summary>
    /// Version info read from the local versions.txt at Init; used only for CRC lookups when
    /// loading bundles. Null before Init and after Cleanup.
    /// </summary>
    private static EvriViaAssetBundleVersionInfo _abInfo = null;
    /// <summary>
    /// Loaded bundles keyed by their logical path without extension, such as
    /// "Character/Character_Common", not by file path.
    /// </summary>
    private static Dictionary<string,AssetBundle> _assetBundleDict = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// In-flight bundle loads keyed by logical path; an entry exists only while its coroutine is
    /// running.
    /// </summary>
    private static Dictionary<string,_AssetBundleLoadingInfo> _assetBundleLoadStates = new Dictionary<string, _AssetBundleLoadingInfo>();
    /// <summary>
    /// Shared count of async asset loads in progress, used by both the bundle and the Resources
    /// coroutine to keep at most MAX_LOAD_ASYNC_COUNT running.
    /// </summary>
    private static int _loadingAsyncAssetCount = 0;

    /// <summary>
    /// When non-zero, inserted as an extra path segment in every CDN URL for versions.txt and
    /// bundle files.
    /// </summary>
    public static int abRev { get; set; }
    public static int requiredAbRevision { get; set; }
    /// <summary>
    /// When false, the CRC passed to the bundle loader is forced to 0, which turns off Unity's CRC
    /// check.
    /// </summary>
    public static bool checksCRC { get; set; }

    //
    // GameObject 정의
    //
    public static string devicePath
    {
        // Root of the downloaded bundles; files live in its GameAssets subfolder.
        get { return Application.persistentDataPath; }
    }

    /// <summary>
    /// Lazily creates the hidden GameObject that hosts every coroutine of this class;
    /// DontDestroyOnLoad keeps loads running across scene changes.
    /// </summary>
    private static EvriViaResourceManager sharedInstance
    {
        get
        {
            if (_sharedInstance == null)
            {
                GameObject go = new GameObject("EvriViaResourceManager");
                go.hideFlags = HideFlags.HideInHierarchy;
                DontDestroyOnLoad(go);

                _sharedInstance = go.AddComponent<EvriViaResourceManager>();
            }

            return _sharedInstance;
        }
    }

    /// <summary>
    /// Destroying the host object unloads every bundle and clears all caches, since the state is
    /// static and shared.
    /// </summary>
    public void OnDestroy()
    {
        Cleanup();
    }

    //
    // 초기화
    //
    public static void Init(Action<bool> completionHandler)
    {
        // 512 * 1048576 = 536,870,912 bytes, that is 512 MiB of disk for Unity's bundle cache.
        Caching.maximumAvailableDiskSpace = 512 * 1048576;

        // The asset cache must be ready before any load can store or look up assets.
        EvriViaAssetCache.Init();

        initialized = true;
        cacheAssets = true;

        // GetLocalAssetBundleVersionInfo never returns null, so _abInfo is non-null from here
        // until Cleanup.
        _abInfo = GetLocalAssetBundleVersionInfo();

        // Called synchronously and always with true.
        if (completionHandler != null)
            completionHandler(initialized);
    }

    /// <summary>
    /// Frees memory between battles: unloads level-scene bundles except world map and main town,
    /// every Character bundle not used by the active party, and a fixed set of effect, scenario and
    /// sound bundles.
    /// </summary>
    public static void UnloadUnusedAssetBundles()
    {
        // The list always contains Character/Character_Common, so the common character bundle is
        // kept.
        List<string> currentUsedPaths = GetActivePartyHeroAssetBundlePaths();
        // Keys are copied first because UnloadAssetBundle removes entries from the dictionary
        // being walked.
        List<string> keys = new List<string>(_assetBundleDict.Keys);
        for (int i = 0; i < keys.Count; ++i)
        {
            string key = keys[i];
            // Enemy NPC bundles are Character bundles outside the party list, so they are unloaded
            // here too.
            if ((key.StartsWith("LevelScene") && key.Contains("World_Map") == false && key.Contains("MainTown") == false)
                || key.StartsWith("Character"))
            {
                if (currentUsedPaths.Contains(key) == false)
                {
                    UnloadAssetBundle(key, true);
                }
            }
        }

        // These bundles are unloaded unconditionally; UnloadAssetBundle ignores names that are not
        // loaded.
        UnloadAssetBundle("Gameplay/Effect", true);
        UnloadAssetBundle("Gameplay/EffectAttack", true);
        UnloadAssetBundle("Gameplay/Effect_Folder", true);

        UnloadAssetBundle("Scenario/Scenario", true);
        UnloadAssetBundle("Scenario/Cutin", true);

        UnloadAssetBundle("Sound/Battle", true);
        UnloadAssetBundle("Sound/Voice", true);
        UnloadAssetBundle("Sound/SkillSFX", true);
    }

    /// <summary>
    /// Unloads every bundle together with its loaded objects, so any objects still in use from
    /// these bundles are destroyed as well.
    /// </summary>
    public static void Cleanup()
    {
        foreach (KeyValuePair<string,AssetBundle> keyValue in _assetBundleDict)
        {
            AssetBundle ab = keyValue.Value;
            // Unload(true) also destroys objects loaded from the bundle, so references to them
            // become invalid.
            ab.Unload(true);
        }
        _assetBundleDict.Clear();
        _abInfo = null;

        // Cached entries would point at destroyed objects after the unloads above, so the whole
        // cache is emptied.
        EvriViaAssetCache.ClearAllCaches();
        initialized = false;
    }

    public static bool IsLoadedAssetBundle(string abName)
    {
        return _assetBundleDict.ContainsKey(abName);
    }

    //
    // 에셋번들 로드
    //

    /// <summary>
    /// 에셋번들(assetBundleName)을 비동기로 로드. 
    /// completionHandler는 성공/실패여부를 리턴해줌.
    /// </summary>
    public static void LoadAssetBundleAsync(string abName, AssetBundleProgressHandler progressHandler, AssetBundleLoadHandler completionHandler)
    {
        // An already loaded bundle completes at once and synchronously, without progress
        // callbacks.
        if (IsLoadedAssetBundle(abName))
        {
            if (completionHandler != null)
                completionHandler(true);
        }
        else
        {
            // The downloaded copy in persistent storage takes priority; on failure the same
            // progress handler is reused for the streaming-assets attempt.
            _LoadAssetBundleStorage(abName, progressHandler, (success2) =>
                {
                    if (success2)
                    {
                        if (completionHandler != null)
                            completionHandler(success2);
                    }
                    else
                    {
                        // Only the streaming-assets result reaches the caller, so success means
                        // either source worked.
                        _LoadAssetBundleStreamingAssets(abName, progressHandler, completionHandler);
                    }
                }
            );
        }
    }

    /// <summary>
    /// Loads a downloaded bundle. For path "UI/AtlasCH" the file is
    /// persistentDataPath/GameAssets/UI/A_AtlasCH.bin; for "Root" without folder it is
    /// GameAssets/A_Root.bin.
    /// </summary>
    private static void _LoadAssetBundleStorage(string path, AssetBundleProgressHandler progressHandler, AssetBundleLoadHandler completionHandler)
    {
        // 버전정보를 얻어옴
        string dir = System.IO.Path.GetDirectoryName(path);
        // GetFileNameWithoutExtension drops any extension first, then ".bin" is appended.
        string fn = System.IO.Path.ChangeExtension(System.IO.Path.GetFileNameWithoutExtension(path), ".bin");
        string reqPath = string.Empty;
        if (!string.IsNullOrEmpty(dir))
        {
            reqPath = string.Format("GameAssets/{0}/A_{1}", dir, fn);
        }
        else
        {
            reqPath = string.Format("GameAssets/A_{0}", fn);
        }

        // Backslashes are turned into slashes so the path can become a file URL.
        string url = System.IO.Path.Combine(devicePath, reqPath);
        url = url.Replace("\\", "/");
        // The version comes from the file's write time, so a re-downloaded file gets a new number
        // and Unity's cache does not return the older copy.
        int serverVer = _GetAssetBundleVersionFromPath(url);
        // 0 when no CRC is known for this path, which skips the CRC check.
        uint crc = _GetAssetBundleCRC(path);

        // The coroutine registers with _assetBundleLoadStates and stores the bundle on success.
        sharedInstance.StartCoroutine(sharedInstance._LoadAssetBundleAsync(path, url, serverVer, crc, progressHandler, completionHandler));
    }

    /// <summary>
    /// Loads the copy shipped with the app: path "UI/AtlasCH" maps to
    /// streamingAssets/AssetBundles/UI/S_AtlasCH.bin, cached under the app's configured revision.
    /// </summary>
    private static void _LoadAssetBundleStreamingAssets(string path, AssetBundleProgressHandler progressHandler, AssetBundleLoadHandler completionHandler)
    {
        // 버전정보를 얻어옴
        string dir = System.IO.Path.GetDirectoryName(path);
        string fn = System.IO.Path.ChangeExtension(System.IO.Path.GetFileNameWithoutExtension(path), ".bin");
        string reqPath = string.Empty;
        if (!string.IsNullOrEmpty(dir))
        {
            reqPath = string.Format("AssetBundles/{0}/S_{1}", dir, fn);
        }
        else
        {
            reqPath = string.Format("AssetBundles/S_{0}", fn);
        }

        string url = System.IO.Path.Combine(Application.streamingAssetsPath, reqPath);
        url = url.Replace("\\", "/");
        // Streamed bundles change only with a new app build, so the configuration revision serves
        // as cache version.
        int ver = EvriViaConfiguration.revision;
        uint crc = _GetAssetBundleCRC(path);

        sharedInstance.StartCoroutine(sharedInstance._LoadAssetBundleAsync(path, url, ver, crc, progressHandler, completionHandler));
    }

    /// <summary>
    /// assetBundleNames 배열을 비동기로 로드. completionHandler는 성공 목록과 실패 목록을 리턴해줌.
    /// </summary>
    public static void LoadAssetBundlesAsync(string[] abNames, AssetBundleMultipleProgressHandler progressHandler, AssetBundleMultipleLoadHandler completionHandler)
    {
        // Null or empty input completes at once with two empty arrays.
        if (abNames == null || abNames.Length == 0 )
        {
            if (completionHandler != null)
                completionHandler(new string[] {}, new string[] {});
        }
        else
        {
            List<string> success = new List<string>();
            List<string> failed = new List<string>();
            // Bundles load one after another; each completion starts the next index.
            _LoadAssetBundlesAsync(abNames, 0, success, failed, progressHandler, completionHandler);
        }
    }

    /// <summary>
    /// Recursive step: loads abNames[idx], records the result and continues at idx+1 until idx
    /// reaches the array length, then hands over both lists.
    /// </summary>
    private static void _LoadAssetBundlesAsync(string[] abNames, int idx, List<string> success, List<string> failed, AssetBundleMultipleProgressHandler progressHandler, AssetBundleMultipleLoadHandler completionHandler)
    {
        if (idx == abNames.Length)
        {
            if (completionHandler != null)
                completionHandler(success.ToArray(),failed.ToArray());
        }
        else
        {
            string abName = abNames[idx];
            // Null or empty entries are skipped and appear in neither list.
            if (string.IsNullOrEmpty(abName))
                _LoadAssetBundlesAsync(abNames, idx+1, success, failed, progressHandler, completionHandler);
            else
            LoadAssetBundleAsync(abName, ( aabName, progress) => {
                if (progressHandler != null)
                {
                    // The per-bundle progress is forwarded together with the current index, so a
                    // caller can compute overall progress as (idx + progress) / abNames.Length.
                    progressHandler(abNames, idx, progress);                 
                }
            }, (flag ) => {

               // The recursion happens inside the completion callback, so for already loaded
               // bundles the whole chain can finish synchronously within the first call.
               if (flag == true)
                    success.Add(abName);
                else
                    failed.Add(abName);
                // recursive call
                _LoadAssetBundlesAsync(abNames, idx+1, success, failed, progressHandler, completionHandler);
            });
        }
    }

    /// <summary>
    /// 에셋번들을 언로드 함.
    /// </summary>
    public static void UnloadAssetBundle(string path, bool unloadLoadedObjects = false)
    {
        // Unknown names are ignored.
        if (_assetBundleDict.ContainsKey(path))
        {
            AssetBundle loaded = _assetBundleDict[path];
            // With unloadLoadedObjects false, objects already loaded stay alive while the bundle's
            // data is freed.
            loaded.Unload(unloadLoadedObjects);
            loaded = null;

            _assetBundleDict.Remove(path);

            // Cache entries for this bundle are cleared only when their objects were destroyed;
            // otherwise the cache keeps serving them.
            if (unloadLoadedObjects)
                EvriViaAssetCache.ClearCachesInBundle(path);
        }
    }

    //
    // 에셋 로드
    //

    public static T Load<T>(string path) where T : UnityEngine.Object
    {
        T loaded = null;

        string abName = string.Empty;
        string assetPath = string.Empty;
        // Accepts "bundle:asset" to load from a named bundle, or a plain name that is routed by
        // _FindAppropriateAssetBundlePath or else loaded from Resources; an invalid path returns
        // null.
        if (SplitAssetBundleAndAssetName(path, out abName, out assetPath))
        {
            if (!string.IsNullOrEmpty(abName))
            {
                // asset bundle path has been passed
                if (IsLoadedAssetBundle(abName))
                {
                    // The synchronous path never loads a bundle; the bundle must already be in
                    // memory.
                    loaded = _LoadFromAssetBundle<T>(abName, assetPath);
                }
                else
                {
                    // An explicit bundle that is not loaded logs an error and returns null.
                    Debug.LogError(string.Format("ResourceManager.Load() : Asset bundle({0}) has not been loaded. (path:{1})", abName, assetPath));
                }
            }
            else
            {
                string pathInAB = string.Empty;
                // Prefix rules pick a bundle from the asset's name, for example "Fx_Smoke" maps to
                // Gameplay/Effect_Folder.
                _FindAppropriateAssetBundlePath(path, out abName, out pathInAB);
                if (!string.IsNullOrEmpty(abName))
                {
                    // Returns null when the routed bundle isn't loaded or lacks the asset; this
                    // path does not fall back to Resources.
                    loaded = _LoadFromAssetBundle<T>(abName, pathInAB);
                }
                else
                {
                    // Names matching no prefix rule are loaded through Resources.Load and cached
                    // under an empty bundle name.
                    loaded = _LoadFromResources<T>(path);
                }
            }
        }

        return loaded;
    }

    /// <summary>
    /// Non-generic shortcut returning whatever object type the asset has.
    /// </summary>
    public static UnityEngine.Object Load(string path)
    {
        return Load<UnityEngine.Object>(path);
    }

    /// <summary>
    /// Async version of Load that also loads missing bundles first and falls back to Resources when
    /// a routed bundle or its asset is unavailable; completionHandler receives null on failure.
    /// </summary>
    public static void LoadAsync<T>(string path, Action<T> completionHandler) where T : UnityEngine.Object
    {
        string abName = string.Empty;
        string assetPath = string.Empty;
        // A malformed path reaches the final else and completes with null.
        if (SplitAssetBundleAndAssetName(path, out abName, out assetPath))
        {
            if (!string.IsNullOrEmpty(abName))
            {
                // asset bundle path has been passed
                if (IsLoadedAssetBundle(abName))
                {
                    // Bundle already in memory: only the asset load is asynchronous.
                    _LoadFromAssetBundleAsync<T>(abName, assetPath, completionHandler);
                }
                else
                {
                    // The named bundle is loaded first; if that fails there is no Resources
                    // fallback for an explicit "bundle:asset" path.
                    LoadAssetBundleAsync(abName, null, (success) =>
                        {
                            if (success)
                            {
                                _LoadFromAssetBundleAsync<T>(abName, assetPath, completionHandler);
                            }
                            else
                            {
                                Debug.LogError(string.Format("ResourceManager.LoadAsync() : Asset bundle({0}) could not be loaded. (path:{1})", abName, assetPath));
                                if (completionHandler != null)
                                    completionHandler(null);
                            }
                        }
                    );
                }
            }
            else
            {
                string pathInAB = string.Empty;
                // A plain name is routed by prefix; abName stays null when no rule applies.
                _FindAppropriateAssetBundlePath(path, out abName, out pathInAB);
                if (!string.IsNullOrEmpty(abName))
                {
                    // found asset bundle path which has a asset
                    if (IsLoadedAssetBundle(abName))
                    {
                        // An asset missing from the routed bundle is retried from Resources under
                        // the original path.
                        _LoadFromAssetBundleAsync<T>(abName, pathInAB, (obj) =>
                            {
                                if (obj != null)
                                {
                                    if (completionHandler != null)
                                        completionHandler(obj);
                                }
                                else
                                {
                                    // Same fallback used for a failed bundle load below, so a
                                    // missing bundle degrades to Resources.
                                    _LoadFromResourcesAsync<T>(path, completionHandler);
                                }
                            }
                        );
                    }
                    else
                    {
                        // The routed bundle is loaded on demand, then the asset; both failures
                        // fall through to Resources.
                        LoadAssetBundleAsync(abName, null, (success) =>
                            {
                                if (success)
                                {
                                    _LoadFromAssetBundleAsync<T>(abName, pathInAB, (obj) =>
                                        {
                                            if (obj != null)
                                            {
                                                if (completionHandler != null)
                                                    completionHandler(obj);
                                            }
                                            else
                                            {
                                                _LoadFromResourcesAsync<T>(path, completionHandler);
                                            }
                                        }
                                    );
                                }
                                else
                                {
                                    Debug.LogError(string.Format("ResourceManager.LoadAsync() : Asset bundle({0}) could not be loaded. (path:{1})", abName, path));
                                    // A bundle load failure is logged but the request still tries
                                    // Resources before giving up.
                                    _LoadFromResourcesAsync<T>(path, completionHandler);
                                }
                            }
                        );
                    }
                }
                else
                {

                    // No routing rule matched, so only Resources is tried.
                    _LoadFromResourcesAsync<T>(path, completionHandler);
                }
            }
        }
        else
        {
            // Invalid path: the caller is told at once with null.
            if (completionHandler != null)
                completionHandler(null);
        }
    }

    /// <summary>
    /// Returns an empty array when the bundle is not loaded.
    /// </summary>
    public static T[] LoadAllAssetsFromAssetBundle<T>(string abName) where T : UnityEngine.Object
    {
        return _LoadAllAssetsFromAssetBundle<T>(abName);
    }

    //
    // 캠페인 스테이지, 메인타운 로드 타입
    //

    /// <summary>
    /// stageObjName은 스테이지에  비구조화된 월드를 붙인 이름. ( se01_Nm01_A01_WO || se25_at02_d_WU )
    /// </summary>
    public static GameObject LoadLevelSceneObject(string stageObjName)
    {
        GameObject go = null;
        
        if (!string.IsNullOrEmpty(stageObjName))
        {
            // For "Se01_Nm01_A01d" the bundle path is "LevelScene/Se01_Nm"; see
            // _GetLevelSceneAssetBundleFilename.
            string abPath = GetLevelSceneAssetBundlePath(stageObjName);
            // Inside the bundle the prefab is named without the "LevelScene/" prefix.
            string prefabName = stageObjName.Replace("LevelScene/", string.Empty);
            // Returns null if the stage bundle is not loaded, which leads to the Resources
            // fallback below.
            go = _LoadFromAssetBundle<GameObject>(abPath, prefabName);

            // Resources keeps level scenes under a "LevelScene/" folder.
            if (go == null)
                go = _LoadFromResources<GameObject>(string.Format("LevelScene/{0}", stageObjName));
        }

        return go;
    }

    /// <summary>
    /// stageObjName은 LevelScene/ 뒤에 붙는 오브젝트 이름. ( A01_WO || d07_WU )
    /// </summary>
    public static List<Texture2D> LoadLevelSceneLightMaps(string stageObjName, int length)
    {
        List<Texture2D> maps = new List<Texture2D>();
        
        // Empty names or a non-positive length return an empty list, never null.
        if (!string.IsNullOrEmpty(stageObjName) && length > 0)
        {
            string abPath = GetLevelSceneAssetBundlePath(stageObjName);

            // Each index contributes a color map then a scale map, so with length 2 and all found
            // the list is Color-0, Scale-0, Color-1, Scale-1; missing textures are simply left
            // out.
            for (int i = 0; i < length; ++i)
            {
                Texture2D texture = null;

                // LightmapColor
                texture = _LoadFromAssetBundle<Texture2D>(abPath, string.Format("LightMaps/{0}/LightmapColor-{1}", stageObjName, i));
                // A texture not in the stage bundle is looked up under LevelScene/LightMaps in
                // Resources.
                if (texture == null)
                    texture = _LoadFromResources<Texture2D>(string.Format("LevelScene/LightMaps/{0}/LightmapColor-{1}", stageObjName, i));
                if (texture != null)
                    maps.Add(texture);

                // LightmapScale
                texture = _LoadFromAssetBundle<Texture2D>(abPath, string.Format("LightMaps/{0}/LightmapScale-{1}", stageObjName, i));
                if (texture == null)
                    texture = _LoadFromResources<Texture2D>(string.Format("LevelScene/LightMaps/{0}/LightmapScale-{1}", stageObjName, i));
                if (texture != null)
                    maps.Add(texture);
            }
        }

        return maps;
    }

    public static Dictionary<string, object> LoadLevelSceneMapSettings(string stageObjName)
    {
        Dictionary<string, object> map = null;
        
        if (!string.IsNullOrEmpty(stageObjName))
        {
            string abPath = GetLevelSceneAssetBundlePath(stageObjName);
            // Map settings are a text asset named after the stage object inside its bundle's
            // MapSettings folder.
            TextAsset txt = _LoadFromAssetBundle<TextAsset>(abPath, string.Format("MapSettings/{0}", stageObjName));
            if (txt == null)
                txt = _LoadFromResources<TextAsset>(string.Format("LevelScene/MapSettings/{0}", stageObjName));
            
            if (txt != null)
            {
                // The JSON is parsed into a generic dictionary; nested objects stay as Json.NET
                // values.
                map = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(txt.text);
            }
        }

        return map;
    }

    public static Dictionary<string, object> LoadLevelSceneFogData(string stageObjName)
    {
        Dictionary<string, object> dictFogData = null;

        if (!string.IsNullOrEmpty(stageObjName))
        {
            string abPath = GetLevelSceneAssetBundlePath(stageObjName);
            // All stages share one "FogDatas" text asset holding fog settings keyed by stage name.
            TextAsset txt = _LoadFromAssetBundle<TextAsset>(abPath, "FogDatas");

            if (txt == null)
            {
                // Lookup order is stage bundle, then the common level-scene bundle, then
                // Resources.
                txt = _LoadFromAssetBundle<TextAsset>("LevelScene/LevelScene_Common", "FogDatas");
                if (txt == null) // backward compatibility
                    txt = _LoadFromResources<TextAsset>("LevelScene/FogDatas");
            }

            if (txt != null)
            {
                Dictionary<string, object> dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(txt.text);
                if (dict != null)
                {
                    // GlobalFunc.GetStageName turns the object name into the key used in the fog
                    // table.
                    string stageName = GlobalFunc.GetStageName(stageObjName);
                    // Serializing the entry and parsing it again yields a separate
                    // Dictionary<string, object>, so callers can change it without touching the
                    // parsed table.
                    if (dict.ContainsKey(stageName))
                    {
                        // dupe
                        dictFogData = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(
                                       Newtonsoft.Json.JsonConvert.SerializeObject(dict[stageName])
                                   );
                    }
                }
            }
        }

        return dictFogData;
    }

    public static Material LoadLevelSceneSkybox(string stageObjName, string matName)
    {
        Material mat = null;

        // The check is on matName only; an empty stageObjName gives an empty bundle path, so the
        // lookup moves on to the common bundle.
        if (!string.IsNullOrEmpty(matName))
        {

            // Material assets live in a "Materials" folder inside the stage bundle.
            string abPath = GetLevelSceneAssetBundlePath(stageObjName);
            string matPath = string.Format("Materials/{0}", matName);
            mat = _LoadFromAssetBundle<Material>(abPath, matPath);

            if (mat == null)
            {
                // LevelScene_Common
                mat = _LoadFromAssetBundle<Material>("LevelScene/LevelScene_Common", matPath);
                // Resources is the last resort, under LevelScene/Materials.
                if (mat == null)
                    mat = _LoadFromResources<Material>(string.Format("LevelScene/Materials/{0}", matName));
            }
            if (mat != null)
            {
                // Points the material back at the shader registered under the same name.
                _FixParticleMaterialLinking(mat);
            }
        }

        return mat;
    }

    public static GameObject LoadCharacter(string name)
    {
        GameObject go = null;

        if (!string.IsNullOrEmpty(name))
        {
            // Maps the prefab name to its bundle, for example "Unit01_Mage_A" to
            // "Character/UnitXx_Mage".
            string abPath = GetCharacterAssetBundlePath(name);
            go = _LoadFromAssetBundle<GameObject>(abPath, name);

            // Search order is the character's own bundle, then Character_Common, then Resources
            // with the bare name.
            if (go == null)
            {
                // Character_Common
                go = _LoadFromAssetBundle<GameObject>("Character/Character_Common", name);
                if (go == null)
                    go = _LoadFromResources<GameObject>(name);
            }
        }

        return go;
    }

    public static void LoadCharacterAsync(string name, Action<GameObject> handler)
    {
        if (!string.IsNullOrEmpty(name))
        {
            string assetBundlePath = GetCharacterAssetBundlePath(name);

            // The bundle load's result is not checked; if it failed, the asset load below reports
            // null and the common-bundle and Resources fallbacks run.
            LoadAssetBundleAsync(assetBundlePath, null, (success)=>{ 
                // Each of the three outcomes runs shader relinking before the handler sees the
                // object.
                _LoadFromAssetBundleAsync<GameObject>(assetBundlePath, name, (go)=>{
                    if (go == null)
                    {
                        // Character_Common must already be loaded for this step to find anything;
                        // it is not loaded here.
                        _LoadFromAssetBundleAsync<GameObject>("Character/Character_Common", name, (go2)=>{
                            if (go2 == null)
                            {  
                                // Resources is the last step; go3 can be null, which relinking
                                // tolerates and the handler receives.
                                _LoadFromResourcesAsync<GameObject>(name, (go3)=>{
                                    _FixParticleMaterialLinking(go3);

                                    if (handler != null)
                                        handler(go3);
                                });
                            }
                            else
                            {
                                _FixParticleMaterialLinking(go2);

                                if (handler != null)
                                    handler(go2);
                            }
                        });
                    }
                    else
                    {
                        _FixParticleMaterialLinking(go);

                        if (handler != null)
                            handler(go);
                    }
                });
            });
        }
        else
        {
            if (handler != null)
                handler(null);
        }
    }

    //
    // 시나리오 cut-in 
    // 
    public static void LoadScenarioCutImageAsync(int unitId, int evolutionId, Action<Texture2D> handler)
    {
        // Non-positive ids complete at once with null.
        if (unitId <= 0)
        {
            if (Global.useDebugLog)
                Debug.LogWarning("ResourceManager.LoadScenarioCutImageAsync() : invalid unit id.");
            if (handler != null)
                handler(null);
        }
        else
        {
            // With the cut-in bundle loaded the texture is fetched synchronously and the handler
            // is called within this call.
            if (IsLoadedAssetBundle("Scenario/Cutin"))
            {
                Texture2D tex = LoadScenarioCutImage(unitId, evolutionId);
                if (handler != null)
                    handler(tex);
            }
            else
            {
                // Otherwise the bundle is loaded first; a load failure gives null.
                LoadAssetBundleAsync("Scenario/Cutin", null, (loadAb) =>
                {
                    if (loadAb)
                    {
                        Texture2D tex = LoadScenarioCutImage(unitId, evolutionId);
                        if (handler != null)
                            handler(tex);
                    }
                    else
                    {
                        if (handler != null)
                            handler(null);
                    }
                });
            }
        }
    }
    
    public static Texture2D LoadScenarioCutImage(int unitId, int evolutionId)
    {
        Texture2D tex = null;

        // Only 0 is rejected here, unlike the async variant which also rejects negative ids.
        if (unitId == 0)
        {
            if (Global.useDebugLog)
                Debug.LogWarning("ResourceManager.LoadScenarioCutImage() : invalid unit id.");
        }
        else
        {
            // format : Cut_In_00xxx_00xxx
            string name = null;
            // Ids are padded to five digits: unit 12 with evolution 3 gives "Cut_In_00012_00003",
            // with evolution 0 "Cut_In_00012".
            if (evolutionId != 0)
            {
                name = string.Format("Cut_In_{0:00000}_{1:00000}", unitId, evolutionId);
            }
            else
            {
                name = string.Format("Cut_In_{0:00000}", unitId);
            }

            // Returns null if Scenario/Cutin isn't loaded; this method never loads it.
            tex = _LoadFromAssetBundle<Texture2D>("Scenario/Cutin", name);            
        }

        return tex;
    }

    public static Texture2D LoadHeroListCutImage(int unitId, int evolutionId)
    {
        Texture2D tex = null;
        if (unitId == 0)
        {
            if (Global.useDebugLog)
                Debug.LogWarning("ResourceManager.LoadScenarioCutImage() : invalid unit id.");
        }
        else
        {
            // format : HeroCut_In_00xxx_00xxx
            string name = null;
            if (evolutionId != 0)
            {
                name = string.Format("HeroCut_In_{0:00000}_{1:00000}", unitId, evolutionId);
            }
            else
            {
                name = string.Format("HeroCut_In_{0:00000}", unitId);
            }
            // Same naming as the scenario cut-ins but with a "HeroCut_In_" prefix, read from the
            // Scenario/HeroListCut bundle, which must already be loaded.
            tex = _LoadFromAssetBundle<Texture2D>("Scenario/HeroListCut", name);
        }

        return tex;
    }
    //
    // 사운드 클립 로드
    //

    public static AudioClip LoadSoundBGM(string name)
    {
        AudioClip bgm = null;
        
        if (!string.IsNullOrEmpty(name))
        {
            // Accepts both "Sound/BGM/Name" and "Name"; the prefix is stripped so the bundle
            // lookup uses the bare name.
            name = name.Replace("Sound/BGM/", string.Empty);
            // Resources is tried when the Sound/BGM bundle is not loaded or lacks the clip.
            bgm = _LoadFromAssetBundle<AudioClip>("Sound/BGM", name);
            if (bgm == null)
                bgm = _LoadFromResources<AudioClip>(string.Format("Sound/BGM/{0}", name));
        }
    
        return bgm;
    }

    // Character Choice
    public static Sprite LoadSpriteFromAtlasCH(string iconName)
    {
        Sprite sprite = null;
        // Empty names skip the bundle and go straight to the placeholder.
        if (!string.IsNullOrEmpty(iconName))
        {
            sprite = _LoadFromAssetBundle<Sprite>("UI/AtlasCH", iconName);
        }

        // Any miss, including an unloaded atlas bundle, yields the "Ui_Nb_None" sprite from
        // Resources, so callers get null only when that placeholder is missing too.
        if (sprite == null)
        {
            sprite = _LoadFromResources<Sprite>("Ui_Nb_None");
        }

        return sprite;
    }

    // Battle Result
    public static Sprite LoadSpriteFromAtlasBattleResult(string iconName)
    {
        Sprite sprite = null;
        if (!string.IsNullOrEmpty(iconName))
        {
            // Same lookup as the other atlas loaders, against the UI/AtlasBattleResult bundle.
            sprite = _LoadFromAssetBundle<Sprite>("UI/AtlasBattleResult", iconName);
        }

        if (sprite == null)
        {
            sprite = _LoadFromResources<Sprite>("Ui_Nb_None");
        }

        return sprite;
    }

    // Building
    public static Sprite LoadSpriteFromAtlasBuild(string iconName)
    {
        Sprite sprite = null;
        if (!string.IsNullOrEmpty(iconName))
        {
            // Same pattern, UI/AtlasBuild bundle.
            sprite = _LoadFromAssetBundle<Sprite>("UI/AtlasBuild", iconName);
        }
        
        if (sprite == null)
        {
            sprite = _LoadFromResources<Sprite>("Ui_Nb_None");
        }

        return sprite;
    }

    // Skill Choice
    public static Sprite LoadSpriteFromAtlasSkill(string iconName)
    {
        Sprite sprite = null;
        if (!string.IsNullOrEmpty(iconName))
        {
            // Same pattern, UI/AtlasSkill bundle.
            sprite = _LoadFromAssetBundle<Sprite>("UI/AtlasSkill", iconName);
        }

        if (sprite == null)
        {
            sprite = _LoadFromResources<Sprite>("Ui_Nb_None");
        }

        return sprite;
    }

    // Item
    public static Sprite LoadSpriteFromAtlasItem(string iconName)
    {
        Sprite sprite = null;
        if (!string.IsNullOrEmpty(iconName))
        {
            // Same pattern, UI/AtlasItem bundle.
            sprite = _LoadFromAssetBundle<Sprite>("UI/AtlasItem", iconName);
        }

        if (sprite == null)
        {
            sprite = _LoadFromResources<Sprite>("Ui_Nb_None");
        }

        return sprite;
    }

    // Equip
    public static Sprite LoadSpriteFromAtlasEquip(string iconName)
    {
        Sprite sprite = null;
        if (!string.IsNullOrEmpty(iconName))
        {
            // Same pattern, UI/AtlasEquip bundle.
            sprite = _LoadFromAssetBundle<Sprite>("UI/AtlasEquip", iconName);
        }

        if (sprite == null)
        {
            sprite = _LoadFromResources<Sprite>("Ui_Nb_None");
        }

        return sprite;
    }

	// Banner
	public static Sprite LoadSpriteFromAtlasBanner(string iconName )
	{
		Sprite sprite = null;
		if (!string.IsNullOrEmpty(iconName))
		{
			// Same pattern, UI/AtlasBanner bundle.
			sprite = _LoadFromAssetBundle<Sprite>("UI/AtlasBanner", iconName);
		}
		
		if (sprite == null)
		{
			sprite = _LoadFromResources<Sprite>("Ui_Nb_None");
		}
		
		return sprite;
	}
    
    // Event Dungeon
    public static Sprite LoadSpriteFromAtlasEventDungeon(string iconName)
    {
        Sprite sprite = null;
        if (!string.IsNullOrEmpty(iconName))
        {
            // Same pattern, UI/AtlasEventDungeon bundle.
            sprite = _LoadFromAssetBundle<Sprite>("UI/AtlasEventDungeon", iconName);
        }

        if (sprite == null)
        {
            sprite = _LoadFromResources<Sprite>("Ui_Nb_None");
        }

        return sprite;
    }

    /// <summary>
    /// Finds a boss icon from the NPC's object name by testing its "_"-separated parts in order
    /// against GetIconName.
    /// </summary>
    public static Sprite LoadSpriteFromAtlasBoss(int bossId)
    {
        // The NPC record is read from the game data table by id.
        GdNpc npc = DataManager.instance.GdNpcInfo[bossId];              
        // Split always returns at least one element, so the Length check below always passes.
        string[] splits = npc.objName.Split('_');
        string iconName = null;
        
        if(splits.Length > 0)
        {
            string appel = splits[splits.Length-1].ToLower();

            string bossName = string.Empty;
            // Parts are lowercased and tried from first to last; for "Boss_AncientGolem_01" the
            // part "ancientgolem" gives Img_boss_01_AncientGolem.
            for(int a = 0;a<splits.Length;a++)
            {
                bossName = splits[a].ToLower();
                iconName = GetIconName(bossName);
                // GetIconName returns an empty string, never null, on a miss, so Equals is safe to
                // call here.
                if(!iconName.Equals(string.Empty))
                    break;
            }
        }
        // When no part matches, iconName is empty or null and the overload returns the placeholder
        // sprite.
        return LoadSpriteFromAtlasBoss(iconName);

    }

    public static Sprite LoadSpriteFromAtlasPopup(string iconName)
    {
        Sprite sprite = null;
        if (!string.IsNullOrEmpty(iconName))
        {
            // Same pattern, UI/AtlasPopup bundle.
            sprite = _LoadFromAssetBundle<Sprite>("UI/AtlasPopup", iconName);
        }

        if (sprite == null)
        {
            sprite = _LoadFromResources<Sprite>("Ui_Nb_None");
        }

        return sprite;
    }


    /// <summary>
    /// Maps a lowercase name part to a boss icon sprite name; unknown names give an empty string.
    /// </summary>
    private static string GetIconName(string name)
    {
        string iconName = string.Empty;
        switch(name)
        {
            // Two names share the first icon.
            case "dryhammer":
            case "ancientgolem":
                iconName = "Img_boss_01_AncientGolem";
                break;
            case "ishila":
                iconName = "Img_boss_02_Ishila";
                break;
            case "rochester":
                iconName = "Img_boss_03_Rochester";
                break;
            case "pinatubo":
                iconName = "Img_boss_04_Pinatubo";
                break;
            case "sylphid":
                iconName = "Img_boss_05_Sylphid";
                break;
            case "bastet":
                iconName = "Img_boss_06_Bastet";
                break;
            case "kramute":
                iconName = "Img_boss_07_Kramute";
                break;
            case "rosinante":
                iconName = "Img_boss_08_Rosinante";
                break;
            case "thanatos":
                iconName = "Img_boss_09_Thanatos";
                break;
            case "vermouth":
                iconName = "Img_boss_13_Vermouth";
                break;
            case "khan":
                iconName = "Img_boss_14_Khan";
                break;
            default:
                break;
        }
        return iconName;
    }

    // Boss
    public static Sprite LoadSpriteFromAtlasBoss(string iconName)
    {
        Sprite sprite = null;
        if (!string.IsNullOrEmpty(iconName))
        {
            // Icons come from the UI/AtlasBoss bundle, falling back to the placeholder sprite.
            sprite = _LoadFromAssetBundle<Sprite>("UI/AtlasBoss", iconName);
        }

        // An empty name from the int overload lands here directly.
        if (sprite == null)
        {
            sprite = _LoadFromResources<Sprite>("Ui_Nb_None");
        }

        return sprite;
    }

    //
    // 캐쉬에서 가져오기
    // 
    private static T _FindAssetFromCache<T>(string abName, string assetPath) where T : UnityEngine.Object
    {
        T loaded = null;

        // find the resource from cache
        EvriViaAssetCache.CachedAsset cachedAsset = EvriViaAssetCache.Find(abName, assetPath);
        if (cachedAsset != null)
        {
            UnityEngine.Object o = cachedAsset.asset;
            // A cache entry may hold a GameObject, its Transform or a component, so it is
            // converted to what T asks for: the owning GameObject when T is GameObject.
            if (typeof(T).Equals(typeof(GameObject)))
            {
                Type type = o.GetType();
                // Exact type checks; a GameObject entry is returned as is.
                if (type.Equals(typeof(GameObject)))
                {
                    loaded = o as T;
                }
                else if (type.Equals(typeof(Transform)))
                {
                    // A cached Transform is turned into its GameObject.
                    Transform tr = o as Transform;
                    if (tr != null)
                        loaded = tr.gameObject as T;
                }
                else if (type.IsSubclassOf(typeof(MonoBehaviour)))
                {
                    // Any MonoBehaviour-derived component is turned into its GameObject.
                    MonoBehaviour prefab = o as MonoBehaviour;
                    if (prefab != null)
                        loaded = (prefab.gameObject) as T;
                }
            }
            else if (typeof(T).Equals(typeof(Transform)) || typeof(T).IsSubclassOf(typeof(MonoBehaviour)))
            {
                // For Transform or component requests, the entry must be a GameObject and the
                // component is fetched from it; an entry of another type yields null.
                GameObject go = o as GameObject;
                if (go != null)
                    loaded = go.GetComponent<T>();
            }
            else
            {
                // Any other type is a plain cast, null on mismatch.
                loaded = o as T;
            }
        }

        return loaded;
    }

    //
    // Resources 폴더에서 로드
    //
    private static T _LoadFromResources<T>(string path) where T : UnityEngine.Object
    {
        // Resources assets share the cache with bundle assets, stored under an empty bundle name
        // and the Resources path.
        T loaded = null;

        // find the resource from cache
        if (cacheAssets)
        {
            // A hit skips Resources.Load altogether.
            loaded = _FindAssetFromCache<T>(string.Empty, path);
            if (loaded != null)
                return loaded;
        }

        // cache가 없을 경우 로드
        loaded = UnityEngine.Resources.Load<T>(path);
        // Only non-null results are cached, so a missing asset is looked up again on every call.
        if (cacheAssets && loaded != null)
        {
            // ADD TO CACHE
            EvriViaAssetCache.AddCachedAsset(string.Empty, path, loaded);
        }

        return loaded;
    }

    /// <summary>
    /// Async Resources load with the same cache use as _LoadFromResources.
    /// </summary>
    private static void _LoadFromResourcesAsync<T>(string path, Action<T> completionHandler) where T : UnityEngine.Object
    {
        T loaded = null;

        // find the resource from cache
        if (cacheAssets)
        {
            // A cache hit calls the handler synchronously.
            loaded = _FindAssetFromCache<T>(string.Empty, path);
            if (loaded != null)
            {
                completionHandler(loaded);
                return;
            }
        }

        // The coroutine is limited by the shared async counter.
        sharedInstance.StartCoroutine(sharedInstance._LoadFromResourcesAsync(path, (obj2) =>
        {
            // The untyped result is cast with as, so an asset of another type becomes null and is
            // not cached.
            loaded = obj2 as T;
            if (cacheAssets && loaded != null)
            {
                // ADD TO CACHE
                EvriViaAssetCache.AddCachedAsset(string.Empty, path, loaded);
            }
            
            if (completionHandler != null)
                completionHandler(loaded);
        }));
    }

    //
    // 에셋 번들에서 로드
    // 
    private static T _LoadFromAssetBundle<T>(string abName, string assetPath) where T : UnityEngine.Object
    {
        T loaded = null;

        // find the resource from cache
        if (cacheAssets)
        { 
            // The cache is checked first, by bundle name plus asset path.
            loaded = _FindAssetFromCache<T>(abName, assetPath);
            if (loaded != null)
                return loaded;
        }

        // cache가 없으면 로드
        AssetBundle ab = _GetAssetBundle(abName);
        // A bundle that is not loaded returns null without logging.
        if (ab != null)
        {
            // Transforms and components are not stored as bundle assets themselves, so the
            // GameObject is loaded and the part extracted.
            if (typeof(T).Equals(typeof(Transform)))
            {
                GameObject go = ab.LoadAsset<GameObject>(assetPath);
                if (go != null)
                    loaded = go.transform as T;
            }
            else if (typeof(T).IsSubclassOf(typeof(MonoBehaviour)))
            {
                // GetComponent returns null when the prefab lacks the component.
                GameObject go = ab.LoadAsset<GameObject>(assetPath);
                if (go != null)
                    loaded = go.GetComponent<T>();
            }
            else if (typeof(T).Equals(typeof(Texture2D)))
            {
                // Textures imported as sprites load as Sprite, so the sprite's texture is tried
                // first and a plain Texture2D load is the second try.
                Sprite sprite = ab.LoadAsset<Sprite>(assetPath);
                if (sprite != null)
                    loaded = sprite.texture as T;
                else loaded = ab.LoadAsset<T>(assetPath);
            }
            else
            {
                // Any other type is loaded directly by name.
                loaded = ab.LoadAsset<T>(assetPath);
            }

            // Every object leaving a bundle gets its shaders relinked; null is ignored.
            _FixParticleMaterialLinking(loaded);

            // The converted object is cached, so a later Transform request gets the Transform
            // back.
            if (cacheAssets && loaded != null)
            {
                // ADD TO CACHE
                EvriViaAssetCache.AddCachedAsset(abName, assetPath, loaded);
            }
        }

        return loaded;
    }

    /// <summary>
    /// Async bundle asset load; the bundle must already be loaded, otherwise the handler receives
    /// null.
    /// </summary>
    private static void _LoadFromAssetBundleAsync<T>(string assetBundleName, string path, Action<T> completionHandler) where T : UnityEngine.Object
    {
        T loaded = null;

        // find the resource from cache
        if (cacheAssets)
        {
            // A cache hit completes synchronously.
            loaded = _FindAssetFromCache<T>(assetBundleName, path);
            if (loaded != null)
            {
                completionHandler(loaded);
                return;
            }                
        }

        // The coroutine loads the asset untyped and relinks shaders before this callback runs.
        sharedInstance.StartCoroutine(sharedInstance._LoadFromAssetBundleAsync(assetBundleName, path, (obj2) =>
        {
            // The as cast gives null when the loaded object isn't a T, and such a result is not
            // cached.
            loaded = obj2 as T;
            if (cacheAssets && loaded != null)
            {
                // ADD TO CACHE
                EvriViaAssetCache.AddCachedAsset(assetBundleName, path, loaded);
            }
            
            if (completionHandler != null)
                completionHandler(loaded);
        }));
    }

    //
    // 에셋 번들에서 모든 에셋 로드
    // 
    private static T[] _LoadAllAssetsFromAssetBundle<T>(string abName) where T : UnityEngine.Object
    {
        T[] assets = null;

        // cache가 없으면 로드
        AssetBundle ab = _GetAssetBundle(abName);
        // A missing bundle yields an empty array rather than null.
        if (ab != null)
        {
            // Transforms are taken from every GameObject asset, one per prefab.
            if (typeof(T).Equals(typeof(Transform)))
            {
                // Every GameObject asset in the bundle is loaded to pull out its Transform.
                GameObject[] gos = ab.LoadAllAssets<GameObject>();
                if (gos != null)
                {
                    assets = new T[gos.Length];
                    for (int i = 0; i < gos.Length; ++i)
                    {
                        assets[i] = gos[i].transform as T;
                    }
                }
            }
            else if (typeof(T).IsSubclassOf(typeof(MonoBehaviour)))
            {
                // Prefabs without the requested component are left out, so the array can be
                // shorter than the number of prefabs.
                GameObject[] gos = ab.LoadAllAssets<GameObject>();
                if (gos != null)
                {
                    // A list is used because the final count isn't known until each prefab is
                    // checked.
                    List<T> lstAssets = new List<T>();

                    for (int i = 0; i < gos.Length; ++i)
                    {
                        T asset = gos[i].GetComponent<T>();
                        if (asset != null)
                        {
                            lstAssets.Add(asset);
                        }
                    }

                    assets = lstAssets.ToArray();
                }
            }
            else
            {
                AudioClip clip = ab.LoadAsset<AudioClip>("Boss/agnios_breath");
                // All assets of type T are loaded directly.
                assets = ab.LoadAllAssets<T>();
		string[] names = ab.GetAllAssetNames();
		Debug.Log(names.Length);
            }

            // Each asset is relinked and cached under its object name rather than a path, so later
            // single loads by that same name hit the cache.
            for (int i = 0; i < assets.Length; ++i)
            {
                _FixParticleMaterialLinking(assets[i]);

                // ADD TO CACHE
                if (cacheAssets)
                    EvriViaAssetCache.AddCachedAsset(abName, assets[i].name, assets[i]);
            }
        }
        else
        {
            // Empty result when the bundle isn't loaded.
            assets = new T[] {};
        }

        return assets;
    }

    private static AssetBundle _GetAssetBundle(string assetBundleName)
    {
        AssetBundle loaded = null;
        // TryGetValue leaves loaded null for unknown names.
        _assetBundleDict.TryGetValue(assetBundleName, out loaded);
        return loaded;
    }

    /// <summary>
    /// Lists names stored in a loaded bundle; empty when it isn't loaded.
    /// </summary>
    public static string[] GetAllAssetNames(string abName)
    {
        AssetBundle ab = _GetAssetBundle(abName);
        if (ab != null)
        {
            return ab.GetAllAssetNames();
        }
        else
        {
            return new string[] {};
        }
    }
    
    //
    // for AssetBundle
    //
    private static int _GetAssetBundleVersionFromPath(string path)
    {
        // Default version when neither branch changes it.
        int ver = 1;
        // A downloaded file gets a version from its write time, so replacing it changes the
        // version.
        if (File.Exists(path))
        {
            // Whole seconds between the file's UTC write time and a fixed reference instant; the
            // cast to int drops the fraction.
            ver = (int)(File.GetLastWriteTimeUtc(path) - new DateTime(2015, 1, 1, 0, 0, 0)).TotalSeconds;
        }
        else
        {
            // Without a downloaded file the app revision is used, matching the streaming-assets
            // loader.
            ver = EvriViaConfiguration.revision;
        }

        return ver;
    }

    private static uint _GetAssetBundleCRC(string abName)
    {
        uint crc = 0;
        // Needs Init to have read the local versions file; otherwise or for unknown names the
        // result is 0, which skips the check.
        if (_abInfo != null && !string.IsNullOrEmpty(abName) && _abInfo.dict.ContainsKey(abName))
        {
            crc = _abInfo.dict[abName].crc;
        }
        return crc;
    }

    /// <summary>
    /// Coroutine that loads one bundle through Unity's cache or joins a load already running for
    /// the same path, then tells every waiting handler.
    /// </summary>
    private IEnumerator _LoadAssetBundleAsync(string path, string url, int version, uint crc, AssetBundleProgressHandler progress, AssetBundleLoadHandler handler)
    {
        //
        // url(아래 방식)으로 로드하면 번들에 인코딩된 경로(번들이 생성된 PC정보)에서 에셋을 가져옴.
        //   : UnityWebRequest.GetAssetBundle(url))
        //
        if (!url.Contains(@"://"))
        {
            // Plain file paths get a file scheme; URLs that already carry a scheme are left as
            // they are.
            url = "file:///" + url;
        }

        // ASSET BUNDLE 로딩 진행여부에 따라 핸들러를 등록
        if (_assetBundleLoadStates.ContainsKey(path))
        {
            // A load is already running for this path: the handlers are added to it and this
            // coroutine ends, because the running one will call them.
            _AssetBundleLoadingInfo info = _assetBundleLoadStates[path];
            // A delegate equal to one already registered is not added twice.
            if (progress != null && !info.abProgressHandlers.Contains(progress))
                info.abProgressHandlers.Add(progress);
            if (handler != null && !info.abLoadHandlers.Contains(handler))
                info.abLoadHandlers.Add(handler);
        }
        else
        {
            // First request for this path: it owns the load and its info entry.
            _AssetBundleLoadingInfo info = new _AssetBundleLoadingInfo(path);
            if (progress != null)
                info.abProgressHandlers.Add(progress);
            if (handler != null)
                info.abLoadHandlers.Add(handler);
            // Registered before the first yield, so requests arriving during the load join this
            // entry.
            _assetBundleLoadStates[path] = info;

            // Unity skips the CRC check when the value is 0.
            if ( checksCRC == false )
                crc = 0;

            // The WWW object is disposed when the block ends, after the bundle reference has been
            // taken.
            using (WWW www = WWW.LoadFromCacheOrDownload(url, version, crc))
            {
                // Unity's cache must be ready before the request can make progress.
                while (!Caching.ready)
                {
                    yield return null;
                }

                // Every registered handler first receives 0 so progress displays start from empty.
                float percent = 0;
                // 핸들러 최초 호출
                for (int i = 0, cnt = info.abProgressHandlers.Count; i < cnt; i++)
                    info.abProgressHandlers[i](path, percent);

                // Progress is sent only when the value changes, once per frame at most.
                while (!www.isDone)
                {
                    // The handler count is read at the start of each loop, so handlers added by
                    // later joiners take part in the next update.
                    if (www.progress != percent)
                    {
                        percent = www.progress;

                        // 핸들러 progress 호출
                        for (int i = 0, cnt = info.abProgressHandlers.Count; i < cnt; i++)
                            info.abProgressHandlers[i](path, percent);
                    }

                    yield return null;
                }

                // 핸들러 progress 마지막 호출
                for (int i = 0, cnt = info.abProgressHandlers.Count; i < cnt; i++)
                    info.abProgressHandlers[i](path, 1);

                // ab stays null on any error, and that null becomes false for every handler.
                AssetBundle ab = null;
                // A non-empty error string means the request failed, so the bundle isn't read.
                if (string.IsNullOrEmpty(www.error))
                {
                    // Reading the bundle can still yield null, for example for a file that isn't a
                    // bundle; this also counts as failure.
                    ab = www.assetBundle;
                    if (ab != null)
                    {
                        // Asset Bundle 추가
                        if (string.IsNullOrEmpty(path))
                            path = Path.GetFileNameWithoutExtension(url);
                        // A later successful load for the same path overwrites the stored entry.
                        _assetBundleDict[path] = ab;
                    }
                }

                // The in-flight entry is removed before the handlers run, so a handler that
                // requests the same path again starts a fresh load or finds it in
                // _assetBundleDict.
                if (_assetBundleLoadStates.ContainsKey(path))
                {
                    // Removing under the same key it was added under keeps the state table in step
                    // with _assetBundleDict.
                    _assetBundleLoadStates.Remove(path);
                }

                // 핸들러 notify
                for (int i = 0, cnt = info.abLoadHandlers.Count; i < cnt; i++)
                    info.abLoadHandlers[i](ab != null);
            }
        }
    }

    private IEnumerator _LoadFromAssetBundleAsync(string abName, string path, Action<UnityEngine.Object> handler)
    {
        // The bundle must already be loaded; this coroutine never loads it.
        AssetBundle ab = _GetAssetBundle(abName);
        if (ab != null)
        {
            // Waits in 0.1 second steps while the shared limit is reached; the counter is shared
            // with the Resources coroutine.
            while (_loadingAsyncAssetCount >= MAX_LOAD_ASYNC_COUNT)
                yield return new WaitForSeconds(0.1f);
            
            // Incremented only after the wait, so the count reflects loads actually running.
            ++_loadingAsyncAssetCount;
            // Loaded by name without a type, so the result is whatever object the bundle stores
            // under that name.
            AssetBundleRequest req = ab.LoadAssetAsync(path);
            yield return req;
            --_loadingAsyncAssetCount;

            // Shaders are relinked before the handler sees the asset.
            UnityEngine.Object asset = req.asset;
            _FixParticleMaterialLinking(asset);
            
            if (handler != null)
                handler(asset);
        }
        else
        {
            // The handler receives null when the bundle isn't loaded.
            if (handler != null)
                handler(null);
            yield return null;
        }
    }

    private IEnumerator _LoadFromResourcesAsync(string path, Action<UnityEngine.Object> handler)
    {
        // Shares the throttle and counter with the bundle coroutine above.
        while (_loadingAsyncAssetCount >= MAX_LOAD_ASYNC_COUNT)
            yield return new WaitForSeconds(0.1f);

        ++_loadingAsyncAssetCount;
        // Untyped Resources load; the caller casts the result.
        ResourceRequest req = Resources.LoadAsync(path);
        yield return req;
        --_loadingAsyncAssetCount;

        // A missing asset gives null.
        if (handler != null)
            handler(req.asset);
    }

    // [2015.02.10]Material Instance를 하지 말 것.
    // shared material을 사용하므로 메모리 문제는 발생하지 않으며 batching을 망가트림.
    private static void _FixParticleMaterialLinking(UnityEngine.Object obj)
    {
        // Handles a GameObject, a Transform, a MonoBehaviour or a Material by exact type; any
        // other object, such as a texture, passes through unchanged.
        if (obj != null)
        {
            GameObject go = null;
            Material mat = null;

            // Exact type comparison, so subclasses of GameObject or Transform are not matched
            // here.
            if (obj.GetType().Equals(typeof(GameObject)))
            {
                go = obj as GameObject;
            }
            else if (obj.GetType().Equals(typeof(Transform)))
            {
                go = (obj as Transform).gameObject;
            }
            else if (obj.GetType().IsSubclassOf(typeof(MonoBehaviour)))
            {
                go = (obj as MonoBehaviour).gameObject;
            }
            else if (obj.GetType().Equals(typeof(Material)))
            {
                mat = obj as Material;
            }

            // Prefab case: walks every renderer below the object, inactive ones included.
            if (go != null)
            {
                // The true argument includes inactive children.
                Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
                for (int i = 0, cnt = renderers.Length; i < cnt; ++i)
                {
                    Renderer r = renderers[i];
                    if (r != null)
                    {
                        // sharedMaterials changes the materials themselves, so every user of a
                        // material sees the new shader.
                        Material[] sharedMaterials = r.sharedMaterials;
                        if (sharedMaterials == null)
                            continue;

                        for (int j = 0, cnt2 = sharedMaterials.Length; j < cnt2; ++j)
                        {
                            Material m = sharedMaterials[j];
                            if (m != null)
                            {
                                // Each shader is swapped for the one Shader.Find returns under the
                                // same name; a name it cannot find keeps the current shader.
                                Shader real = Shader.Find(m.shader.name);
                                if (real != null)
                                    m.shader = real;
                            }
                        }
                    }
                }
            }
            else if (mat != null)
            {
                // Single material: the same name-based shader swap.
                Shader real = Shader.Find(mat.shader.name);
                if (real != null)
                    mat.shader = real;
            }
        }
    }

    //
    // For AssetBundle Download
    // 

    //
    // for Field of AssetBundle
    //

    /// <summary>
    /// AssetBundle을 삭제함.
    /// </summary>
    public static bool DeleteAssetBundle(string abName)
    {
        bool success = false;

        // Deletes the downloaded file using the same path scheme as the storage loader; a bundle
        // already in memory stays loaded.
        try
        {
            // 버전정보를 얻어옴
            string dir = System.IO.Path.GetDirectoryName(abName);
            string fn = System.IO.Path.ChangeExtension(System.IO.Path.GetFileNameWithoutExtension(abName), ".bin");
            string localPath = string.Empty;
            if (!string.IsNullOrEmpty(dir))
            {
                // "UI/AtlasCH" maps to GameAssets/UI/A_AtlasCH.bin.
                localPath = string.Format("GameAssets/{0}/A_{1}", dir, fn);
            }
            else
            {
                localPath = string.Format("GameAssets/A_{0}", fn);
            }
            
            string url = System.IO.Path.Combine(devicePath, localPath);
            url = url.Replace("\\", "/");

            // File.Delete does not throw for a missing file, so success is also true when nothing
            // was there; a missing folder throws and gives false.
            File.Delete(url);
            success = true;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            success = false;
        }

        return success;
    }

    public static bool SplitAssetBundleAndAssetName(string path, out string abName, out string assetPath)
    {
        abName = string.Empty;
        assetPath = string.Empty;

        if (!string.IsNullOrEmpty(path))
        {
            int length = path.Length;
            // Only the first ':' splits: "UI/AtlasCH:icon_01" gives bundle "UI/AtlasCH" and asset
            // "icon_01".
            int splitPos = path.IndexOf(':');
            // Both parts must be non-empty for the split form.
            if (splitPos > 0 && splitPos + 1 < length)
            {
                abName = path.Substring(0, splitPos);
                assetPath = path.Substring(splitPos + 1, length - splitPos - 1); 
            }
            else
            {
                // ":icon" has an empty bundle name and is rejected.
                if (splitPos == 0)
                {
                    Debug.LogError("ResourceManager.SplitAssetBundleAndAssetName() : invalid path. (Asset bundle name is empty.)");
                    return false;
                }
                else if (splitPos + 1 >= length)
                {
                    // "UI/AtlasCH:" has an empty asset part and is rejected.
                    Debug.LogError("ResourceManager.SplitAssetBundleAndAssetName() : invalid path. (Asset path is empty.)");
                    return false;
                }
                else
                {
                    // No ':' at all: abName stays empty and the whole path is the asset path,
                    // which callers route by name.
                    assetPath = path;
                }
            }
        }
        else
        {
            // Null or empty paths are rejected with an error log.
            Debug.LogError("ResourceManager.Load() : invalid path. (path is null or empty.)");
            return false;
        }

        return true;
    }

    public static string GetLevelSceneAssetBundlePath(string stageObjName)
    {
        if (!string.IsNullOrEmpty(stageObjName))
        {
            // For "St03_HolyGalatea" the result is "LevelScene/St03_HolyGalatea"; empty input
            // returns an empty string.
            return string.Format("LevelScene/{0}", _GetLevelSceneAssetBundleFilename(stageObjName));
        }

        // default
        return string.Empty;
    }

    /// <summary>
    /// Derives a level-scene bundle name from a stage object name by dropping its variant suffix.
    /// </summary>
    private static string _GetLevelSceneAssetBundleFilename(string stageObjName)
    {
        if (!string.IsNullOrEmpty(stageObjName))
        {
            // Strips the 11 characters of "LevelScene/".
            if (stageObjName.StartsWith("LevelScene/"))
                stageObjName = stageObjName.Remove(0, 11);

            // Map-pattern names drop their trailing two digits and the suffix after them.
            if (EvriViaResourceManager.IsMatchMapObjName(stageObjName))
            {
                string ret = stageObjName;
                // The underscore position marks the suffix form: "Se01_Nm01_A01d" (underscore 5
                // from the end) drops 7 characters, "Se01_Nm01_A01" drops 6, "Se01_Nm01_A" drops
                // 4, and "Se01_Nm01" drops 2; each gives "Se01_Nm".
                if ( ret[ret.Length-5] == '_' )
                    ret = stageObjName.Remove(ret.Length-7, 7);
                else if ( ret[ret.Length-4] == '_' )
                    ret = stageObjName.Remove(ret.Length-6, 6);
                else if ( ret[ret.Length-2] == '_' )
                    ret = stageObjName.Remove(ret.Length-4, 4);
                else
                    ret = stageObjName.Remove(ret.Length-2, 2);

                return ret;
            }
            else
            {
                // no modal design (case.0219.001)
                int rightPosUnderscore = _GetRightUnderscoreCharIndex(stageObjName);
                // Non-matching names split at the last underscore after index 0; without one the
                // name is returned unchanged, such as a folder-free "Common".
                if (rightPosUnderscore > 0)
                {
                    string str1 = stageObjName.Substring(0, rightPosUnderscore);
                    string str2 = stageObjName.Substring(rightPosUnderscore + 1, stageObjName.Length - rightPosUnderscore - 1);

                    // The left part is cut at its first '-' after index 0, for example "St-x"
                    // becomes "St".
                    int leftPos = 1;
                    for (; leftPos < str1.Length; ++leftPos)
                    {
                        if (str1[leftPos] == '-')
                            break;
                    }

                    str1 = str1.Substring(0, leftPos);

                    // Trailing digits of the right part are dropped, for example "Foo12" becomes
                    // "Foo"; index 0 is always kept, so "12" becomes "1".
                    int rightPos = str2.Length - 1;
                    for (; rightPos > 0; --rightPos)
                    {
                        if (str2[rightPos] < '0' || str2[rightPos] > '9')
                            break;
                    }
                    str2 = str2.Substring(0, rightPos + 1); 
                    
                    // "St_01_HeroTestGateway" splits into "St_01" and "HeroTestGateway" and comes
                    // back unchanged.
                    return string.Format("{0}_{1}", str1, str2);
                }
            }
        }

        // default
        return stageObjName ?? string.Empty;
    }

    /// <summary>
    /// Prefixes "Character/" to the bundle name; empty input returns an empty string.
    /// </summary>
    public static string GetCharacterAssetBundlePath(string characterName)
    {
        if (!string.IsNullOrEmpty(characterName))
        {
            return string.Format("Character/{0}", GetCharacterAssetBundleName(characterName));
        }

        // default
        return string.Empty;
    }

    /// <summary>
    /// Derives a character bundle name from a prefab name.
    /// </summary>
    public static string GetCharacterAssetBundleName(string characterName)
    {
        if (!string.IsNullOrEmpty(characterName))
        {
            // Strips the 10 characters of "Character/".
            if (characterName.StartsWith("Character/"))
                characterName = characterName.Remove(0, 10);

            // Character-pattern names only lose a trailing "_NN": "ch_Nb_Adventurer_01" gives
            // "ch_Nb_Adventurer".
            if (EvriViaResourceManager.IsMatchCHObjName(characterName))
            {
                string ret = characterName;
                // Names without the two-digit suffix, like "ch_Nb_Adventurer", come back
                // unchanged.
                if ( ret[ret.Length-3] == '_' )
                    ret = characterName.Remove(ret.Length-3, 3);                                    
                return ret;
            }
            else
            {
                // no modal design (case.0219.001)
                int leftPosUnderscore = _GetLeftUnderscoreCharIndex(characterName);
                // The first underscore after index 0 splits the name; the last one is used for the
                // suffix test.
                int rightPosUnderscore = _GetRightUnderscoreCharIndex(characterName);
                if (leftPosUnderscore > 0)
                {
                    string names = characterName.Substring(0, leftPosUnderscore);
                    string state = characterName.Substring(leftPosUnderscore + 1, characterName.Length - leftPosUnderscore - 1);

                    // XE_01_BlackMage_Cs01 의 경우
                    // Assets 생성 시 Cs01을 삭제하고 뒤에 Xx 를 붙이게 되어서... 즉, XE_01_BlackMageXx_Cs01 의 형태로 format을 판단해야됨
                    if (rightPosUnderscore != leftPosUnderscore &&
                        rightPosUnderscore + 2 == characterName.Length) // 체크 '_Cs01'
                    {
                        // When the last underscore sits just before the final character, that
                        // one-character suffix is dropped: "Unit01_Mage_A" gives state "Mage".
                        state = state.Substring(0, state.Length - 2);
                    }

                    // A name part longer than two characters ending in two digits gets them
                    // replaced by "Xx": "Unit01" becomes "UnitXx", so "Unit01_Mage_A" maps to
                    // "UnitXx_Mage".
                    if (names.Length > 2 &&
                       names[names.Length - 1] >= '0' &&
                       names[names.Length - 1] <= '9' &&
                           names[names.Length - 2] >= '0' &&
                           names[names.Length - 2] <= '9')
                    {
                        names = string.Format("{0}Xx",
                                               names.Substring(0, names.Length - 2)
                                             );
                    }

                    // Names without an underscore after index 0 fall through and are returned as
                    // passed in, prefix removed.
                    return string.Format("{0}_{1}", names, state);
                }
            }
        }

        // default
        return characterName ?? string.Empty;
    }

    private static bool _IsPathInsideFolder(string path, string folder)
    {
        // Both paths are made absolute with forward slashes and the folder gets exactly one
        // trailing slash, so a sibling like "GameAssets2" does not count as inside "GameAssets".
        string fullFolder = Path.GetFullPath(folder).Replace("\\", "/").TrimEnd('/') + "/";
        string fullPath = Path.GetFullPath(path).Replace("\\", "/");
        // Ordinal comparison; a key such as "../x" resolves above GameAssets and returns false.
        return fullPath.StartsWith(fullFolder, StringComparison.Ordinal);
    }

    private static int _GetLeftUnderscoreCharIndex(string str)
    {
        int pos = -1;
        // Index 0 is never checked, so a leading underscore is ignored; -1 means none found.
        for (int i = 1; i < str.Length; ++i)
        {
            if (str[i] == '_')
            {
                pos = i;
                break;
            }
        }

        return pos;
    }
    
    private static int _GetRightUnderscoreCharIndex(string str)
    {
        int pos = -1;
        // Scans from the end down to index 1, so a lone underscore at index 0 is not found.
        for (int i = str.Length - 1; i >= 1; --i)
        {
            if (str[i] == '_')
            {
                pos = i;
                break;
            }
        }

        return pos;
    }

    private static void _FindAppropriateAssetBundlePath(string path, out string abName, out string pathInAb)
    {
        abName = null;
        pathInAb = path;

        // Chooses a bundle from the asset name alone; abName stays null when nothing matches, and
        // pathInAb is always the unchanged name.
        if (path.StartsWith("Eff") || path.StartsWith("eff"))
        {
            // [Effect]
            // - DRAG_eff02_A05_02 (X)
            // - DRAG_eff_A05_02_01 (O)
            if (Regex.IsMatch(path, @"(e|E)ff_[a-zA-Z0-9]+_(Attack|attack_[0-9]{2})$"))
            {
                // Names ending in "_Attack" or "attack_NN" after "eff_" and one word, such as
                // "eff_Fire_attack_01", go to the attack effects bundle.
                abName = "Gameplay/EffectAttack";
            }
            else if (Regex.IsMatch(path, @"(e|E)ff[0-9]?_[a-zA-Z0-9_]+$"))
            {
                // Any other "eff" name with an optional digit, underscore and word characters,
                // such as "eff02_A05_02", goes to the general effects bundle.
                abName = "Gameplay/Effect";                
            }
        }
        else if (path.StartsWith("I") && path.Length > 2)
        {
            // [Weapon]
            if (Regex.IsMatch(path, "(I|i)(W|S|w|s)[0-9]_[a-zA-Z0-9_]+$"))
            {
                // Weapon items such as "IW1_Blade" go to the equipment bundle; other names
                // starting with "I" get no bundle.
                abName = "Gameplay/Equipment";
            }
        }
        else if ((path.StartsWith("UDW") && path.Length > 4) || 
                (path.StartsWith("BSet") && path.Length > 4) || 
                (path.StartsWith("UTW") && path.Length > 4) || 
                (path.StartsWith("UAW") && path.Length > 4) ||
                (path.StartsWith("MW") && path.Length > 4) || 
                (path.StartsWith("SW") && path.Length > 4))
        {
            // [Equipment]
            // - UDW_IW1_A07_01  == Sword
            // - UDW_IW2_B01_01  == Sword 
            // - UDW_IW3_A08_01  == Spear
            // - BSet_A11_05 == Bow
            // - UTW_A11_02  == Shuriken
            // - UAW_UAW1_A10_01  == Sword
            // - UAW_UAW2_B06_01  == Rifle
            // - MW_A09_01 == Scythe
            
            abName = "Gameplay/Equipment";
        }
        else if (path.StartsWith("SND_Skill_") && path.Length > 10)
        {
            // Skill sound names need at least one character after "SND_Skill_".
            abName = "Sound/SkillSFX";
        }
        else if (path.StartsWith("Fx_") && path.Length > 3)
        {
            // Names starting with "Fx_" and longer than three characters go to the effect folder
            // bundle.
            abName = "Gameplay/Effect_Folder";
        }
    }

    public static bool IsMatchCHObjName(string objName)
    {
        if (!string.IsNullOrEmpty(objName))
        {
            // The pattern is anchored at both ends, so the whole name must match.
            if (Regex.IsMatch(objName, REGEX_OBJ_CH))
            {
                return true;
            }
        }

        return false;
    }

    public static bool IsMatchMapObjName(string objName)
    {
        if (!string.IsNullOrEmpty(objName))
        {
            // Null or empty names never match.
            if (Regex.IsMatch(objName, REGEX_OBJ_MAP))
            {
                return true;
            }
        }

        return false;
    }

    //
    // AssetBundle Rev
    //
    // AssetBundle이 푸쉬되도 이전번호로 다운로드하고 싶으면 
    // 해당 번호로 세팅

    //
    // 다운로드 할 수 있는 에셋 번들 확인
    //
    /// <summary>
    /// 서버의 어셋번들 버전 정보를 가져옴. 
    /// </summary>
    /// <param name="handler">
    /// - 어셋번들 버전 정보 (실패 시 null)
    /// </param>
    public static void GetLatestAssetBundleVersionInfo(System.Action<EvriViaAssetBundleVersionInfo> handler)
    {
        // The CDN host and protocol come from configuration; only the Android platform folder is
        // used.
        string cdn = EvriViaConfiguration.cdn;
        string protocol = EvriViaConfiguration.cdnProtocol;
        string platform = "Android";

        // The main list is fetched first; the handler gets null if that fails.
        _GetLatestAssetBundleVersionInfo(cdn, protocol, platform, null, (info1)=> {
            
            // For one configured server group a second list from the "_PRIVILIX" subfolder is
            // fetched and merged into the first.
            if (info1 != null && EvriViaConfiguration.server.ToString().StartsWith("DrametorJP"))
            {
                _GetLatestAssetBundleVersionInfo(cdn, protocol, platform, "_PRIVILIX", (info2) => {
                    // info2 may be null if the second request fails; it is passed to Combine as
                    // is.
                    if ( info1 != null )
                        info1.Combine(info2, "_PRIVILIX");
                    if (handler != null)
                        handler(info1);
                });
            }
            else
            {
                if (handler != null)
                    handler(info1);
            }
        });
    }
    
    /// <summary>
    /// Requests versions.txt from the CDN and passes the parsed info, or null on any failure, to
    /// handler.
    /// </summary>
    private static void _GetLatestAssetBundleVersionInfo(string cdn, string cdnProtocol, string platform, string rootDir, System.Action<EvriViaAssetBundleVersionInfo> handler)
    {
        // With abRev 0 and no rootDir the URL is "<protocol>://<cdn>/Android/versions.txt"; abRev
        // 7 adds "/7" before the platform and a rootDir follows the platform.
        System.Text.StringBuilder versionsUrl = new System.Text.StringBuilder();
        versionsUrl.AppendFormat("{0}://{1}/", cdnProtocol, cdn);
        if (abRev != 0)
            versionsUrl.AppendFormat("{0}/", abRev);
        versionsUrl.AppendFormat("{0}/", platform );
        if (string.IsNullOrEmpty(rootDir) == false)
            versionsUrl.AppendFormat("{0}/", rootDir);
        versionsUrl.Append("versions.txt");
        
        // BestHTTP calls this back once the request ends; res is null when no response arrived.
        HTTPRequest verReq = new HTTPRequest(new Uri(versionsUrl.ToString()), HTTPMethods.Get, (req, res) =>
            {
                EvriViaAssetBundleVersionInfo vinfo = null;
                // Any 2xx status counts as success; integer division maps 200 to 299 to 2.
                if (res != null && res.StatusCode / 100 == 2)
                {
                    // success
                    string body = res.DataAsText;

                    // 버전 정보 파싱
                    try
                    {
                        // A body that is not valid JSON for the version info gives null instead of
                        // an exception.
                        vinfo = JsonConvert.DeserializeObject<EvriViaAssetBundleVersionInfo>(body);
                    }
                    catch
                    {
                        if (Global.useDebugLog)
                            Debug.Log("Invalid version info format.");
                        vinfo = null;
                    }
                }

                // Response details are logged to the server only when the user has an sNo.
                if (res != null && !string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
                {
                    string log = string.Format("->{0} : {1}\nStatusCode:{2}\nMessage:{3}\nData:{4}",
                        versionsUrl.ToString(), res.IsSuccess, res.StatusCode, res.Message ?? string.Empty, res.DataAsText ?? string.Empty);
                    NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, res.StatusCode, log);
                }

                if (handler != null)
                    handler(vinfo);
            }
        );

        // Credentials are attached only when an auth id is configured.
        if (!string.IsNullOrEmpty(EvriViaConfiguration.cdnAssetAuthId))
        {
            verReq.Credentials = new Credentials(
                EvriViaConfiguration.cdnAssetAuthId,
                EvriViaConfiguration.cdnAssetAuthPw
            );
        }

        // The request itself is logged with status 0 for users with an sNo.
        if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
        {
            string log = string.Format("Requesting latest asset bundle version info...\n\nURL:{0}", versionsUrl.ToString());
            NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 0, log);
        }

        verReq.Send();
    }

    /// <summary>
    /// 로컬에 받아놓은 에셋번들 버전정보를 리턴.
    /// </summary>
    public static EvriViaAssetBundleVersionInfo GetLocalAssetBundleVersionInfo()
    {
        // Never returns null: a missing or unreadable file gives an empty info object.
        EvriViaAssetBundleVersionInfo info = null;

        try
        {
            // load local version info
            string strLocalVersionInfo = File.ReadAllText(string.Format("{0}/GameAssets/versions.txt", devicePath));            
            // A file holding only "null" parses to null and is also replaced by an empty object.
            info = JsonConvert.DeserializeObject<EvriViaAssetBundleVersionInfo>(strLocalVersionInfo);
            if (info == null)
                info = new EvriViaAssetBundleVersionInfo();
        }
        catch
        {
            // local version file not founded. create empty.
            info = new EvriViaAssetBundleVersionInfo();
        }

        return info;
    }

    private static EvriViaAssetBundleVersionInfo _GetLocalAssetBundleVersionInfoEditor()
    {
        EvriViaAssetBundleVersionInfo info = null;

        try
        {
            string buildPlatform = "Android";

            // Reads the versions.txt produced by the Android bundle build inside the project's
            // data folder.
            string path = string.Format("{0}/GOR/AssetBundles/_Build/{1}/versions.txt", Application.dataPath, buildPlatform);
            path = path.Replace("\\", "/");

            // load local version info
            string strLocalVersionInfo = File.ReadAllText(path);            
            // Same fallback rules as GetLocalAssetBundleVersionInfo.
            info = JsonConvert.DeserializeObject<EvriViaAssetBundleVersionInfo>(strLocalVersionInfo);
            if (info == null)
                info = new EvriViaAssetBundleVersionInfo();
        }
        catch
        {
            // local version file not founded. create empty.
            info = new EvriViaAssetBundleVersionInfo();
        }

        return info;
    }
    
    /// <summary>
    /// 서버의 에셋번들 버전과 로컬의 에셋번들 버전을 비교하여
    /// 업데이트가 필요한 에셋번들 목록을 리턴.
    /// </summary>
    /// <param name="infoServer"> 서버의 에셋번들 버전 </param>
    /// <param name="assetBundleNames"> 에셋번들 핸들링 필터 </param>
    /// <param name="downloadSize"> 전체 에셋번들 다운로드 사이즈 </param>
    /// <returns> 업데이트가 필요한 에셋번들 경로 목록 </returns>
    public static HashSet<string> CheckAssetBundleVersions(EvriViaAssetBundleVersionInfo infoServer, EvriViaAssetBundleVersionInfo infoLocal, HashSet<string> assetBundleNames, out long downloadSize)
    {
        // Both infos are required; null throws at once.
        if (infoServer == null)
            throw new NullReferenceException("infoServer is null.");
        if (infoLocal == null)
            throw new NullReferenceException("infoLocal is null.");

        // Compares server and local version info and returns the bundle names to download, with
        // their total server-side size in downloadSize.
        HashSet<string> result = new HashSet<string>();
        downloadSize = 0;
        
        if (infoServer == null)
        {
            Debug.LogWarning("server info is null.");
            return null;
        }

        // for each server ab info
        string gameAssetsPath = string.Format("{0}/GameAssets", devicePath);

        // The union of both key sets lets files that the server no longer lists be found and
        // removed.
        HashSet<string> allNames = new HashSet<string>();
        foreach (string key in infoServer.dict.Keys)
        {
            allNames.Add(key);
        }
        foreach (string key in infoLocal.dict.Keys)
        {
            allNames.Add(key);
        }

        // Example: server {A crc1 size 100, B crc2 size 50}, local {B crc3, C} with B's file
        // present gives result {A, B}, downloadSize 150, and C is removed locally.
        foreach (string key in allNames)
        {
            // A non-empty filter restricts the check to those names; null or empty checks
            // everything.
            if (assetBundleNames != null && assetBundleNames.Count > 0 && !assetBundleNames.Contains(key))
                continue;

            // Keys only on the server are always downloaded.
            if (!infoLocal.dict.ContainsKey(key))
            {
                // local에 파일이 없으면 무조건 download
                result.Add(key);
                // Sizes are summed from the server info, not from local files.
                downloadSize += infoServer.dict[key].size;
            }
            else if (!infoServer.dict.ContainsKey(key))
            {
                // local에는 있고 server에는 없으면 파일 삭제
                try
                {
                    // The entry is removed from infoLocal in memory only; the file is rewritten
                    // later by the download step.
                    infoLocal.dict.Remove(key);
                    // Same path scheme as the storage loader: "UI/AtlasCH" gives
                    // GameAssets/UI/A_AtlasCH.bin.
                    string deletePath = gameAssetsPath + "/" + Path.GetDirectoryName(key) + "/A_" + Path.GetFileNameWithoutExtension(key) + ".bin";
                    // The file is deleted only when its path resolves inside GameAssets.
                    if (_IsPathInsideFolder(deletePath, gameAssetsPath))
                        File.Delete(deletePath);
                }
                catch
                {
                }
            }
            else
            {
                // Listed in both infos: the file on disk decides first.
                string filePath = gameAssetsPath + "/" + Path.GetDirectoryName(key) + "/A_" + Path.GetFileNameWithoutExtension(key) + ".bin";
                
                // A listed but missing file is downloaded again regardless of CRC.
                if (!File.Exists(filePath))
                {
                    // 파일목록은 있지만, 실제 파일이 없을 경우 무조건 DL
                    result.Add(key);
                    downloadSize += infoServer.dict[key].size;
                }
                else
                {
                    // Present on both sides with a file on disk: only a differing CRC triggers a
                    // download.
                    EvriViaAssetBundleVersionInfo.ABInfo infoLocalData = infoLocal.dict[key];
                    EvriViaAssetBundleVersionInfo.ABInfo infoServerData = infoServer.dict[key];

                    // Equal CRCs mean the local file is kept.
                    if (infoLocalData.crc != infoServerData.crc)
                    {
                        result.Add(key);
                        downloadSize += infoServerData.size;
                    }
                }
            }
        }
        
        return result;
    }
    
    /// <summary>
    /// 업그레이드가 필요한 에셋번들을 다운로드함.
    /// </summary>
    public static void DownloadLatestAssetBundles(EvriViaAssetBundleVersionInfo infoServer, EvriViaAssetBundleVersionInfo infoLocal, HashSet<string> assetBundleNames, AssetBundleDownloadProgressHandler downloadProgressHandler, AssetBundleDownloadCompleteHander downloadCompleteHandler, Action completionHandler)
    {
        // Downloads the given bundles one after another; assetBundleNames must not be null.
        string cdn = EvriViaConfiguration.cdn;
        string cdnProtocol = EvriViaConfiguration.cdnProtocol;
        // Bundles are always fetched from the Android platform folder.
        string platform = "Android";
        string gameAssetsPath = string.Format("{0}/GameAssets", devicePath);
        // Every bundle is first written to this temporary file and moved into place only when
        // complete.
        string savePath = string.Format("{0}/_download.tmp", gameAssetsPath);
        string cdnAssetAuthId = EvriViaConfiguration.cdnAssetAuthId;
        string cdnAssetAuthPw = EvriViaConfiguration.cdnAssetAuthPw;

        // The chain continues only after a success; on a failure it stops after
        // downloadCompleteHandler and completionHandler is not called.
        _DownloadLatestAssetBundles(infoServer, infoLocal, assetBundleNames, assetBundleNames.GetEnumerator(), cdn, cdnProtocol, platform, gameAssetsPath, savePath, cdnAssetAuthId, cdnAssetAuthPw, downloadProgressHandler, downloadCompleteHandler, completionHandler);
    }

    private static void _DownloadLatestAssetBundles(EvriViaAssetBundleVersionInfo infoServer, EvriViaAssetBundleVersionInfo infoLocal, HashSet<string> assetBundleNames, HashSet<string>.Enumerator assetBundleNamesEnumerator, string cdn, string cdnProtocol, string platform, string gameAssetsPath, string tempSavePath, string cdnAssetAuthId, string cdnAssetAuthPw, AssetBundleDownloadProgressHandler downloadProgressHandler, AssetBundleDownloadCompleteHander downloadCompleteHandler, Action completionHandler)
    {
        // The enumerator is a struct passed by value; each recursive call receives the already
        // advanced copy, so the sequence continues where it stopped.
        bool next = assetBundleNamesEnumerator.MoveNext();
        if (!next)
        {
            if (completionHandler != null)
                completionHandler();
            return;
        }
        
        // Every name must exist in infoServer.dict, which is read for its size and later copied
        // into infoLocal.
        string abName = assetBundleNamesEnumerator.Current;

        // A new info object per bundle is what downloadCompleteHandler receives.
        _AssetBundleDownloadCompleteInfo completionInfo = new _AssetBundleDownloadCompleteInfo();
        completionInfo.abName = abName;
        // A leftover temporary file is removed so the Append writes below start from an empty
        // file.
        try
        {
            if (!Directory.Exists(gameAssetsPath))
                Directory.CreateDirectory(gameAssetsPath);
            if (System.IO.File.Exists(tempSavePath))
                System.IO.File.Delete(tempSavePath);
        }
        catch (Exception err)
        {
            // An IO failure here reports the failure and ends the chain.
            completionInfo.success = false;
            completionInfo.e = err;

            if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
            {
                string log = string.Format("Exception occured while processing IO...\n\nException:{0}", err.ToString());
                NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, -1, log);
            }

            if (downloadCompleteHandler != null)
                downloadCompleteHandler(completionInfo);
            return;
        }
        
        // 로컬에 받아질 패스
        string downloadUrl = string.Empty;
        // Remote layout is "<protocol>://<cdn>/[abRev/]Android/<abName>.bin", so "UI/AtlasCH" is
        // fetched as ".../Android/UI/AtlasCH.bin".
        if (abRev != 0)
        {
            downloadUrl = string.Format("{0}://{1}/{2}/{3}/{4}.bin",
                cdnProtocol,
                cdn,
                abRev,                
                platform,
                abName
                );
        }
        else
        {
            downloadUrl = string.Format("{0}://{1}/{2}/{3}.bin",
                cdnProtocol,
                cdn,
                platform,
                abName
                );
        }   

        // The local target uses the A_ prefix of the storage loader.
        string destAssetBundlePath = gameAssetsPath + "/" + Path.GetDirectoryName(abName) + "/A_" + Path.GetFileNameWithoutExtension(abName) + ".bin";

        // Names that resolve outside GameAssets are refused before any request is made.
        if (!_IsPathInsideFolder(destAssetBundlePath, gameAssetsPath))
        {
            completionInfo.success = false;
            completionInfo.e = new IOException(string.Format("Invalid asset bundle path : {0}", abName));

            if (downloadCompleteHandler != null)
                downloadCompleteHandler(completionInfo);
            return;
        }

        // An initial 0-byte report carries the expected size from the server info.
        if (downloadProgressHandler != null)
            downloadProgressHandler(abName, 0, 0, (long)infoServer.dict[abName].size);

        // 파일 다운로드 시작
        DateTime fromTime = DateTime.UtcNow;
        // With streaming on, this callback runs several times, once per batch of fragments, and
        // finally with IsStreamingFinished set.
        HTTPRequest req = new HTTPRequest(new Uri(downloadUrl), (rq, rp) =>
        {
            try
            {
                // A callback in the Aborted state, such as one that may follow rq.Abort() below,
                // does nothing.
                if ( rq.State == HTTPRequestStates.Aborted ) return;

                // A missing response or non-2xx status turns into an exception so the catch block
                // reports it.
                if (rp == null || rp.StatusCode / 100 != 2)
                    throw new IOException(string.Format("Asset bundle download failed : {0}", abName));

                // Fragments are appended in arrival order to the temporary file.
                System.Collections.Generic.List<byte[]> fragments = rp.GetStreamedFragments();
                if (fragments != null)
                {
                    // Append mode grows the temp file across callbacks; it was cleared before the
                    // request.
                    using (FileStream fs = new FileStream(tempSavePath, FileMode.Append))
                    {
                        foreach (byte[] data in fragments)
                        {
                            if (data != null)
                                fs.Write(data, 0, data.Length);
                        }
                    }
                }
                // Only the final callback moves the file into place, updates versions.txt and
                // starts the next bundle.
                if (rp.IsStreamingFinished)
                {
                    string destAssetBundleDir = System.IO.Path.GetDirectoryName(destAssetBundlePath);
                    if (!Directory.Exists(destAssetBundleDir))
                        Directory.CreateDirectory(destAssetBundleDir);

                    // File.Move does not overwrite, so an existing target is deleted first.
                    if (System.IO.File.Exists(destAssetBundlePath))
                        System.IO.File.Delete(destAssetBundlePath);
                    // Moving the finished temp file means the final name only ever holds a
                    // complete download.
                    System.IO.File.Move(tempSavePath, destAssetBundlePath);

                    // local 버전파일 갱신
                    infoLocal.dict[abName] = infoServer.dict[abName];
                    // versions.txt is rewritten after each bundle, so finished bundles stay
                    // recorded if a later one fails.
                    System.IO.File.WriteAllText(gameAssetsPath + "/versions.txt", JsonConvert.SerializeObject(infoLocal));

                    DateTime toTime = DateTime.UtcNow;
                    // Elapsed time runs from just before the request was created, so it includes
                    // connecting.
                    float sec = (float)(toTime - fromTime).TotalSeconds;
                    FileInfo fileInfo = new FileInfo(destAssetBundlePath);
                    long size = fileInfo.Length;
                    completionInfo.success = true;
                    completionInfo.sec = sec;
                    completionInfo.fileSize = size;
                    if (downloadCompleteHandler != null)
                        downloadCompleteHandler(completionInfo);

                    // The next bundle starts from inside this callback.
                    _DownloadLatestAssetBundles(infoServer, infoLocal, assetBundleNames, assetBundleNamesEnumerator, cdn, cdnProtocol, platform, gameAssetsPath, tempSavePath, cdnAssetAuthId, cdnAssetAuthPw, downloadProgressHandler, downloadCompleteHandler, completionHandler);
                }
            }
            catch (Exception ex)
            {
                // Any failure while receiving or writing ends up here, reports success false and
                // stops the chain.
                Debug.LogException(ex);
                
                DateTime toTime = DateTime.UtcNow;
                float sec = (float)(toTime - fromTime).TotalSeconds;

                completionInfo.success = false;
                completionInfo.e = ex;
                completionInfo.sec = sec;

                if (downloadCompleteHandler != null)
                    downloadCompleteHandler(completionInfo);

                if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
                {
                    string log = string.Format("Exception occured while downloading asset bundle...\nURL:{0}", downloadUrl);
                    if (rp != null)
                        log += string.Format("\nStatusCode:{0}\nMessage:{1}", rp.StatusCode, rp.Message);
                    log += string.Format("\nException:{0}", ex.ToString());
                    NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, -1, log);
                }

                // Aborting stops further streaming callbacks for this bundle.
                rq.Abort();
            }
        });

        // Progress is downloaded bytes over the total length reported for the download.
        req.OnProgress = (resp, downloaded, downloadLength) =>
        {
            if (downloadProgressHandler != null)
                downloadProgressHandler(abName, (float)downloaded / downloadLength, (long)downloaded, (long)downloadLength);
        };
        
        // Connecting must finish within 12 seconds.
        req.ConnectTimeout = TimeSpan.FromSeconds(12);
        // Streaming hands the body over in fragments instead of holding it in memory.
        req.UseStreaming = true;
        // 1024 * 1024 = 1,048,576 bytes per fragment.
        req.StreamFragmentSize = 1024 * 1024; // 1MB

        // Same credential rule as the versions.txt request.
        if (!string.IsNullOrEmpty(cdnAssetAuthId) )
        {
            req.Credentials = new Credentials(
                cdnAssetAuthId,
                cdnAssetAuthPw
            );
        }

        // The request is logged for users with an sNo.
        if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
        {
            string log = string.Format("Requesting downloading asset bundle...\nURL:{0}", downloadUrl);
            NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, -1, log);
        }

        req.Send();
    }

    /// <summary>
    /// 튜토리얼 관련 에셋 번들 paths 목록을 리턴. unit + build + npc + 정적 asset bundle..
    /// </summary>
    public static HashSet<string> GetTutorialAssetBundleNames(EvriViaAssetBundleVersionInfo info)
    {
        // A set, so bundles shared by several tutorial units are listed once.
        HashSet<string> ret = new HashSet<string>();
        
        // ch tutorial
        ret.Add("Character/Character_Common");
        // Tutorial units and NPCs are turned into character bundle paths through their object
        // names.
        for (int i = 0; i < Global.TUTORIAL_UNIT_ID.Length; i++)
            ret.Add(GetCharacterAssetBundlePath(DataManager.instance.GdUnitInfo[Global.TUTORIAL_UNIT_ID[i]].objName));
        for (int i = 0; i < Global.TUTORIAL_NPC_ID.Length; i++)
            ret.Add(GetCharacterAssetBundlePath(DataManager.instance.GdNpcInfo[Global.TUTORIAL_NPC_ID[i]].objName));
        for (int i = 0; i < Global.TUTORIAL_NPC_ID_2.Length; i++)
            ret.Add(GetCharacterAssetBundlePath(DataManager.instance.GdNpcInfo[Global.TUTORIAL_NPC_ID_2[i]].objName));
        // A fixed NPC id is added as well.
        ret.Add(GetCharacterAssetBundlePath(DataManager.instance.GdNpcInfo[990102].objName));
        // Every unit in unit group 99 with a non-zero id is added too.
        for (int i = 0; i < DataManager.instance.GdUnitGroupInfo.Count; i++)
        {
            GdUnitGroup group = DataManager.instance.GdUnitGroupInfo.list[i];
            // Group 99 selects the units whose bundles are added.
            if (group.groupId == 99)
            {
                GdUnit unit = DataManager.instance.GdUnitInfo[group.unitId];
                if (unit.id != 0)
                {
                    ret.Add(GetCharacterAssetBundlePath(unit.objName));
                }
            }
        }

        // build tutorial
        ret.Add("LevelScene/LevelScene_Common");
        ret.Add("LevelScene/St_01_HeroTestGateway");
        ret.Add("LevelScene/St03_HolyGalatea");
        ret.Add("LevelScene/MainTown01summer_d");
        ret.Add("LevelScene/MainTown01summer_n");
        ret.Add("LevelScene/TownMaterial");
        ret.Add("LevelScene/World_Map");

        

        // Every bundle that is neither a character nor a level scene is included, such as UI,
        // sound and effect bundles.
        foreach (string abName in info.dict.Keys)
        {
            if (abName.StartsWith("Character/") == false && abName.StartsWith("LevelScene/") == false)
                ret.Add(abName);
        }

        return ret;
    }

    /// <summary>
    /// 현재 플레이하는 캠페인 스테이지에 나오는 배경 Level Scene 목록을 리턴.
    /// </summary>
    public static List<string> GetSubStageLevelSceneAssetBundlePaths()
    {
        // A set, so stages that share a bundle appear once; the returned list order is not
        // defined.
        HashSet<string> ret = new HashSet<string>();
        
        // Common
        ret.Add("LevelScene/LevelScene_Common");

        // Stage
        if( Global.gameMode == GameMode.Dimension ){

            // Dimension mode uses only the first battle stage.
            UdDimension udDimension = DataManager.instance.UdDimensionInfo;
            GdDimension gdDimension = DataManager.instance.GdDimensionInfo[udDimension.dimensionId];
            if (string.IsNullOrEmpty(gdDimension.battleStage1) == false)
                ret.Add(GetLevelSceneAssetBundlePath(gdDimension.battleStage1));

        } else if ( Global.gameMode == GameMode.Quest || Global.gameMode == GameMode.EventDungeon) {

            // Quest and event dungeon share the quest table; each non-empty stage adds its bundle.
            GdQuest gdQuest = DataManager.instance.GdQuestInfo[ Global.GetModeStageID( Global.gameMode ) ];
            if (string.IsNullOrEmpty(gdQuest.battleStage1) == false)
                ret.Add(GetLevelSceneAssetBundlePath(gdQuest.battleStage1));
            if (string.IsNullOrEmpty(gdQuest.battleStage2) == false)
                ret.Add(GetLevelSceneAssetBundlePath(gdQuest.battleStage2));
            if (string.IsNullOrEmpty(gdQuest.battleStage3) == false)
                ret.Add(GetLevelSceneAssetBundlePath(gdQuest.battleStage3));
            
        } else if (Global.gameMode == GameMode.Daily) {            

            // Daily dungeons list up to three stages.
            GdDailyDungeon dungeon = DataManager.instance.GdDailyDungeonInfo[Global.GetModeStageID(GameMode.Daily)];
            if (string.IsNullOrEmpty(dungeon.battleStage1) == false)
                ret.Add(GetLevelSceneAssetBundlePath(dungeon.battleStage1));
            if (string.IsNullOrEmpty(dungeon.battleStage2) == false)
                ret.Add(GetLevelSceneAssetBundlePath(dungeon.battleStage2));
            if (string.IsNullOrEmpty(dungeon.battleStage3) == false)
                ret.Add(GetLevelSceneAssetBundlePath(dungeon.battleStage3));
            
        } else if (Global.gameMode == GameMode.Raid) {

            // Raids list up to three stages.
            GdRaidDungeonList dungeon = DataManager.instance.GdRaidDungeonListInfo[Global.GetModeStageID(GameMode.Raid)];
            if (string.IsNullOrEmpty(dungeon.battleStage1) == false)
                ret.Add(GetLevelSceneAssetBundlePath(dungeon.battleStage1));
            if (string.IsNullOrEmpty(dungeon.battleStage2) == false)
                ret.Add(GetLevelSceneAssetBundlePath(dungeon.battleStage2));
            if (string.IsNullOrEmpty(dungeon.battleStage3) == false)
                ret.Add(GetLevelSceneAssetBundlePath(dungeon.battleStage3));
            
        } else if (Global.gameMode == GameMode.Suppress || Global.gameMode == GameMode.Intrusion) {
            // Suppress and intrusion modes use only the first stage of the boss dungeon.
            GdBossDungeonList dungeon = DataManager.instance.GdBossDungeonListInfo[Global.GetCurrentModeStageID()];
            if (string.IsNullOrEmpty(dungeon.battleStage1) == false)
                ret.Add(GetLevelSceneAssetBundlePath(dungeon.battleStage1));
        } else if (Global.gameMode == GameMode.Tutorial) {
            // 튜토리얼도 examples를 위해 다른 배경이 필요
            ret.Add(GetLevelSceneAssetBundlePath("St03_HolyGalatea"));
        } else if (Global.gameMode == GameMode.Arena) {
            // Arena reads its stage from arena entry 1, with a fixed stage name when that is
            // empty.
            string lsPath = DataManager.instance.GdArenaInfo[1].battleStage1;
            // The fixed stage name maps to "LevelScene/Se01_Event".
            if( string.IsNullOrEmpty(lsPath) )
                lsPath = "Se01_Event03_A01d";
            
            ret.Add (GetLevelSceneAssetBundlePath (lsPath));
        } else {
            // Any other mode gets the hero test gateway stage.
            ret.Add(GetLevelSceneAssetBundlePath("St_01_HeroTestGateway"));
        }

        // Converted to a list; callers get a new list on each call.
        return new List<string>(ret);
    }

    /// <summary>
    /// 현재 플레이하는 캠페인 스테이지에 나오는 활성화된 영웅 캐릭터 Asset Bundle 목록을 리턴.
    /// </summary>
    public static List<string> GetActivePartyHeroAssetBundlePaths()
    {
        // Returns the character bundles needed for the current party; UnloadUnusedAssetBundles
        // keeps exactly these.
        HashSet<string> ret = new HashSet<string>();
        
        // Common asset bundle
        ret.Add("Character/Character_Common");

        // The tutorial party comes from fixed unit ids; id 0 entries are skipped.
        if (Global.gameMode == GameMode.Tutorial)
        {
            for (int i = 0; i < Global.TUTORIAL_UNIT_ID.Length; ++i)
            {
                int unitId = Global.TUTORIAL_UNIT_ID[i];
                // A 0 marks an empty slot in the tutorial list.
                if (unitId == 0)
                    continue;

                string prefabName = DataManager.instance.GdUnitInfo[unitId].objName;
                string abName = EvriViaResourceManager.GetCharacterAssetBundlePath(prefabName);

                // Checking the prefab name is equivalent to checking abName, since the bundle path
                // is empty only for an empty name.
                if (!string.IsNullOrEmpty(prefabName))
                    ret.Add(abName);
            }
        }
        else
        {
            // Otherwise the saved party for Global.partyNumber is used; 0 ids mark empty slots.
            foreach (long udUnitServerId in EvriViaUserSettings.GetParty(Global.partyNumber))
            {
                if (udUnitServerId == 0)
                    continue;

                // Each unit's object name is read from the user's unit data.
                string prefabName = DataManager.instance.GetUdUnit(udUnitServerId).GetObjName();
                string abName = EvriViaResourceManager.GetCharacterAssetBundlePath(prefabName);

                if (!string.IsNullOrEmpty(abName))
                    ret.Add(abName);
            }

            // A battle friend's unit bundle is added only when a friend is set.
            if (!string.IsNullOrEmpty(Global.battleFriend.friendSNo))
            {
                string prefabName = DataManager.instance.GdUnitInfo[Global.battleFriend.unitId].objName;
                string abName = EvriViaResourceManager.GetCharacterAssetBundlePath(prefabName);
                
                ret.Add(abName);
            }
        }

        // Always contains at least Character_Common.
        return new List<string>(ret);
    }

    /// <summary> 현재 플레이하는 캠페인 스테이지에 나오는 적 캐릭터들의 Asset Bundle 목록을 리턴. </summary>
    public static List<string> GetSubStageNPCAssetBundlePaths()
    {
        // Character_Common is always included.
        HashSet<string> ret = new HashSet<string>();
        
        // Common asset bundle
        ret.Add("Character/Character_Common");

        // Dimension mode has five enemy slots; slots with id 0 are empty.
        if (Global.gameMode == GameMode.Dimension)
        {
            UdDimension dimension = DataManager.instance.UdDimensionInfo;

            // Five slots are read from the dimension's unit info.
            for (int i = 0; i < 5; i++)
            {
                UdDimension.UnitInfo _unitInfo = dimension.GetUnitInfo(i);
                if (_unitInfo.id == 0) continue;

                GdUnit gdUnit = DataManager.instance.GdUnitInfo[_unitInfo.id];

                string prefabName = gdUnit.objName;
                string abName = EvriViaResourceManager.GetCharacterAssetBundlePath(prefabName);

                if (!string.IsNullOrEmpty(abName))
                {
                    ret.Add(abName);
                }
            }
        }
        else if (Global.gameMode == GameMode.Arena)
        {
            // Arena opponents are the units of the current match.
            DataManager.ArenaMatchInfo udArenaMatchInfo = DataManager.instance.arenaMatchInfo;

            // Each opponent unit is mapped to its character bundle.
            foreach (UdUnit udUnit in udArenaMatchInfo.unitList)
            {
                string prefabName = udUnit.GetObjName();
                string abName = EvriViaResourceManager.GetCharacterAssetBundlePath(prefabName);

                if (!string.IsNullOrEmpty(prefabName))
                    ret.Add(abName);
            }
        }
        else if (Global.gameMode == GameMode.Tutorial)
        {
            // The tutorial uses a fixed NPC plus the tutorial NPC list.
            List<int> npcIds = new List<int>();
            npcIds.Add(990102); // unit master
            npcIds.AddRange(Global.TUTORIAL_NPC_ID);
            
            for (int i = 0, cnt = npcIds.Count; i < cnt; ++i)
            {
                GdNpc gdNpc = DataManager.instance.GdNpcInfo[npcIds[i]];

                string prefabName = gdNpc.objName;
                string abName = EvriViaResourceManager.GetCharacterAssetBundlePath(prefabName);

                if (!string.IsNullOrEmpty(prefabName))
                    ret.Add(abName);
            }                     
        }
        else if (Global.gameMode == GameMode.Quest || Global.gameMode == GameMode.Daily || 
                 Global.gameMode == GameMode.Suppress || Global.gameMode == GameMode.Intrusion || Global.gameMode == GameMode.Raid || Global.gameMode == GameMode.EventDungeon)
        {
            // Quest-like modes collect enemies from their monster groups.
            GdQuestBase questBase = null;
            // Quest and event dungeon read up to three monster groups from the quest table.
            if (Global.gameMode == GameMode.Quest || Global.gameMode == GameMode.EventDungeon)
            {
                // quest
                GdQuest gdQuest = DataManager.instance.GdQuestInfo[ Global.GetModeStageID( Global.gameMode ) ];

                // Group ids of 0 are skipped before lookup; groups whose own id is 0 are skipped
                // below.
                List<GdMonsterGroup> lstMonsterGroup = new List<GdMonsterGroup>();
                if (gdQuest.monsterGroup1 != 0)
                    lstMonsterGroup.Add(DataManager.instance.GdMonsterGroupInfo[gdQuest.monsterGroup1]);
                if (gdQuest.monsterGroup2 != 0)
                    lstMonsterGroup.Add(DataManager.instance.GdMonsterGroupInfo[gdQuest.monsterGroup2]);
                if (gdQuest.monsterGroup3 != 0)
                    lstMonsterGroup.Add(DataManager.instance.GdMonsterGroupInfo[gdQuest.monsterGroup3]);
                for (int i = 0, cnt = lstMonsterGroup.Count; i < cnt; ++i)
                {
                    GdMonsterGroup monsterGroup = lstMonsterGroup[i];
                    // A monster group record with id 0 contributes nothing.
                    if (monsterGroup.id == 0)
                        continue;

                    List<GdNpc> npcGroup = monsterGroup.gdNpcList;
                    for (int j = 0, cnt2 = npcGroup.Count; j < cnt2; ++j)
                    {
                        // NPC
                        if (npcGroup[j].id != 0)
                        {
                            // Only NPCs with a non-zero id and an object name add a bundle.
                            if (!string.IsNullOrEmpty(npcGroup[j].objName))
                            {
                                string abName = EvriViaResourceManager.GetCharacterAssetBundlePath(npcGroup[j].objName);
                                ret.Add(abName);
                            }
                        }
                    }
                }

                questBase = gdQuest;
            }
            else if (Global.gameMode == GameMode.Daily)
            {
                // dungeon
                GdDailyDungeon gdQuest = DataManager.instance.GdDailyDungeonInfo[Global.GetModeStageID(GameMode.Daily)];
                
                // Daily dungeons follow the same three-group rule as quests.
                List<GdMonsterGroup> lstMonsterGroup = new List<GdMonsterGroup>();
                if (gdQuest.monsterGroup1 != 0)
                    lstMonsterGroup.Add(DataManager.instance.GdMonsterGroupInfo[gdQuest.monsterGroup1]);
                if (gdQuest.monsterGroup2 != 0)
                    lstMonsterGroup.Add(DataManager.instance.GdMonsterGroupInfo[gdQuest.monsterGroup2]);
                if (gdQuest.monsterGroup3 != 0)
                    lstMonsterGroup.Add(DataManager.instance.GdMonsterGroupInfo[gdQuest.monsterGroup3]);
                for (int i = 0, cnt = lstMonsterGroup.Count; i < cnt; ++i)
                {
                    GdMonsterGroup monsterGroup = lstMonsterGroup[i];
                    if (monsterGroup.id == 0)
                        continue;

                    List<GdNpc> npcGroup = monsterGroup.gdNpcList;
                    for (int j = 0, cnt2 = npcGroup.Count; j < cnt2; ++j)
                    {
                        // NPC
                        if (npcGroup[j].id != 0)
                        {
                            if (!string.IsNullOrEmpty(npcGroup[j].objName))
                            {
                                string abName = EvriViaResourceManager.GetCharacterAssetBundlePath(npcGroup[j].objName);
                                ret.Add(abName);
                            }
                        }
                    }
                }

                questBase = gdQuest;
            }
            else if (Global.gameMode == GameMode.Suppress || Global.gameMode == GameMode.Intrusion)
            {
                // dungeon
                GdBossDungeonList gdQuest = DataManager.instance.GdBossDungeonListInfo[Global.GetCurrentModeStageID()];

                // Suppress and intrusion dungeons have a single monster group.
                GdMonsterGroup npcGroup = DataManager.instance.GdMonsterGroupInfo[gdQuest.monsterGroup];
                List<GdNpc> monsterGroup = npcGroup.gdNpcList;
                for (int j = 0, cnt2 = monsterGroup.Count; j < cnt2; ++j)
                {
                    // NPC
                    if (monsterGroup[j].id != 0)
                    {
                        if (!string.IsNullOrEmpty(monsterGroup[j].objName))
                        {
                            string abName = EvriViaResourceManager.GetCharacterAssetBundlePath(monsterGroup[j].objName);
                            ret.Add(abName);
                        }
                    }
                }
            }
            else if (Global.gameMode == GameMode.Raid)
            {
                // Raids also use a single monster group, referenced by monsterGroupId.
                GdRaidDungeonList gdQuest = DataManager.instance.GdRaidDungeonListInfo[Global.GetModeStageID(GameMode.Raid)];

                GdMonsterGroup npcGroup = DataManager.instance.GdMonsterGroupInfo[gdQuest.monsterGroupId];
                List<GdNpc> monsterGroup = npcGroup.gdNpcList;
                for (int j = 0, cnt2 = monsterGroup.Count; j < cnt2; ++j)
                {
                    // NPC
                    if (monsterGroup[j].id != 0)
                    {
                        if (!string.IsNullOrEmpty(monsterGroup[j].objName))
                        {
                            string abName = EvriViaResourceManager.GetCharacterAssetBundlePath(monsterGroup[j].objName);
                            ret.Add(abName);
                        }
                    }
                }
            }
        }

        // Duplicates across groups collapse through the set before the list is built.
        return new List<string>(ret);
    }
    
    /// <summary> 게임플레이에서 사용될 수 있는 사운드, 이펙트 에셋번들 목록을 리턴. </summary>
    public static List<string> GetGameplayAssetBundlePaths()
    {
        // A new list is built on each call, so callers may change it freely.
        return new List<string>() {
            "Gameplay/Effect",
            "Gameplay/EffectAttack",
            "Gameplay/Effect_Folder",     
            "Gameplay/Equipment",
            "Scenario/Scenario",
            "Scenario/Cutin",
            "UI/AtlasBoss",
            "UI/AtlasCH",
            "UI/AtlasEquip",
            "UI/AtlasItem",
            "UI/AtlasSkill",
            "UI/AtlasBattleResult",
            "Sound/Battle",
            "Sound/CHSFXSet",
            "Sound/Voice",
            "Sound/SkillSFX"
        };
    }
}

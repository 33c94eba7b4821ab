using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 캐시 관리자.
/// 
/// - 로드한 Bundle의 특정 에셋에 대한 참조를 보관합니다.
/// - 이렇게 보관된 애셋은 '캐싱된 애셋'이라고 부릅니다. <see cref="CachedAsset"/>
/// - 캐싱된 애셋에 대한 참조가 존재하면 클로닝을 수행하지 않고 참조를 가져와 사용할 수 있습니다.
/// 
/// 캐싱된 애셋 캐시를 해제하려면, 캐시를 보관 중인 Bundle이 캐시가 모두 해제되다가 아예 Unload되거나,
/// <see cref="Resources.UnloadUnusedAssets"/> API를 호출하여 애셋들이 Unload되어야 합니다. 
/// 
/// - Bundle 별로 캐시 보관을 위해 <see cref="CachedBundle"/>를 사용합니다.
/// - 캐싱된 애셋을 Bundle 별로 리스트로 보관합니다.
/// </summary>
public class EvriViaAssetCache : MonoBehaviour
{
    /// <summary>
    /// 캐시에 보관되는 캐싱된 에셋 동작 타입 입니다.
    /// </summary>
    public enum LifeType
    {
        Default = 0,    // 기본 캐시 타입 (생존기간 소모됨)
        Permanent,      // 영구 캐시 타입 (생존기간 소모되지 않음)
    }

    /// <summary>
    /// 캐시된 애셋의 기본 생존시간.
    /// 이 시간을 넘으면 삭제됩니다.
    /// </summary>
    public const int kDefaultAssetLifetime = 30;

    /// <summary>
    /// 캐시된 애셋의 최대 잔여 생존시간.
    /// 이 시간을 넘으면 생존시간 갱신이 제한됩니다.
    /// </summary>
    public const int kMaxAssetLifetime = 150;       // 기본 시간의 5배

    /// <summary>
    /// 캐시된 애셋의 호출 횟수 증가 시 생존시간 증가량.
    /// </summary>
    public const int kExpandAssetLifetimePerReference = 10;     // 기본 증가량 1/3

    /// <summary>
    /// 캐시된 Bundle의 기본 생존시간.
    /// 이 시간을 넘으면 삭제됩니다.
    /// </summary>
    public const int kDefaultBundleLifetime = 60;

    /// <summary>
    /// 캐시된 Bundle의 호출 횟수 증가 시 생존시간 증가량.
    /// </summary>
    public const int kExpandBundleLifetimePerReference = 20;    // 기본 증가량 1/3

    /// <summary>
    /// 캐시된 Bundle의 생존시간 계산 주기 (sec 단위)
    /// </summary>
    public const int kUpdateLifetimeTick = 10;      // Unity API 호출 타이밍을 맞추기 위함

    /// <summary>
    /// 미사용 리소스 제거 주기 (sec 단위)
    /// </summary>
    public const int kUnloadUnusedResourcesTick = 60;

    /// <summary>
    /// When false, the setter never starts the timer, so cached entries stop ageing and stay until
    /// cleared by hand. Init still starts the timer whatever this holds.
    /// </summary>
    private static bool _managesLifecycles = true;      // 생존주기를 직접 관리할지의 여부

    /// <summary>
    /// Keyed by bundle name. A key that is null throws in Dictionary, so every lookup below maps
    /// null to empty or rejects it first.
    /// </summary>
    private static Dictionary<string, CachedBundle> _bundleInfos = new Dictionary<string, CachedBundle>();
    /// <summary>
    /// Prefix match by StartsWith on the bundle name. For example "Sound/UI" also matches
    /// "Sound/UIEffect". A matching bundle is made Permanent, and its assets never age.
    /// </summary>
    private static List<string> _permanentBundleNameFilters = new List<string>                  // 영구 캐싱되는 번들의 이름 필터 목록
    {
        "UI/",
        "Sound/BGM",
        "Sound/UI",
        "Sound/CHSFXSet",
        "Town/",
        "LevelScene/",
        "Gameplay/Localization",
        "Gameplay/Formation",
        "Gameplay/SkillTriggerData",
        "Gameplay/UIEffect",
        "Gameplay/Equipment",
    };
    /// <summary>
    /// Reused scratch list. Keys are gathered here first because removing from _bundleInfos inside
    /// its own foreach would throw.
    /// </summary>
    private static List<string> _lifetimeEndedBundles = new List<string>();     // 실행 중 생존시간이 끝난 번들 리스트
    private static int _currentUnloadUnusedResourcesTick = 0;                   // 미사용 리소스 제거 호출 타이밍

    /// <summary>
    /// 단일 인스턴스.
    /// </summary>
    protected static EvriViaAssetCache sharedInstance { get; private set; }

    /// <summary>
    /// 생존주기 자동 관리 여부 설정.
    /// 생존주기의 업데이트가 끊겨도 될 타이밍에는 false로 설정하여 훨씬 높은 생존시간을 설정할 수 있습니다.
    /// </summary>
    public static bool managesLifecycles
    {
        get { return _managesLifecycles; }
        set
        {
            // 인스턴스 생성 여부로 중단여부를 결정합니다.
            if (sharedInstance != null)
            {
                // Only a real change of state starts or cancels the timer. This keeps repeated
                // sets from stacking a second InvokeRepeating.
                if (_managesLifecycles && !value)
                {
                    // 갱신 중인 함수가 있다면 중단합니다.
                    sharedInstance.CancelInvoke("_UpdateLifetimes");
                }
                else if(!_managesLifecycles && value)
                {
                    // The string must match the method name exactly. A rename breaks this call
                    // silently.
                    sharedInstance.InvokeRepeating("_UpdateLifetimes", kUpdateLifetimeTick, kUpdateLifetimeTick);
                }
            }

            // init 여부에 상관없이 세팅은 유지됩니다.
            _managesLifecycles = value;
        }
    }

    /// <summary>
    /// 초기화.
    /// </summary>
    public static void Init()
    {
        // 인스턴스가 존재하지 않는 경우만 생성합니다.
        if (sharedInstance == null)
        {
            // 인스턴스를 생성합니다.
            GameObject obj = new GameObject("_cache");

            // 임의 생성이므로 hideFlags를 설정하여 숨깁니다.
            obj.hideFlags = HideFlags.HideInHierarchy;

            // 삭제할 필요가 없으니 씬 변경시 유지합니다.
            DontDestroyOnLoad(obj);

            // 캐시 매니저 인스턴스를 추가 후 할당합니다.
            sharedInstance = obj.AddComponent<EvriViaAssetCache>();

            // 타이머 갱신을 시작합니다.
            sharedInstance.InvokeRepeating("_UpdateLifetimes", kUpdateLifetimeTick, kUpdateLifetimeTick);
        }
    }

    /// <summary>
    /// 캐싱하려는 애셋이 캐싱되었는지 여부와는 상관없이 캐싱을 수행.
    /// </summary>
    public static void AddCachedAsset(string abName, string assetName, UnityEngine.Object newAsset)
    {
        // 번들 참조 정보를 가져온다.
        CachedBundle cachedBundle = _GetCachedBundle(abName);

        // 현재 번들의 정보가 없다면 새로 추가한다.
        if (cachedBundle == null)
        {
            // Throws ArgumentNullException on a null abName. Dictionary.Add would also throw on a
            // null key.
            cachedBundle = new CachedBundle(abName);

            // 번들 참조 정보를 추가한다.
            _bundleInfos.Add(abName, cachedBundle);
        }

        // 이미 캐시된 애셋이 있다면 참조 정보를 가져와 캐시를 업데이트한다.
        CachedAsset cachedAsset = cachedBundle.Find(assetName);

        // 캐시가 없다면 캐싱을 수행합니다.
        if (cachedAsset == null)
        {
            // When the asset is already cached, Find above has counted it as a reference and
            // extended its lifetime. newAsset is then dropped and the first object kept.
            cachedBundle.AddCachedAsset(assetName, newAsset);
        }
    }

    /// <summary>
    /// 캐싱된 애셋을 제거합니다.
    /// </summary>
    public static void RemoveCachedAsset(string abName, string assetName)
    {
        // 번들 참조 정보를 가져온다.
        CachedBundle cachedBundle = _GetCachedBundle(abName);

        // 번들 캐싱된 정보가 있다면 제거를 수행합니다.
        if (cachedBundle != null)
        {
            // No effect when the bundle or the asset is unknown.
            cachedBundle.RemoveCachedAsset(assetName);
        }
    }

    /// <summary>
    /// 특정 번들에 대한 모든 캐싱 정보를 제거합니다.
    /// </summary>
    public static void ClearCachesInBundle(string abName)
    {
        // Maps null to empty because Dictionary.Remove throws on a null key.
        if (string.IsNullOrEmpty(abName))
        {
            abName = string.Empty;
        }

        _bundleInfos.Remove(abName);
    }

    /// <summary>
    /// 존재하는 모든 캐싱 정보를 제거합니다.
    /// </summary>
    public static void ClearAllCaches()
    {
        _bundleInfos.Clear();
    }

    /// <summary>
    /// 전체 패스로 캐시된 애셋을 검색합니다.
    /// </summary>
    public static CachedAsset Find(string path)
    {
        string abName, assetName;

        // Only a path that splits into bundle and asset can be found. Anything else gives null.
        if (!string.IsNullOrEmpty(path) && EvriViaResourceManager.SplitAssetBundleAndAssetName(path, out abName, out assetName))
        {
            return Find(abName, assetName);
        }

        return null;
    }

    /// <summary>
    /// 번들명과 에셋 패스로 캐시된 애셋을 검색합니다.
    /// </summary>
    public static CachedAsset Find(string abName, string assetPath)
    {
        // non-nullable 처리
        if (abName == null)
        {
            // Null is looked up as the empty bundle name, not rejected.
            abName = string.Empty;
        }

        // 번들명에 대한 참조 정보를 구하고, 해당하는 애셋이 있다면 참조를 획득합니다.
        CachedBundle cachedBundle = _GetCachedBundle(abName);

        // 캐시 정보가 존재한다면 해당 에셋 캐싱 정보를 반환합니다.
        if (cachedBundle != null)
        {
            // Each hit also extends the asset's and the bundle's lifetime, so Find is not
            // read-only.
            return cachedBundle.Find(assetPath);
        }

        // 에셋이 없다면 null 반환
        return null;
    }

    /// <summary>
    /// 캐시된 Bundle 객체를 가져옵니다.
    /// </summary>
    private static CachedBundle _GetCachedBundle(string abName)
    {
        // The null check avoids the ArgumentNullException that ContainsKey throws.
        if (abName != null && _bundleInfos.ContainsKey(abName))
        {
            return _bundleInfos[abName];
        }
        return null;
    }

    void _UpdateLifetimes()
    {
        // Bundles are collected first and removed after the loop, since the dictionary can't
        // change during foreach.
        _lifetimeEndedBundles.Clear();
        foreach (KeyValuePair<string, CachedBundle> pair in _bundleInfos)
        {
            // 잔여 생존시간을 업데이트 합니다.
            if (!pair.Value.UpdateLifetime(kUpdateLifetimeTick))
            {
                _lifetimeEndedBundles.Add(pair.Key);
            }
        }

        for (int i = 0; i < _lifetimeEndedBundles.Count; i++)
        {
            // 캐시된 애셋들 해제해줍니다.
            string bundleName = _lifetimeEndedBundles[i];
            // This only drops the references. Memory is freed later by UnloadUnusedAssets.
            ClearCachesInBundle(bundleName);
            if (Global.useDebugLog)
            {
                Debug.Log(string.Format("Cleaning cached bundle ({0})...", bundleName));
            }
        }
        // Counts timer ticks. With a 10 s tick and a 60 s period, the unload runs every 6th tick.
        _currentUnloadUnusedResourcesTick += kUpdateLifetimeTick;
        if (_currentUnloadUnusedResourcesTick >= kUnloadUnusedResourcesTick)
        {
            _currentUnloadUnusedResourcesTick = 0;
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// 캐싱된 애셋 정보.
    /// </summary>
    public class CachedAsset
    {
        /// <summary>
        /// 생성자.
        /// </summary>
        public CachedAsset(string newName, UnityEngine.Object newAsset, LifeType newLifeType)
        {
            if (newName == null)
            {
                throw new System.ArgumentNullException("Asset name is null.");
            }

            if (newAsset == null)
            {
                throw new System.ArgumentNullException("Asset object is null.");
            }

            name = newName;
            asset = newAsset;
            lifeType = newLifeType;
            currentLifetime = 0;
            totalLifetime = kDefaultAssetLifetime;
            // A new entry starts with a total of 30 and an elapsed time of 0.
            referenceCount = 1;     // 본 new는 1의 참조가 있으므로 1에서 시작
        }

        /// <summary>
        /// 캐싱된 애셋 이름.
        /// </summary>
        public string name { get; private set; }

        /// <summary>
        /// 캐싱된 Asset 객체.
        /// </summary>
        public UnityEngine.Object asset { get; private set; }

        /// <summary>
        /// 캐싱된 애셋 동작 타입.
        /// </summary>
        public LifeType lifeType { get; private set; }

        /// <summary>
        /// 캐싱된 애셋이 유지된 시간.
        /// </summary>
        public int currentLifetime { get; private set; }

        /// <summary>
        /// 캐싱된 애셋이 유지해야 하는 시간.
        /// 계산 시 이 값이 경과시간을 넘으면 삭제합니다.
        /// </summary>
        public int totalLifetime { get; private set; }

        /// <summary>
        /// 캐싱된 애셋 참조 횟수.
        /// 참조 횟수 증가시 totalLifetime 값이 증가하도록 계산합니다.
        /// </summary>
        public int referenceCount { get; private set; }

        /// <summary>
        /// totalLifeTime 연장 도모.
        /// </summary>
        public int ExpandLifetime()
        {
            // The step is kDefaultAssetLifetime (30), not kExpandAssetLifetimePerReference.
            int expandd = kDefaultAssetLifetime;       // 증가 계산 값

            // No growth once the remaining time reaches 150. Example: total 150 and current 0
            // gives 0.
            if (totalLifetime - currentLifetime >= kMaxAssetLifetime)
            {
                expandd = 0;        // 최대치 도달시 증가 없음
            }
            else if (currentLifetime + expandd >= totalLifetime / 2)
            {
                // Integer division. referenceCount 1 to 8 gives x3, so the step is 90.
                // referenceCount 9 and up gives x4 or more, so the step is 120 or more. Example: a
                // fresh asset (0 of 30) gets +90 and its total becomes 120.
                expandd *= Mathf.Max(3, referenceCount / 3 + 1);     // 최소 3배, 호출횟수 9회 이상 시 4배
            }

            referenceCount++;
            totalLifetime += expandd;

            return expandd;
        }

        /// <summary>
        /// 경과 시간의 업데이트.
        /// </summary>
        public bool UpdateLifetime(int deltaTime)
        {
            currentLifetime += deltaTime;
            // False once elapsed reaches total. Example: with a total of 30 and a 10 s tick, this
            // fails on the third tick.
            return currentLifetime < totalLifetime;
        }
    }

    /// <summary>
    /// 캐싱된 번들 정보.
    /// </summary>
    public class CachedBundle
    {
        // 캐시된 에셋 정보.
        Dictionary<string, CachedAsset> _cachedAssets = new Dictionary<string, CachedAsset>();

        /// <summary>
        /// 생성자.
        /// </summary>
        public CachedBundle(string newName)
        {
            if (newName == null)
            {
                throw new System.ArgumentNullException("Bundle name is null.");
            }

            // A new bundle gets 60 s with no assets aged yet. lifeType stays Default unless a
            // filter matches.
            name = newName;
            currentLifetime = 0;
            totalLifetime = kDefaultBundleLifetime;

            bool isPermanentBundle = false;
            for (int i = 0; i < _permanentBundleNameFilters.Count; i++)
            {
                // The first matching prefix wins. With no matches the flag ends false.
                isPermanentBundle = name.StartsWith(_permanentBundleNameFilters[i]);
                if (isPermanentBundle)
                {
                    break;
                }
            }
            if (isPermanentBundle)
            {
                lifeType = LifeType.Permanent;
            }
        }

        /// <summary>
        /// Static and shared by all bundles. This is only valid because UpdateLifetime clears it on
        /// entry and runs one bundle at a time.
        /// </summary>
        static List<string> _lifetimeEndedAssets = new List<string>();     // 실행 중 생존시간이 끝난 애셋 리스트

        /// <summary>
        /// 캐싱된 번들 이름.
        /// </summary>
        public string name { get; private set; }

        /// <summary>
        /// 캐싱된 번들 동작 타입.
        /// </summary>
        public LifeType lifeType { get; private set; }

        /// <summary>
        /// 캐싱된 번들이 유지된 시간.
        /// </summary>
        public int currentLifetime { get; private set; }

        /// <summary>
        /// 캐싱된 번들이 유지해야 하는 시간.
        /// 이 값이 경과시간을 넘으면 번들 자체를 Unload합니다.
        /// </summary>
        public int totalLifetime { get; private set; }

        /// <summary>
        /// 캐싱된 애셋을 추가합니다.
        /// </summary>
        public void AddCachedAsset(string newName, UnityEngine.Object newAsset)
        {
            // An empty or null name is ignored. A null asset throws in the CachedAsset
            // constructor.
            if (string.IsNullOrEmpty(newName))
            {
                return;
            }

            // 캐싱된 애셋이 없다면 추가한다.
            if (!_cachedAssets.ContainsKey(newName))
            {
                // The asset inherits the bundle's lifeType. Expiry is still decided by the bundle,
                // since a Permanent bundle never ages its assets.
                CachedAsset newCachedAsset = new CachedAsset(newName, newAsset, lifeType);

                // 캐시된 에셋 리스트 추가
                _cachedAssets.Add(newName, newCachedAsset);

                // 남은 시간이 기본치보다 떨어져 있다면 연장
                if (totalLifetime - currentLifetime < kDefaultAssetLifetime)
                {
                    totalLifetime = currentLifetime + kDefaultAssetLifetime;
                }
            }
        }

        /// <summary>
        /// 캐싱된 애셋을 제거합니다.
        /// </summary>
        public void RemoveCachedAsset(string assetName)
        {
            if (_cachedAssets.ContainsKey(assetName))
            {
                _cachedAssets.Remove(assetName);
            }
        }

        /// <summary>
        /// 캐시된 애셋을 전체 패스로 검색합니다.
        /// </summary>
        public CachedAsset Find(string path)
        {
            // 애셋에 대한 참조 정보를 구하고, 해당하는 애셋이 있다면 참조를 획득합니다.
            if (_cachedAssets.ContainsKey(path))
            {
                // 불러올 애셋의 캐시를 업데이트 합니다.
                CachedAsset cachedAsset = _cachedAssets[path];
                // The returned step is 0, 30 or 90 and up, depending on ExpandLifetime's rules.
                int expanded = cachedAsset.ExpandLifetime();

                // 애셋의 연장량이 번들의 잔여 생존시간보다 크면 번들 생존시간을 맞춥니다.
                if (expanded > totalLifetime - currentLifetime)
                {
                    // Makes the bundle's remaining time equal to the asset's step. Example:
                    // current 40, total 60 and expanded 90 gives a total of 130.
                    totalLifetime = currentLifetime + expanded;
                }
                else
                {
                    // Otherwise the bundle gains a flat 20 per hit.
                    totalLifetime += kExpandBundleLifetimePerReference;
                }

                return _cachedAssets[path];
            }

            // 캐시 찾기 실패 = null 반환
            return null;
        }

        /// <summary>
        /// 경과 시간의 업데이트
        /// </summary>
        /// <returns>false라면 Bundle을 Unload 해주면 됩니다.</returns>
        public bool UpdateLifetime(int deltaTime)
        {
            // 영구 지속형은 값을 변경하지 않습니다.
            if (lifeType == LifeType.Permanent)
            {
                // Returns before advancing time, so a Permanent bundle and its assets never
                // expire.
                return true;
            }

            currentLifetime += deltaTime;

            _lifetimeEndedAssets.Clear();
            foreach (KeyValuePair<string, CachedAsset> pair in _cachedAssets)
            {
                // 잔여 생존시간을 업데이트 합니다.
                if (!pair.Value.UpdateLifetime(deltaTime))
                {
                    _lifetimeEndedAssets.Add(pair.Key);
                }
            }

            for (int i = 0; i < _lifetimeEndedAssets.Count; i++)
            {
                // 캐시된 애셋들 cached에서 제거
                // ** Unload는 자동으로 불리지 않습니다.
                // Resources.UnloadUnusedAssets를 사용해야 해제됩니다.
                string assetName = _lifetimeEndedAssets[i];
                // Runs after the foreach for the same reason as in _UpdateLifetimes.
                RemoveCachedAsset(assetName);

                // Voice Cache는 제거시 SoundManager의 Cache List에서도 제거해야 한다.
                if (assetName.StartsWith("Voice_"))
                {
                    // Voice assets are also held in the sound cache, so both must be dropped
                    // together.
                    SoundManager.DeleteSFX(new string[] { assetName });
                }

                if (Global.useDebugLog)
                {
                    Debug.Log(string.Format("Cleaning cached asset ({0})...", assetName));
                }
            }

            // 캐시 사용이 이미 끝난 번들이라면 false 반환: 결국 호출부에서 Unload 수행 유발
            if (totalLifetime <= currentLifetime)
            {
                // Returns false by bundle time alone. Assets with time left are discarded with the
                // bundle.
                return false;
            }

            // 캐시 사용이 남은 번들이라면 true 반환
            return true;
        }
    }
}

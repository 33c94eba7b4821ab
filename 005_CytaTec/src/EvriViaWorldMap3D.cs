/*
 * Loads a world map scene object from an asset bundle, applies its baked lightmaps and fog from a
 * JSON settings text asset, and parents the map under this component. _LoadWorldMap derives the
 * bundle path, then calls _LoadLightmapSettings first, which writes the global LightmapSettings
 * and RenderSettings. It passes the parsed settings on to _LoadWorldMapObject, which instantiates
 * the map, points its renderers at lightmap slots and statically batches it. A loaded map is
 * cached in _worldMapObject and is not loaded again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;

public class EvriViaWorldMap3D : EvriViaWorldMapBase
{
    /// <summary>
    /// Stays null when loading fails, so a later _LoadWorldMap call tries again.
    /// </summary>
    GameObject _worldMapObject;

    #region Init

    public EvriViaWorldMap3D()
    {
    }

    public void Init()
    {
    }

    void _LoadWorldMap()
    {
        if (_worldMapObject != null)
        {
            return;
        }
        
        string mapName = "World_Map01";
        // The bundle path is derived from the map name, and the same path prefixes every asset key
        // below.
        string abName = EvriViaResourceManager.GetLevelSceneAssetBundlePath(mapName);
        EvriViaStageLightmapSettings lightmapSettings = _LoadLightmapSettings(abName, mapName);
        _worldMapObject = _LoadWorldMapObject(abName, mapName, lightmapSettings);
    }

    EvriViaStageLightmapSettings _LoadLightmapSettings(string abName, string mapName)
    {
        // Returned unchanged when the settings text is missing, in which case no lightmaps or fog
        // are applied.
        EvriViaStageLightmapSettings lightmapSettings = new EvriViaStageLightmapSettings();
        
        // Key has the form "<bundle>:lightmapsettings$<map>" with the map name lowercased, so
        // World_Map01 becomes "...:lightmapsettings$world_map01".
        string lightmapSettingsName = string.Format("{0}:lightmapsettings${1}", abName, mapName.ToLower());
        TextAsset lightmapText = EvriViaResourceManager.Load<TextAsset>(lightmapSettingsName);
        if (lightmapText != null)
        {
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
            // JSON nulls are skipped rather than written, so fields keep the values the type gives
            // them.
            jsonSettings.NullValueHandling = NullValueHandling.Ignore;
            EvriViaStageLightmapSettings lightmapTemp = JsonConvert.DeserializeObject<EvriViaStageLightmapSettings>(lightmapText.text, jsonSettings);
            lightmapSettings = lightmapTemp;

            if (lightmapSettings.lightmapDatas.Count > 0)
            {
                // Lightmap
                int nearCount = 0;
                int farCount = 0;
                List<LightmapData> datas = new List<LightmapData>();
                // Builds one LightmapData per JSON entry, in order, because renderers refer to
                // lightmaps by their position in this array.
                for (int i = 0; i < lightmapSettings.lightmapDatas.Count; i++)
                {
                    EvriViaStageLightmapSettings.LightmapData l = lightmapSettings.lightmapDatas[i];

                    LightmapData lmData = new LightmapData();

                    // A missing far or near name leaves that texture null in its slot; the
                    // counters record how many slots had each kind.
                    if (l.lightmapFar != null)
                    {
                        // Texture key has the form "<bundle>:lightmap$<map>$<name>", with both
                        // names lowercased.
                        string farName = string.Format("{0}:lightmap${1}${2}", abName, mapName.ToLower(), l.lightmapFar.ToLower());
                        Texture2D farTex = EvriViaResourceManager.Load<Texture2D>(farName);
                        lmData.lightmapFar = farTex;
                        farCount++;
                    }

                    if (l.lightmapNear != null)
                    {
                        string nearName = string.Format("{0}:lightmap${1}${2}", abName, mapName.ToLower(), l.lightmapNear.ToLower());
                        Texture2D nearTex = EvriViaResourceManager.Load<Texture2D>(nearName);
                        lmData.lightmapNear = nearTex;
                        nearCount++;
                    }

                    datas.Add(lmData);
                }

                LightmapSettings.lightmaps = datas.ToArray();
                // Combined directional mode needs at least one far and one near texture; three
                // entries with only far textures give NonDirectional.
                LightmapSettings.lightmapsMode = (nearCount == 0 || farCount == 0) ? LightmapsMode.NonDirectional : LightmapsMode.CombinedDirectional;
            }

            // Fog is applied only when the settings text was found.
            SetFogSettings(lightmapSettings, true);
        }

        return lightmapSettings;
    }

    /// <summary>
    /// With enabled false, fog is switched off but its colour, mode, density and distances are
    /// still copied; a null settings object changes nothing.
    /// </summary>
    public void SetFogSettings(EvriViaStageLightmapSettings lightmapSettings, bool enabled)
    {
        if (lightmapSettings != null)
        {
            EvriViaStageLightmapSettings.FogInfo fogInfo = lightmapSettings.fogInfo;

            // Fog is on only if both the stored flag and the caller allow it.
            RenderSettings.fog = fogInfo.fog && enabled;
            RenderSettings.fogColor = new Color(fogInfo.r, fogInfo.g, fogInfo.b, fogInfo.a);
            RenderSettings.fogMode = fogInfo.fogMode;
            RenderSettings.fogDensity = fogInfo.fogDensity;
            RenderSettings.fogStartDistance = fogInfo.fogStartDistance;
            RenderSettings.fogEndDistance = fogInfo.fogEndDistance;
        }
    }

    GameObject _LoadWorldMapObject(string abName, string mapName, EvriViaStageLightmapSettings lightmapSettings)
    {
        GameObject stageObject = null;

        // The lookup uses only the map name; abName appears only in the error message.
        GameObject mapObject = EvriViaResourceManager.LoadLevelSceneObject(mapName);
        if (mapObject == null)
        {
            if (Global.useDebugLog)
            {
                Debug.LogError(string.Format("Couldn't find map object ({0}) in asset bundle ({1}).", mapName, abName));
            }
            // Returning null leaves the cache empty and skips all renderer lightmap setup.
            return null;
        }

        stageObject = Object.Instantiate(mapObject);
        // Tagged "Stage", parented to this component, and placed at world height 100.
        stageObject.tag = "Stage";
        stageObject.transform.parent = transform;
        stageObject.transform.position = Vector3.up * 100f;

        // Lightmap Index Setting
        if (lightmapSettings.lightmapInfos.Count > 0)
        {
            Transform root = stageObject.transform;
            // Passing true includes inactive children in the array, and the array also holds the
            // root itself at index 0, so childIndex counts from the root.
            Transform[] childTransforms = stageObject.GetComponentsInChildren<Transform>(true);

            // Each name is looked up only the first time it appears; a later entry with the same
            // name falls back to its childIndex.
            HashSet<string> nameContains = new HashSet<string>();

            for (int i = 0; i < lightmapSettings.lightmapInfos.Count; i++)
            {
                EvriViaStageLightmapSettings.LightmapInfo lightmapInfo = lightmapSettings.lightmapInfos[i];
                Renderer lightmapRenderer = null;
                if (!string.IsNullOrEmpty(lightmapInfo.name) && !nameContains.Contains(lightmapInfo.name))
                {
                    nameContains.Add(lightmapInfo.name);
                    // Transform.Find searches direct children, or a slash-separated path below the
                    // root.
                    Transform trans = root.Find(lightmapInfo.name);
                    if (trans != null)
                    {
                        lightmapRenderer = trans.GetComponent<Renderer>();
                    }
                }

                // The childIndex fallback covers empty, repeated or unmatched names; an index past
                // the end of the array is skipped.
                if (lightmapRenderer == null && childTransforms.Length > lightmapInfo.childIndex)
                {
                    lightmapRenderer = childTransforms[lightmapInfo.childIndex].GetComponent<Renderer>();
                }

                if (lightmapRenderer != null)
                {
                    // The index points into the array that _LoadLightmapSettings assigned, which
                    // is why that method must run before this one.
                    lightmapRenderer.lightmapIndex = lightmapInfo.index;
                    lightmapRenderer.lightmapScaleOffset = new Vector4(lightmapInfo.x, lightmapInfo.y, lightmapInfo.z, lightmapInfo.w);
                }
            }
        }

        // Batching runs after the lightmap values are set, on the whole instantiated map.
        StaticBatchingUtility.Combine(stageObject);
        
        return stageObject;
    }
    #endregion
}

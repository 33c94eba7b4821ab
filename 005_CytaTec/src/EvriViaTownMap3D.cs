/*
 * Picks a day or night version of the main town map from the hour of
 * EvriViaUserPointManager.currentDate and loads it from its level-scene asset bundle when the
 * component starts. Lightmap and fog settings are read first, from a JSON text asset in the same
 * bundle, and applied to Unity's global LightmapSettings and RenderSettings. The map prefab is
 * then instantiated under this object, its renderers are pointed at those lightmaps, and the
 * result is statically batched. The instance is kept in a field, so a later call does not build
 * the map a second time.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;

public class EvriViaTownMap3D : MonoBehaviour
{
    /// <summary>
    /// Stays null until a map instance exists; a failed load leaves it null, so a later call would
    /// try again.
    /// </summary>
    GameObject _townMapObj = null;

    void Start()
    {
        _LoadWorldMap();
    }

    void _LoadWorldMap()
    {
        if( _townMapObj != null )
            return;

        // Treats currentDate as seconds and takes the hour of day. For example, 75600 / 3600 = 21,
        // and 21 % 24 = 21, which selects the night map.
        int hour = (int)( EvriViaUserPointManager.currentDate / 3600 ) % 24;

        string mapName = "MainTown01summer_d";
        string tagName = "ObjDay";

        // Hours 0 through 6 and 19 through 23 count as night, so hours 7 and 18 both stay on the
        // day map.
        if( ( 0 <= hour && hour <= 6 ) || ( 19 <= hour && hour < 24 ) )
        {
            mapName = "MainTown01summer_n";
            tagName = "ObjNight";
        }

        string abName = EvriViaResourceManager.GetLevelSceneAssetBundlePath( mapName );
        EvriViaStageLightmapSettings lightmapSettings = _LoadLightmapSettings( abName, mapName );
        _townMapObj = _LoadWorldMapObject( abName, mapName, lightmapSettings );

        string fogTagName = string.Format( "LevelScene/TownMaterial:{0}", tagName );
    }

    EvriViaStageLightmapSettings _LoadLightmapSettings( string abName, string mapName )
    {
        EvriViaStageLightmapSettings lightmapSettings = new EvriViaStageLightmapSettings();

        // The asset name is the bundle path, a colon, "lightmapsettings$" and the lowercased map
        // name.
        string tName = string.Format( "{0}:lightmapsettings${1}", abName, mapName.ToLower() );
        TextAsset info = EvriViaResourceManager.Load<TextAsset>( tName );

        // If the text asset is missing, the empty default settings object is returned and neither
        // lightmaps nor fog are changed.
        if( info )
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            // JSON null values are skipped, so those fields keep their defaults.
            settings.NullValueHandling = NullValueHandling.Ignore;
            EvriViaStageLightmapSettings lightmapSetting = JsonConvert.DeserializeObject<EvriViaStageLightmapSettings>( info.text, settings );
            lightmapSettings = lightmapSetting;

            //lightmap 설정
            if( lightmapSettings.lightmapDatas.Count > 0 )
            {
                int lightmapsModeIndex = 0;
                int LightmapsModeDoubleLightmapped = 0;

                List<LightmapData> lightmaps = new List<LightmapData>();
                // Each entry becomes one LightmapData in the same order, so an entry's position is
                // the lightmap index that renderers use later.
                for( int i = 0; i < lightmapSettings.lightmapDatas.Count; i++ )
                {
                    EvriViaStageLightmapSettings.LightmapData data = lightmapSettings.lightmapDatas[i];
                    LightmapData lightmapData = new LightmapData();

                    if( data.lightmapFar != null )
                    {
                        string tName2 = string.Format( "{0}:lightmap${1}${2}", abName, mapName.ToLower(), data.lightmapFar.ToLower() );
                        Texture2D texture = EvriViaResourceManager.Load<Texture2D>( tName2 );
                        lightmapData.lightmapFar = texture;
                        // Both counters tally entries across the whole list, not per entry.
                        LightmapsModeDoubleLightmapped++;
                    }

                    if( data.lightmapNear != null )
                    {
                        string tName2 = string.Format( "{0}:lightmap${1}${2}", abName, mapName.ToLower(), data.lightmapNear.ToLower() );
                        Texture2D texture = EvriViaResourceManager.Load<Texture2D>( tName2 );
                        lightmapData.lightmapNear = texture;
                        lightmapsModeIndex++;
                    }

                    lightmaps.Add( lightmapData );
                }

                LightmapSettings.lightmaps = lightmaps.ToArray();
                // CombinedDirectional is chosen only when at least one entry had a far texture and
                // at least one had a near texture. For example, three entries with only far
                // textures give NonDirectional.
                LightmapSettings.lightmapsMode = (lightmapsModeIndex == 0 || LightmapsModeDoubleLightmapped == 0) ? LightmapsMode.NonDirectional : LightmapsMode.CombinedDirectional;
            }

            SetFogSettings( lightmapSettings, true );
        }
        return lightmapSettings;
    }

    public void SetFogSettings( EvriViaStageLightmapSettings lightmapSettings, bool enabled )
    {
        if( lightmapSettings != null )
        {
            EvriViaStageLightmapSettings.FogInfo fogInfo = lightmapSettings.fogInfo;
            // Fog is on only if both the stored flag and the enabled argument are true. The
            // colour, mode and distances are copied either way.
            RenderSettings.fog = fogInfo.fog && enabled;
            RenderSettings.fogColor = new Color( fogInfo.r, fogInfo.g, fogInfo.b, fogInfo.a );
            RenderSettings.fogMode = fogInfo.fogMode;
            RenderSettings.fogDensity = fogInfo.fogDensity;
            RenderSettings.fogStartDistance = fogInfo.fogStartDistance;
            RenderSettings.fogEndDistance = fogInfo.fogEndDistance;
        }
    }

    GameObject _LoadWorldMapObject( string abName, string mapName, EvriViaStageLightmapSettings lightmapSettings )
    {
        GameObject worldMapObj = null;
        GameObject resObj = EvriViaResourceManager.LoadLevelSceneObject( mapName );
        // On failure, the lightmaps and fog applied earlier stay in place, and null is stored as
        // the map.
        if( resObj == null )
        {
            if( Global.useDebugLog )
                Debug.LogError( string.Format( "Couldn't find map object ({0}) in asset bundle ({1}).", mapName, abName ) );
            return null;
        }

        worldMapObj = GameObject.Instantiate( resObj ) as GameObject;
        worldMapObj.transform.parent = this.transform;
        worldMapObj.transform.position = Vector3.zero;

        //renderer 인덱스. & scaleintoffset. 설정
        if( lightmapSettings.lightmapInfos.Count > 0 )
        {
            Transform parTrans = worldMapObj.transform;
            Transform[] allTransforms = worldMapObj.GetComponentsInChildren<Transform>( true );
            HashSet<string> setNodeName = new HashSet<string>();

            for( int i = 0; i < lightmapSettings.lightmapInfos.Count; i++ )
            {
                EvriViaStageLightmapSettings.LightmapInfo data = lightmapSettings.lightmapInfos[i];

                Renderer targetRender = null;

                // A name is looked up only the first time it appears. Transform.Find resolves it
                // as a path below the map root, and a repeated or unmatched name falls through to
                // the index lookup.
                if( !string.IsNullOrEmpty( data.name )
                    && !setNodeName.Contains( data.name ) )
                {
                    setNodeName.Add( data.name );
                    Transform targetTran = parTrans.Find( data.name );
                    if( targetTran != null )
                    {
                        targetRender = targetTran.GetComponent<Renderer>();
                    }
                }

                // childIndex indexes the depth-first list from GetComponentsInChildren, which
                // includes inactive objects and has the root itself at position 0.
                if( targetRender == null && allTransforms.Length > data.childIndex )
                    targetRender = allTransforms[data.childIndex].GetComponent<Renderer>();

                if( targetRender != null )
                {
                    // index selects an entry of the LightmapSettings.lightmaps array set earlier,
                    // and x, y, z, w become the scale and offset within that texture.
                    targetRender.lightmapIndex = data.index;
                    targetRender.lightmapScaleOffset = new Vector4( data.x, data.y, data.z, data.w );
                }
            }
        }

        // Batching runs after every matched renderer has its lightmap index and offset.
        StaticBatchingUtility.Combine( worldMapObj );

        return worldMapObj;
    }
}

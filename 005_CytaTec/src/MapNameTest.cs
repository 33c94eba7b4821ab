/*
 * At start, logs the asset bundle path EvriViaResourceManager derives for sample names. Four are
 * level scene names and three are character names. The scene samples cover a stage prefix with and
 * without an underscore, a dashed stage number and a trailing suffix.
 */
using UnityEngine;
using LitJson;

public class MapNameTest : MonoBehaviour {

	void Start () {
        var name1 = "St_01_HeroTestGateway";
        var name2 = "St_04-1_IdeaPlain01";
        var name3 = "St01_IdeaPlain01";
        var name4 = "St01_IdeaPlain04_H";
        var name5 = "un_Wa_Charis_11";
        var name6 = "un_Ma_Meer_21";
        var name7 = "HDb31_Charis";
        Debug.Log(name1 + ":" + EvriViaResourceManager.GetLevelSceneAssetBundlePath(name1));
        Debug.Log(name2 + ":" + EvriViaResourceManager.GetLevelSceneAssetBundlePath(name2));
        Debug.Log(name3 + ":" + EvriViaResourceManager.GetLevelSceneAssetBundlePath(name3));
        Debug.Log(name4 + ":" + EvriViaResourceManager.GetLevelSceneAssetBundlePath(name4));
        // The last three names go through the character path lookup instead of the level scene
        // lookup.
        Debug.Log(name5 + ":" + EvriViaResourceManager.GetCharacterAssetBundlePath(name5));
        Debug.Log(name6 + ":" + EvriViaResourceManager.GetCharacterAssetBundlePath(name6));
        Debug.Log(name7 + ":" + EvriViaResourceManager.GetCharacterAssetBundlePath(name7));
	}

	void Update () {
	
	}
}

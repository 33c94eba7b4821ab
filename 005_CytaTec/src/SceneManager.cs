/*
 * Static helpers for the UI layer. They switch scenes through a loading scene, reparent widgets
 * under an NGUI parent, map item or equipment grade strings to sprite names and colors, search
 * several atlases for a sprite, and read owned item counts from DataManager.instance.UdItemInfo.
 * NextScene is the only member that changes global state. The grade lookups give a fallback such
 * as grey, an empty string or a default sprite instead of failing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneManager
{
    private static Dictionary<string, int> _sceneIndices;
    /// <summary>
    /// The three world scenes keep their names and set the game mode from worldState.
    /// "TutorialBattle" stays as it is, and any other name becomes "LevelScene". stageIdx and
    /// substageIdx are not read here.
    /// </summary>
    public static void NextScene(string szNextSceneName, string szLoadLevel, string stageIdx = null, string substageIdx = null, GameMode worldState = GameMode.Quest)
    {
        switch (szNextSceneName)
        {
            case "Main":
            case "World":
            case "Town":
                Global.SetGameMode(worldState);
                break;
            case "TutorialBattle":
                szNextSceneName = "TutorialBattle";
                break;
            default:
                szNextSceneName = "LevelScene";
                break;
        }

        string curSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        // prevSceneName is overwritten only when the target differs from the active scene, so
        // reloading the same scene keeps the earlier value.
        if (!curSceneName.Equals(szNextSceneName))
        {
            Global.prevSceneName = curSceneName;
        }

        // szLoadLevel is the scene actually loaded, and the real target is handed over through
        // Loading.nextSceneName. The UI is made persistent first because Single mode unloads every
        // open scene.
        Loading.nextSceneName = szNextSceneName;
        EvriViaUIManager.Inst.MakeUIPersistent();
        UnityEngine.SceneManagement.SceneManager.LoadScene(szLoadLevel, LoadSceneMode.Single);
    }

    /// <summary>
    /// With no parent given, this falls back to the object named "Center", and if that is missing
    /// too, obj is unparented. Scale is reset to one, and when a parent exists its layer is copied
    /// down obj's hierarchy.
    /// </summary>
    public static void nParentTrans(GameObject obj, GameObject parent = null)
    {
        if (null == parent)
        {
            parent = GameObject.Find("Center");
        }

        if (null != obj)
        {
            obj.transform.parent = (null != parent) ? parent.transform : null;
            obj.transform.localScale = Vector3.one;
            if (null != parent)
            {
                NGUITools.SetLayer(obj, parent.layer);
            }
        }
    }

    /// <summary>
    /// Example: "3" gives "EpuitBack_03".
    /// </summary>
    public static string EquipBackground(string iclass)
    {
        return string.Format("EpuitBack_0{0}", iclass);
    }

    /// <summary>
    /// Unknown or null grades keep the grade "1" grey.
    /// </summary>
    public static Color EquipGradeLabelColor(string iGrade)
    {
        Color color = new Color(176f / 255f, 176f / 255f, 176f / 255f);
        if (iGrade == "1")
        {
            color = new Color(176f / 255f, 176f / 255f, 176f / 255f);
        }
        else if (iGrade == "2")
        {
            color = new Color(73f / 255f, 242f / 255f, 88f / 255f);
        }
        else if (iGrade == "3")
        {
            color = new Color(0f / 255f, 162f / 255f, 255f / 255f);
        }
        else if (iGrade == "4")
        {
            color = new Color(216f / 255f, 107f / 255f, 253f / 255f);
        }
        else if (iGrade == "5")
        {
            color = new Color(255f / 255f, 135f / 255f, 0f / 255f);
        }
        else if (iGrade == "6")
        {
            color = new Color(236f / 255f, 52f / 255f, 54f / 255f);
        }

        return color;
    }

    /// <summary>
    /// Returns an NGUI inline color tag that prefixes label text. Unknown grades give an empty
    /// string, so the text keeps its own color.
    /// </summary>
    public static string GetEquipGradeColor(string igrade)
    {
        string color = string.Empty;
        if (igrade == "1")
        {
            color = "[b0b0b0]";
        }
        else if (igrade == "2")
        {
            color = "[49f258]";
        }
        else if (igrade == "3")
        {
            color = "[00a2ff]";
        }
        else if (igrade == "4")
        {
            color = "[d86bfd]";
        }
        else if (igrade == "5")
        {
            color = "[ff9900]";
        }
        else if (igrade == "6")
        {
            color = "[ff9900]";
        }
        return color;
    }

    /// <summary>
    /// For pieces, classes "1" to "5" map to fragment sprites and anything else maps to
    /// "fragment_01". For frames, classes "1" to "5" map to frame sprites and anything else gives
    /// an empty string.
    /// </summary>
    public static string ItemGrade(string iclass, bool isPiece = false)
    {
        string grade = string.Empty;

        if (isPiece)
        {
            if (iclass == "1")
            {
                grade = "fragment_01";
            }
            else if (iclass == "2")
            {
                grade = "fragment_02";
            }
            else if (iclass == "3")
            {
                grade = "fragment_03";
            }
            else if (iclass == "4")
            {
                grade = "fragment_04";
            }
            else if (iclass == "5")
            {
                grade = "fragment_05";
            }
            else
            {
                grade = "fragment_01";
            }
        }
        else
        {
            if (iclass == "1")
            {
                grade = "Ui_B_IT_Frame1";
            }
            else if (iclass == "2")
            {
                grade = "Ui_B_IT_Frame2";
            }
            else if (iclass == "3")
            {
                grade = "Ui_B_IT_Frame3";
            }
            else if (iclass == "4")
            {
                grade = "Ui_B_IT_Frame4";
            }
            else if (iclass == "5")
            {
                grade = "Ui_B_IT_Frame5";
            }
        }

        return grade;
    }

    /// <summary>
    /// Example: 4 becomes "4" and then follows the string rules.
    /// </summary>
    public static string ItemGrade(int iclass, bool isPiece = false)
    {
        return ItemGrade(iclass.ToString(), isPiece);
    }

    public static string FrameAtlas()
    {
        return "Frame Atlas";
    }

    public static string ItemAtlas()
    {
        return "Item Atlas";
    }

    public static string ItemEquipAtlas()
    {
        return "Item equip Atlas";
    }

    public static string BuildAtlas()
    {
        return "Build Atlas";
    }

    public static string HeroAvatarBoxAtlas()
    {
        return "HeroAvatarBoxAtlas";
    }

    public static string CommonAtlas()
    {
        return "Common";
    }
    /// <summary>
    /// These are parallel arrays: atlas i is searched with prefix i, so both arrays must keep the
    /// same length and order.
    /// </summary>
    static string[] _atlasCandidates = new string[] { ItemAtlas(), ItemAtlas(), ItemAtlas(), ItemEquipAtlas(), HeroAvatarBoxAtlas(), BuildAtlas(), CommonAtlas() };
    static string[] _spritePrefixes = new string[] { "Ui_At", "Ui_Ac", "Ui_Am", "Ui_Ae", "Ui_AcB", "Ui_Nb_BuildImage", "Ui_Nb_Icon" };
    /// <summary>
    /// Tries each atlas in order, adding that atlas's prefix to the name unless the name already
    /// starts with it, and stops at the first atlas that holds the sprite. spriteName is rewritten
    /// to the name that matched. Example: "Sword" is tried as "Ui_At_Sword", then "Ui_Ac_Sword",
    /// and so on. A null or empty name, or no match, returns "Dummy Atlas" and leaves spriteName
    /// unchanged.
    /// </summary>
    public static UIAtlas FindSpriteAtlas(ref string spriteName)
    {
        UIAtlas atlas = null;
        string addSpriteType = string.Empty;
        if (!string.IsNullOrEmpty(spriteName))
        {
            for (int i = 0, count = _atlasCandidates.Length; i < count; ++i)
            {
                UIAtlas candidate = EvriViaResourceManager.Load<UIAtlas>(_atlasCandidates[i]);
                string curName = spriteName;
                if (!curName.StartsWith(_spritePrefixes[i]))
                {
                    curName = string.Format("{0}_{1}", _spritePrefixes[i], spriteName);
                }

                if (null != candidate && null != candidate.GetSprite(curName))
                {
                    atlas = candidate;
                    spriteName = curName;
                    break;
                }
            }
        }

        if (!string.IsNullOrEmpty(addSpriteType))
        {
            atlas = EvriViaResourceManager.Load<UIAtlas>(addSpriteType);
        }

        if (null == atlas)
        {
            atlas = EvriViaResourceManager.Load<UIAtlas>("Dummy Atlas");
        }

        return atlas;
    }

    /// <summary>
    /// Convert.ToInt64 throws on non-numeric text and turns null into 0. Returns 0 when the item is
    /// not owned.
    /// </summary>
    public static int CheckItemOwnToInt(string pIdx)
    {
        long itemSeq = Convert.ToInt64(pIdx);
        if (DataManager.instance.UdItemInfo.ContainsKey(itemSeq))
        {
            return DataManager.instance.UdItemInfo[itemSeq].itemCount;
        }
        return 0;
    }

    public static int CheckItemOwnToInt(long itemSeq)
    {
        if (DataManager.instance.UdItemInfo.ContainsKey(itemSeq))
        {
            return DataManager.instance.UdItemInfo[itemSeq].itemCount;
        }
        return 0;
    }


    /// <summary>
    /// Same lookup, with an int id widened to a long key.
    /// </summary>
    public static int GetItemOverlapCount(int idx)
    {
        long itemSeq = idx;
        if (DataManager.instance.UdItemInfo.ContainsKey(itemSeq))
        {
            return DataManager.instance.UdItemInfo[itemSeq].itemCount;
        }
        return 0;
    }


}

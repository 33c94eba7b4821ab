/*
 * A clickable portrait slot for a hero unit or NPC, with a face icon, class or element badge,
 * grade stars, level and a selection marker. Each Set overload copies display values from the
 * record into read-only properties and then calls Refresh. Refresh pushes those values into the
 * widgets and rebinds the click to action.
 */
using System;
using UnityEngine;

public class EvriViaUnitSlot : MonoBehaviour
{
    public UIWidget widget;
    public UIButton button;
    public UI2DSprite faceSprite;
    public UILabel levelLabel;
    public UISprite gradeSprite;
    public UISprite classSprite;
    public UISprite selectSprite;

    /// <summary>
    /// Read at click time, not when Refresh runs, so it may be assigned before or after Set.
    /// </summary>
    public Action action;
	
    public int id { get; private set; }
    public int level { get; private set; }
    public int grade { get; private set; }
    public string className { get; private set; }

    public string faceName { get; private set; }
    
    public bool showsLevel { get; set; }
    public bool showsGrade { get; set; }

    public Color elementColor { get; private set; }
    
    public void Refresh()
    {
        // Every refresh clears the selection marker, so SelectSprite must be called after Set.
        selectSprite.gameObject.SetActive(false);

        faceSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(faceName);
        classSprite.spriteName = className;
        classSprite.color = elementColor;

        if(button.isEnabled)
            button.normalSprite = faceName;

        if( gradeSprite != null) {
            if( grade > 0 ) {
                NGUITools.SetActive(gradeSprite.cachedGameObject, showsGrade);
                if (showsGrade)
                {
                    // The grade is padded to two digits, e.g. grade 3 selects Img_grade_star_03.
                    gradeSprite.spriteName = string.Format("Img_grade_star_{0:00}", grade);
                }
            } else {
                NGUITools.SetActive(gradeSprite.cachedGameObject, false);
            }
        }
        
        if (levelLabel != null)
        {
            levelLabel.text = string.Format("{0}", level);
            levelLabel.cachedGameObject.SetActive(showsLevel);
        }

        BoxCollider col = gameObject.GetComponent<BoxCollider>();
        if (col != null)
        {
            col.enabled = true;
        }

        // Assigning onClick replaces the earlier handler, so repeated refreshes don't stack
        // clicks.
        UIEventListener.Get(gameObject).onClick = (go) => {
            if(action != null)
            action();
        };
    }
    
    public void SelectSprite(bool isActive) {
        selectSprite.gameObject.SetActive(isActive);
    }
    
    public void SetSize( int size ) {
        // Square size is clamped to 60–500, e.g. 40 becomes 60. The children then re-anchor to the
        // new bounds.
        widget.height = widget.width = Mathf.Clamp(size, 60, 500);

        foreach (UIWidget item in widget.GetComponentsInChildren<UIWidget>(true))
            item.UpdateAnchors();
    }
    
    public void Set(GdUnit unit)
    {
        id = unit.id;
        // This overload always shows the grade and never the level, which is fixed at 1.
        level = 1;
        grade = unit.unitGrade;
        showsLevel = false;
        showsGrade = true;
        elementColor = Color.white;
        faceName = unit.iconName;
        // UI_Base is loaded when the atlas is missing or not named UI_Base, undoing any
        // World Atlas set for an NPC.
        if (classSprite.atlas == null || !classSprite.atlas.name.Equals("UI_Base"))
        {
            classSprite.atlas = EvriViaResourceManager.Load<UIAtlas>("UI_Base");
        }
        className = string.Format("Ui_Nb_Hero_Attri_{0:00}_L", unit.classType);
        Refresh();
    }

    public void Set(GdUnit unit, int newLevel, int newGrade)
    {
        id = unit.id;
        level = newLevel;
        grade = newGrade;
        // A zero or negative level or grade hides that element, e.g. Set(unit, 0, 5) shows grade 5
        // and no level.
        showsLevel = newLevel > 0;
        showsGrade = newGrade > 0;
        elementColor = Color.white;
        faceName = unit.iconName;
        if (classSprite.atlas == null || !classSprite.atlas.name.Equals("UI_Base"))
        {
            classSprite.atlas = EvriViaResourceManager.Load<UIAtlas>("UI_Base");
        }
        className = string.Format("Ui_Nb_Hero_Attri_{0:00}_L", unit.classType);
        Refresh();
    }

    public void Set(GdNpc gdNpc, int newLevel = 0)
    {
        id = gdNpc.id;
        level = newLevel;
        grade = 0;
        showsLevel = true;
        // grade is 0 here, so NPC slots never show stars. The level shows even at its default of
        // 0.
        showsGrade = grade > 0;
        elementColor = Color.white;
        faceName = gdNpc.iconName;
        // NPC badges use element sprites from World Atlas instead of the hero class icons.
        classSprite.atlas = EvriViaResourceManager.Load<UIAtlas>("World Atlas");
        className = string.Format("Ui_Nb_Elemental_{0:00}", gdNpc.elementType);
        Refresh();
    }
}

/*
 * Builds the skill list for a stage's unit. A boss NPC gets phase rows, each holding skill icons;
 * a hero gets one row of named skill cells. Ids from the NPC's skillId string are looked up in
 * Global.skillTriggerData, and unknown ids are logged and skipped. Pressing a cell shows a shared
 * popup with the skill's name and explanation, and releasing hides it. The panel as a whole is
 * shown only when at least one skill resolved.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaUIStageSkillInfo : MonoBehaviour
{
    public UIGrid gridHero;
    public UIGrid gridBossPhase;
    public GameObject heroSkillCell;
    public GameObject bossPhaseCell;
    public GameObject skillInfo;
    public GameObject skillPopup;
    
    /// <summary>
    /// Holds the boss phase rows or hero cells from the last call. Icons inside a boss row are not
    /// listed and are destroyed along with their row.
    /// </summary>
    List<GameObject> _cells = new List<GameObject>();
    
    public void SetSkill(GdNpc npc, bool isNpc)
    {
        if (skillPopup != null)
        {
            skillPopup.SetActive(false);
        }
        
        GameObject obj = null;
        Transform iconTrans = null;
        UI2DSprite icon = null;
        UILabel label = null;
        
        string[] skillIds = null;
        EvriViaSkill dataSkill = null;
        
        bool isValid = false;
        // isNpc alone picks the layout. npc.npcType is checked only at the end, in quest mode.
        gridHero.gameObject.SetActive(!isNpc);
        gridBossPhase.gameObject.SetActive(isNpc);
        if( isNpc )
        {
            // 기존 것들 삭제
            string[] bossSkillIds = new string[0];
            if(npc.skillId != null) {
                // Phases are split by '|' and skills within a phase by ','. For example,
                // "101,102|0|201" gives a row with 101 and 102, skips the middle phase, and gives
                // a row with 201.
                bossSkillIds = npc.skillId.Split( new[]{'|'} );
            }
            
            // Boss rows and hero cells are destroyed and rebuilt on every call.
            if(_cells != null) {
                foreach(GameObject g in _cells) {
                    g.SetActive(false);
                    Destroy(g);
                }
                _cells = new List<GameObject>();
            }
            
            bossPhaseCell.SetActive(false);
            
            for(int i = 0; i < bossSkillIds.Length; i++)
            {
                skillIds = bossSkillIds[i].Split( new[]{','} );
                // A phase whose first id is "0" is skipped as a whole, even if later ids in it are
                // non-zero.
                if(skillIds.Length == 0 || skillIds[0].Equals("0")) {
                    continue;
                }
                
                obj = NGUITools.AddChild( gridBossPhase.gameObject, bossPhaseCell );
                _cells.Add( obj );
                obj.SetActive(true);
                
                // Each row prefab carries an Obj_SkillGrid with a hidden Temp child, which serves
                // as the template for the row's icons.
                UIGrid grid = obj.transform.FindChild("Obj_SkillGrid").GetComponent<UIGrid>();
                Transform trSkillCell = grid.transform.FindChild("Temp");
                trSkillCell.gameObject.SetActive(false);
                
                for(int j=0; j < skillIds.Length; j++) {
                    int intSkillId = 0;
                    
                    // A non-numeric entry is logged and skipped, and the rest of the phase is
                    // still processed.
                    if( !int.TryParse(skillIds[j], out intSkillId)) {
                        Debug.LogError(string.Format("SkillNumber Error! {0}", skillIds[j]));
                        continue;
                    }
                    
                    if(!Global.skillTriggerData.TryGetValue(intSkillId, out dataSkill))
                    {
                        Debug.LogError(string.Format("KeyValue Error! {0}", skillIds[j]));
                        continue;
                    }

                    // A skill whose name starts with @ gets no icon, but its phase row has already
                    // been created.
                    if(dataSkill.GetName()[0].ToString() == "@") {
                        continue;
                    }
                    
                    // One shown skill in any row or cell is enough to make the skill panel
                    // visible.
                    isValid = true;

                    obj = NGUITools.AddChild( grid.gameObject, trSkillCell.gameObject );
                    obj.SetActive(true);
                    obj.name = string.Format("Obj_{0}", skillIds[j]);
                    obj.transform.localScale = trSkillCell.transform.localScale;
                    
                    iconTrans = obj.transform.FindChild("Sprite_SkillImage");
                    icon = iconTrans.GetComponent<UI2DSprite>();
                    icon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill( dataSkill.iconName );
                    
                    var btn = obj.GetComponentInChildren<UIButton>();
                    if( btn != null )
                        btn.normalSprite = dataSkill.iconName;
                    
                    //SKILL POPUP INIT
                    string name = dataSkill.GetName();
                    // Name and explanation are locals inside the loop body, so each press handler
                    // keeps its own skill's text. The explanation is taken at level 1.
                    string explanation = dataSkill.GetSkillExplanation(1);
                    UIEventListener.Get(obj).onPress = (go, pressed) => {
                        if(skillPopup != null) {
                            if( pressed )
                            {
                                skillPopup.SetActive(true);
                                UILabel skillName = skillPopup.transform.Find("Label_SkillName").GetComponent<UILabel>();
                                skillName.text = name;
                                skillName = skillPopup.transform.Find("Label_SkillInfo").GetComponent<UILabel>();
                                skillName.text = explanation;
                                UISprite spr = skillPopup.transform.Find("Sprite_Back").GetComponent<UISprite>();
                                // The backing sprite is sized to the explanation label, 120 units
                                // taller than the text.
                                spr.height = skillName.height + 120;
                            } else {
                                skillPopup.SetActive(false);
                            }
                        }
                    };
                }
                
                grid.repositionNow = true;
                grid.Reposition();
            }
            
            gridBossPhase.repositionNow = true;
            gridBossPhase.Reposition();
        }
        else
        {
            // Hero ids are a flat comma list, and each must be numeric since int.Parse is used
            // directly. Entries equal to "0" are skipped.
            skillIds = npc.skillId.Split(new[]{','});
            heroSkillCell.SetActive(false);
            foreach(GameObject g in _cells) {
                g.SetActive(false);
                Destroy(g);
            }
            _cells.Clear();
            
            for(int i=0;i<skillIds.Length;i++) {
                if(skillIds[i] == "0") {
                    continue;
                }
                
                if(!Global.skillTriggerData.TryGetValue(int.Parse(skillIds[i]), out dataSkill))
                {
                    Debug.LogError(string.Format("KeyValue Error! {0}", skillIds[i]));
                    continue;
                }

                isValid = true;

                obj = NGUITools.AddChild(gridHero.gameObject, heroSkillCell);
                _cells.Add( obj );
                obj.SetActive(true);
                obj.name = string.Format("Obj_{0}", skillIds[i]);
                
                iconTrans = obj.transform.FindChild("Label");
                label = iconTrans.GetComponent<UILabel>();
                label.text = dataSkill.GetName();
                
                iconTrans = obj.transform.FindChild("Obj_SkillSlot/Sprite_SkillImage");
                icon = iconTrans.GetComponent<UI2DSprite>();
                icon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill( dataSkill.iconName );
                
                iconTrans = obj.transform.FindChild("Obj_SkillSlot");
                // dataSkill is declared outside the loop, so capturing it would leave every
                // handler showing the last skill. A per-iteration copy is captured instead.
                EvriViaSkill cellSkill = dataSkill;
                UIEventListener.Get(obj).onPress = (go, pressed) => {
					if(skillPopup != null) {
						if( pressed )
						{
                            skillPopup.SetActive(true);
							UILabel skillName = skillPopup.transform.Find("Label_SkillName").GetComponent<UILabel>();
                            skillName.text = cellSkill.GetName();
                            skillName = skillPopup.transform.Find("Label_SkillInfo").GetComponent<UILabel>();
                            skillName.text = cellSkill.GetExplanation();
                            UISprite spr = skillPopup.transform.Find("Sprite_Back").GetComponent<UISprite>();
                            spr.height = skillName.height + 120;
						} else {
                            skillPopup.SetActive(false);
						}
					}
				};
            }

            // Only the flag is set here, so the hero grid lays itself out on its next update
            // rather than right away.
            gridHero.GetComponent<UIGrid>().repositionNow = true;
        }


        // In quest mode the skill panel appears only for boss NPCs, even when valid skills
        // exist.
        if(Global.gameMode == GameMode.Quest)
        {
            isValid = isValid && npc.npcType == (int)CytaTec.NPCType.Boss;
        }
        skillInfo.SetActive(isValid);
    }
}

/*
 * Runs the stage-detail screen, whose sub-panels sit in _uiPanel at the index of their STATE value
 * and are swapped by ShowSubPanel. Show turns off every scene light except the UI light and hides
 * the world buttons. InitData hides the boss dungeon UI and can rebase panel render queues. Hide
 * reverses all of this, clears the hero model and raises OnSubStageInfoClose. Back steps from
 * stage info to the quest list or closes the screen, and ShowDescPopup places a tooltip beside a
 * given widget.
 */
using UnityEngine;

public class EvriViaSubStageInfo : EvriViaUI 
{
    /// <summary>
    /// Values double as indices into _uiPanel; SPECIAL_STAGE reuses the slot 0 panel in
    /// ShowSubPanel, and END marks the screen as closed.
    /// </summary>
    public enum STATE
    {
        STAGEINFO = 0,
        Quest,
        SPECIAL_STAGE,
        END
    }
    
    public delegate void SubStageInfoClose();
    /// <summary>
    /// Raised near the end of Hide, after the hero models are destroyed.
    /// </summary>
    public event SubStageInfoClose OnSubStageInfoClose;

    public EvriViaUI[]        _uiPanel;
    public GameObject       objPopup;

    EvriViaSubStageInfo_StageInfo     _stageInfo;
    EvriViaBattleFriendList           _battleFriend;
    private string                  _stageID;
    GameObject                      _goStageObj;
    
    /// <summary>
    /// Back branches on this value; ShowSubPanel sets it and Hide resets it to END.
    /// </summary>
    public STATE _nowState = STATE.END;

    private string      _subStageIdx;
    public int          panelDepth = 0;


    /// <summary>
    /// Lights disabled in Show and re-enabled in Hide; entries destroyed in the meantime are
    /// skipped by Hide's null check.
    /// </summary>
    Light[]             _light;
    /// <summary>
    /// Whether the boss dungeon UI was active before InitData hid it, so that Hide turns it back on
    /// only in that case.
    /// </summary>
    private bool        _uiBossdungeon = false;

    public override ShowEffect showEff
    {
        get { return ShowEffect.FadeScale; }
    }

    public EvriViaSubStageInfo_StageInfo stageInfo
    {
        get
        {
            // Slot 0 is cast on first access, so it must hold a EvriViaSubStageInfo_StageInfo.
            if (_stageInfo == null && _uiPanel != null && _uiPanel.Length > 0) 
            {
                _stageInfo      = (EvriViaSubStageInfo_StageInfo)_uiPanel[0];
            }

            return _stageInfo; 
        }
    }

    public EvriViaBattleFriendList battleFriend
    {
        get
        {
            // Slot 1 is cast here to EvriViaBattleFriendList, while Hide and ShowSubPanel use the
            // same slot as the Quest panel.
            if (_battleFriend == null && _uiPanel != null && _uiPanel.Length > 1)
            {
                _battleFriend = (EvriViaBattleFriendList)_uiPanel[1];
            }

            return _battleFriend;
        }
    }

    public string StageID
    {
        get { return _stageID; }
        set { _stageID = value; }
    }
    public GameObject GoStageObj
    {
        get { return _goStageObj; }
        set { _goStageObj = value; }
    }

    public string SubStageIdx
    {
        get
        {
            return _subStageIdx;
        }

        set { _subStageIdx = value; }
    }

   

   public override void Show()
    {
       base.Show();

        // The found lights are kept so Hide can switch the same set back on.
        _light = FindObjectsOfType<Light>();
        
        for (int i = 0; i < _light.Length; ++i)
        {
            _light[i].enabled = false;
        }
        
        EvriViaUIManager.Inst.LightUI.enabled = true;

       // The description popup starts hidden each time the screen opens.
       NGUITools.SetActive(objPopup, false);

       EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Obj_WorldButton);


    }
    
   public override void InitData()
   {
       base.InitData();

       // Done before the panelDepth check, so the boss dungeon UI is hidden even when render
       // queues are left alone.
       _uiBossdungeon = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.SpecialStage_BossDungeon);


       if (0 == panelDepth)
       {
           return;
       }

       Transform[] childList = base.gameObject.GetComponentsInChildren<Transform>();

        Set(base.gameObject.transform);
   }

    /// <summary>
    /// Reports whether the UI of the given kind was active and then deactivates it; a missing UI
    /// gives false.
    /// </summary>
    private bool _CheckUIActiveAndDisable(EvriViaUIManager.Kind kind)
    {
        bool bActive = false;

        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(kind);
        if(null != ui)
        {
            bActive = ui.gameObject.activeSelf;
            ui.gameObject.SetActive(false);
        }

        return bActive;
    }

    /// <summary>
    /// Walks the whole child tree and starts every UIPanel's render queue at panelDepth plus the
    /// last two digits of its own starting queue, so the panels keep their order among themselves.
    /// </summary>
    private void Set(Transform tObj)
   {
       if (tObj.childCount == 0)
       {
           return;
       }

       for (int i = 0; i < tObj.childCount; i++)
       {
           UIPanel panel = tObj.GetChild(i).GetComponent<UIPanel>();
           if (null != panel)
           {
               // StartAt makes the panel's draw calls start at startingRenderQueue instead of an
               // automatically chosen queue.
               panel.renderQueue = UIPanel.RenderQueue.StartAt;

               int renderQueue = panel.startingRenderQueue;
               // Example with panelDepth 4000: a queue of 3005 becomes 5 + 4000 = 4005, while 3000
               // and 3100 both become 4000, so only the last two digits keep panels apart.
               renderQueue %= 100;
               renderQueue += panelDepth;

               panel.startingRenderQueue = renderQueue;
           }

           // Recursing into every child, whether it is a panel or not, reaches panels at any
           // depth.
           Set(tObj.GetChild(i));

       }
   }

   public override void Hide()
    {
       base.Hide();
        
        // The UI is looked up again here; it was found in InitData when this flag was set.
        if (_uiBossdungeon)
        {
            EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SpecialStage_BossDungeon).gameObject.SetActive(true);
        }

       _nowState = STATE.END;

       // While the UI manager is being destroyed, nothing past the state reset runs.
       if (EvriViaUIManager.Inst.isDestroying)
       {
           return;
       }

        if (_uiPanel[(int)STATE.Quest].isShowing)
        {
            _uiPanel[(int)STATE.Quest].Hide();
        }

        if (_uiPanel[(int)STATE.STAGEINFO].isShowing)
        {
            _uiPanel[(int)STATE.STAGEINFO].Hide();
        }
        
        for (int i = 0; i < _light.Length; ++i)
        {
            if (null != _light[i])
                _light[i].enabled = true;
        }

        EvriViaUIManager.Inst.LightUI.enabled = false;

        GameObject __goObject = null;
        
        // The world menu and label are tweened back to the origin over 0.3 seconds.
        __goObject = GameObject.Find("BtnWorldMenu");
        if ((bool)__goObject)
        {
            __goObject.transform.localPositionTo( 0.3f, Vector3.zero, false);
        }

        __goObject = GameObject.Find("Obj_WorldLabel");
        if ((bool)__goObject)
        {
            __goObject.transform.localPositionTo( 0.3f, new Vector3(0, 0, 0), false);
        }

        GameObject goChar = null;

        LastStageArrowActive(true);

        // Children under the sub-stage hero object are destroyed so the next opening starts with
        // none.
        goChar = GameObject.Find("HeroObject_SubStage");
        if (null != goChar)
        {
            for (int i = 0; i < goChar.transform.childCount; ++i)
            {
                Destroy(goChar.transform.GetChild(i).gameObject);
            }
        }

        if (null != OnSubStageInfoClose)
            OnSubStageInfoClose();

        // The party manager is hidden only if it is active, and the world buttons hidden by Show
        // are shown again.
        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.PartyManager);
        if (null != ui && ui.gameObject.activeSelf )
        {
            ui.Hide();
        }
        
        
        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_WorldButton);
        if (null != ui)
        {
            ui.Show();
        }
    }

    public override void Back()
    {
        base.Back();
        
        switch (_nowState)
        {
            // From stage info, goes back to the quest panel and hides the party manager if it is
            // showing.
            case STATE.STAGEINFO:
                ShowSubPanel(STATE.Quest);
                EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.PartyManager);
                if (null != ui)
                {
                    if (!ui.gameObject.activeSelf)
                    {
                        return;
                    }
                    ui.Hide();
                }
                
                break;
            
            case STATE.SPECIAL_STAGE:
                // An open intrusion popup is closed first and the screen stays open; only the next
                // Back closes it.
                if (stageInfo.intrusionInfo.isShowingPopup)
                {
                    stageInfo.intrusionInfo.Back();
                    return;
                }
                
                _subStageIdx = null;
                Hide();
                ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.PartyManager);
                if (null != ui)
                {
                    if (!ui.gameObject.activeSelf)
                    {
                        return;
                    }
                    ui.Hide();
                }
                break;
            
            // Quest falls through to END: the screen closes, and the world map stage object fades
            // in if it is active.
            case STATE.Quest:

            case STATE.END:
                _subStageIdx = null;
                Hide();

                ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.WorldMapStageObj);
           
                if (null != ui)
                {
                    if (!ui.gameObject.activeSelf)
                    {
                        return;
                    }
                    ui.FadeInOut( true, 0.3f, null );
                }
            break;

            default:
                Debug.LogError(string.Format("State Error! {0}", _nowState));
            break;
                
        }
    }

    /// <summary>
    /// With isRefresh false, panels switch but _nowState keeps its value, so Back still acts for
    /// the earlier state.
    /// </summary>
    public void ShowSubPanel(STATE state, bool isRefresh = true)
    {
        if (true == isRefresh)
        {
            _nowState = state;
        }

        // Every other slot is hidden. For SPECIAL_STAGE (2), slots 0 and 1 are hidden, and slot 0
        // is then set up and shown again below.
        for (int i = 0; i < _uiPanel.Length; ++i)
        {
            if ((int)state == i)
                continue;

            _uiPanel[i].Hide();
        }

        switch (state)
        {
            case STATE.Quest:
                _uiPanel[(int)STATE.Quest].InitData();

                _uiPanel[(int)STATE.Quest].Show();
                break;
            
            case STATE.STAGEINFO:

            case STATE.SPECIAL_STAGE:

                _uiPanel[(int)STATE.STAGEINFO].InitData();

                _uiPanel[(int)STATE.STAGEINFO].Show();
                // The party manager opens only while this screen is active. Its stamina and stage
                // id are set before its InitData runs, and a SubStageIdx that is not a number
                // leaves stageID unchanged.
                if (this.gameObject.activeSelf)
                {
                    EvriViaUI ui = EvriViaUIManager.Inst.Show( EvriViaUIManager.Kind.PartyManager, false);
                    PartyManager partyMgr = (PartyManager)ui;
                    partyMgr.NeedStamina = stageInfo.needStamina;

                    int stageNo = 0;
                    if( int.TryParse(SubStageIdx, out stageNo))
                        partyMgr.stageID = stageNo;

                    partyMgr.InitData();

                }
                break;
            default:
                Debug.LogError("Error!");
                break;
        }

        
    }

    /// <summary>
    /// Shows or hides the arrow on the last stage object; nothing happens when there is no such
    /// object or it has no arrow child.
    /// </summary>
    public void LastStageArrowActive(bool isActive)
    {
        Transform tLastStage = null;

        if (null == Global.lastStageObj)
        {
            return;
        }

        tLastStage = Global.lastStageObj.transform.FindChild("Sprite_FrameArrow");

        if (null != tLastStage)
        {
            tLastStage.gameObject.SetActive(isActive);
        }
    }

    private void On_BtnEvent_Close(GameObject gobtn)
    {
        // The close button behaves like Back, after the close sound plays.
        SoundManager.PlaySFX("WindowClose", false, 0f, 3.40282347E+38f, 3.40282347E+38f, default(Vector3), (SoundManager.SongCallBack)null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
        Back();
    }

    /// <summary>
    /// Fills the tooltip labels, sizes its background and places it near from, or at the origin
    /// when from is null.
    /// </summary>
    public void ShowDescPopup(string name, string info, string comment, Transform from = null)
    {
        UISprite uiSprite = null;
        UILabel  uiLabel  = null;

        NGUITools.SetActive(objPopup, true);


        Transform popup = objPopup.transform;

        // Height is the comment label plus 20 when not empty, plus the info label, plus 120. With
        // heights 40 and 60 this gives 60 + 60 + 120 = 240, which is also the background height.
        int popupHeight = 0;

        uiLabel = popup.Find("Label_SkillComment").GetComponent<UILabel>();
        uiLabel.text = comment;

        if (uiLabel.text != string.Empty)
            popupHeight += uiLabel.height + 20;


        uiLabel = popup.Find("Label_SkillName").GetComponent<UILabel>();
        uiLabel.text = name;

        uiLabel = popup.Find("Label_SkillInfo").GetComponent<UILabel>();
        uiLabel.text = info;

        popupHeight += uiLabel.height;

        uiSprite = popup.Find("Sprite_Back").GetComponent<UISprite>();
        uiSprite.height = popupHeight + 120;

        popupHeight += 120; 

        // from에서 거리 기반하여 팝업 노출
        if (from != null)
        {
            float widthThr = 100f;
            float popupMarginY = 15f;

            Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(transform, from);
            Bounds size = NGUIMath.CalculateRelativeWidgetBounds(transform, objPopup.transform);

            float activeHeight = UIRoot.list[0].activeHeight;
            // Screen width in UI units follows from the aspect ratio at the root's active height.
            float activeWidth = ResolutionManager.width / ResolutionManager.height * activeHeight;

            float posX = bounds.center.x;
            // The first choice is above from. If the popup plus 70 would reach the top edge (half
            // of activeHeight), it goes level with from's top on its left, else on its right, else
            // below it. For example, activeHeight 720 with top 100 and height 240 gives 355 + 70
            // >= 360, so the sides are tried.
            float posY = bounds.max.y + popupMarginY + popupHeight;

            if (posY + 70f >= (activeHeight * 0.5f))
            {
                posY = bounds.max.y;
                if ((posX - (bounds.size.x * 0.5f) - size.size.x - widthThr) > -activeWidth * 0.5f)
                {
                    posX = posX - ((bounds.size.x + size.size.x) * 0.5f) - widthThr;
                }
                else if ((posX + (bounds.size.x * 0.5f) + size.size.x + widthThr) < activeWidth * 0.5f)
                {
                    posX = posX + ((bounds.size.x + size.size.x) * 0.5f) + widthThr;
                }
                else
                {
                    posY = bounds.min.y - popupMarginY;
                    posX = bounds.center.x;
                }
            }
            else
            {
                // When placed above from, x is pulled in so the popup keeps widthThr from the
                // right or left edge.
                if ((posX + (size.size.x * 0.5f) + widthThr) > (activeWidth * 0.5f))
                {
                    posX = (activeWidth * 0.5f) - (size.size.x * 0.5f) - widthThr;
                }
                else
                {
                    if ((posX - (size.size.x * 0.5f) - widthThr) < -activeWidth * 0.5f)
                    {
                        posX = -(activeWidth * 0.5f) + (size.size.x * 0.5f) + widthThr;
                    }
                }
            }

            // 팝업 컨텐츠 팝업에서의 포지션 설정
            Vector3 localPosition = objPopup.transform.localPosition;
            localPosition.x = posX;
            localPosition.y = posY;

            objPopup.transform.localPosition = localPosition;
        }
        else
        {
            Vector3 localPosition = objPopup.transform.localPosition;
            localPosition.x = 0;
            localPosition.y = 0;
            objPopup.transform.localPosition = localPosition;
        }
    }

    public void HideDescPopup()
    {
        NGUITools.SetActive(objPopup, false);
    }
}

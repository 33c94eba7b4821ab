/// <summary>
/// Builds a skill sheet for one NPC. InitData splits the NPC's skill string into phases, clones a
/// table template for each phase and an icon template for each skill, and stacks the tables
/// downward according to how many rows of icons the phase above needed. Pressing and releasing an
/// icon shows and hides a shared tooltip filled from the skill trigger data. ShowEffect and
/// HideEffect slide the panel between x 0 and 445 at y -87, and the hide slide ends in Hide. The
/// sheet is built only on the first InitData, so NpcID must be set before that call.
/// </summary>
public class EvriViaRaidNew_SkillInfo : EvriViaUI
{
    public UnityEngine.GameObject _goTooltip;
    public UnityEngine.GameObject _tableTemp;
    public UnityEngine.GameObject _goTable;

    UnityEngine.Vector3 _vStartPos = new UnityEngine.Vector3(0f,-87f,0f);
    UnityEngine.Vector3 _vEndPos = new UnityEngine.Vector3(445f,-87f,0f);

    private int _npcID;
    public int NpcID
    {
        get
        {
            return _npcID;
        }
        set
        {
            _npcID = value;
        }
    }


    private bool _isInit;
    private GoTween _tween;

    void AllDelete()
    {
        UnityEngine.Transform tTemp = null;
        UnityEngine.Transform tComp = null;

        tTemp = _goTable.transform;
        // Unity's Destroy is deferred to the end of the frame, so childCount and the indices stay
        // stable during this loop, while SetActive(false) hides each child at once; a direct child
        // named Temp is spared.
        for (int i = 0; i < tTemp.childCount; i++)
        {
            tComp = tTemp.GetChild(i);
            if (tComp.name == "Temp")
                continue;
            tComp.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(tComp.gameObject);
        }
    }

    public void ShowEffect()
    {
        // Destroying the running tween first keeps a show slide and a hide slide from driving the
        // position at the same time.
        if (_tween != null) _tween.destroy();
        _tween = GlobalFunc.GetInstance().AtoZ(base.gameObject, _vStartPos,_vEndPos, 0.3f, null, GoEaseType.BackInOut);
    }

    public void HideEffect()
    {
        // An inactive panel is left as it is, so neither the slide nor Hide runs for it.
        if (base.gameObject.activeSelf == false)
            return;
        if (_tween != null) _tween.destroy();
        _tween = GlobalFunc.GetInstance().AtoZ(base.gameObject, _vEndPos,_vStartPos, 0.3f, (AbstractGoTween complate)=>
        {
            Hide();
        }, GoEaseType.BackInOut);
    }

    public override void Show()
    {
        base.Show();
    }

    public override void Hide()
    {
        base.Hide();
    }

    public override void InitData()
    {
        base.InitData();

        // Guarded for the life of the instance: later InitData calls with a different NpcID do not
        // rebuild the tables.
        if (_isInit == true)
            return;
        _isInit = true;

        AllDelete();

        // The NPC's skillId holds one comma-separated list of skill IDs per phase, the phases
        // separated by '|'.
        string skillIds = DataManager.instance.GdNpcInfo[_npcID].skillId;
        // For example, "101,102|201,202,203,204" gives two phases, Phase1 with two skills and
        // Phase2 with four; a null skillId gives no tables.
        string[] skillGroup = skillIds != null ? skillIds.Split('|') : new string[0];          // 스킬 Phase의 문자열

        string[] skillList;          // Phase의 스킬 리스트
             
        EvriViaSkill skillTriggerData;
        
        UnityEngine.GameObject skillGrid;     // 테이블 그리드의 GameObject
        UnityEngine.GameObject skillTemp;     // 실제 생성될 스킬 창의 Temp
        UnityEngine.GameObject skillGo;       // 생성후 바인딩될 GameObject

        UI2DSprite skillSprite;     // 스킬
        UILabel _label;                       // 라벨
        UIEventTrigger eventTrigger;          // 이벤트
        UnityEngine.Vector3 vPos = UnityEngine.Vector3.zero;        // 생성 좌표를 위한 벡터

        int nTemp = 0;
        int nInterval = -172;
        float interval = 0f;

        for(int i = 0; i < skillGroup.Length ; i++)
        {
            UnityEngine.GameObject tTargetTable = (UnityEngine.GameObject)NGUITools.AddChild(_goTable.gameObject, _tableTemp);
            UnityEngine.GameObject tTargetSkillGrid = null;

            tTargetTable.name = string.Format("Phase{0}",i+1) ;

            if (tTargetTable.activeSelf == false)
                tTargetTable.SetActive(true);

            _label = tTargetTable.transform.FindChild("Label").GetComponent<UILabel>();

            _label.text = string.Format("Phase{0}",i+1 );

            // The first table keeps the template's position; each later one goes 172 units below
            // the previous table plus that previous phase's extra height, since interval still
            // holds the previous phase's value here.
            if (i != 0)
                tTargetTable.transform.localPosition = new UnityEngine.Vector3(vPos.x, vPos.y + nInterval - interval, vPos.z);

            vPos = tTargetTable.transform.localPosition;

            tTargetSkillGrid = tTargetTable.transform.FindChild("Skill_Grid").gameObject;

            skillGo = tTargetSkillGrid.transform.FindChild("Temp").gameObject;

            skillList = skillGroup[i].Split(',');

            if(skillList.Length > 3)
            {
                // Integer division counts the extra icon rows of three: 7 skills gives (6/3)*105 =
                // 210, 4 skills give 105, and three or fewer give 0, so after a seven-skill phase
                // the next table starts 172+210 = 382 units lower.
                interval = ((skillList.Length-1)/3)*105;
            }
            else
            {
                interval = 0f;
            }
            for (int n = 0; n < skillList.Length; n++)
            {
                // Convert.ToInt16 throws on text that is not a number or that lies outside the
                // short range, which stops the build at that entry.
                nTemp = System.Convert.ToInt16(skillList[n].Trim());

                // Unknown IDs are logged and skipped, which leaves the phase's table without that
                // icon.
                if (!Global.skillTriggerData.TryGetValue(nTemp, out skillTriggerData))
                {
                    UnityEngine.Debug.LogError(string.Format("KeyValue Error!!! Key : {0}", nTemp));
                    continue;
                }

                skillGrid = (UnityEngine.GameObject)NGUITools.AddChild(tTargetSkillGrid, skillGo);
                if (skillGrid.activeSelf == false)
                    skillGrid.SetActive(true);

                skillSprite = skillGrid.transform.FindChild("Sprite_Icon").GetComponent<UI2DSprite>();
                skillSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(skillTriggerData.iconName);
                
                eventTrigger = skillGrid.GetComponent<UIEventTrigger>();
                if (eventTrigger == null)
                {
                    eventTrigger = skillGrid.AddComponent<UIEventTrigger>();
                }

                // The delegate calls OnClickIcon by name with this skill's ID as its argument, and
                // EventDelegate.Set replaces whatever onPress already held on the cloned icon.
                EventDelegate eventDel = new EventDelegate(this, "OnClickIcon");
                eventDel.parameters[0] = new EventDelegate.Parameter(nTemp);
                EventDelegate.Set(eventTrigger.onPress, eventDel);

                // Press shows the tooltip and release hides it, so the tooltip is visible only
                // while an icon is held.
                eventDel = new EventDelegate(this, "OnClickRelease");
                EventDelegate.Set(eventTrigger.onRelease, eventDel);
            }
        }
    }

    /// 스킬을 눌렀을 때
    private void OnClickIcon(int skillID)
    {
        EvriViaSkill skillInfo;

        // The ID is looked up again here, so a missing entry only logs and leaves the tooltip as
        // it was.
        if (!Global.skillTriggerData.TryGetValue(skillID, out skillInfo))
        {
            UnityEngine.Debug.LogError(string.Format("KeyValue Error!!! Key : {0}", skillID));
            return;
        }

        if (_goTooltip.activeSelf == false)
            _goTooltip.SetActive(true);

        UnityEngine.Transform tTemp = null;
        UILabel _label = null;
        tTemp = _goTooltip.transform.FindChild("Label_SkillName");
        _label = tTemp.GetComponent<UILabel>();
        _label.text = skillInfo.GetName();
        tTemp = _goTooltip.transform.FindChild("Label_SkillInfo");
        _label = tTemp.GetComponent<UILabel>();
        _label.text = skillInfo.GetSkillExplanation(1);
    }

    /// 스킬을 떼었을 때
    private void OnClickRelease()
    {
        if (_goTooltip.activeSelf == true)
            _goTooltip.SetActive(false);
    }
}

/// <summary>
/// Drives one building in the town scene: its construction or level-up countdown and the resource
/// bubble above it. Init reads the user and game tables for _structureSeq, picks the model through
/// the town manager, and starts CreateGauge. Each frame, Update runs UpdateGain, which starts
/// CreateGoldIcon once collection time is reached, and then UpdateGauge, which counts down to
/// _endDate. _isConstruct pauses UpdateGauge, and _routine stops duplicate bubble coroutines.
/// Bubbles are kept in Global.DicTownGold, keyed by structure sequence, which DestroyResource and
/// CreateGoldIcon both use.
/// </summary>
public class TownBuildingInfo : UnityEngine.MonoBehaviour {
    public long _structureSeq;
    private float ObjScale = 1f;

    /// <summary>
    /// Scale path for the click bounce: the scale goes from one to 1.5 and back to one.
    /// </summary>
    GoSpline _spline = new GoSpline(new UnityEngine.Vector3[]{UnityEngine.Vector3.one, UnityEngine.Vector3.one * 1.5f, UnityEngine.Vector3.one}, false);
    int _buildTime;
    System.DateTime _lastGainDate;
    UnityEngine.BoxCollider _boxCollider;
    System.DateTime _startCollectDateTime;

    UISprite _spriteGauge;
    UILabel _labelTime;

    UnityEngine.GameObject _goGold;
    /// <summary>
    /// While true, UpdateGauge does nothing. Init and a finished countdown set it, and the end of
    /// CreateGauge or the completion callback clears it.
    /// </summary>
    bool _isConstruct;
    /// <summary>
    /// Non-null while a CreateGoldIcon run is pending, so UpdateGain does not start a second one.
    /// </summary>
    UnityEngine.Coroutine _routine;

    private System.DateTime _endDate;
    private int complateBuildUpCount;

    public int BuildTime{
        get{return _buildTime;}
        set{_buildTime =  value;}
    }

    public System.DateTime LastGainDate {
        get{ return _lastGainDate;}
        set{ _lastGainDate = value;}
    }

    void Start(){
        if(gameObject.transform.FindChild("Obj") != null){
            _boxCollider = gameObject.transform.FindChild("Obj").GetComponent<UnityEngine.BoxCollider>();
        }

    }

    /// <summary>
    /// Goes negative if the current time is before the last gain time.
    /// </summary>
    public double GetGainSec(){
        return(EvriViaUserPointManager.dateTime - _lastGainDate).TotalSeconds;
    }

    /// <summary>
    /// Goes negative once the end date has passed.
    /// </summary>
    public double GetLevelupSec(){
        return(_endDate - EvriViaUserPointManager.dateTime).TotalSeconds;
    }

    /// <summary>
    /// Needs _structureSeq set and present in every dictionary read here, because a missing key
    /// makes the indexer throw. delay is passed on to CreateGauge.
    /// </summary>
    public void Init(float delay = 3){
        _isConstruct = true;

        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
        EvriViaTownMgr mgr = (EvriViaTownMgr)ui;

        UdTownStructure udTownStructure = DataManager.instance.udTownStructureInfo[_structureSeq];
        UdTown udTown = DataManager.instance.UdTownInfo[_structureSeq];
        GdTownStructure gdTownStructure = DataManager.instance.GdTownStructureInfo[udTownStructure.structureId];

        // Parse throws on a bad string. A failed TryParse leaves DateTime.MinValue (year 1), which
        // SetGain and UpdateGain treat as having no gain time.
        _endDate = System.DateTime.Parse(udTown.endBuildUpTime);
        System.DateTime.TryParse(udTown.lastGainTime, out _lastGainDate);

		_buildTime = gdTownStructure.buildUpTime;
		// The level-up table gives the time when the structure has no build time of its own or a
		// next structure is pending.
		if(_buildTime == 0 || udTownStructure.nextStructureId != 0)
        {
            _buildTime = DataManager.instance.GdTownLevelUpInfo[udTownStructure.structureId].structureLevelUpTime;
        }

        SetGain(udTownStructure.structureId);

        // Three cases. Finished with no next structure: remove the scaffold and gauge and show the
        // final model. Finished with a pending next structure: show the gauge and the ready model.
        // Still running: show the gauge and the in-progress model.
        if(EvriViaUserPointManager.dateTime >= _endDate && udTownStructure.nextStructureId == 0){
            BuildComplate();
            mgr.ChangeModel(_structureSeq, udTownStructure.structureId);

        }else if(EvriViaUserPointManager.dateTime >= _endDate && udTownStructure.nextStructureId != 0){
             StartCoroutine(CreateGauge(delay));
              GdTownLevelUp tempInfo = DataManager.instance.GdTownLevelUpInfo[udTownStructure.structureId];
              mgr.ChangeModel(_structureSeq, tempInfo.levelUpReady);

        }else{
             StartCoroutine(CreateGauge(delay));
              GdTownLevelUp tempInfo = DataManager.instance.GdTownLevelUpInfo[udTownStructure.structureId];
              mgr.ChangeModel(_structureSeq, tempInfo.levelUpProgress);
        }

    }

    public void SetGain(int structureID){

        // Year 1 is the value left by a failed parse or an unset field.
        if(_lastGainDate.Year == 1 || _lastGainDate.Year == 0)
            return;

       System.TimeSpan ts =  EvriViaUserPointManager.dateTime - _lastGainDate;
       double term = ts.TotalSeconds;

       if(term < 0)
        term = 0;


       GdTownStructureAbility gameTownStructureAbility = DataManager.instance.GdTownStructureAbilityInfo[structureID];
       // Guards the division by secPerCount below.
       if(gameTownStructureAbility.secPerCount == 0){
           UnityEngine.Debug.LogError("Error!");
           return;
       }

       // For example, startCollectResource 30 and secPerCount 2 give 15 seconds, plus 3, so
       // collection opens 18 seconds after the last gain.
       _startCollectDateTime = _lastGainDate.AddSeconds((gameTownStructureAbility.startCollectResource /gameTownStructureAbility.secPerCount) + 3);

       // For example, with secPerCount 2 and term 100 the result is 200, which a maxResourceCount
       // of 150 caps to 150. That is above a threshold of 30, so the bubble appears after 3
       // seconds.
       double gainResource = gameTownStructureAbility.secPerCount * term;
       if(gainResource > gameTownStructureAbility.maxResourceCount)
           gainResource = gameTownStructureAbility.maxResourceCount;

       if(gainResource > gameTownStructureAbility.startCollectResource){
            _routine = StartCoroutine(CreateGoldIcon(3));
       }else{
            // Below the threshold, any old bubble is removed, and UpdateGain creates one later
            // once _startCollectDateTime passes.
            DestroyResource(_structureSeq);
       }

    }

    /// <summary>
    /// Does nothing when no bubble is registered for this sequence.
    /// </summary>
    public void DestroyResource(long structureSeq){
        if(Global.DicTownGold.ContainsKey(structureSeq)){
            UnityEngine.Object.Destroy(Global.DicTownGold[structureSeq]);
            Global.DicTownGold.Remove(structureSeq);
        }
    }

    /// <summary>
    /// Finds or creates the gauge named Gauge_&lt;seq&gt; under ObjResource, anchors it to this
    /// building, caches its label and fill sprite, and after the delay clears _isConstruct so that
    /// UpdateGauge starts. BuildComplate looks the gauge up by the same name.
    /// </summary>
    private System.Collections.IEnumerator CreateGauge(float delay)
    {
        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
        EvriViaTownMgr mgr = (EvriViaTownMgr)ui;

        UdTownStructure udTownStructure = DataManager.instance.udTownStructureInfo[_structureSeq];
        GdTownStructureAbility gameTownStructure = DataManager.instance.GdTownStructureAbilityInfo[udTownStructure.structureId];

        UnityEngine.GameObject goRoot = UIRoot.list[0].gameObject;
        UnityEngine.Transform tParent = goRoot.transform.FindChild("ObjResource");
        UnityEngine.Transform tObj = tParent.FindChild(string.Format("Gauge_{0}", _structureSeq.ToString()));

        if(tObj == null)
        {
            UnityEngine.GameObject go = null;
            go = EvriViaResourceManager.Load("UI/Town/BuildGauge") as UnityEngine.GameObject;

            go = NGUITools.AddChild(tParent.gameObject, go);
            go.name = string.Format("Gauge_{0}", _structureSeq.ToString());
            go.transform.localScale = UnityEngine.Vector3.one;
            tObj = go.transform;

        }

        tObj.FindChild("Obj").GetComponent<UIWidget>().SetAnchor(this.gameObject);

        if (!tObj.gameObject.activeSelf)
            tObj.gameObject.SetActive(true);

        var tween = tObj.GetComponent<TweenAlpha>();
        if(tween != null){
            tween.delay = delay;
        }

        var panel = tObj.GetComponent<UIPanel>();
        if(panel != null){
            // The panel starts fully transparent, and the tween delay is set to the same delay as
            // the wait below.
            panel.alpha = 0f;
        }

        tObj.localPosition = UnityEngine.Vector3.up;

        UnityEngine.Transform t = null;
        t = tObj.FindChild("Obj/LabelTime");

        _labelTime = t.GetComponent<UILabel>();

        t = tObj.FindChild("Obj/SpriteFront");
        _spriteGauge = t.GetComponent<UISprite>();

        // With a delay of zero there is no yield, so StartCoroutine clears _isConstruct before it
        // returns.
        if(delay != 0)
            yield return new UnityEngine.WaitForSeconds(delay);

        _isConstruct = false;
        yield break;
    }

   /// <summary>
   /// Gain runs before the gauge in every frame.
   /// </summary>
   private void Update(){
        UpdateGain();
        UpdateGauge();
    }

    private void UpdateGain(){
        if(_lastGainDate.Year == 1 || _lastGainDate.Year == 0)
            return;

        // A visible bubble means the resource is waiting to be collected, so no new one is needed.
        if(_goGold != null && _goGold.activeSelf)
            return;

        if(EvriViaUserPointManager.dateTime < _startCollectDateTime)
            return;

        if(_routine == null)
            _routine = StartCoroutine(CreateGoldIcon(3));

    }

    /// <summary>
    /// Waits, then finds or creates the bubble named by the plain sequence number, registers it
    /// globally, hooks its click, raises its panel above all other bubbles and sets the icon for
    /// the resource type.
    /// </summary>
    private System.Collections.IEnumerator CreateGoldIcon(float delay)
    {
        if(delay != 0)
            yield return new UnityEngine.WaitForSeconds(delay);

        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
        EvriViaTownMgr mgr = (EvriViaTownMgr)ui;

        UdTownStructure udTownStructure = DataManager.instance.udTownStructureInfo[_structureSeq];
        GdTownStructureAbility gameTownStructureAbility = DataManager.instance.GdTownStructureAbilityInfo[udTownStructure.structureId];

        UnityEngine.Transform tResourceParent = null;
        UnityEngine.GameObject goRoot = gameObject;

        // Replaces the building object at once, so bubbles live under the UI root, or under its
        // ObjResource child when that exists.
        goRoot = UIRoot.list[0].gameObject;

        UnityEngine.Transform t = goRoot.transform.FindChild("ObjResource");
        if(t != null)
            goRoot = t.gameObject;


        tResourceParent = goRoot.transform.FindChild(_structureSeq.ToString());
        if(tResourceParent == null)
        {
            UnityEngine.GameObject go = null;
            go = EvriViaResourceManager.Load("UI/Town/Gold") as UnityEngine.GameObject;

            _goGold = NGUITools.AddChild(goRoot, go);
            // OnClickGainResource parses this name back into the sequence number.
            _goGold.name = _structureSeq.ToString();
            _goGold.transform.localScale = UnityEngine.Vector3.one * ObjScale;

            tResourceParent = _goGold.transform;
            Global.DicTownGold[_structureSeq] = _goGold;
            UIEventListener.Get(_goGold.transform.FindChild("Widget/Sprite_Bubble").gameObject).onClick = OnClickGainResource;
        }

        var getUIPanel = tResourceParent.GetComponent<UIPanel>();
        // The new bubble is already in the dictionary, so its own depth counts too. For example,
        // depths 5 and 8 give 9.
        int tempMaxDepth = -1000;
        int tempPanelDepth = 0;
        foreach(System.Collections.Generic.KeyValuePair<long, UnityEngine.GameObject> dicItem in Global.DicTownGold){
            tempPanelDepth  = dicItem.Value.GetComponent<UIPanel>().depth;
            if(tempMaxDepth < tempPanelDepth)
                tempMaxDepth = tempPanelDepth;
       }

        getUIPanel.depth = tempMaxDepth + 1;

        // 화폐연출은 없어질 수 있기 때문에, 하나는 선언해 두어야 한다.
        EvriViaTownSpeechBubble tempEvriViaTownSpeechBubble = tResourceParent.FindChild("Widget").GetComponent<EvriViaTownSpeechBubble>();
        tempEvriViaTownSpeechBubble.Set(this.gameObject, 50F, 100F);

        string tempIconName = string.Empty;
        // Gold and gem use fixed icons. Any other value is used as a key into the item table, and
        // "_n" is appended to that item's icon name.
        switch(gameTownStructureAbility.productionResourceType){
            case (int)SystemRewardInfo.RewardType.GOLD:
                tempIconName = "Ui_Icon_Gold";
                break;
            case (int)SystemRewardInfo.RewardType.GEM:
                tempIconName = "Ui_Icon_Gem";
                break;
            default:
                tempIconName = string.Format("{0}_n",  DataManager.instance.GdItemInfo[gameTownStructureAbility.productionResourceType].iconName);
                break;
        }

        tResourceParent.FindChild("Widget/Sprite_Bubble/Sprite_Image").GetComponent<UI2DSprite>().sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem( tempIconName);
        if(!tResourceParent.gameObject.activeSelf)
            tResourceParent.gameObject.SetActive(true);
        
        // Cleared so that UpdateGain can start a new run once the bubble is gone or hidden.
        _routine = null;
    }


    private void UpdateGauge(){
        if(_isConstruct)
            return;

        // Waits one second past the end date. Setting _isConstruct first stops this branch from
        // running again every frame.
        if(EvriViaUserPointManager.dateTime > _endDate.AddSeconds(1))
        {
            _isConstruct = true;
            _labelTime.text = LocalizationManager.GT_Etc("166", false);

            EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
            EvriViaTownMgr mgr = (EvriViaTownMgr)ui;

            UdTownStructure udTownStructure = DataManager.instance.udTownStructureInfo[_structureSeq];
            // With no next structure the manager completes the build. Its callback moves _endDate
            // on by one second and lets the gauge run again.
            if(udTownStructure.nextStructureId == 0)
            {
                mgr.CompleteBuildUpTownStructure(_structureSeq, () => {
                     complateBuildUpCount++;
                     _endDate = _endDate.AddSeconds(1);
                     _isConstruct = false;
                });
            }
            else
            {
                GdTownLevelUp tempInfo = DataManager.instance.GdTownLevelUpInfo[udTownStructure.structureId];
                // A level-up switches to the ready model and stays paused until something clears
                // _isConstruct.
                mgr.ChangeModel(_structureSeq, tempInfo.levelUpReady);
            }
        }
        else
        {
            System.TimeSpan timeSpan = _endDate.Subtract(EvriViaUserPointManager.dateTime);

            string timeString = string.Empty;
            int tempClock = 0;
            // Shows at most the two largest non-zero units. For example, 1 day 2 hours 30 minutes
            // shows only the day and hour parts.
            if(timeSpan.Days != 0){
                tempClock++;
                timeString +=  string.Format("{0}{1} ", timeSpan.Days, LocalizationManager.GT_Etc("413", false));
            }
            if(timeSpan.Hours != 0 && tempClock < 2){
                tempClock++;
                timeString +=  string.Format("{0}{1} ", timeSpan.Hours, LocalizationManager.GT_Etc("410", false));
            }
            if(timeSpan.Minutes != 0 && tempClock < 2){
                tempClock++;
                timeString +=  string.Format("{0}{1} ", timeSpan.Minutes, LocalizationManager.GT_Etc("411", false));
            }
            if(timeSpan.Seconds != 0 && tempClock < 2){
                tempClock++;
                timeString +=  string.Format("{0}{1}", timeSpan.Seconds, LocalizationManager.GT_Etc("412", false));
            }


            _labelTime.text = timeString;
            // For example, a build time of 600 with 150 seconds left fills the gauge to 0.75.
            _spriteGauge.fillAmount = 1f - (float)(timeSpan.TotalSeconds / _buildTime);
        }

    }

    /// <summary>
    /// Returns false only when a visible bubble turns the click into a resource collection.
    /// Otherwise it opens the right screen, plays the bounce tween and returns true.
    /// </summary>
    public bool ClickBuilding(){
        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
        EvriViaTownMgr mgr = (EvriViaTownMgr)ui;
        UdTownStructure udTownStructure = DataManager.instance.udTownStructureInfo[_structureSeq];
        if(_goGold != null && _goGold.activeSelf){ // 골드 생성되면, 전부 다 터치됨
            mgr.GainResourceTownStructure(_structureSeq);
            return false;
        }

        // Paused with no next structure means the build is finished, so the info screen opens and
        // the town UI is shown first if it is hidden.
        if(_isConstruct && udTownStructure.nextStructureId == 0){
            if(ui.isActiveAndEnabled == false)
            {
                EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Town, true);
            }

            mgr.ShowSubUI(EvriViaTownMgr.KIND.StructureInfo, udTownStructure.structureId, _structureSeq);
        }
        else if(_isConstruct && udTownStructure.nextStructureId != 0){
            // Paused with a pending next structure means a level-up is ready to complete.
            mgr.CompleteLevelUpTownStructure(_structureSeq);
        }
        else{
            // Otherwise the countdown is running: a sound plays and the info screen opens.
            SoundManager.PlaySFX("Snd_SE_Town_Build_Start", false, 0f, float.MaxValue, float.MaxValue, default(UnityEngine.Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
            if(ui.isActiveAndEnabled == false)
            {
                EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Town, true);
            }

            mgr.ShowSubUI(EvriViaTownMgr.KIND.StructureInfo, udTownStructure.structureId, _structureSeq);
        }

        GoTweenConfig config = new GoTweenConfig();
        config.vector3PathProp("localScale", _spline, false);
        config.setEaseType(GoEaseType.SineOut);

        // Plays the 1 to 1.5 to 1 scale path over 0.3 seconds.
        Go.to(this.gameObject.transform, 0.3f, config);

        return true;
    }

    /// <summary>
    /// Removes the scaffold child and this building's gauge, if they exist.
    /// </summary>
    public void BuildComplate(){
        UnityEngine.Transform t = null;
        t = this.gameObject.transform.FindChild("Cube");
        if(t != null){
            UnityEngine.Object.Destroy(t.gameObject);
        }

        t = UIRoot.list[0].transform.FindChild(string.Format("ObjResource/Gauge_{0}", _structureSeq));
        if(t != null){
            UnityEngine.Object.Destroy(t.gameObject);
        }

    }

    public void EnableBoxCollider(bool isEnable){
        // Looks the collider up here as well, in case Start has not run yet.
        if(_boxCollider == null)
            _boxCollider = gameObject.transform.FindChild("Obj").GetComponent<UnityEngine.BoxCollider>();

        _boxCollider.enabled = isEnable;
    }

    void OnClickGainResource(UnityEngine.GameObject go){
        // The click lands on Widget/Sprite_Bubble, so two parents up is the bubble root, which is
        // named by the structure sequence.
        UnityEngine.Transform trans = go.transform.parent.parent;
        long structureSeq = 0;
        if(!long.TryParse(trans.name, out structureSeq) ){
            UnityEngine.Debug.LogError(string.Format("parse Error! {0}", trans.name ));
            return;
        }

        EvriViaUIManager.Inst.GetUI<EvriViaTownMgr>(EvriViaUIManager.Kind.Town).GainResourceTownStructure(structureSeq);
    }
}

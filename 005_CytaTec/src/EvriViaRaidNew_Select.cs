/*
 * Drives a horizontally scrolled carousel of raid entries. Each frame, Update works out every
 * entry's offset from the scroll's local x. From that offset it samples the entry's animation
 * clip, scales the entry between 0.6 and 1.0, and switches on the toggle of the entry near the
 * centre. Toggle changes re-centre the scroll on the chosen entry through UICenterOnChild.
 * Clicking the centred, open entry plays a curve-driven fade and lift, after which the Raid UI
 * switches to its boss-info sub-panel. InitData undoes that click animation and the cached
 * positions so the carousel can be shown again, while Init wires the back button and caches the
 * scroll view just once.
 */
using UnityEngine;

public class EvriViaRaidNew_Select : EvriViaUI
{
    public UnityEngine.GameObject _goResources;
    public UnityEngine.Transform _scroll;
    public UnityEngine.Transform _grid;
    public UnityEngine.Transform _gridBottom;
    public UnityEngine.GameObject _goBottomResource;

    private int _rotationScheduleID = 0;
    public int RotationScheduleID
    {
        get
        {
            return _rotationScheduleID;
        }
        set
        {
            _rotationScheduleID = value;
        }
    }

    private UIScrollView view;

    public float _animationChangeValue = 0.002f;        //애니메이션 재생 위치를 갱신하는 최소 변화량

    /// <summary>
    /// PanelAlphaValue samples these curves with elapsed seconds rather than a normalized 0..1
    /// time, so only the first fTime seconds of each curve are ever reached.
    /// </summary>
    public UnityEngine.AnimationCurve _scaleCurve = new UnityEngine.AnimationCurve(new UnityEngine.Keyframe(0f,0f),new UnityEngine.Keyframe(1f,1f));

    public UnityEngine.AnimationCurve _alphaCurve = new UnityEngine.AnimationCurve(new UnityEngine.Keyframe(0f,0f),new UnityEngine.Keyframe(1f,1f));

    /// <summary>
    /// Gives the entry's local y during the click animation; x and z stay where they were.
    /// </summary>
    public UnityEngine.AnimationCurve _positionCurve = new UnityEngine.AnimationCurve(new UnityEngine.Keyframe(0f,0f),new UnityEngine.Keyframe(1f,500f));

    private struct stInfo
    {
        public GoTween tween;               //해당 오브젝트의 트윈
        public UnityEngine.Transform tObj;  //최종적으로 움직일 오브젝트
        public UIToggle toggle;             //해당 오브젝트의 토글
        public string key;
        public bool isOpen;                 //잠금되었는지 오픈되었는지 확인한다.
        public float aniTimeValue;          //마지막으로 샘플링한 애니메이션 시간
        public UnityEngine.Vector3 vBeforePos;  //확인을 위해 임시로 저장해 둘 포지션 값.
    }
    private stInfo[] _stInfo;                   //Toggle 객체가 들어 있는 부모 오브젝트 기준
    private UnityEngine.Transform _tCenterObj;  // Center에서 CneterObjct를 찾아서 넣는다.
    private bool _isInit;                       //초기화되고 Init함수만 한번만 불리도록 설정하는 값
    private int _width;                         //그리드 Scroll의 한개 객체의 너비 값
    private int _colum;                         //그리드 Scroll의 왼쪽 부터 오른쪽으로 애니메이션을 실행할 범위 값
    private float _animationLength;             //애니메이션 전체 실행 길이
    private bool _isDrag;                       //드래그 되는지 확인
    private GoTween _tween;

    /// <summary>
    /// Smallest entry scale; Update adds up to 0.4 on top, so scales run from 0.6 outside the
    /// animation band to 1.0 at the exact column start.
    /// </summary>
    private UnityEngine.Vector3 _vMinScale = UnityEngine.Vector3.one * 0.6f;

    /// <summary>
    /// Seconds the click animation runs, and also how long ScaleRoutine waits before opening boss
    /// info, so the panel switch lines up with the animation's last frame.
    /// </summary>
    public float fTime = 0.2f;

    public override void InitData()
    {
        base.InitData();

        // Stopping coroutines first keeps a pending PanelAlphaValue or ScaleRoutine from
        // overwriting the reset below or switching panels later.
        StopAllCoroutines();
        
        if(_tween != null) _tween.destroy();
        
        _isDrag = false;
        
        if ( _stInfo != null)
        {
            UnityEngine.Transform tTemp = null;
            UnityEngine.Vector3 vTemp = UnityEngine.Vector3.zero;
            for (int i = 0; i < _stInfo.Length; i++)
            {
                tTemp = _stInfo[i].tObj;
                tTemp.localScale = UnityEngine.Vector3.one;
                tTemp.GetComponent<UIPanel>().alpha = 1f;

                vTemp = tTemp.localPosition;
                // Y is reset to 0 because PanelAlphaValue moved it along _positionCurve; x is kept
                // since the scroll layout owns it.
                vTemp = new UnityEngine.Vector3(vTemp.x, 0f, vTemp.z);
                tTemp.localPosition = vTemp;

                // Clearing the cached position makes the following Update recompute this entry
                // instead of skipping it as unchanged.
                _stInfo[i].vBeforePos = UnityEngine.Vector3.zero;
                tTemp = _stInfo[i].tObj.FindChild("Texture_Name");
                tTemp.gameObject.SetActive(true);
                tTemp = _stInfo[i].tObj.FindChild("Label_Enter");
                tTemp.gameObject.SetActive(true);
            }
            
            // Reapplies scale and animation sampling at once, replacing the full-scale reset above
            // for entries that are off-centre.
            Update();
        }

        Init();
    }

    private void Init()
    {
        // Guarded so the back button listener and the scroll view lookup happen once per instance,
        // even though InitData can run many times.
        if (_isInit == true)
        {
            return;
        }

        _isInit = true;

        //BackButton
        UnityEngine.Transform tTemp = base.gameObject.transform.FindChild("Obj_ButtonBack");
        UIEventListener.Get(tTemp.gameObject).onClick = OnClickClose;
       
        //Scroll Object
        view = _scroll.GetComponent<UIScrollView>();
    }

    void InitCreateObj()
    {
    }

    /// 스크롤 위치에 따라 각 객체의 애니메이션과 크기를 갱신한다.
    void Update()
    {
        int nTemp = 0;
        float t = 0f;
        float delta = 0f;
        Vector3 vPos = Vector3.zero;

        for (int i = 0; i < _stInfo.Length; i++)
        {
            vPos = _stInfo[i].tObj.localPosition;
            // Adding the scroll's local position gives the entry's position as seen through the
            // scrolled view; the comparison below then skips entries that have not moved since the
            // last pass.
            vPos += _scroll.localPosition;

            if (vPos == _stInfo[i].vBeforePos)
                continue;

            _stInfo[i].vBeforePos = vPos;

            // The integer remainder keeps the sign of x, so nTemp lies between -(_width-1) and
            // _width-1; _width must be non-zero because it is the divisor.
            nTemp = (int)vPos.x % _width;
            if (0 <= nTemp && nTemp < _colum)
            {
                // Example with _colum 100: a remainder of 25 gives t 0.25, a sample at 0.75 of the
                // clip, and scale 0.6+0.4*0.75 = 0.9; a remainder of 0 gives the end of the clip
                // and scale 1.0.
                t = (float)nTemp / _colum;

                delta = _animationLength - (_animationLength * t);

                SetSampleAnimation(ref _stInfo[i], delta);
                _stInfo[i].tObj.localScale = _vMinScale + ((UnityEngine.Vector3.one * 0.4f) * (1f - t));
            }
            else if (-_colum <= nTemp && nTemp < 0)
            {
                // Here t is negative, so -25 with _colum 100 gives t -0.25, again 0.75 of the clip
                // and scale 0.9, which makes the effect symmetric around the column start.
                t = (float)nTemp / _colum;
                
                delta =  _animationLength + (_animationLength * t);

                SetSampleAnimation(ref _stInfo[i], delta);
                _stInfo[i].tObj.localScale = _vMinScale + ((UnityEngine.Vector3.one * 0.4f) * (1f + t));
            }
            else
            {
                // Entries outside the ±_colum band rest at clip time 0 and the minimum scale.
                SetSampleAnimation(ref _stInfo[i], 0f);
                _stInfo[i].tObj.localScale = _vMinScale;
            }

            // An entry within 30 units of the column start becomes the click target for
            // OnClickObject and gets its toggle switched on; if several qualify in one pass, the
            // last one in array order wins.
            if (-30 < nTemp && nTemp < 30)
            {
                _tCenterObj = _stInfo[i].tObj;
                _stInfo[i].toggle.Set(true, true);
            }
        }
    }
    

    /// <summary>
    /// Takes the entry by ref so the cached aniTimeValue is written back into the array element
    /// itself.
    /// </summary>
    void SetSampleAnimation(ref stInfo info, float aniValue)
    {
        float fTemp = aniValue;
        float fChangeValue = _animationChangeValue;

        if (info.aniTimeValue == fTemp)
            return;

        //Animation Play를 Time 기준으로 Check
        if (info.aniTimeValue <= fTemp)
        {
            if ((info.aniTimeValue + fChangeValue) >= fTemp)
                return;
        }
        else
        {
            if ((info.aniTimeValue - fChangeValue) <= fTemp)
                return;
        }


        UnityEngine.Transform tTemp = null;
        tTemp = info.tObj;

        //설정한 비율로 Animation을 Play한다.
        tTemp.gameObject.GetComponent<Animation>().clip.SampleAnimation(tTemp.gameObject, aniValue);

        info.aniTimeValue = aniValue;
        info.tObj = tTemp;
    }

    void OnClickObject(UnityEngine.GameObject go)
    {
        // Only the entry Update last marked as centred responds to clicks.
        if (go.transform != _tCenterObj)
            return;

        var info = new stInfo();
        // Copies the matching struct; the loop has no break, so a duplicate tObj would resolve to
        // the last match.
        for(int i=0;i<_stInfo.Length; i++)
        {
            if(_stInfo[i].tObj == go.transform)
            {
                info = _stInfo[i];
            }
        }

        //선택된 던젼의 키가 비어있거나 잠금상태 일 경우.
        if (info.key.Equals(string.Empty) == true) return;
        if (info.isOpen == false) return;

        // Hides the name and enter label before the fade; InitData turns them back on.
        var transform = go.transform.FindChild("Texture_Name");
        transform.gameObject.SetActive(false);
        
        var text = go.transform.FindChild("Label_Enter");
        text.gameObject.SetActive(false);
        UIPanel panel = go.transform.GetComponent<UIPanel>();
        if(panel == null)
        {
            UnityEngine.Debug.LogError("Error!!");
        }

        // Both coroutines span fTime: one animates the panel, and the other opens boss info once
        // that time has passed.
        StartCoroutine(PanelAlphaValue(panel));
        StartCoroutine(ScaleRoutine());
    }

    /// 토글이 값이 변한다면...
    public void OnChangeValue(UnityEngine.GameObject go, UIToggle toggle)
    {
        if (toggle.value == false)
            return;

        // Toggle changes during a drag are ignored, so re-centring never fights the user's drag.
        if (view.isDragging == true)
            return;

        int nCount = -1;
        for (int i = 0; i < _stInfo.Length; i++)
        {
            if (_stInfo[i].toggle == toggle)
            {
                nCount = i;
                break;
            }
        }

        if (nCount == -1)
        {
            UnityEngine.Debug.LogError("Error!");
            return;
        }

        // Centring is handed to the UICenterOnChild on the entry's parent grid.
        _stInfo[nCount].tObj.parent.GetComponent<UICenterOnChild>().CenterOn(_stInfo[nCount].tObj);

        _isDrag = true;

        StartCoroutine(SetBool());
    }

    System.Collections.IEnumerator PanelAlphaValue(UIPanel panel)
    {
        float dTime = 0f;
        UnityEngine.Vector3 vPos = panel.transform.localPosition;
        while (true)
        {
            // dTime counts seconds since start; the last iteration applies curve values at or just
            // past fTime and then ends without a further yield.
            dTime += Time.deltaTime;
            panel.transform.localScale = UnityEngine.Vector3.one * _scaleCurve.Evaluate(dTime);
            panel.alpha = _alphaCurve.Evaluate(dTime);
            panel.transform.localPosition = new Vector3(vPos.x, _positionCurve.Evaluate(dTime), vPos.z);

            if (dTime >= fTime)
                yield break;

            yield return null;
        }
    }

    System.Collections.IEnumerator ScaleRoutine()
    {
        yield return new WaitForSeconds(fTime);
        // Switches the owning Raid screen to its boss-info sub-panel.
        var raid = (EvriViaRaidNew)EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Raid);
        raid.ShowSubPanel(EvriViaRaidNew.KIND.BOSSINFO);
        yield break;
    }

    /// 0.3초 후 드래그 상태를 해제한다.
    System.Collections.IEnumerator SetBool()
    {
        yield return new UnityEngine.WaitForSeconds(0.3f);
        _isDrag = false;
        yield break;
    }

    void OnClickClose(UnityEngine.GameObject go)
    {
        // Going back is handed to the Raid UI rather than done by this panel itself.
        EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Raid).Back();
    }
}

/*
 * Moves an NGUI widget up and down with the town's progress. Set stores a min and a max y and
 * anchors the widget between them, and Update re-anchors it only when the TownMgr reports a
 * change. A missing parent, widget or TownMgr leaves it disabled.
 */
using UnityEngine;

public class EvriViaTownSpeechBubble : MonoBehaviour
{
    #region Variables (Publics)<<
    #endregion >>


    #region Methods (Publics)<<
    public void Set(GameObject parents, float min, float max)
    {
        _parents = parents;
        _min = min;
        _max = max;
        _gap = max - min;

        if (_widget == null)
        {
            _widget = gameObject.GetComponent<UIWidget>();
        }


        if (_town == null)
        {
            _town = EvriViaUIManager.Inst.GetUI<EvriViaTownMgr>(EvriViaUIManager.Kind.Town).TownMgr;
        }
        _enable = (_town != null && _parents != null && _widget != null) ? true : false;
        if (_enable == true)
        {
            // The offset is min plus the gap scaled by progress. With min 100, max 300 and
            // progress 0.5 it is 200, so the bottom anchors at 200 and the top at 250, making the
            // widget 50 tall; the float is truncated to int.
            _current = _min + (_gap * _town.GetProgress());
            _widget.SetAnchor(_parents, 0, (int)_current, 0, (int)_current + 50);
        }
    }


    void Update()
    {
        if (_enable == false)
        {
            return;
        }

        if (_town.ChangeProgress() == true)
        {
            float gage = _min + (_gap * _town.GetProgress());
            // Re-anchoring is skipped when the recomputed value has not changed.
            if (_current != gage)
            {
                _current = gage;
                _widget.SetAnchor(_parents, 0, (int)_current, 0, (int)_current + 50);
            }
        }
    }
    #endregion >>


    #region Variables (Privates)<<
    private TownMgr _town = null;   // 프로그래스 정보 획득.
    private float _max = 0f;        // 최대 y값
    private float _min = 0f;        // 최소 y값
    private float _gap = 0f;        // 최대 최소 차이.
    private float _current = 0f;    // 현재 y값
    private UIWidget _widget = null;// 인포(프로그레스 정보) 원하는 위치로 이동.
    private GameObject _parents = null;
    private Rect _default = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
    private bool _enable = false;
    #endregion >>
}

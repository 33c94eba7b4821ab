/*
 * Town bottom bar with a single ButtonMove child whose click is forwarded to the Town UI's
 * OnClickMoveBtn; the handler is bound only on the first InitData.
 */
using UnityEngine;

public class EvriViaTownBot : EvriViaUI
{
    private bool _isInit;

    public override void InitData()
    {
        base.InitData();
        this.Init();
    }

    private void Init()
    {
        this.InitAddEvnet();
    }

    private void InitAddEvnet()
    {
        if (this._isInit)
        {
            return;
        }
        this._isInit = true;
        Transform tra = null;
        // Requires a child named ButtonMove, otherwise tra is null and the next line throws.
        tra = base.gameObject.transform.FindChild("ButtonMove");
        UIEventListener.Get(tra.gameObject).onClick = this.OnClickMove;
    }

    private void OnClickMove(GameObject go)
    {
        // The Town UI must be an EvriViaTownMgr, or the cast throws.
        EvriViaUI uiCotTwonMgr = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
        ((EvriViaTownMgr)uiCotTwonMgr).OnClickMoveBtn();
    }
}

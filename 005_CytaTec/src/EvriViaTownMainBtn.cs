/*
 * Town HUD overlay on the Common layer. It binds the TownInfo button, hides the notice and
 * refreshes the shop, mission and friend badges from global state. It also shows floating "+N"
 * gain labels anchored to world targets and timed notice messages that fade out.
 */
using UnityEngine;

public class EvriViaTownMainBtn : EvriViaUI
{
    public UILabel _labelWorkman;

    public EvriViaUI _uiButton;

    public GameObject _goBot;

    public GameObject _goLeft;

    public GameObject _goTownShopNew;
    public GameObject newMission;
    public UIWidget notice;
    public UILabel labelNotice;
    public GameObject banner;
    public GameObject newFriend;

    private float _posY = 30f;
    private float _duration = 2f;
    private GoTween _noticeTween;

    public override Layer layer
    {
        get
        {
            return Layer.Common;
        }
    }

    public void SetActiveNew()
    {
        // Shown only while Global.dicTownMarketNewObj has at least one entry.
        this._goTownShopNew.SetActive(Global.dicTownMarketNewObj.Count > 0);
    }

    public void CheckNewMission()
    {
        if (this.newMission != null)
        {
            // Shown when either the period or the general mission list has any entry.
            NGUITools.SetActive(this.newMission, (Global.newPeriodMission.Count > 0 || Global.newGenerlaMission.Count > 0));
        }
    }

    public void CheckNewFriend()
    {
        if (this.newFriend != null)
        {
            // The friend badge is always turned off here.
            NGUITools.SetActive(this.newFriend, false);
        }

    }

    public override void InitData()
    {
        base.InitData();
        this._uiButton.InitData();
        // onClick is assigned rather than added to, so repeated InitData calls replace the handler
        // instead of stacking it.
        Transform tra = base.gameObject.transform.FindChild("ButtonTownInfo");
        UIEventListener.Get(tra.gameObject).onClick = delegate (GameObject go)
        {
            SoundManager.PlaySFX("Snd_UI_Button_Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
            EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.TownInfo, true);
        };

        // The notice starts invisible and only appears through ShowNotice.
        this.notice.alpha = 0f;
        this.SetActiveNew();
        this.CheckNewMission();
        this.CheckNewFriend();
    }

    public void SetActiveUI(bool isActive)
    {
        this._goBot.SetActive(isActive);
        this._goLeft.SetActive(isActive);
    }

    public void HudText(Transform target, Color color, int gainCount)
    {
        Transform tra = null;
        UILabel lb = null;
        // Labels are placed under the first UIRoot and reused per target through the name
        // Hud_<target name>, so repeated gains on one target share a single label.
        GameObject goRoot = UIRoot.list[0].gameObject;
        tra = goRoot.transform.FindChild(string.Format("Hud_{0}", target.name));
        if (tra == null)
        {
            GameObject go = NGUITools.AddChild(goRoot, EvriViaResourceManager.Load("UI/HUD_Resource") as GameObject);
            go.name = string.Format("Hud_{0}", target.name);
            tra = go.transform;
        }
        UIWidget widget = tra.GetComponent<UIWidget>();
        // Anchors the widget with left, bottom, right and top offsets of -200, 0, 200 and 200 from
        // the target.
        widget.SetAnchor(target.gameObject, -1 * 200, 1 * 0, 200, 200);
        lb = tra.FindChild("Label").GetComponent<UILabel>();
        lb.fontSize = 35;
        color.a = 1f;
        lb.color = color;
        // N0 adds group separators and no decimals, so a gain of 12345 shows as +12,345 in a
        // culture that uses commas.
        lb.text = string.Format("+{0}", gainCount.ToString("N0"));
        lb.transform.localPosition = Vector3.zero;
        Color col = color;
        col.a = 0f;
        // With _duration = 2 the label rises 30 units over 2 s, and its colour fades to
        // transparent during the last second after a 1 s delay.
        Go.to(lb, _duration * 0.5f, new GoTweenConfig().colorProp("color", col, false).setDelay(_duration * 0.5f));
        Go.to(lb.transform, _duration, new GoTweenConfig().localPosition(Vector3.up * _posY, false));
    }

    /// <summary>
    /// Shows text at full opacity and fades it out during the last 0.5 s of duration; the default
    /// of 3 gives a 2.5 s hold. A running notice tween is removed first, so a new notice restarts
    /// the timer.
    /// </summary>
    public void ShowNotice(string text, float duration = 3f)
    {
        if (this.notice != null)
        {
            if (this._noticeTween != null)
            {
                Go.removeTween(_noticeTween);
            }
            this.notice.alpha = 1f;
            _noticeTween = Go.to(this.notice, 0.5f, new GoTweenConfig().setDelay(duration - 0.5f).floatProp("alpha", 0f).onComplete(delegate (AbstractGoTween abs)
            {
                this.notice.alpha = 0f;
                if (_noticeTween != null)
                {
                    Go.removeTween(_noticeTween);
                }
            }));

            if (this.labelNotice != null)
            {
                this.labelNotice.text = text;
            }
        }
    }
}

/*
 * Drives a structure detail screen made of two swappable panels (Info and Upgrade) and a button
 * group, animating every change with GoKit tweens. InitData hides everything, replays the stored
 * NowBtnState and NowPanelState through ShowBtn and ShowPanel, and registers the background click
 * once. Callers therefore need to set NowPanelState, NowBtnState, StructureID and StructureSeq
 * before InitData runs. When a panel is switched while the other is visible, the visible one first
 * shrinks out to the left and the new one slides in only when that tween completes. _tweenPanel
 * and _tweenBtn hold the running tweens so that a new request stops the old one.
 */
using System;
using UnityEngine;

public class EvriViaStructureInfo : EvriViaUI
{
    /// <summary>
    /// Indexed by casting PanelState: element 0 is the Info panel and must be an EvriViaBuildInfo,
    /// element 1 is the Upgrade panel.
    /// </summary>
    public EvriViaUI[] _uiInfo;
    /// <summary>
    /// Element 0 must be an EvriViaTownNormalOption, because ShowBtnEff and Info_Normal cast it.
    /// Element 1 is the group shown for BtnState.Upgrade.
    /// </summary>
    public EvriViaUI[] _uiBtn;
    /// <summary>
    /// Passed to the Info panel (an EvriViaBuildInfo) each time that panel is shown.
    /// </summary>
    private int _structureID;
    private long _structureSeq;
    /// <summary>
    /// Set by the first InitAddEvnet call, so the background click handler is registered once
    /// however often InitData runs.
    /// </summary>
    private bool _isInit;
    /// <summary>
    /// The running panel and button tweens; each is destroyed before a replacement starts so that
    /// two tweens never animate together.
    /// </summary>
    private GoTween _tweenPanel;
    private GoTween _tweenBtn;

    public EvriViaStructureInfo.PanelState NowPanelState
    {
        get
        {
            return this._nowPanelState;
        }
        set
        {
            this._nowPanelState = value;
        }
    }

    /// <summary>
    /// Starts at End, which ShowPanel ignores, so no panel appears until a real state is assigned
    /// before InitData.
    /// </summary>
    private EvriViaStructureInfo.PanelState _nowPanelState = EvriViaStructureInfo.PanelState.End;

    public EvriViaStructureInfo.BtnState NowBtnState
    {
        get
        {
            return this._nowBtnState;
        }
        set
        {
            this._nowBtnState = value;
        }
    }

    /// <summary>
    /// Starts at End, which ShowBtn sends to its default branch and reports with Debug.LogError
    /// instead of showing a group.
    /// </summary>
    private EvriViaStructureInfo.BtnState _nowBtnState = EvriViaStructureInfo.BtnState.End;

    public int StructureID
    {
        get
        {
            return this._structureID;
        }
        set
        {
            this._structureID = value;
        }
    }

    public long StructureSeq
    {
        get
        {
            return this._structureSeq;
        }
        set
        {
            this._structureSeq = value;
        }
    }

    /// <summary>
    /// Hides every panel and every button group; both arrays must be fully assigned, or a null
    /// element throws here.
    /// </summary>
    private void AllHide()
    {
        for (int i = 0; i < this._uiInfo.Length; i++)
        {
            this._uiInfo[i].Hide();
        }
        for (int i = 0; i < this._uiBtn.Length; i++)
        {
            this._uiBtn[i].Hide();
        }
    }

    /// <summary>
    /// Order matters: everything is hidden first so the replay in Init starts from a blank screen,
    /// and handlers are bound last and only once.
    /// </summary>
    public override void InitData()
    {
        base.InitData();
        this.AllHide();
        this.Init();
        this.InitAddEvnet();
    }

    /// <summary>
    /// Also hides the child panels and groups so they are not left active when the screen reopens.
    /// </summary>
    public override void Hide()
    {
        base.Hide();
        this.AllHide();
    }

    private void InitAddEvnet()
    {
        if (this._isInit)
        {
            return;
        }
        this._isInit = true;
        Transform tra = null;
        // Requires a child named Sprite_Background; FindChild returns null otherwise and the next
        // line throws.
        tra = base.gameObject.transform.FindChild("Sprite_Background");
        UIEventListener.Get(tra.gameObject).onClick = delegate (GameObject go)
        {
            EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town).Back();
        };
    }

    private void Init()
    {
        // Hides everything again so that the activeSelf checks in ShowBtn and ShowPanel see
        // nothing visible and take their direct show branches.
        this.AllHide();
        this.ShowBtn(this._nowBtnState);
        this.ShowPanel(this._nowPanelState);
    }

    public void ShowPanel(EvriViaStructureInfo.PanelState panelstate)
    {
        GoTweenConfig config = new GoTweenConfig();
        // PanelState.End matches no case, so nothing happens for it.
        switch (panelstate)
        {
            case EvriViaStructureInfo.PanelState.Info:
                {
                    // Example for Info while Upgrade is open: Upgrade tweens from its current
                    // position to x = -300 while scaling from 1 to 0.1; on completion Upgrade is
                    // hidden and Info tweens from x = -300 to x = 340 while scaling from 0.1 to 1.
                    if (this._uiInfo[(int)EvriViaStructureInfo.PanelState.Upgrade].gameObject.activeSelf)
                    {
                        this.ShowPanelEff(EvriViaStructureInfo.PanelState.Info, EvriViaStructureInfo.PanelState.Upgrade, this._uiInfo[(int)EvriViaStructureInfo.PanelState.Upgrade].transform.localPosition, Vector3.right * this.outPos, 1f, 0.1f, delegate
                        {
                            this.ShowPanelEff(EvriViaStructureInfo.PanelState.Upgrade, EvriViaStructureInfo.PanelState.Info, Vector3.right * this.outPos, Vector3.right * 340f, 0.1f, 1f, null);
                        });
                    }
                    else
                    {
                        // Nothing else is open, so only the slide-in runs; hiding Upgrade here is
                        // harmless if it is already hidden.
                        this.ShowPanelEff(EvriViaStructureInfo.PanelState.Upgrade, EvriViaStructureInfo.PanelState.Info, Vector3.right * this.outPos, Vector3.right * 340f, 0.1f, 1f, null);
                    }
                    break;
                }
            case EvriViaStructureInfo.PanelState.Upgrade:
                {
                    // Mirror of the Info case, with the roles of the two panels swapped.
                    if (this._uiInfo[(int)EvriViaStructureInfo.PanelState.Info].gameObject.activeSelf)
                    {
                        this.ShowPanelEff(EvriViaStructureInfo.PanelState.Upgrade, EvriViaStructureInfo.PanelState.Info, this._uiInfo[(int)EvriViaStructureInfo.PanelState.Info].transform.localPosition, Vector3.right * this.outPos, 1f, 0.1f, delegate
                        {
                            this.ShowPanelEff(EvriViaStructureInfo.PanelState.Info, EvriViaStructureInfo.PanelState.Upgrade, Vector3.right * this.outPos, Vector3.right * 340f, 0.1f, 1f, null);
                        });
                    }
                    else
                    {
                        this.ShowPanelEff(EvriViaStructureInfo.PanelState.Info, EvriViaStructureInfo.PanelState.Upgrade, Vector3.right * this.outPos, Vector3.right * 340f, 0.1f, 1f, null);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Hides hidePanel at once, re-initialises and shows showPanel, and tweens showPanel from
    /// startPos/startScale to endPos/endScale over duration seconds, calling action when done. In
    /// the slide-out step of ShowPanel, hidePanel is the panel that should appear next (already
    /// hidden) and showPanel is the panel that is leaving.
    /// </summary>
    private void ShowPanelEff(EvriViaStructureInfo.PanelState hidePanel, EvriViaStructureInfo.PanelState showPanel, Vector3 startPos, Vector3 endPos, float startScale, float endScale, Action action = null)
    {
        // Stops any panel tween still running before this one starts.
        if (this._tweenPanel != null)
        {
            this._tweenPanel.destroy();
            this._tweenPanel = null;
        }
        int hidePanel2 = (int)hidePanel;
        int showPanel2 = (int)showPanel;
        GoTweenConfig config = new GoTweenConfig();
        this._uiInfo[hidePanel2].Hide();
        // The IDs are copied before InitData so that the Info panel's initialisation can use them;
        // this relies on element 0 being an EvriViaBuildInfo.
        if (showPanel == EvriViaStructureInfo.PanelState.Info)
        {
            ((EvriViaBuildInfo)this._uiInfo[showPanel2]).StructureID = this._structureID;
            ((EvriViaBuildInfo)this._uiInfo[showPanel2]).StructureSeq = this._structureSeq;
        }
        this._uiInfo[showPanel2].InitData();
        this._uiInfo[showPanel2].Show();
        Transform tra = this._uiInfo[showPanel2].transform;
        // The start position and scale are applied at once so the tween animates from them rather
        // than from wherever the panel was left.
        tra.localPosition = startPos;
        tra.localScale = Vector3.one * startScale;
        config.localPosition(endPos, false).scale(endScale, false).setEaseType(this.easeType).onComplete(delegate (AbstractGoTween c)
        {
            if (action != null)
            {
                action();
            }
        });
        this._tweenPanel = Go.to(this._uiInfo[showPanel2].transform, this.duration, config);
    }

    /// <summary>
    /// Each state decides which button group animates. A group that is already visible shrinks to 0
    /// before it changes; a hidden group is shown at scale 0 and then grows to 1.
    /// </summary>
    public void ShowBtn(EvriViaStructureInfo.BtnState state)
    {
        if (this._tweenBtn != null)
        {
            this._tweenBtn.destroy();
            this._tweenBtn = null;
        }
        // 0 selects the EvriViaTownNormalOption group and 1 the upgrade group.
        int structureIdx = 0;
        GoTweenConfig config = new GoTweenConfig();
        switch (state)
        {
            case EvriViaStructureInfo.BtnState.Info_Upgrade:
                {
                    structureIdx = 0;
                    // If visible, group 0 shrinks to 0; ShowBtnEff(false) then switches its
                    // buttons and grows it back to 1.
                    if (this._uiBtn[structureIdx].gameObject.activeSelf)
                    {
                        config.setEaseType(this.easeType).scale(0f, false);
                        config.onComplete(delegate (AbstractGoTween c)
                        {
                            this.ShowBtnEff(false);
                        });
                        this._tweenBtn = Go.to(this._uiBtn[structureIdx].transform, this.duration, config);
                    }
                    else
                    {
                        // Hidden case: the group is made active at scale 0 so that ShowBtnEff
                        // grows it from nothing.
                        this._uiBtn[structureIdx].InitData();
                        this._uiBtn[structureIdx].Show();
                        this._uiBtn[structureIdx].transform.localScale = Vector3.zero;
                        this.ShowBtnEff(false);
                    }
                    break;
                }
            case EvriViaStructureInfo.BtnState.Upgrade:
                {
                    structureIdx = 1;
                    // Group 1 is shown and grown from 0 to 1; group 0 is left in whatever state it
                    // already has.
                    this._uiBtn[structureIdx].InitData();
                    this._uiBtn[structureIdx].Show();
                    this._uiBtn[structureIdx].transform.localScale = Vector3.zero;
                    config.setEaseType(this.easeType).scale(1f, false);
                    this._tweenBtn = Go.to(this._uiBtn[structureIdx].transform, this.duration, config);
                    break;
                }
            case EvriViaStructureInfo.BtnState.Info_Normal:
                {
                    structureIdx = 0;
                    // Same shrink-then-grow sequence as Info_Upgrade, written inline with
                    // ChangeBtn(true); the completion closure replaces the captured config with a
                    // fresh grow config.
                    if (this._uiBtn[structureIdx].gameObject.activeSelf)
                    {
                        config.setEaseType(this.easeType).scale(0f, false);
                        config.onComplete(delegate (AbstractGoTween c)
                        {
                            ((EvriViaTownNormalOption)this._uiBtn[structureIdx]).ChangeBtn(true);
                            config = new GoTweenConfig();
                            config.setEaseType(this.easeType).scale(1f, false);
                            this._tweenBtn = Go.to(this._uiBtn[structureIdx].transform, this.duration, config);
                        });
                        this._tweenBtn = Go.to(this._uiBtn[structureIdx].transform, this.duration, config);
                    }
                    else
                    {
                        this._uiBtn[structureIdx].InitData();
                        this._uiBtn[structureIdx].Show();
                        this._uiBtn[structureIdx].transform.localScale = Vector3.zero;
                        this.ShowBtnEff(true);
                    }
                    break;
                }
            // End or any other value shows nothing and only writes an error log.
            default:
                {
                    Debug.LogError(this._nowPanelState);
                    break;
                }
        }
    }

    /// <summary>
    /// Always works on group 0: it switches the buttons with ChangeBtn(btnType) and then tweens the
    /// group's scale to 1, which makes it visible again after a shrink or after being set to scale
    /// 0.
    /// </summary>
    private void ShowBtnEff(bool btnType)
    {
        int structureIdx = 0;
        GoTweenConfig config = new GoTweenConfig();
        ((EvriViaTownNormalOption)this._uiBtn[structureIdx]).ChangeBtn(btnType);
        config = new GoTweenConfig();
        config.setEaseType(this.easeType).scale(1f, false);
        this._tweenBtn = Go.to(this._uiBtn[structureIdx].transform, this.duration, config);
    }

    /// <summary>
    /// Seconds used by every panel and button tween in this class.
    /// </summary>
    private float duration = 0.2f;

    private GoEaseType easeType = GoEaseType.CircInOut;

    /// <summary>
    /// X position panels slide out to and in from; 340 is the resting X for a shown panel.
    /// </summary>
    private float outPos = -300f;

    /// <summary>
    /// Values are cast to indices into _uiInfo, so Info and Upgrade must stay 0 and 1; End is the
    /// initial state, when no panel is shown.
    /// </summary>
    public enum PanelState
    {
        Info,
        Upgrade,
        End
    }

    /// <summary>
    /// Info_Upgrade and Info_Normal both use group 0, passing false and true respectively to
    /// ChangeBtn; Upgrade uses group 1.
    /// </summary>
    public enum BtnState
    {
        Info_Upgrade,
        Upgrade,
        Info_Normal,
        End
    }
}

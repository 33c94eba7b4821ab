/*
 * Main town menu. Its buttons open other screens, and the quest and tutorial buttons leave the
 * town through a fade. Each click handler first requires TownMgr.playTween and townZoomIn to be
 * true; most of them then cancel town movement, play a click sound and show a UI. The quest path
 * fades to white and, when the tutorial status is MAXHP, reports the change to the server and
 * waits for success before loading the Main scene in Quest mode. The new-mail badge follows
 * Global.onNewMail and is also refreshed on every InitData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaTownMain : EvriViaUI
{
    public GameObject buttonUnit;

    public GameObject buttonInven;

    public GameObject buttonGacha;

    public GameObject buttonShop;

    public GameObject buttonMail;

    public GameObject buttonQuest;

    public GameObject buttonBuild;

    public GameObject buttonTutorial;

    public GameObject buttonMission;

    public GameObject buttonFriends;

    public GameObject buttonAttention;

    public GameObject newMail;

    private bool _isInit;

    private TownMgr _townMgr;

    /// <summary>
    /// Looked up lazily and cached; the catch handles a scene without an object named TownMgr, and
    /// then the getter logs and returns null.
    /// </summary>
    public TownMgr TownMgr
    {
        get
        {
            if (this._townMgr == null)
            {
                try
                {
                    this._townMgr = GameObject.Find("TownMgr").GetComponent<TownMgr>();
                }
                catch
                {
                    Debug.LogError("find Error!");
                    return null;
                }
            }
            return this._townMgr;
        }
        set
        {
            this._townMgr = value;
        }
    }

    public override void InitData()
    {
        base.InitData();
        this.Init();

        // Applies the current flag at once, because the event subscription made in Start only
        // reports later changes.
        OnNewMail(Global.NewMail);
    }

    public void Start()
    {
        Global.onNewMail += OnNewMail;
    }

    public void OnDestroy()
    {
        Global.onNewMail -= OnNewMail;
    }

    private void Init()
    {
        this.InitAddEvnet();
    }

    /// <summary>
    /// Runs once; any button left unassigned is skipped, so a prefab can omit some of them.
    /// </summary>
    private void InitAddEvnet()
    {
        if (this._isInit)
            return;
        this._isInit = true;

        if (this.buttonUnit != null)
        {
            UIEventListener.Get(this.buttonUnit).onClick = new UIEventListener.VoidDelegate(this.OnClickHeroMgr);
        }
        if (this.buttonInven != null)
        {
            UIEventListener.Get(this.buttonInven).onClick = new UIEventListener.VoidDelegate(this.OnClickInven);
        }
        if (this.buttonGacha != null)
        {
            UIEventListener.Get(this.buttonGacha).onClick = new UIEventListener.VoidDelegate(this.OnClickGacha);
        }
        if (this.buttonShop != null)
        {
            UIEventListener.Get(this.buttonShop).onClick = new UIEventListener.VoidDelegate(this.OnClickShop);
        }
        if (this.buttonMail != null)
        {
            UIEventListener.Get(this.buttonMail).onClick = new UIEventListener.VoidDelegate(this.OnClickMail);
        }
        if (this.buttonQuest != null)
        {
            UIEventListener.Get(this.buttonQuest).onClick = new UIEventListener.VoidDelegate(this.OnClickQuest);
        }
        if (this.buttonBuild != null)
        {
            UIEventListener.Get(this.buttonBuild).onClick = new UIEventListener.VoidDelegate(this.OnClickBuild);
        }
        if (this.buttonTutorial != null)
        {
            UIEventListener.Get(this.buttonTutorial).onClick = new UIEventListener.VoidDelegate(this.OnClickTutorial);
        }

        if (this.buttonMission != null)
        {
            UIEventListener.Get(this.buttonMission).onClick = new UIEventListener.VoidDelegate(this.OnClickMission);
        }

        if(this.buttonFriends != null)
        {
            UIEventListener.Get(this.buttonFriends).onClick = new UIEventListener.VoidDelegate(this.OnClickFriends);
        }

        if (this.buttonAttention != null)
        {
            UIEventListener.Get(this.buttonAttention).onClick = new UIEventListener.VoidDelegate(this.OnClickAttention);
        }
    }

    public void OnNewMail(bool flag)
    {
        if (this.newMail != null)
        {
            NGUITools.SetActive(this.newMail, flag);
        }
    }

    private void OnClickBuild(GameObject go)
    {
        // Both TownMgr flags must be true or the click is ignored; every handler in this class
        // starts with this same pair of checks.
        if (!this.TownMgr.playTween)
        {
            return;
        }
        if (!this.TownMgr.townZoomIn)
        {
            return;
        }
        // Movement is cancelled before the Town UI is shown, which must be an EvriViaTownMgr for
        // the cast; it then opens the BuildShop sub-screen with zero ID and sequence.
        this.TownMgr.MoveCancel(null);
        EvriViaUI uiTownMgr = null;
        uiTownMgr = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Town, true);
        ((EvriViaTownMgr)uiTownMgr).ShowSubUI(EvriViaTownMgr.KIND.BuildShop, 0, 0L);
    }

    private void OnClickQuest(GameObject go)
    {
        if (!this.TownMgr.playTween)
        {
            return;
        }
        if (!this.TownMgr.townZoomIn)
        {
            return;
        }

        // Clears the stored town gold entries before the town is left for a quest.
        Global.DicTownGold.Clear();
        SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
        this.GoQuest();
    }

    /// <summary>
    /// Public and re-checks the guards because it can be called directly, not only from
    /// OnClickQuest.
    /// </summary>
    public void GoQuest()
    {
        if (!this.TownMgr.playTween)
        {
            return;
        }
        if (!this.TownMgr.townZoomIn)
        {
            return;
        }

        // The loading indicator covers the asynchronous load of the fade UI and is hidden in its
        // callback; the fade colour is set to white before the coroutine runs it.
        EvriViaUIManager.Inst.ShowLoadingIndicator();
        EvriViaUIManager.Inst.ShowAsync(EvriViaUIManager.Kind.Common_Fade, delegate (EvriViaUI ui)
        {
            EvriViaUIManager.Inst.HideLoadingIndicator();
            ((EvriViaUIFade)ui).color = Color.white;
            base.StartCoroutine(this._GoQuest());
        });
    }

    private IEnumerator _GoQuest()
    {
        EvriViaUIFade fade = EvriViaUIManager.Inst.GetUI<EvriViaUIFade>(EvriViaUIManager.Kind.Common_Fade);
        fade.delay = 0;
        fade.Show();
        // With delay forced to 0 this waits exactly fade.duration seconds, so the screen is fully
        // faded before any scene change.
        yield return new WaitForSeconds(fade.delay + fade.duration);

        if (DataManager.instance.UdUserInfo.statusTutorial == (int)TUTORIAL_TYPE.MAXHP)
        {
            // Polls every 0.25 s until the server call succeeds; a failed call is retried through
            // the error popup, so the scene change waits until a success arrives.
            bool changeStatusTutorial = true;
            this._ChangeStatusTutorial_Town(delegate
            {
                changeStatusTutorial = false;
            });
            while (changeStatusTutorial)
            {
                yield return new WaitForSeconds(0.25f);
            }
        }
        SceneManager.NextScene("Main", "Main", null, null, GameMode.Quest);
    }

    /// <summary>
    /// Sends the MAXHP tutorial status for the user's sNo. On code "0" the server's returned status
    /// is stored locally and handler runs; any other code shows an API error whose retry button
    /// calls this method again with the same handler.
    /// </summary>
    private void _ChangeStatusTutorial_Town(System.Action handler)
    {
        EvriViaUIManager.Inst.ShowLoadingIndicator();
        NetworkManager.ChangeStatusTutorial(DataManager.instance.UdUserInfo.sNo, (int)TUTORIAL_TYPE.MAXHP, delegate (NetworkManager.APIRequest req, NetworkManager.APIResponse res)
        {
            EvriViaUIManager.Inst.HideLoadingIndicator();
            NetworkManager.ChangeStatusTutorialResult reqData = res.GetData<NetworkManager.ChangeStatusTutorialResult>();
            if (reqData.Code.Equals("0"))
            {
                DataManager.instance.UdUserInfo.statusTutorial = reqData.statusTutorial;
                if (handler != null)
                {
                    handler();
                }
            }
            else
            {
                NetworkManager.APIError(reqData.Code, string.Empty, delegate
                {
                    this._ChangeStatusTutorial_Town(handler);
                }, LocalizationManager.GT_Etc("Retry"));
            }
        });
    }

    private void OnClickHeroMgr(GameObject go)
    {
        if (!this.TownMgr.playTween)
        {
            return;
        }
        if (!this.TownMgr.townZoomIn)
        {
            return;
        }
        this.TownMgr.MoveCancel(null);
        SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.HeroSide, true);
        // After the hero screen is shown, the world map stage object, if it exists, is faded out
        // over 0.3 s.
        EvriViaUI wmo = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.WorldMapStageObj);
        if (wmo != null)
        {
            wmo.FadeInOut(false, 0.3f, null);
        }
    }

    private void OnClickInven(GameObject go)
    {
        if (!this.TownMgr.playTween)
        {
            return;
        }
        if (!this.TownMgr.townZoomIn)
        {
            return;
        }
        this.TownMgr.MoveCancel(null);
        SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Inventory_InvenSide, true);
    }

    private void OnClickShop(GameObject go)
    {
        if (!this.TownMgr.playTween)
        {
            return;
        }
        if (!this.TownMgr.townZoomIn)
        {
            return;
        }
        this.TownMgr.MoveCancel(null);
        SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
        // Show returns the shop UI, which is cast to EvriViaShop and opened on its BOOSTER tab.
        EvriViaShop uiShop = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item, true);
        uiShop.ShowStore(EvriViaShopItem.ItemShopTab.BOOSTER);
    }

    private void OnClickGacha(GameObject go)
    {
        if (!this.TownMgr.playTween)
        {
            return;
        }
        if (!this.TownMgr.townZoomIn)
        {
            return;
        }
        this.TownMgr.MoveCancel(null);
        SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
        // Uses the Shop kind, not Shop_Item, and opens the gacha view.
        EvriViaShop uiShop = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop, true);
        uiShop.ShowGacha();
    }

    private void OnClickMail(GameObject go)
    {
        if (!this.TownMgr.playTween)
        {
            return;
        }
        if (!this.TownMgr.townZoomIn)
        {
            return;
        }
        this.TownMgr.MoveCancel(null);
        SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Post, true);
    }

    public void OnClickTutorial(GameObject go)
    {
        if (!this.TownMgr.playTween)
        {
            return;
        }
        if (!this.TownMgr.townZoomIn)
        {
            return;
        }
        // Unlike most handlers this does not call MoveCancel; it asks for confirmation (text key
        // 1072) first and starts the fade only on a positive result.
        SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
        EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1072"), null,
                delegate (EvriViaUIPopup.Result resPopup)
        {
            if (resPopup.result)
            {
                 EvriViaUIManager.Inst.ShowAsync(EvriViaUIManager.Kind.Common_Fade, delegate (EvriViaUI ui)
                 {
                     EvriViaUIManager.Inst.HideLoadingIndicator();
                     ((EvriViaUIFade)ui).color = Color.white;
                     base.StartCoroutine(this._GoTutorial());
                 });
            }
        }
        , null, null);
    }

    public void OnClickMission(GameObject go)
    {
        if (!this.TownMgr.playTween)
        {
            return;
        }
        if (!this.TownMgr.townZoomIn)
        {
            return;
        }
        this.TownMgr.MoveCancel(null);
        SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Mission_MissionMenu, true);
    }

    public void OnClickFriends(GameObject go)
    {
        if (!this.TownMgr.playTween)
        {
            return;
        }
        if (!this.TownMgr.townZoomIn)
        {
            return;
        }
        this.TownMgr.MoveCancel(null);
        SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.FriendsManagement, true);
    }

    private IEnumerator _GoTutorial()
    {
        // The fade is switched to black here, overriding the white set in the ShowAsync callback,
        // before the tutorial battle starts.
        EvriViaUIFade fade = EvriViaUIManager.Inst.GetUI<EvriViaUIFade>(EvriViaUIManager.Kind.Common_Fade);

        fade.color = Color.black;
        fade.delay = 0;
        fade.Show();
        yield return new WaitForSeconds(fade.delay + fade.duration);

        GlobalFunc.GoTutorialBattle();
    }

    public void OnClickAttention(GameObject go)
    {
        if (!this.TownMgr.playTween)
        {
            return;
        }

        if (!this.TownMgr.townZoomIn)
        {
            return;
        }
        this.TownMgr.MoveCancel(null);
        SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_PopupAttendanceCheck, true);
    }
}

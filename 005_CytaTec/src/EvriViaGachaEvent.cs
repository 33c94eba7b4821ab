/*
 * Runs the on-screen gacha draw sequence. Run hides the surrounding menu UI and pushes the UI
 * camera forward while a black screen appears, then starts the light-cave stage. When the light
 * cave finishes, a draw of two or more items goes to the stop animation, and a single draw
 * switches to the awakening stage, whose own completion also stops the event. Each finished path
 * resets the camera to z = -10, sets the gacha UI to its Result state and invokes the callback
 * given to Run. The _running flag keeps Run, StopEvent and SkipEvent from starting overlapping
 * sequences.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// EvriViaGachaEvent.
/// </summary>
public class EvriViaGachaEvent : MonoBehaviour {

    public LightCave lightCave;

    public AwakeningScript awakening;

    public Transform wormWhole;

    public Camera uiCamera;

    public float startDelay;

    /// <summary>
    /// Set by Run and cleared when a stop or awakening sequence takes over, so only one sequence
    /// runs at a time.
    /// </summary>
    bool _running;

    /// <summary>
    /// Stays false while any of lightCave, awakening, wormWhole or uiCamera cannot be found, so
    /// _Init retries on each call and Run does nothing.
    /// </summary>
    bool _init;

    System.Action _onStop;

    EvriViaUI _shop;

    EvriViaGacha _gacha;
    /// <summary>
    /// Fetches the gacha UI from the manager on first read, so it works even before _Init has run.
    /// </summary>
    public EvriViaGacha gacha {
        get { 
            if (_gacha == null) {
                _gacha = EvriViaUIManager.Inst.GetUI<EvriViaGacha>(EvriViaUIManager.Kind.Gacha);
            }
            return _gacha;
        }
        set {
            _gacha = value;
        }
    }

    /// <summary>
    /// Menu UI hidden during the event and restored by ShowAnotherUI(true); any that _Init could
    /// not find stays null and is skipped.
    /// </summary>
    EvriViaUI _commonTop;
    EvriViaUI _userInfo;
    EvriViaUI _world;
    EvriViaUI _town;
    EvriViaUI _stageLabel;
    EvriViaUI _stageObj;
    EvriViaUI _speechBubble;
    GameObject _objResource;
    /// <summary>
    /// Camera push tween from _Processing; it is removed before each camera reset so it cannot move
    /// the camera again.
    /// </summary>
    GoTween _tween;

    void OnEnable() {
    }

    /// <summary>
    /// Looks up references in order and returns at the first required one that is missing, leaving
    /// _init false; the UI manager lookups after the camera are optional.
    /// </summary>
    void _Init() {
        if (!_init) {
            if (lightCave == null) {
                lightCave = transform.GetComponentInChildren<LightCave>();
            }
            if (lightCave == null) {
                return;
            }
            if (awakening == null) {
                awakening = transform.GetComponentInChildren<AwakeningScript>();
            }
            if (awakening == null) {
                return;
            }
            if (wormWhole == null) {
                wormWhole = transform.FindChild("WormWhole");
            }
            if (wormWhole == null) {
                return;
            }
            if (uiCamera == null) {
                uiCamera = transform.GetComponentInChildren<Camera>();
            }
            if (uiCamera == null) {
                return;
            }
            if (_shop == null) {
                _shop = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Shop);
            }
            if (_gacha == null) {
                _gacha = EvriViaUIManager.Inst.GetUI<EvriViaGacha>(EvriViaUIManager.Kind.Gacha);
            }
            if (_commonTop == null) {
                _commonTop = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
            }
            // Falls back to the adventure top bar when the common one is not registered.
            if (_commonTop == null) {
				_commonTop = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.CommonTopAdventure);
			}
            if (_userInfo == null) {
                _userInfo = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_UserInfo);
            }
            if (_world == null) {
                _world = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_WorldButton);
            }
            if (_town == null) {
                _town = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.TownMainBtn);
            }
            if (_stageLabel == null) {
                _stageLabel = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_WorldStageLabel);
            }
            if (_stageObj == null) {
                _stageObj = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.WorldMapStageObj);
            }
            if (_speechBubble == null) {
                _speechBubble = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SpeechBubble_Event);
            }
            if (_objResource == null) {
                _objResource = _CheckObjActiveAndDisable("ObjResource", false);
            }

            _init = true;
            _running = false;
        }
    }

    /// <summary>
    /// Searches only the direct children of the first UIRoot; returns null when no child has that
    /// name.
    /// </summary>
    GameObject _FindObj(string objName) {
        var ui_root = UIRoot.list[0].gameObject;
        var find_obj = ui_root.transform.FindChild(objName);
        if (find_obj == null) {
            return null;
        }

        return find_obj.gameObject;
    }

    GameObject _CheckObjActiveAndDisable(string objName, bool isActive) {
        var check_obj = _FindObj(objName);
        if (check_obj == null) {
            return null;
        }

        check_obj.SetActive(isActive);
        return check_obj;
    }

    /// <summary>
    /// Puts the scene in its pre-draw state: menus and every stage hidden, then this object and the
    /// wormhole shown, any camera tween cancelled and the camera back at z = -10.
    /// </summary>
    public void Show() {
        _Init();

        ShowAnotherUI(false);
        _Hide();
        gameObject.SetActive(true);
        if (wormWhole != null) {
            wormWhole.gameObject.SetActive(true);
        }
        if(_tween != null) {
            Go.removeTween(_tween);
        }
        uiCamera.transform.localPosition = new Vector3(0f, 0f, -10f);
        ResolutionManager.Refresh();
    }

    /// <summary>
    /// Run the specified gachaList and stopEvent.
    /// </summary>
    /// <param name="gachaList">Gacha list.</param>
    /// <param name="stopEvent">Stop event.</param>
    public void Run(List<int> gachaList, System.Action stopEvent) {
        _Init();
        // Ignored while a sequence is running or while _Init still lacks a required reference.
        if (!_running && _init) {
            _running = true;

            ShowAnotherUI(false);
            gameObject.SetActive(true);
            _onStop = stopEvent;
            if (lightCave != null) {
                lightCave.Set(gachaList, () => {
                    // Branches on draw size: two or more items stop the event, a single item gets
                    // the awakening stage.
                    if (gachaList.Count > 1) {
                        StopEvent();
                    }
                    else {
                        StopAllCoroutines();
                        StartCoroutine(_ShowAwakening());
                    }
                });
            }
            if (awakening != null) {
                awakening.Set(gachaList, () => {
                    // Stops with immediately = true, so no second black-screen transition plays.
                    StopEvent(true);
                });
            }
            StopAllCoroutines();
            StartCoroutine(_Processing());
        }
    }

    public void Purchase() {
        NGUITools.DestroyChildren(awakening.objCharacter);
    }

	/// <summary>
	/// _s the processing.
	/// </summary>
	/// <returns>The processing.</returns>
	IEnumerator _Processing() {

        // Half of changeDuration; a changeDuration of 1 gives 0.5 s. The tween spans startDelay
        // plus this value, so the camera reaches z = 3 exactly when the black-screen wait below
        // ends.
        var delay = _gacha.changeDuration / 2f;

        _tween = null;
        _tween = Go.to(uiCamera.transform, startDelay + delay, new GoTweenConfig()
            .localPosition(new Vector3(0f, 0f, 3f), false));
        yield return new WaitForSeconds(startDelay);
        _gacha.ShowBlackScreen();
        yield return new WaitForSeconds(delay);

        if(_tween != null) {
            Go.removeTween(_tween);
        }
        // Behind the black screen the camera snaps back and the wormhole is hidden before the
        // light cave runs.
        uiCamera.transform.localPosition = new Vector3(0f, 0f, -10f);
        if (wormWhole != null) {
            wormWhole.gameObject.SetActive(false);
        }
        if (lightCave != null) {
            lightCave.Run();
        }
	}

    /// <summary>
    /// Swaps the light cave for the awakening stage behind a half-duration black screen. _running
    /// is cleared before the stop callback runs, so that callback can start a new Run.
    /// </summary>
    IEnumerator _ShowAwakening() {
        var delay = _gacha.changeDuration / 2f;
        _gacha.ShowBlackScreen();
        yield return new WaitForSeconds(delay);

        if (_tween != null) {
            Go.removeTween(_tween);
        }
        uiCamera.transform.localPosition = new Vector3(0f, 0f, -10f);
        lightCave.Stop();
        awakening.Run();

        _running = false;
        if (gacha != null) {
            gacha.SetState(EvriViaGacha.State.Result);
        }
        if (_onStop != null) {
            _onStop();
        }
    }

    /// <summary>
    /// With immediately true the delay is 0, so both waits yield a single frame and no black screen
    /// is shown; otherwise each wait lasts half of changeDuration, once before swapping stages and
    /// once before the callback.
    /// </summary>
    IEnumerator _StopAnimation(bool immediately) {
        if (_tween != null) {
            Go.removeTween(_tween);
        }
        uiCamera.transform.localPosition = new Vector3(0f, 0f, -10f);

        var delay = 0f;
        if (!immediately) {
            gacha.ShowBlackScreen();
            delay = gacha.changeDuration / 2f;
        }
        yield return new WaitForSeconds(delay);

        if (lightCave != null) {
            lightCave.gameObject.SetActive(false);
        }
        if (awakening != null) {
            // The awakening stage is left active in both cases; its Stop runs only when this
            // coroutine played its own transition.
            awakening.gameObject.SetActive(true);
            if (!immediately) {
                awakening.Stop();
            }
        }
        if (wormWhole != null) {
            wormWhole.gameObject.SetActive(false);
        }
        lightCave.nextBg.SetActive(true);
        if (gacha != null) {
            gacha.SetState(EvriViaGacha.State.Result);
        }

        yield return new WaitForSeconds(delay);

        if (_onStop != null) {
            _onStop();
        }
    }

    /// <summary>
    /// Clears _running before starting, so repeated calls from stage callbacks are ignored.
    /// </summary>
    public void StopEvent(bool immediately = false) {
        if (_running && _init) {
            _running = false;
            StopAllCoroutines();
            StartCoroutine(_StopAnimation(immediately));
        }
    }

    public void SkipEvent() {
        if (_running && _init) {
            // A multi-item skip hides the light cave and plays the stop animation; a single-item
            // skip cancels the camera push and goes to _ShowAwakening, which clears _running
            // itself.
            if (gacha.itemCount > 1) {
                _running = false;
                StopAllCoroutines();
                if (lightCave != null) {
                    lightCave.gameObject.SetActive(false);
                }
                StartCoroutine(_StopAnimation(false));
            }
            else {
                StopAllCoroutines();
                if (wormWhole != null) {
                    wormWhole.gameObject.SetActive(false);
                }
                if (_tween != null) {
                    Go.removeTween(_tween);
                }
                uiCamera.transform.localPosition = new Vector3(0f, 0f, -10f);
                StartCoroutine(_ShowAwakening());
            }
        }
    }

    void _Hide() {
        if (lightCave != null) {
            lightCave.gameObject.SetActive(false);
        }
        if (awakening != null) {
            awakening.gameObject.SetActive(false);
        }
        if (wormWhole != null) {
            wormWhole.gameObject.SetActive(false);
        }
        gacha.HideBlackScreen();
    }

    /// <summary>
    /// Toggles this object and the menus in opposite directions: false shows the event and hides
    /// the menus, true the reverse.
    /// </summary>
    public void ShowAnotherUI(bool show) {
        if (gameObject == null) {
            return;
        }
        gameObject.SetActive(!show);
        if (_shop != null) {
            _shop.SetActive(show);
        }
        if (_commonTop != null) {
            _commonTop.SetActive(show);
        }
        if (_userInfo != null) {
            _userInfo.SetActive(show);
        }
        if (_world != null) {
            _world.SetActive(show);
        }
        if (_town != null) {
            _town.SetActive(show);
        }
        if (_stageLabel != null) {
            _stageLabel.SetActive(show);
        }
        if (_stageObj != null) {
            _stageObj.SetActive(show);
        }
        if (_speechBubble != null) {
            _speechBubble.SetActive(show);
        }
        if (_objResource != null) {
            _objResource.SetActive(show);
        }
    }
}

/*
 * Drives the prologue cutscene. Awake builds the UI stack when the scene runs without EvriViaMain
 * and hides every panel; a coroutine then loads the prologue music and opens the scenario script
 * in EvriViaScenarioUI. Each Run("next") call advances a step counter through the scene panels,
 * swapping SM1, SM2, S5 and SM3 and their overlays, pausing and resuming tweens and switching
 * music. When the scenario finishes, the panels are hidden and, inside the full game, control
 * returns to the login UI.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#endregion

public class EvriViaTutorialPrologue : MonoBehaviour
{
    public GameObject SM1;
    public GameObject SM2;
    public GameObject SM3;
    public GameObject S5;

    public GameObject SM2_Effect;
    public GameObject SM1_Black2;
    public GameObject SM2_Black2;
    public GameObject SM3_Black2;

    public Camera cam;

    /// <summary>
    /// Index of the next Run("next") action, from 0 to 6; later calls only increment it.
    /// </summary>
    public int step;

    /// <summary>
    /// Tweeners under SM2 that are paused at step 2 and resumed at step 3.
    /// </summary>
    private List<UITweener> _ts = new List<UITweener>();

    private void Awake()
    {
        // With no EvriViaMain the scene was opened directly, so the UI root, UI manager,
        // localization and audio listener have to be created here.
        if (EvriViaMain.instance == null)
        {
            // conflict 2d3d
            NGUITools.CreateUI(false, LayerMask.NameToLayer("2DGUI"));
            // The root just created by CreateUI, scaled on mobiles to a 720-pixel reference
            // height.
            UIRoot uiRoot = UIRoot.list[0];
            uiRoot.scalingStyle = UIRoot.Scaling.ConstrainedOnMobiles;
            uiRoot.manualHeight = 720;
            uiRoot.UpdateScale();

            EvriViaUIManager.Inst.Init();

            LocalizationManager.Init();

            cam.gameObject.AddComponent<AudioListener>();
        }

        SM1.SetActive(false);
        SM2.SetActive(false);
        SM3.SetActive(false);
        S5.SetActive(false);

        StartCoroutine(_Start());
    }

    private IEnumerator _Start()
    {
        // Yields one frame, then loads the music, and waits a further half second before starting
        // the scenario.
        yield return null;

        var bgmPrologue = Resources.Load<AudioClip>("Sound/BGM/Tutorial_1");

        if (bgmPrologue != null)
        {
            // The connection is registered as Tutorial_1, the name the scenario's load callback
            // uses to start it.
            var sc = SoundManager.CreateSoundConnection("Tutorial_1", new AudioClip[1] {bgmPrologue});
            SoundManager.ReplaceSoundConnection(sc);
        }

        yield return new WaitForSeconds(0.5f);
        _ScenarioPrologue();
    }

    private void _ScenarioPrologue()
    {
        TextAsset sc = Resources.Load<TextAsset>("Scenario/Scenario/Tutorial_1_Prologue");
        EvriViaScenarioUI.Show("Tutorial_1_Prologue", sc.text, load =>
        {
            // Runs once the scenario has loaded: it sets the skip message key when loading
            // succeeded and starts the prologue music in either case.
            if (load) EvriViaScenarioUI.current.skipMsgKey = "353";
            SoundManager.PlayConnection("Tutorial_1", false);
        },
            onFinish =>
            {
                {
                    SM1.SetActive(false);
                    SM2.SetActive(false);
                    S5.SetActive(false);
                    // The Title music and the login hand-off happen only when EvriViaMain exists;
                    // otherwise nothing more happens here.
                    if (EvriViaMain.instance != null)
                    {
                        SoundManager.PlayConnection("Title", false);
                        var loginUI = EvriViaUIManager.Inst.GetUI<EvriViaLoginUI>(EvriViaUIManager.Kind.Login);
                        if (loginUI != null)
                        {
                            loginUI.PrologueEnd();
                        }
                    }
                }
            }
        );
    }

    public void Run(string method)
    {
        // Only the "next" command is handled; anything else is ignored.
        if (string.IsNullOrEmpty(method)) return;

        if (method.Equals("next"))
        {
            if (step == 0)
            {
                SM1.SetActive(true);
                SM1_Black2.SetActive(false);
                ResolutionManager.Refresh();
            }
            else if (step == 1)
            {
                SM1_Black2.SetActive(true);
            }
            else if (step == 2)
            {
                SM1.SetActive(false);
                SM2_Effect.SetActive(false);
                SM2_Black2.SetActive(false);

                SM2.SetActive(true);

                // Collects the enabled tweeners under SM2, including those on inactive children
                // but excluding Black overlays and moodcut02, and disables them so their
                // animations wait for step 3.
                UITweener[] comps = SM2.GetComponentsInChildren<UITweener>(true);
                foreach (UITweener t in comps)
                {
                    if (t.name.Contains("Black") == false && t.name.Equals("moodcut02") == false && t.enabled)
                    {
                        _ts.Add(t);
                        t.enabled = false;
                    }
                }
                ResolutionManager.Refresh();
            }
            else if (step == 3)
            {
                SM2_Effect.SetActive(true);
                SM2_Black2.SetActive(true);

                foreach (UITweener t in _ts)
                {
                    if (t.name.Contains("Black") == false)
                    {
                        t.enabled = true;
                    }
                }
                _ts.Clear();
            }
            else if (step == 4)
            {
                SM2.SetActive(false);
                S5.SetActive(true);

                ResolutionManager.Refresh();
            }
            else if (step == 5)
            {
                // The crossfade is shortened to 0.5 seconds for this one switch and then restored.
                var crossduration = SoundManager.GetCrossDuration();
                SoundManager.SetCrossDuration(0.5f);
                SoundManager.PlayConnection("Tutorial_2");
                SoundManager.SetCrossDuration(crossduration);

                S5.SetActive(false);
                SM3.SetActive(true);
                SM3_Black2.SetActive(false);

                ResolutionManager.Refresh();
            }
            else if (step == 6)
            {
                SoundManager.StopMusic();

                SM3_Black2.SetActive(true);
            }

            // Increments even when no step matches, so calls after step 6 change nothing visible.
            step++;
        }
    }
}

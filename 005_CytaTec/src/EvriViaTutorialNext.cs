/*
 * Runs a tutorial as a chain of coroutines and scenario callbacks. Start begins _TutorialNext,
 * whose scenario end callback starts _TutorialShop, whose scenario end callback starts
 * _TutorialEnd, which loads the Town scene. Run takes string commands: "next" advances the crystal
 * effect, "shop" restores shop elements hidden earlier, and "gacha" hooks the gacha result. The
 * step counter and _crystalAudio are shared between Run and the scenario callbacks, so the looping
 * crystal sound can be stopped from either path.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

public class EvriViaTutorialNext : MonoBehaviour
{
    // Public
    public GameObject SM3;
    public GameObject SM3_Black;
    public Animator   crystal;

    /// <summary>
    /// Counts "next" commands. Only the values 1 and 2 trigger anything; further increments fall
    /// through the switch with no effect. The sequence assumes the serialized value starts at 0.
    /// </summary>
    public int step;

    // Private
    private AudioSource _crystalAudio;

    // Init
    public void Awake()
    {
        // Hidden before the first frame. SM3 appears when the first scenario loads, and the
        // crystal appears on step 1.
        this.SM3.SetActive(false);
        this.SM3_Black.SetActive(false);
        this.crystal.gameObject.SetActive(false);
    }

    // Use this for initialization
    public void Start()
    {
        EvriViaUIManager.Inst.Init(false);
        StartCoroutine(_TutorialNext());
    }

    // Run
    public void Run(string method)
    {
        if(string.IsNullOrEmpty(method) == false)
        {
            if(method.Equals("next"))
            {
                this.step++;
                switch(this.step)
                {
                    case 1:
                    {
                        this.crystal.gameObject.SetActive(true);
                        // Keeps the returned AudioSource so it can be faded and stopped later. The
                        // tween then raises its volume property to 0.75 over one second.
                        _crystalAudio = SoundManager.PlaySFX("Snd_SE_Eff_Gatcha_Magiccircle", true, 0f, 0f, float.MaxValue);
                        var config = new GoTweenConfig().floatProp("volume", 0.75f);
                        Go.to(_crystalAudio, 1f, config);
                    }
                    break;

                    case 2:
                    {
                        // Skips the fade if the sound was never started or was already stopped.
                        // Otherwise it fades the volume to 0 over one second, then stops the sound
                        // and clears the field.
                        if(_crystalAudio != null)
                        {
                            var config = new GoTweenConfig().floatProp("volume", 0f)
                                .onComplete(t => {
                                    SoundManager.StopSFXObject(_crystalAudio);
                                    _crystalAudio = null;
                                });
                            Go.to(_crystalAudio, 1f, config);
                        }

                        SoundManager.PlaySFX("Snd_SE_Eff_Gatcha_Ballmove", false, 0.5f, 1.4f, float.MaxValue);
                        this.crystal.SetTrigger("next");
                    }
                    break;
                }
            }

            else if(method.Equals("shop"))
            {
                // Reactivates shop children that _TutorialShop deactivated. Any path that Find
                // cannot resolve returns null and is skipped.
                EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_CommonTop, true);

                var shop = EvriViaUIManager.Inst.GetUI<EvriViaShop>(EvriViaUIManager.Kind.Shop);

                Transform tf = null;
                tf = shop.transform.Find("Obj_Button");
                if(tf != null)
                {
                    tf.gameObject.SetActive(true);
                }

                tf = shop.transform.Find("Obj_Panel_Main/Obj_EventList");
                if(tf != null)
                {
                    tf.gameObject.SetActive(true);
                }

                tf = shop.transform.Find("Obj_Panel_Main/Obj_EventTab");
                if(tf != null)
                {
                    tf.gameObject.SetActive(true);
                }

                tf = shop.transform.Find("Obj_Panel_Main/Obj_Button");
                if(tf != null)
                {
                    tf.gameObject.SetActive(true);
                }

                tf = shop.transform.Find("Obj_Panel_Main/Eff_Ui_Nb_FireFlake");
                if(tf != null)
                {
                    tf.gameObject.SetActive(true);
                }
            }

            else if(method.Equals("gacha"))
            {
                var gacha = EvriViaUIManager.Inst.GetUI<EvriViaGacha>(EvriViaUIManager.Kind.Gacha);
                // Makes the scenario advance when the gacha reports a result. OnGachaResult
                // removes this hook again.
                gacha._onGachaResult = OnGachaResult;
            }
        }
    }

    // TutorialNext_1
    private IEnumerator _TutorialNext()
    {
        yield return new WaitForSeconds(0.5f);

        // Scenario 1
        EvriViaScenarioUI.Show("Tutorial_5_Next", delegate(bool load){
                if(load)
                {
                    EvriViaScenarioUI.current.skipMsgKey = "353";
                }

                // Sets the cross duration to zero so Tutorial_2 starts without a crossfade, then
                // restores the previous value so later transitions are unaffected.
                var cross = SoundManager.GetCrossDuration();
                SoundManager.SetCrossDuration(0f);
                SoundManager.PlayConnection("Tutorial_2");
                SoundManager.SetCrossDuration(cross);

                SM3.SetActive(true);
            }, delegate(bool end){
                // Hides the crystal and stops its sound if the step 2 fade has not already done
                // so. It then covers the scene with SM3_Black before the shop phase starts.
                this.crystal.gameObject.SetActive(false);
                if(_crystalAudio != null)
                {
                    SoundManager.StopSFXObject(_crystalAudio);
                    _crystalAudio = null;
                }

                this.SM3_Black.SetActive(true);

                StartCoroutine(_TutorialShop());
            });
    }

    // TutorialShop_2
    private IEnumerator _TutorialShop()
    {
        SoundManager.StopMusic();
        yield return new WaitForSeconds(2.5f);
        this.SM3.gameObject.SetActive(false);
        crystal.gameObject.SetActive(false);

        // A 0.01 second fade blacks the screen almost at once while the shop is opened and trimmed
        // behind it.
        EvriViaUIFade Fade = EvriViaUIManager.Inst.Show<EvriViaUIFade>(EvriViaUIManager.Kind.Common_Fade, true);
        Fade.color = Color.black;
        Fade.duration = 0.01f;
        Fade.Show();

        yield return new WaitForSeconds(0.25f);

        // Cleared by the shop's onShow event. The polling loop below checks it every 0.25 seconds
        // and ends only after onShow has fired.
        bool shopWait = true;

        var shop = EvriViaUIManager.Inst.Show<EvriViaShop>(EvriViaUIManager.Kind.Shop, true);

        EvriViaShop.SimpleEventDelegate onShow = delegate() {
            shopWait = false;
        };
        shop.onShow += onShow;

        Transform tf = null;
        // Hides shop elements for the tutorial. The "shop" command in Run turns most of these same
        // paths back on.
        tf = shop.transform.Find("Obj_Button");
        if(tf != null)
        {
            tf.gameObject.SetActive(false);
        }

        tf = shop.transform.Find("Obj_Button/Obj_Option");
        if(tf != null)
        {
            tf.gameObject.SetActive(false);
        }

        tf = shop.transform.Find("Obj_Panel_Main/Obj_EventList");
        if(tf != null)
        {
            tf.gameObject.SetActive(false);
        }

        tf = shop.transform.Find("Obj_Panel_Main/Obj_EventTab");
        if(tf != null)
        {
            tf.gameObject.SetActive(false);
        }

        tf = shop.transform.Find("Obj_Panel_Main/Obj_Button");
        if(tf != null)
        {
            tf.gameObject.SetActive(false);
        }

        tf = shop.transform.Find("Obj_Panel_Main/Eff_Ui_Nb_FireFlake");
        if(tf != null)
        {
            tf.gameObject.SetActive(false);
        }
        while(shopWait)
        {
            yield return new WaitForSeconds(0.25f);
        }

        // Unsubscribes the local handler, then fades in over 1.5 seconds and waits 2 seconds so
        // the fade finishes before the next scenario.
        shop.onShow -= onShow;
        Fade.duration = 1.5f;
        Fade.Hide();
        yield return new WaitForSeconds(2f);

        // Scenario 2
        EvriViaScenarioUI.Show("Tutorial_7_Gamble", delegate(bool load){
                if(load)
                {
                    EvriViaScenarioUI.current.skipMsgKey = "353";
                    // The skip button is disabled here, so this scenario cannot be skipped, unlike
                    // the first one.
                    EvriViaScenarioUI.current.disablesSkipButton = true;
                }
            }, delegate(bool end){
                StartCoroutine(_TutorialEnd());
            });
    }

    // TutorialEnd_3
    private IEnumerator _TutorialEnd()
    {
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_Fade, true);

        // Saves and restores the cross duration around StopMusic, so the music fades out over 1.5
        // seconds while other transitions keep their setting.
        var cross = SoundManager.GetCrossDuration();
        SoundManager.SetCrossDuration(1.5f);
        SoundManager.StopMusic();
        SoundManager.SetCrossDuration(cross);

        // Waits for the fade and music to finish, releases tutorial audio, and keeps the UI alive
        // across the scene load.
        yield return new WaitForSeconds(2f);
        GlobalFunc.ReleaseBGMTutorialResources();
        EvriViaUIManager.Inst.MakeUIPersistent();

        UnityEngine.SceneManagement.SceneManager.LoadScene("Town");
    }

    public void OnGachaResult()
    {
        // Advances the running scenario, then clears the gacha callback so later results do not
        // advance it again.
        EvriViaScenarioUI.current.Next();

        var gacha = EvriViaUIManager.Inst.GetUI<EvriViaGacha>(EvriViaUIManager.Kind.Gacha);
        gacha._onGachaResult = null;
    }
}

/*
 * Applies a list of UI actions in order. Each string is split into a name and an integer flag,
 * which toggles the scenario next button, the battle pause button, the auto-attack, auto-skill or
 * double-speed toggles, or the common UI collider. Parse and ToDictionary round-trip the actions
 * array under the "actions" key.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UI操作系のシナリオコマンド
/// </summary>
public class EvriViaScenarioCommandUIAction : EvriViaScenarioEvent
{
    public string[] actions = new string[0];

    public EvriViaScenarioCommandUIAction()
    {
    }

    public override void Run()
    {
        if (this.actions == null || this.actions.Length == 0)
        {
            return;
        }

        for (int i = 0; i < this.actions.Length; i++)
        {
            string action = this.actions[i];
            if (string.IsNullOrEmpty(action))
            {
                // An empty entry ends the whole Run, so the actions after it are skipped.
                return;
            }

            string funcStr;
            string parametersStr;
            EvriViaScenarioCommandManager.SplitFuncNameAndParameters(action, out funcStr, out parametersStr);

            // Names are compared exactly with lowercase literals, and unknown names are ignored.
            switch (funcStr)
            {
                case "nextbutton":
                    {
                        int flag = 0;
                        var scenarioUI = EvriViaScenarioUI.current;
                        // The result of TryParse is not checked, so text that does not parse
                        // leaves flag at 0 and disables the next button.
                        int.TryParse(parametersStr, out flag);
                        scenarioUI.nextButton.isEnabled = (flag != 0);
                    }
                    break;
                case "pausebutton":
                    {
                        if (EvriViaController.sharedInstance == null)
                        {
                            // This is a return, not a break: without a controller, every later
                            // action in the list is skipped too.
                            return;
                        }

                        int flag = 0;
                        var battleUIMgr = EvriViaController.sharedInstance.battleUIManager;
                        int.TryParse(parametersStr, out flag);
                        battleUIMgr.pauseButton.isEnabled = (flag != 0);
                    }
                    break;
                case "autoattack":
                    {
                        if (EvriViaController.sharedInstance == null)
                        {
                            return;
                        }

                        int flag = 0;
                        var battleUIMgr = EvriViaController.sharedInstance.battleUIManager;
                        int.TryParse(parametersStr, out flag);

                        // A missing toggle is skipped. Enabling also marks the toggle as shown and
                        // activates its GameObject. Disabling only clears enabled and leaves the
                        // object's active state as it was.
                        if (battleUIMgr.autoAttackToggle != null)
                        {
                            battleUIMgr.autoAttackToggle.enabled = (flag != 0);
                            if (battleUIMgr.autoAttackToggle.enabled)
                            {
                                battleUIMgr.showsAutoAttackToggle = true;
                                battleUIMgr.autoAttackToggle.gameObject.SetActive(true);
                            }
                        }
                    }
                    break;
                case "autoskill":
                    {
                        if (EvriViaController.sharedInstance == null)
                        {
                            return;
                        }

                        int flag = 0;
                        var battleUIMgr = EvriViaController.sharedInstance.battleUIManager;
                        int.TryParse(parametersStr, out flag);

                        // Same pattern as autoattack, applied to autoToggle and showsAutoToggle.
                        if (battleUIMgr.autoToggle != null)
                        {
                            battleUIMgr.autoToggle.enabled = (flag != 0);
                            if (battleUIMgr.autoToggle.enabled)
                            {
                                battleUIMgr.showsAutoToggle = true;
                                battleUIMgr.autoToggle.gameObject.SetActive(true);
                            }
                        }
                    }
                    break;
                case "speed2x":
                    {
                        if (EvriViaController.sharedInstance == null)
                        {
                            return;
                        }

                        int flag = 0;
                        var battleUIMgr = EvriViaController.sharedInstance.battleUIManager;
                        int.TryParse(parametersStr, out flag);

                        // Same pattern as autoattack, applied to speed2xToggle and
                        // showsSpeed2xToggle.
                        if (battleUIMgr.speed2xToggle != null)
                        {
                            battleUIMgr.speed2xToggle.enabled = (flag != 0);
                            if (battleUIMgr.speed2xToggle.enabled)
                            {
                                battleUIMgr.showsSpeed2xToggle = true;
                                battleUIMgr.speed2xToggle.gameObject.SetActive(true);
                            }
                        }
                    }
                    break;
                case "inputsetactive":
                    {
                        int flag = 0;
                        // A positive flag hides the common UI collider, and zero or a negative
                        // value shows it. Unlike the button cases above, text that does not parse
                        // changes nothing.
                        if (int.TryParse(parametersStr, out flag))
                        {
                            if (flag > 0)
                            {
                                EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_UICollider);
                            }
                            else
                            {
                                EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_UICollider, true);
                            }
                        }
                    }
                    break;
                default: break;
            }
        }
    }

    public override void Parse(Dictionary<string, object> dict)
    {
        base.Parse(dict);

        if (dict.ContainsKey("actions") && dict["actions"] != null)
        {
            // Only a List<object> value is read; null items become empty strings, which end Run at
            // that point.
            List<object> array = dict["actions"] as List<object>;
            if (array != null)
            {
                this.actions = new string[array.Count];
                for (int i = 0; i < array.Count; i++)
                {
                    this.actions[i] = array[i] != null ? array[i].ToString() : string.Empty;
                }
            }
        }
    }

    public override Dictionary<string, object> ToDictionary()
    {
        var ret = base.ToDictionary();
        ret["actions"] = this.actions;
        return ret;
    }
}

/// <summary>
/// Runs a quest's post-battle result screens as a chain: StartStep shows the win or lose banner,
/// and each step hands control to the next through an onEnd or onHide callback on the UI it opens,
/// ending by asking the result screen to show its friend popup. Steps 1 and 2 show the sub-quest
/// clear and result screens, step 3 the reward list, step 4 a popup for a random box drop and step
/// 5 a popup for the battle friend. _isWin is kept from StartStep until step 2 passes it on. Steps
/// 4 and 5 skip straight ahead when nothing applies, and handlers attached with += are removed in
/// the following step so a later hide does not run a step again.
/// </summary>
public class EvriViaBattleUIResult_QuestMgr : UnityEngine.MonoBehaviour
{
    private bool _isWin;

    public void StartStep(bool isWin = true)
    {
        _isWin = isWin;
        var obj = default(EvriViaBattleUIResult_QuestResultObj);
        if(isWin)
        {
            obj = EvriViaUIManager.Inst.Show<EvriViaBattleUIResult_QuestResultObj>(EvriViaUIManager.Kind.BattleResult_Win, true);
        }
        else
        {
            obj = EvriViaUIManager.Inst.Show<EvriViaBattleUIResult_QuestResultObj>(EvriViaUIManager.Kind.BattleResult_Lose, true);
        }

        // The banner calls back into step 1 when its timed routine ends, so this assignment starts
        // the rest of the chain.
        obj.onEnd = ResultStep_1;
    }


    private void ResultStep_1()
    {
        var ui = EvriViaUIManager.Inst.Show<EvriViaBattleUISubQuest>(EvriViaUIManager.Kind.Battle_SubQuestClear, true);
        ui.onEnd = ResultStep_2;
        ui.Set();
    }

    private void ResultStep_2()
    {
        var ui = EvriViaUIManager.Inst.Show<EvriViaBattleUIResult_Quest>(EvriViaUIManager.Kind.BattleResult, false);
        ui.onEnd = ResultStep_3;
        ui.Set(_isWin);
        ui.InitData();
    }

    private void ResultStep_3()
    {
        EvriViaBattleUIResult_QuestResultItem ui =
            EvriViaUIManager.Inst.Show<EvriViaBattleUIResult_QuestResultItem>(EvriViaUIManager.Kind.BattleResult_GetReward, false);
        // Subscribed before InitData, because InitData hides the window at once when there are no
        // rewards, and that hide must still lead to step 4.
        ui.onHide += ResultStep_4;
        ui.InitData();
    }

    private void ResultStep_4()
    {
        // The reward window is looked up again to detach this step, so hiding it later does not
        // call step 4 a second time.
        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.BattleResult_GetReward);
        if (ui != null)
        {
            ui.onHide -= ResultStep_4;
        }

        // With no cleared result (a loss) or no random box the chain goes straight on to step 5.
        if (Global.ResultCleared == null)
        {
            ResultStep_5();
            return;
        }

        RandomBox randombox = Global.ResultCleared.RandomBox;
        int rewardHero = Global.ResultCleared.rewardHero;
        // With no random box drop there is no popup, and the chain continues at step 5.
        if (randombox.RandomBoxType == (int)DropType.None)
        {
            ResultStep_5();
            return;
        }

        EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;
        UnityEngine.GameObject thumb = null;
        UnityEngine.GameObject icon = null;
        InventoryItemSlot iconScript = null;
        UILabel label = null;
        UnityEngine.Transform sprite = null;
        string text = string.Empty;

            // The thumbnail is built from the post icon prefab under this object; the gold or
            // diamond sprite and the back sprite stay visible only for those two drop types.
            thumb = NGUITools.AddChild(gameObject, EvriViaResourceManager.Load<UnityEngine.GameObject>("UI/Icon/Obj_PostIcon"));
            thumb.transform.FindChild("Sprite_Gold").gameObject.SetActive(randombox.RandomBoxType == (int)DropType.Gold);
            thumb.transform.FindChild("Sprite_Loco").gameObject.SetActive(randombox.RandomBoxType == (int)DropType.Dia);
            thumb.transform.FindChild("Sprite_EXP").gameObject.SetActive(false);
            thumb.transform.FindChild("Sprite_Stamina").gameObject.SetActive(false);
            sprite = thumb.transform.Find("Sprite_Back");
            if (sprite != null)
            {
                if ((DropType)randombox.RandomBoxType == DropType.Gold || (DropType)randombox.RandomBoxType == DropType.Dia)
                {
                    sprite.gameObject.SetActive(true);
                }
                else
                {
                    sprite.gameObject.SetActive(false);
                }
            }

            label = thumb.transform.FindChild("Label_Many").GetComponent<UILabel>();

            if (thumb != null)
            {
                // Each drop type sets the thumbnail's icon, the count label and the popup message,
                // whose colored first line names the dropped thing and whose second line is a
                // localized caption.
                switch ((DropType)randombox.RandomBoxType)
                {
                    case DropType.Equip:
                        icon = EvriViaResourceManager.Load<UnityEngine.GameObject>("UI/Icon/Obj_AllIcon");
                        icon = NGUITools.AddChild(thumb, icon);
                        iconScript = icon.GetComponent<InventoryItemSlot>();
                        iconScript.SetItem(randombox.RandomBoxFixEquip);
                        label.text = string.Empty;
                        text = string.Format("[ffEE2CFF]{0}[-]\n{1}", randombox.RandomBoxFixEquip.equipName, LocalizationManager.GT_Etc("battleresult_randombox_equip"));
                        break;

                    case DropType.Item:
                        icon = EvriViaResourceManager.Load<UnityEngine.GameObject>("UI/Icon/Obj_AllIcon");
                        icon = NGUITools.AddChild(thumb, icon);
                        iconScript = icon.GetComponent<InventoryItemSlot>();
                        GdItem gdItemString = DataManager.instance.GdItemInfo[randombox.RandomBoxId];
                        iconScript.SetItem(gdItemString, -1, false);
                        // Item counts use group separators, e.g. 1500 gives x1,500, while gold
                        // below shows the bare number.
                        label.text = string.Format("x{0}", randombox.RandomBoxCount.ToString("N0"));
                        text = string.Format("[ffEE2CFF]{0}[-]\n{1}", gdItemString.name, LocalizationManager.GT_Etc("battleresult_randombox_item"));
                        break;

                    case DropType.Deign:
                        icon = EvriViaResourceManager.Load<UnityEngine.GameObject>("UI/Icon/Obj_AllIcon");
                        icon = NGUITools.AddChild(thumb, icon);
                        iconScript = icon.GetComponent<InventoryItemSlot>();
                        GdItem gdDesign = DataManager.instance.GdItemInfo[randombox.RandomBoxId];
                        iconScript.SetItem(gdDesign);
                        label.text = string.Empty;
                        text = string.Format("[ffEE2CFF]{0}[-]\n{1}", gdDesign.name, LocalizationManager.GT_Etc("battleresult_randombox_item"));
                        break;

                    case DropType.Gold:
                        label.text = randombox.RandomBoxCount.ToString();
                        text = LocalizationManager.GT_Etc("battleresult_randombox_gold");
                        break;

                    case DropType.Dia:
                        label.text = string.Format("x{0}", randombox.RandomBoxCount.ToString());
                        text = LocalizationManager.GT_Etc("battleresult_randombox_diamond");
                        break;

                    case DropType.Unit:
                        icon = EvriViaResourceManager.Load<UnityEngine.GameObject>("UI/Battle/Obj_EnemySlot");
                        icon = NGUITools.AddChild(thumb, icon);
                        icon.name = "Obj_EnemySlot";
                        icon.SetActive(true);
                        GdUnit gdUnit = DataManager.instance.GdUnitInfo[randombox.RandomBoxId];
                        icon.GetComponent<EvriViaUnitSlot>().Set(gdUnit);
                        label.text = string.Empty;
                        text = string.Format("[ffEE2CFF]{0}[-]\n{1}", gdUnit.unitName, LocalizationManager.GT_Etc("battleresult_randombox_unit"));
                        break;

                    default:
                        // An unknown drop type still opens the popup, with an empty message.
                        UnityEngine.Debug.LogError("Error!");
                        break;

                }
                info.message = text;
                info.thumbnail = thumb;
                // The popup is made 54 units taller than its default height to fit the thumbnail.
                info.thumbnailHeight = info.thumbnailHeight + 54;
                EvriViaUIPopup popup = EvriViaUIManager.Inst.ShowPopup(info);
                // Closing the popup continues the chain at step 5.
                popup.onHide += ResultStep_5;
                thumb.gameObject.SetActive(false);
            }
    }

    private void ResultStep_5()
    {
        var ScenarioFriend = Global.battleFriend;
        // The friend popup opens only for a battle friend whose serial is set and not "0", who is
        // not yet in the friend list, and only when the result changed friend points; otherwise
        // step 6 runs at once.
        if (!string.IsNullOrEmpty(ScenarioFriend.friendSNo) && ScenarioFriend.friendSNo != "0" && !DataManager.instance.CheckContainsFriendList(ScenarioFriend.friendSNo) && Global.ResultChangedFriendPoint == true)
        {
            var ui = EvriViaUIManager.Inst.Show<EvriViaFriendCell>(EvriViaUIManager.Kind.Battle_FriendPopup, true);
            ui.isPopup = true;
            ui.onHide += ResultStep_6;
            ui.SetData(ScenarioFriend, EvriViaFriendCell.SortType.Rank);
        }
        else
        {
            ResultStep_6();
        }
    }

    private void ResultStep_6()
    {
        // Detaches step 6 from the friend popup when one exists, so a later hide does not repeat
        // it.
        EvriViaFriendCell friend = EvriViaUIManager.Inst.GetUI<EvriViaFriendCell>(EvriViaUIManager.Kind.Battle_FriendPopup);
        if (friend != null)
            friend.onHide -= ResultStep_6;

        var scenario = EvriViaUIManager.Inst.GetUI<EvriViaBattleUIResult_Quest>(EvriViaUIManager.Kind.BattleResult);
        // Last step: the result screen opened in step 2 is asked to show its friend popup.
        scenario.ShowFriendPopup();
    }
}

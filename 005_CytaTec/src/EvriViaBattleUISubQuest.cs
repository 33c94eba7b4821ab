/*
 * Shows the sub quests completed in this battle, revealing one item every 0.3 s, and hides itself
 * after 10 s. Hiding always continues the result flow: onEnd is called if set, otherwise the
 * battle win panel is shown. With no completed quests, Set hides at once and plays no sound.
 */
using System.Collections;
using UnityEngine;

public class EvriViaBattleUISubQuest : EvriViaUI
{
  /// <summary>
  /// Filled by Set in the order the quest manager returns completed quests.
  /// </summary>
  public EvriViaBattleUISubQuestItem[] items = new EvriViaBattleUISubQuestItem[3];
  public EvriViaUI.SimpleEventDelegate onEnd;

  public override void Show() => base.Show();

  /// <summary>
  /// Reached from the timer or called directly, and every call runs _BattleWin.
  /// </summary>
  public override void Hide()
  {
    base.Hide();
    this._BattleWin();
  }

  public void Set()
  {
    GdQuestSub[] successQuestList = EvriViaController.sharedInstance.questManager.GetSuccesQuestList();
    int length = successQuestList.Length;
    if (length > 0)
    {
      SoundManager.PlaySFX("Snd_SE_Record_Com", false, 0.0f, float.MaxValue, float.MaxValue, new Vector3(), (SoundManager.SongCallBack) null, SoundDuckingSetting.DoNotDuck, 0.0f, 1f);
      for (int index = 0; index < length; ++index)
      {
        this.items[index].SetData(successQuestList[index]);
        // Each item waits for its index times 0.3 s, so the third item appears 0.6 s after Set.
        this.StartCoroutine(this._ShowItem((float) index * 0.3f, index));
      }
      this.StartCoroutine(this._HideTimer(10f));
    }
    else
      this.Hide();
  }

  private IEnumerator _HideTimer(float time)
  {
    yield return (object) new WaitForSeconds(time);
    this.Hide();
  }

  private IEnumerator _ShowItem(float delay, int idx)
  {
    yield return (object) new WaitForSeconds(delay);
    this.items[idx].Show();
  }

  private void _BattleWin()
  {
    if (this.onEnd != null)
      this.onEnd();
    else
      EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Battle_Win, true);
  }
}

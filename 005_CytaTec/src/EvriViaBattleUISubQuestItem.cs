/*
 * One row in the sub-quest list. SetData writes the quest name and its reward amount, and Show and
 * Hide toggle the row's object.
 */
using UnityEngine;

public class EvriViaBattleUISubQuestItem : MonoBehaviour
{
  public UISprite reward;
  public UILabel explain;
  public UISprite check;
  public UILabel dia;

  public void SetData(GdQuestSub data)
  {
    this.explain.text = data.subQuestName;
    this.dia.text = data.subQuestReward.ToString();
  }

  public void Show() => this.gameObject.SetActive(true);

  public void Hide() => this.gameObject.SetActive(false);
}

/*
 * Result panel that shows the damage dealt as the score, next to the stored boss-dungeon best
 * score. It loads the hero's scenario cut image asynchronously and turns on a record marker when
 * the damage beats the best. Its buttons return to the world map or open the damage breakdown.
 */
using System;
using UnityEngine;

public class EvriViaBattleUIResult_Suppress : EvriViaUI
{
  public UITexture _texture;
  public UILabel _labelScore;
  public UILabel _labelHighScore;
  public UISprite _spriteRefreshScore;

  public void Set(int damageDealt, long unitSeq)
  {
    this._labelScore.text = damageDealt.ToString("N0");
    GdUnit gdUnit = DataManager.instance.UdUnitInfo[unitSeq].gdUnit;
    this._labelHighScore.text = Global.BossDungeonMaxScore.ToString("N0");
    EvriViaResourceManager.LoadScenarioCutImageAsync(gdUnit.id, 0, (Action<Texture2D>) (scenarioCut => this._texture.mainTexture = (Texture) scenarioCut));
    // The comparison is strict, so matching the best score does not light the marker.
    this._spriteRefreshScore.enabled = Global.BossDungeonMaxScore < damageDealt;
  }

  private void Init()
  {
  }

  public void OnClickGoWorldMap()
  {
    if ((UnityEngine.Object) EvriViaController.sharedInstance == (UnityEngine.Object) null)
      return;
    SoundManager.PlaySFX("Click", false, 0.0f, float.MaxValue, float.MaxValue, new Vector3(), (SoundManager.SongCallBack) null, SoundDuckingSetting.DoNotDuck, 0.0f, 1f);
    // Restores normal time speed before loading the World scene, then records Suppress as the main
    // UI state.
    Time.timeScale = 1f;
    SceneManager.NextScene("World", "Loading", null, null, Global.gameMode);
    Global.mainUIState = MainUIState.Suppress;
  }

  public void OnClickShowDamageInfo() => EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Battle_DamageInfo, true);
}

/*
 * Builds the arena pre-battle intro with the player on one side and the matched opponent on the
 * other. The player's side reads the user's delegate unit, nickname and arena score from
 * DataManager; the opponent's side reads DataManager.arenaMatchInfo, which has to be filled before
 * Show runs. Both cut-in textures load asynchronously and appear when their callbacks run, while
 * the labels and tier sprites are set at once.
 */
using UnityEngine;

public class EvriViaArenaUIStartIntro : EvriViaUI
{
    public UITexture myDelegateUnitCutin;
    public UILabel myNicknameLabel;
    public UILabel myArenaScoreLabel;
    public UILabel myUnitNameLabel;
    public UISprite myUnitTier;

    public UITexture otherDelegateUnitCutin;
    public UILabel otherNicknameLabel;
    public UILabel otherArenaScoreLabel;
    public UILabel otherUnitNameLabel;
    public UISprite otherUnitTier;

    public override void Show()
    {
        base.Show();

        UdUnit myUdelegateUnit = DataManager.instance.GetUdUnit(DataManager.instance.UdUserInfo.userDelegateUnit);

        EvriViaResourceManager.LoadScenarioCutImageAsync(
            myUdelegateUnit.unitId,
            myUdelegateUnit.evolutionId,
            (myCutin) => { myDelegateUnitCutin.mainTexture = myCutin; }
            );

        myNicknameLabel.text = DataManager.instance.UdUserInfo.nickname;
        myArenaScoreLabel.text = DataManager.instance.userArenaScore.ToString("N0");
        myUnitNameLabel.text = myUdelegateUnit.GetUnitName();

        // The score maps to a tier id that indexes the tier table; the sprite is that row's
        // tierImage.
        int tierID = GdArenaScore.GetTIerId(DataManager.instance.userArenaScore);
        GdArenaScore myData = DataManager.instance.GdArenaScoreInfo[tierID];
        myUnitTier.spriteName = myData.tierImage;

        UdUnit otherUdelegateUnit = DataManager.instance.arenaMatchInfo.delegateUdUnit;

        EvriViaResourceManager.LoadScenarioCutImageAsync(
            otherUdelegateUnit.unitId,
            otherUdelegateUnit.evolutionId,
            (otherCutin) => { otherDelegateUnitCutin.mainTexture = otherCutin; }
            );

        otherNicknameLabel.text = DataManager.instance.arenaMatchInfo.nickname;
        otherArenaScoreLabel.text = DataManager.instance.arenaMatchInfo.arenaScore.ToString("N0");
        otherUnitNameLabel.text = otherUdelegateUnit.GetUnitName();

        // Same tier lookup, reused for the opponent's score.
        tierID = GdArenaScore.GetTIerId(DataManager.instance.arenaMatchInfo.arenaScore);
        GdArenaScore otherData = DataManager.instance.GdArenaScoreInfo[tierID];
        otherUnitTier.spriteName = otherData.tierImage;
    }
}

/*
 * Fills one reusable row of the arena ranking grid from an ArenaUserInfo: the grid hands data to
 * the row through UpdateData, and Refresh writes rank, name, score, tier sprite and portrait,
 * styling ranks 1 to 3 apart from the rest.
 */
using UnityEngine;


public class EvriViaArenaLobbyCell : UIReuseScrollViewCell {
    public GameObject goBtn;
    public UILabel lblRanking;
    public UILabel lblUserName;
    public UILabel lblGuildName;
    public UILabel lblScore;
    public UISprite spriteTier;
    public UI2DSprite spritePortrait;
    /// <summary>
    /// Rank text color for every rank below third.
    /// </summary>
    Color colorNormal = new Color(0.74509805f, 0.6313726f, 0.3529412f);

    public ArenaUserInfo cellData { get; private set; }

    public override void UpdateData(IReuseCellData data) {
        cellData = data as ArenaUserInfo;

        Refresh();
    }

    public void Refresh() {
        // A reused row may have been deactivated, so it is switched on before filling.
        if (! gameObject.activeSelf) gameObject.SetActive(true);
        // 임시 예외처리 추가
        if(goBtn != null) goBtn.gameObject.SetActive(false);

        lblRanking.text = string.Format(LocalizationManager.GT_Etc("272"), cellData.rank.ToString("N0"));

        int fontSize1 = 30;
        int fontSize2 = 24;
        // Ranks 1, 2 and 3 get font size 30, an outline and a top-to-bottom gradient with their
        // own colors; any other rank gets size 24, no effect, no gradient and colorNormal. Rows
        // are reused, so the default branch has to reset each property the top-three branches set,
        // or a row that once showed rank 1 would keep that styling.
        switch (cellData.rank) {
            case 1: lblRanking.fontSize = fontSize1; lblRanking.effectStyle = UILabel.Effect.Outline8; lblRanking.applyGradient = true; lblRanking.gradientTop = new Color(1.0f, 0.80784315f, 0.21960784f); lblRanking.gradientBottom = new Color(0.8039216f, 0.5529412f, 0.30980393f); break;
            case 2: lblRanking.fontSize = fontSize1; lblRanking.effectStyle = UILabel.Effect.Outline8; lblRanking.applyGradient = true; lblRanking.gradientTop = new Color(0.9137255f, 0.9137255f, 0.9137255f); lblRanking.gradientBottom = new Color(0.7019608f, 0.68235296f, 0.65882355f); break;
            case 3: lblRanking.fontSize = fontSize1; lblRanking.effectStyle = UILabel.Effect.Outline8; lblRanking.applyGradient = true; lblRanking.gradientTop = new Color(0.83137256f, 0.61960787f, 0.39607844f); lblRanking.gradientBottom = new Color(0.6313726f, 0.45882353f, 0.34117648f); break;
            default: lblRanking.fontSize = fontSize2; lblRanking.effectStyle = UILabel.Effect.None; lblRanking.applyGradient = false; lblRanking.color = colorNormal; break;
        }

        // Cleared so a reused row keeps no earlier text.
        lblGuildName.text = string.Empty;
        lblUserName.text = cellData.nickname;
        lblScore.text = string.Format("{0}{1}", cellData.score.ToString("N0"), LocalizationManager.GT_Etc("bossdungeon_score_text"));

        // Same tier lookup as the lobby: score to tier id, then the tier table.
        GdArenaScore arenaScore = DataManager.instance.GdArenaScoreInfo[GdArenaScore.GetTIerId(cellData.score)];

        if (spriteTier != null) 
            spriteTier.spriteName = arenaScore.tierImage;

        // The portrait is the icon named in the unit table row for the player's delegate unit id.
        spritePortrait.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(DataManager.instance.GdUnitInfo[cellData.delegateUnitId].iconName);
    }

}

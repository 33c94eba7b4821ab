/*
 * Shows the boss details for the chosen raid dungeon and opens the party setup beside it. Show
 * reads the dungeon id from Global, loads that entry's rewards and boss skills, picks the boss
 * name image from the parent raid screen's raidId, and passes the stamina cost to PartyManager.
 */
using UnityEngine;

public class EvriViaUIRaidBossInfo : EvriViaUI
{
    public EvriViaUIRaid info;
    public UISprite spriteBossName;
    public EvriViaUIStageReward stageReward;
    public EvriViaUIStageSkillInfo skillInfo;

    GdRaidDungeonList _data;
    int _dungeonId;

    public override void Show()
    {
        base.Show();
        _dungeonId = Global.raidDugeonID;
        SetDungeonData(_dungeonId);

        int bossRaidId = info.raidId;
        // Only raid ids 1 and 2 have name images. Any other id clears the sprite name.
        if (bossRaidId == 1)
        {
            spriteBossName.spriteName = "Img_boss_name_agnis";
        }
        else if (bossRaidId == 2)
        {
            spriteBossName.spriteName = "Img_boss_name_deathtool";
        }
        else
        {
            spriteBossName.spriteName = string.Empty;
        }

        // Back on EvriViaUIRaid closes this PartyManager when leaving the boss view.
        PartyManager pm = (PartyManager)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.PartyManager, false);
        pm.NeedStamina = _data.needStamina;
        pm.InitData();
    }

    public override void Hide()
    {
        base.Hide();
    }

    public override void Back()
    {
        base.Back();

        SoundManager.PlaySFX("Click");

        Hide();
    }

    public void SetDungeonData(int dungeonId)
    {
        // Data is loaded only in raid mode with a non-empty user number. Otherwise _data keeps its
        // earlier value.
        if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo) && Global.gameMode == GameMode.Raid)
        {
			_data = DataManager.instance.GdRaidDungeonListInfo[dungeonId];
			
            if (stageReward != null)
                stageReward.SetReward(_data);
            if (skillInfo != null)
            {
                // The skill panel shows the head NPC of the dungeon's monster group.
                GdNpc npc = DataManager.instance.GdMonsterGroupInfo[_data.monsterGroupId].GetHeadNpc();
                skillInfo.SetSkill(npc, true);
            }
        }
    }
}

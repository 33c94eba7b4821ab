/*
 * Side menu over the inventory that opens the inventory tabs and the crafting, upgrade, refinement
 * and wearing screens. Opening the menu turns its dim layer on, and each menu button turns it off
 * after showing its target screen; screens such as the refinement screen turn it back on when they
 * hide. Closing through Back, a backdrop tap or the close button also shows the mission-clear UI.
 */
using UnityEngine;

public class EvriViaUIInvenMenu : EvriViaUI 
{
    public GameObject _gofirstLayer;
	public GameObject goButtonOpen;
	public GameObject goButtonClose;
    /// <summary>
    /// The menu appears with a fade-and-scale effect.
    /// </summary>
    public override EvriViaUI.ShowEffect showEff
    {
        get
        {
            return ShowEffect.FadeScale;
        }
    }
	public override void Back()
	{
		base.Back(); Hide();
		
		SoundManager.PlaySFX("WindowClose");
		// The mission-clear UI is shown after every close of this menu.
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Mission_MissionClear);
	}
	
	public override void Show()
	{
		base.Show();
        ActiveBlackLayer();
	}

    public override void InitData()
    {
        base.InitData();

        Transform target = null;

        // The top and bottom strips of the dim layer and the background sprite all close the menu
        // when tapped.
        target = gameObject.transform.FindChild("BlackLayer/Sprite_Top");
        UIEventListener.Get(target.gameObject).onClick = (GameObject go) =>
        {
            Back();
        };
        target = gameObject.transform.FindChild("BlackLayer/Sprite_Bot");
        UIEventListener.Get(target.gameObject).onClick = (GameObject go) =>
        {
            Back();
        };


		target = gameObject.transform.FindChild("Sprite_BackBG");
		UIEventListener.Get(target.gameObject).onClick = (GameObject go) =>
		{
			Back();
		};
		// 튜토리얼 완료 여부에 따라 버튼 표시. 
		bool b = DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.Quest1_6);

		// The open button appears only once tutorial step Quest1_6 is complete; until then the
		// close button is shown in its place.
		goButtonOpen.SetActive( b );
		goButtonClose.SetActive( !b );
	}

    /// <summary>
    /// The default of true turns the dim layer on; menu buttons pass false when they open another
    /// screen.
    /// </summary>
    public void ActiveBlackLayer(bool isActive = true)
    {
        _gofirstLayer.SetActive(isActive);
    }


    public void OnWearButton()
    {      
        SoundManager.PlaySFX("Snd_UI_Button_Click");


        // The equipment, sell and booster buttons all open the same inventory UI, differing only
        // in the tab chosen: EQUIP, ALL or ETC.
        Inventory inven = (Inventory)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Inventory);
        inven.ChangeTab(Inventory.TAB.EQUIP);

        ActiveBlackLayer(false);
    }

    public void OnMakeBUtton()
    {
        // The scroll list is fetched before the craft screen opens. On success it is stored in
        // DataManager, the dim layer is turned off and the craft screen shown; on failure the dim
        // layer stays on and the code goes to the shared error handler.
        NetworkManager.ListScroll(DataManager.instance.UdUserInfo.sNo,
            (NetworkManager.APIRequest req, NetworkManager.APIResponse res) =>
            {
                NetworkManager.ListScrollResult result = res.GetData<NetworkManager.ListScrollResult>();

                if (result.Code.Equals("0"))
                {
                    SoundManager.PlaySFX("Snd_UI_Button_Click");

					
                    ActiveBlackLayer(false);


                    DataManager.instance.InitUdScrollInfo(result.UdScroll);

                    EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_CraftItem);
                }
                else
                {
                    NetworkManager.APIError(result.Code);
                }
            }
        );
    }

    public void OnUpgradeBUtton()
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_ItemUpgradeSelect);
        ActiveBlackLayer(false);
    }

    public void OnSellBUtton()
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");


        Inventory inven = (Inventory)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Inventory);
        inven.ChangeTab(Inventory.TAB.ALL);

        ActiveBlackLayer(false);
    }

    public void OnCloseButton()
    {
        Back();
    }

    public void OnBooster()
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");


        Inventory inven = (Inventory)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Inventory);
        inven.ChangeTab(Inventory.TAB.ETC);

        ActiveBlackLayer(false);
    }

    public void OnItemRefine()
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_ItemRefinement);
        ActiveBlackLayer(false);
    }

    public void OnBtnWear()
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");
        EvriViaUI wearPopup = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_EquipItem);
        ActiveBlackLayer(false);
    }
}

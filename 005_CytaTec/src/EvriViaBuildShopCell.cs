/*
 * Fills one build-shop cell through inspector-bound fields. It shows name, build time as hh:mm:ss,
 * image, new marker, cost and the built count against the current rank's cap. Cost shows gold when
 * goldCost is nonzero and diamonds otherwise, using plain sprite names instead of atlas-loaded
 * icons. The built count comes from the town manager and the cap from the limit row matching the
 * player's rank, for example "2/4".
 */
using UnityEngine;


public class EvriViaBuildShopCell : MonoBehaviour
{
	public UILabel lblName;

	public UILabel lblConstructionTime;

	public GameObject goNew;

	public UI2DSprite spriteBuildImg;

	public GameObject goButton1;

	public GameObject goButton2;

	public UILabel lblBuildNumber;

	public UISprite spriteCost;

	public UILabel lblCost;

	public void Set(int structureId)
	{
		// 마켓 정보
		GdTownMarket gdTownMarket = DataManager.instance.GdTownMarketInfo[structureId];
		// 구조물 정보
		GdTownStructure gdTownstructure = DataManager.instance.GdTownStructureInfo[structureId];
		// 구조물 제한 정보
		GdTownStructureLimit gdTownStructureLimit = DataManager.instance.GdTownStructureLimitInfo[structureId];
		

		// 자신의 등급
		int myRank = DataManager.instance.UdUserInfo.userRank;


		// 텍스트 처리
		lblName.text = gdTownMarket.structureName; 

		// ConstructionTime
		int hours = gdTownstructure.buildUpTime/3600;
		int mins = gdTownstructure.buildUpTime%3600/60;
		int seconds = gdTownstructure.buildUpTime%60;	
		

		lblConstructionTime.text = string.Format("{0:00}:{1:00}:{2:00}", hours, mins, seconds);


		// Img
		spriteBuildImg.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasBuild(string.Format("Ui_Nb_{0}",gdTownstructure.structureObjName));



		// New
		goNew.SetActive( Global.dicTownMarketNewObj.ContainsKey(gdTownstructure.id) );


		string spriteName = string.Empty;

		int cost = 0;
		if(gdTownMarket.goldCost != 0)
		{
			spriteName = "Icon_gold";
			cost = gdTownMarket.goldCost;
		}
		else
		{
			spriteName = "Icon_diamond";
			cost = gdTownMarket.diaCost;
		}
	
		spriteCost.spriteName = spriteName;

		lblCost.text = cost.ToString("N0");



		// 건물 숫자 표시
		EvriViaTownMgr townMgr = (EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town) as EvriViaTownMgr);
		int buildingCount = townMgr.GetBuidlingCount(gdTownstructure.id);
		GdTownStructureLimit[] gdTownStructureLimits = GdTownStructureLimit.GetStructureInfo(gdTownstructure.id);
		
		GdTownStructureLimit limit = GdTownStructureLimit.GetLimit(gdTownstructure.id, myRank, gdTownStructureLimits);
		int maxBuyCount = limit.maxBuyCount;

		lblBuildNumber.text = string.Format("{0}/{1}", buildingCount, maxBuyCount);
			
	}
}

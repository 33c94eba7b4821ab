/*
 * Holds banner table rows and returns the active ones for one banner type, ordered by
 * DisplayOrder.
 */
using System;
using System.Collections.Generic;

public struct GdBannerOption : GdBase
{
	public int id { get; set; }
    public string FileName { get; set; }
    public int bannerType { get; set; }
    public int LandingType { get; set; }
	public string LandingPoint { get; set; }
	public int DisplayOrder { get; set; }
    public int HoldingTime { get; set; }
    public int Active { get; set; }

	/// <summary>
	/// Shared ascending DisplayOrder comparer, so sorting doesn't build a new delegate on each
	/// call.
	/// </summary>
	private static Comparison<GdBannerOption> s_OrderComparer = delegate(GdBannerOption a, GdBannerOption b) { return a.DisplayOrder.CompareTo(b.DisplayOrder); };

	public enum BannerOption
	{
		None = 0,
		Town = 1,
		GachaMain = 2,
		Gacha = 3,
	}

	public static GdBannerOption[] GetBannerOptionList(int bannerType)
	{
		List<GdBannerOption> list = new List<GdBannerOption>();
		for(int i = 0; i < DataManager.instance.GdBannerOptionInfo.Count; i++)
		{
			GdBannerOption gdbannerOption = DataManager.instance.GdBannerOptionInfo.list[i];
			// Only rows whose Active equals exactly 1 are kept; any other value hides the banner.
			if(gdbannerOption.bannerType == bannerType && gdbannerOption.Active == 1)
			{
				list.Add(gdbannerOption);
			}
		}
		list.Sort(s_OrderComparer);
		return list.ToArray();
	}
}

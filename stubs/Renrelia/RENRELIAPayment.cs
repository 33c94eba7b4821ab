// Stands in for the platform plugin's billing (RENRELIAPayment, RENRELIAItemDelivery): the store
// lists the game's products (its store rows, GdStoreDia: the store's product id itemCode, the game's
// item id and amount, the row's price in the device region's currency), and a purchase ends unpaid
// unless Paid was set by a test's own call. A paid purchase leaves one item delivery to collect.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class RENRELIAPaymentItemInfo
{
	private readonly string itemId;
	private readonly int quantity;

	public RENRELIAPaymentItemInfo(string itemId, int quantity)
	{
		this.itemId = itemId;
		this.quantity = quantity;
	}

	public string GetItemID()
	{
		return itemId;
	}

	public int GetItemQuantity()
	{
		return quantity;
	}
}

public class RENRELIAPaymentProductInfo
{
	private readonly string productId;
	private readonly string currency;
	private readonly double price;
	private readonly List<RENRELIAPaymentItemInfo> items;

	public RENRELIAPaymentProductInfo(string productId, string currency, double price, List<RENRELIAPaymentItemInfo> items)
	{
		this.productId = productId;
		this.currency = currency;
		this.price = price;
		this.items = items;
	}

	public string GetProductID()
	{
		return productId;
	}

	public string GetCurrency()
	{
		return currency;
	}

	public double GetPrice()
	{
		return price;
	}

	public List<RENRELIAPaymentItemInfo> GetItemInfoList()
	{
		return items;
	}
}

public class GoogleProductInfo
{
	public string mProductId;
	public string mPrice;
}

public static class RENRELIAPayment
{
	public const int RESULT_NOT_PAID = 1;

	public interface RENRELIAProductInfosCB
	{
		void onProductInfos(List<RENRELIAPaymentProductInfo> productInfos, RENRELIAResult result);
	}

	public interface RENRELIAGoogleProductInfoCB
	{
		void onProductInfos(List<GoogleProductInfo> googleProductInfoList);
	}

	public interface RENRELIAPurchaseCB
	{
		void OnPurchase(RENRELIAResult result);
	}

	/// <summary>
	/// Whether purchases are paid. False: only a test's own call sets it.
	/// </summary>
	public static bool Paid { get; set; }

	public static readonly List<string> Purchases = new List<string>();

	private static long lastTransactionId;

	/// <summary>
	/// The store's products: one for each of the game's store rows.
	/// </summary>
	static List<RENRELIAPaymentProductInfo> Products()
	{
		string currency = RegionInfo.CurrentRegion.ISOCurrencySymbol;
		return (DataManager.instance.GdStoreDiaInfo.list ?? new GdStoreDia[0]).Select(row => new RENRELIAPaymentProductInfo(row.itemCode, currency, row.price,
			new List<RENRELIAPaymentItemInfo> { new RENRELIAPaymentItemInfo(row.itemId, row.amount) })).ToList();
	}

	public static void LoadProductInfos(RENRELIAProductInfosCB callback)
	{
		callback.onProductInfos(Products(), new RENRELIAResult("", 0, 0, null));
	}

	/// <summary>
	/// One entry per asked product the store has, priced as "currency price".
	/// </summary>
	public static void LoadGoogleIabProductInfos(List<string> productIds, RENRELIAGoogleProductInfoCB callback)
	{
		List<GoogleProductInfo> infos = new List<GoogleProductInfo>();
		List<RENRELIAPaymentProductInfo> products = Products();
		foreach (string productId in productIds)
		{
			RENRELIAPaymentProductInfo product = products.Find(p => p.GetProductID() == productId);
			if (product != null)
				infos.Add(new GoogleProductInfo { mProductId = productId, mPrice = string.Format("{0} {1:0.##}", product.GetCurrency(), product.GetPrice()) });
		}
		callback.onProductInfos(infos);
	}

	public static void Purchase(string productId, RENRELIAPurchaseCB callback)
	{
		Purchases.Add(productId);
		if (!Paid)
		{
			callback.OnPurchase(new RENRELIAResult("The purchase was not paid.", RESULT_NOT_PAID, 0, null));
			return;
		}
		RENRELIAItemDelivery.Pending.Add(++lastTransactionId);
		callback.OnPurchase(new RENRELIAResult("", 0, 0, null));
	}
}

public static class RENRELIAItemDelivery
{
	public class RENRELIAItemInfo
	{
	}

	public interface RENRELIARequestItemDeliveryCB
	{
		void OnRequestItemDelivery(RENRELIAResult result, long transactionId, List<RENRELIAItemInfo> itemInfoList, string receipt);
	}

	/// <summary>
	/// Transaction ids of paid purchases not yet delivered.
	/// </summary>
	public static readonly List<long> Pending = new List<long>();

	public static int Requests { get; private set; }

	public static void RequestItemDelivery(RENRELIARequestItemDeliveryCB callback)
	{
		Requests++;
		if (Pending.Count == 0)
		{
			callback.OnRequestItemDelivery(new RENRELIAResult("No item to deliver.", RENRELIAPayment.RESULT_NOT_PAID, 0, null), 0, new List<RENRELIAItemInfo>(), null);
			return;
		}
		long transactionId = Pending[0];
		Pending.RemoveAt(0);
		callback.OnRequestItemDelivery(new RENRELIAResult("", 0, 0, null), transactionId, new List<RENRELIAItemInfo>(), "");
	}
}

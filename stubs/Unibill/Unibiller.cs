// Stand-in for the Unibill billing plug-in: no store here, so every purchase is answered as failed (not paid).
using System;
using UnityEngine;

public class PurchasableItem
{
	public string Id { get; private set; }

	public PurchasableItem(string id) { Id = id; }
}

public static class Unibiller
{
	public static event Action<PurchasableItem> onPurchaseComplete;
	public static event Action<PurchasableItem> onPurchaseFailed;
	public static event Action<PurchasableItem> onPurchaseCancelled;

	public static PurchasableItem GetPurchasableItemById(string id) { return new PurchasableItem(id); }

	public static void initiatePurchase(PurchasableItem item)
	{
		Debug.Log("Unibiller: " + item.Id + " not paid");
		if (onPurchaseFailed != null) onPurchaseFailed(item);
	}
}

// Stand-in for the Unibill billing plug-in: no store here, so every purchase is answered as failed (not paid),
// on a later frame, as a store answers.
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
		GameObject store = new GameObject("Unibiller");
		UnityEngine.Object.DontDestroyOnLoad(store);
		store.AddComponent<Answer>().item = item;
	}

	// the store's answer, on the frame after the purchase began
	class Answer : MonoBehaviour
	{
		public PurchasableItem item;

		void Update()
		{
			Debug.Log("Unibiller: " + item.Id + " not paid");
			if (onPurchaseFailed != null) onPurchaseFailed(item);
			Destroy(gameObject);
		}
	}
}

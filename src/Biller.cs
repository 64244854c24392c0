using UnityEngine;
using System.Collections;

// In-app purchases through the store's billing. GameBiller adds this component, which
// listens for the store's answers; only the store can report a purchase as paid.
public class Biller : MonoBehaviour
{
	public class PurchaseResult
	{
		public bool isSuccess;
		public string msg;
	}

	// The purchase waiting for the store's answer; one at a time.
	private static PurchaseResult pending;

	void Awake()
	{
		Unibiller.onPurchaseComplete += OnPurchaseComplete;
		Unibiller.onPurchaseFailed += OnPurchaseFailed;
		Unibiller.onPurchaseCancelled += OnPurchaseCancelled;
	}

	void OnDestroy()
	{
		Unibiller.onPurchaseComplete -= OnPurchaseComplete;
		Unibiller.onPurchaseFailed -= OnPurchaseFailed;
		Unibiller.onPurchaseCancelled -= OnPurchaseCancelled;
	}

	// Ends when the store has answered; result then holds the outcome.
	public static IEnumerator Purchase(string productId, PurchaseResult result)
	{
		pending = result;
		Unibiller.initiatePurchase(Unibiller.GetPurchasableItemById(productId));
		while (pending == result)
			yield return null;
	}

	static void Finish(bool success, string msg)
	{
		pending.isSuccess = success;
		pending.msg = msg;
		pending = null;
	}

	static void OnPurchaseComplete(PurchasableItem item)
	{
		Finish(true, string.Empty);
	}

	// GameBiller tells a cancel apart by this message.
	static void OnPurchaseFailed(PurchasableItem item)
	{
		Finish(false, "state FAILED");
	}

	static void OnPurchaseCancelled(PurchasableItem item)
	{
		Finish(false, "state CANCEL");
	}
}

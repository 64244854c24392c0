/*
 * Handles in-app purchases for the lobby through static state. Refresh fetches product records
 * from the server and keeps only those that also appear in the store inventory in ClientData,
 * stamping each with its store price. The purchase coroutines run Biller.Purchase, reload user
 * data on success and show a result message. GetBuyCount loads per-product counts into
 * GemBuyCounts. Nested coroutines are pumped by hand with MoveNext, so they run inside the
 * caller's coroutine. data stays null until Refresh succeeds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System;

public class GameBiller:MonoBehaviour
{
	private static Dictionary<string,GameBillerRecord> data;
	private static Biller biller;
	public static BuyGemsPanel parent;
	public static Dictionary<string, int> GemBuyCounts;
	void Start(){
		biller = gameObject.AddComponent<Biller>();
	}
	
	void Update () {
		
	}
	public static Dictionary<string,GameBillerRecord> GetData(){
		return data;
	}
	/// <summary>
	/// Returns null for unknown ids; before Refresh has filled data, the ContainsKey call throws.
	/// </summary>
	public static GameBillerRecord GetData(string productId){
		if(!data.ContainsKey(productId))
			return null;
		return data[productId];
	}
	public static IEnumerator Purchase(string productId){
		LobbyMode.instance.LoadingPanel.Show();
		Debug.Log("purchase "+productId);
		Biller.PurchaseResult result = new Biller.PurchaseResult();
		IEnumerator e = Biller.Purchase(productId,result);
		while(e.MoveNext())
			yield return e.Current;
		// On success, user data is reloaded before the message, so the lobby already shows the new
		// balance.
		if(result.isSuccess)
		{
			Debug.Log("success: ");
			e = LobbyMode.instance.UpdateUserData();
			while(e.MoveNext())
				yield return e.Current;
			// The message text is built from the first item of the product record: its type's
			// caption and its amount.
			LobbyMode.instance.MessageBox.Show("購買成功","獲得"+ Caption.Get(GetData(productId).items[0].type)+" "+GetData(productId).items[0].amount+"顆",null,false);
			
		}
		else 
		{
			
			Debug.Log("error: "+result.msg);
			// Only the exact message "state CANCEL" gets the cancellation text; every other
			// failure shows the generic one.
			if(result.msg.Equals("state CANCEL")){
					LobbyMode.instance.MessageBox.Show("購買失敗","付款動作已取消",null,false);
			}else{
					LobbyMode.instance.MessageBox.Show("購買失敗","some error",null,false);
			}
		}
		LobbyMode.instance.LoadingPanel.Close();
	}
	
	static PurchasableItem GetBillItem(string productId){
		return Unibiller.GetPurchasableItemById(productId);
	}
	
	/// <summary>
	/// Per-instance counter.
	/// </summary>
	private int errorCount = 0;
	
	#region data
	public static IEnumerator Refresh(){
		Dictionary<string,object> param = new Dictionary<string,object>();
		ServerResponseObject response = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("GetPurchaseData",param,response);
		while(e.MoveNext())
			yield return e.Current;
		if(response.IsFailed){
			Debug.Log("response.IsFailed"+response.Result);
			yield break;
		}
		
		// Each key of the server result is a product id mapped to its record.
		var dataResponse = JsonMapper.ToObject<Dictionary<string,GameBillerRecord>>(response.Result);
		e = ClientData.UpdatingBillInventories();
		// Each inner step becomes a one-frame wait; the values the inner coroutine yields are
		// discarded.
		while(e.MoveNext())
			yield return null;
		// Replaced only after both calls have run, so a failed server call leaves the previous
		// data in place.
		data = new Dictionary<string,GameBillerRecord>();
		foreach(var element in dataResponse)
		{
			
			
			// Example: the server returns ids A and B but the inventory lists only A; data then
			// holds only A, with money and moneyStr taken from A's price.
			var bill = ClientData.billInventories.Find(o => {return o.id == element.Key;});

			if(bill == null)
			{
				Debug.LogWarning("cant find productid: "+element.Key);
			}
			else
			{
				element.Value.moneyStr = "NT$"+bill.price.ToString();
				element.Value.money = bill.price;
				data.Add(element.Key,element.Value);
			}
		}
		
	}
	#endregion
	
	public static IEnumerator PurchaseForUIPage(string productId)
	{
		
		Debug.Log("purchase "+productId);
		Biller.PurchaseResult result = new Biller.PurchaseResult();
		IEnumerator e = Biller.Purchase(productId, result);
		while(e.MoveNext())
			yield return e.Current;
		if(result.isSuccess)
		{
			Debug.Log("success: ");
			e = BaseLobbyMode.instance.UpdateUserData();
			while(e.MoveNext())
				yield return e.Current;
            // Any product id containing "gem" gets the gems message; all other products get the
            // service-days message.
            if (productId.Contains("gem"))
            {
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Success"), Caption.Get("GetGems"), null);
            }
            else
            {
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Success"), Caption.Get("GetServiceDay"), null);
            }
			
		}
		else 
		{
			
			Debug.Log("iap_error: "+result.msg);
			// The error message is used as a caption key; when it has no caption, a fallback
			// caption is shown.
			string eMsg = Caption.Get(result.msg);
			
			if(string.IsNullOrEmpty(eMsg))
				eMsg = Caption.Get("error_iap_contact_us");
			BaseLobbyMode.instance.OpenMsg(Caption.Get("TradeFail"), eMsg, null);
		}
	}

	public static IEnumerator GetBuyCount()
	{
		var param = new Dictionary<string, object>();
		ServerResponseObject response = new ServerResponseObject();
		param.Add("UID", ClientData.instance.UserData.UID);
		IEnumerator e = ServerUtil.RESTCall("GetBuyCounts", param, response);
		while (e.MoveNext())
			yield return e.Current;
		if (response.IsFailed)
		{
			Debug.Log("response.IsFailed" + response.Result);
			yield break;
		}

		GemBuyCounts = JsonMapper.ToObject<Dictionary<string, int>>(response.Result);

	}
}

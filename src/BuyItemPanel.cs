/*
 * Lets the player pick how many of one shop entry to buy, then sends the purchase to the server.
 * Setup records the entry and reads how many the player already owns. AmountUp and AmountDown
 * change the count within ownership, stack and wallet limits, and Refresh redraws the total price.
 * A held button works through OnPressAmountUp or OnPressAmountDown, repeated steps in Update, and
 * OnRelease, which also ends a hold whenever a limit is hit. Commit hides the panel and runs
 * BuyItem on the parent, which replaces the cached user data on success.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BuyItemPanel : MonoBehaviour
{
	/// <summary>
	/// Upper bound on owned plus purchased units, checked only for unit purchases.
	/// </summary>
	[HideInInspector]
	public int MaxLimit = 6;

	/// <summary>
	/// Set by the first instance to be enabled, and never cleared.
	/// </summary>
	static BuyItemPanel instance;
	
	/// <summary>
	/// Cap on owned plus purchased count, applied to every item type.
	/// </summary>
	static public int ItemNumLimit = 999;

	private int itemPrice = 99999;

	/// <summary>
	/// Seconds between repeated steps during the first ten repeats of a hold; modifiedRate_Ten is
	/// used after that.
	/// </summary>
	private const float modifiedRate_One = 0.08f;
	private const float modifiedRate_Ten = 0.24f;
	
	/// <summary>
	/// Seconds a button must be held before repeating begins. startPress holds float.MaxValue when
	/// nothing is pressed, so the elapsed time stays negative and Update does nothing.
	/// </summary>
	private float startHoldRange = 0.5f;
	private float startPress = float.MaxValue;

	public UILabel itemNumLabel;
	public UILabel captionLabel;
	public UILabel Title;
	public ItemPanel parent;

	private ShopItemType itemType;
	private int itemID;

	private GameCurrency itemCurrency;

	private int purchaseCount;
	/// <summary>
	/// Count the player already owns. For a unit it is that unit's limit, or -1 when the player has
	/// no such unit.
	/// </summary>
	private int itemCount;

	private bool onHold;
	private float modifiedRate;
	private int modifiedTimes;
	/// <summary>
	/// Step size of the current hold: +1 or -1 from the press handlers, +10 or -10 after ten
	/// repeats, and 0 when released, so single clicks step by one.
	/// </summary>
	private int modifiedRange;
	
	public static BuyItemPanel GetInstance()
	{
		return instance;
	}
	
	public void Setup(ShopItemType type, int id, int price, GameCurrency currency)
	{
		// Every Setup starts again at a count of one.
		purchaseCount = 1;

		if(type == ShopItemType.Item)
		{
			itemCount = ClientData.instance.GetItemNum(id);
		}
		else if(type == ShopItemType.Skill)
		{
			itemCount = ClientData.instance.GetSkillNum(id);
		}
		else if(type == ShopItemType.Unit)
		{
			UnitObject unitObj = ClientData.instance.UserData.units.Find((UnitObject UO)=>{
				return UO.id == id;
			});

			itemCount = unitObj!=null? unitObj.limit : -1;
		}

		itemType = type;
		itemID = id;
		itemPrice = price;
		itemCurrency = currency;

		this.Refresh();
	}

	public void AmountUp()
	{
		int curMoney = 0;

		if(itemCurrency == GameCurrency.Gold)
		{
			curMoney = ClientData.instance.UserData.gold;
		}
		else if(itemCurrency == GameCurrency.Gem)
		{
			curMoney = ClientData.instance.UserData.gem;
		}
		else if(itemCurrency == GameCurrency.Karma)
		{
			curMoney = ClientData.instance.UserData.karma;
		}

		// A range of 0 means a single click; otherwise it is a held step.
		purchaseCount = modifiedRange == 0? purchaseCount+1 : purchaseCount+modifiedRange;

		bool isBouncing = false;

		// The limits are applied in this order, and each may lower the count: units against
		// MaxLimit, all types against ItemNumLimit, then what the player can afford. Example: with
		// 500 gold, a price of 120 and none owned, a count raised to 5 costs 600, so it drops to
		// 500/120 = 4 and bounces.
		if(itemType == ShopItemType.Unit && purchaseCount+itemCount > MaxLimit)
		{
			purchaseCount = MaxLimit - itemCount;
			isBouncing = true;
		}

		if(purchaseCount+itemCount > ItemNumLimit)
		{
			purchaseCount = ItemNumLimit - itemCount;
			isBouncing = true;
		}
		
		if(purchaseCount * itemPrice > curMoney)
		{
			purchaseCount = curMoney/itemPrice;
			isBouncing = true;
		}
		
		// Any clamp that falls below one, such as when the player cannot afford even one, is
		// raised back to one.
		if(purchaseCount < 1)
		{
			purchaseCount = 1;
			isBouncing = true;
		}

		this.Refresh();

		// A bounce stops any hold so repeats don't keep hitting the limit, and it plays a
		// different sound.
		if(isBouncing)
		{
			this.OnRelease();
			SystemSFX.GetInstance().Play("SFX/System/select");
		}
		else
		{
			SystemSFX.GetInstance().Play("SFX/System/tip");
		}
	}

	public void AmountDown()
	{
		// Mathf.Abs is used because a held down step keeps a negative range.
		purchaseCount = modifiedRange == 0? purchaseCount-1 : purchaseCount-Mathf.Abs(modifiedRange);
		
		bool isBouncing = false;

		if(purchaseCount<1)
		{
			purchaseCount = 1;
			isBouncing = true;
		}

		this.Refresh();
		
		if(isBouncing)
		{
			this.OnRelease();
			SystemSFX.GetInstance().Play("SFX/System/select");
		}
		else
		{
			SystemSFX.GetInstance().Play("SFX/System/tip");
		}
	}

	public void Refresh()
	{
		string content = string.Empty; 
		if(this.itemCurrency == GameCurrency.Karma)
		{
			Title.text = Caption.Get("KarmaPurchaseItem");
			content = Caption.Get("KarmaBuyCaption");
		}
		else
		{
			Title.text = LanguageLoader.GetInstance().GetCaption("BuyItemTitle");
			content = LanguageLoader.GetInstance().GetCaption("BuyItemCaption");
		}
		string priceType = LanguageLoader.GetInstance().GetCaption(itemCurrency.ToString());
		
		// The caption format takes the total price as argument 0 and the currency's caption as
		// argument 1.
		captionLabel.text = string.Format(content, purchaseCount*itemPrice, priceType);
		itemNumLabel.text = purchaseCount.ToString();
	}

	public void Commit()
	{
		SystemSFX.GetInstance().Play("SFX/System/ok");
		// The panel is deactivated first, so the coroutine is started on the parent; it could not
		// run on this object once it is inactive.
		this.gameObject.SetActive(false);
		parent.StartCoroutine( this.BuyItem() );
	}
	
	private IEnumerator BuyItem()
	{
		LobbyMode.instance.LoadingPanel.Show();
		
		Dictionary<string, object> param = new Dictionary<string, object>();
		
		// Request fields for the purchase; buyKPItem is added only for karma purchases.
		param.Add("UID", ClientData.instance.LocalDataCache.seqID);
		param.Add("itemType", (int)itemType);
		param.Add("itemID", itemID);
		param.Add("itemCount", purchaseCount);
		if(itemCurrency == GameCurrency.Karma)
		{
			param.Add("buyKPItem", true);
		}

		ServerResponseObject SRO = new ServerResponseObject();
		
		IEnumerator restCall = ServerUtil.RESTCall("BuyStuff", param, SRO);
		// Steps the REST call by hand and passes on each value it yields, so the request runs
		// within this coroutine.
		while(restCall.MoveNext())
		{
			yield return restCall.Current;
		}
		
		LobbyMode.instance.LoadingPanel.Close();
		
		if(SRO.IsFailed)
		{
			// A lost connection returns to scene 0 once the message box is dismissed.
			if(SRO.IsDisconnect)
			{
				LobbyMode.instance.MessageBox.Show(Caption.Get("Error"), Caption.Get("Net_Error"), (GameObject go)=>{
					Application.LoadLevel(0);
				});
			}
			else
			{
				LobbyMode.instance.MessageBox.Show("Error", Caption.Get("error_WithCode", SRO.Result));
			}
		}
		else if(SRO.Result.StartsWith("error_"))
		{
			// A result that starts with "error_" is itself a caption key for the message.
			LobbyMode.instance.MessageBox.Show("Error", Caption.Get(SRO.Result));
		}
		else
		{
			SystemSFX.GetInstance().Play("SFX/cash");
			
			// The old unit library is kept on the gift panel before UserData is replaced by the
			// parsed server result.
			LobbyMode.instance.giftPanel.oldUnitLibrary = ClientData.instance.UserData.unitsLibrary;
			ClientData.instance.UserData = LitJson.JsonMapper.ToObject<UserDataObject>(SRO.Result);

			if(itemCurrency == GameCurrency.Karma)
			{
				string successResponse = string.Format(Caption.Get("KarmaBuySuccess"), Caption.Get((itemType==ShopItemType.Unit? "unit" : itemType.ToString())+"_"+itemID));

				// Only karma-bought units go through the gift queue: queue them, preload their
				// assets while refreshing the progress text every 0.1 s, then after half a second
				// let the gift panel process the queue.
				if(itemType == ShopItemType.Unit)
				{
					this.UnitShopQueue();

					CoroutineHub.GetInstance().StartCoroutine( AssetManager.GetInstance().PreLoadRecevieAllGifts(LobbyMode.instance.giftPanel) );

					LobbyMode.instance.UpdateWindowObject.Message(Caption.Get("pre_download_data"));
					LobbyMode.instance.UpdateWindowObject.Open();
					while(true)
					{
						yield return new WaitForSeconds(0.1f);
						if(AssetManager.GetInstance().DoneLoading())
						{
							break;
						}
						LobbyMode.instance.UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString());
					}
					LobbyMode.instance.UpdateWindowObject.Close();

					yield return new WaitForSeconds(0.5f);

					LobbyMode.instance.giftPanel.CheckUnitQueue();
				}
			}
		}
	
		yield break;
	}

	public void UnitShopQueue()
	{
		// A negative item ID leaves the gift panel's queue and counts untouched.
		if(itemID<0)
		{
			return;
		}

		// Both collections are replaced, not appended to. The loops enqueue itemID purchaseCount
		// times and then count each ID, so buying 3 of unit 12 leaves the queue as 12,12,12 and
		// limitCount as {12: 3}.
		LobbyMode.instance.giftPanel.limitCount = new Dictionary<int, int>();
		LobbyMode.instance.giftPanel.unitQueue = new Queue<int>();
		for(int i=0; i<purchaseCount; i++)
		{
			LobbyMode.instance.giftPanel.unitQueue.Enqueue(itemID);
		}
		
		foreach(int unitID in LobbyMode.instance.giftPanel.unitQueue)
		{
			if(!LobbyMode.instance.giftPanel.limitCount.ContainsKey(unitID))
			{
				LobbyMode.instance.giftPanel.limitCount.Add(unitID, 1);
			}
			else
			{
				LobbyMode.instance.giftPanel.limitCount[unitID]++;
			}
		}
	}
    
    private void Awake()
    {

    }
    
    // Update is called once per frame
    private void Update()
    {
		// Holding starts 0.5 s after a press. The first step follows at once, because that elapsed
		// time already exceeds modifiedRate.
		if(!this.onHold && Time.realtimeSinceStartup - this.startPress >= this.startHoldRange)
		{
			this.onHold = true;
		}
		
		if(this.onHold && Time.realtimeSinceStartup - this.startPress >= this.modifiedRate)
		{
			// Restarting startPress times the next step from now. After more than ten repeats the
			// interval grows to 0.24 s and each step becomes ten, starting with the eleventh step.
			this.startPress = Time.realtimeSinceStartup;
			this.modifiedTimes++;
			if(this.modifiedTimes > 10)
			{
				this.modifiedRate = BuyItemPanel.modifiedRate_Ten;
			}

			if(this.modifiedRange > 0)
			{
				if(this.modifiedTimes > 10)
				{
					this.modifiedRange = 10;
				}
				this.AmountUp();
			}
			else if(this.modifiedRange < 0)
			{
				if(this.modifiedTimes > 10)
				{
					this.modifiedRange = -10;
				}
				this.AmountDown();
			}
		}
    }
	
	void OnEnable()
    {
        if (instance == null)
        {
            instance = this;
        }
		else
		{
			SystemSFX.GetInstance().Play("SFX/System/tip");
		}
    }
	
	public void Close()
	{
		SystemSFX.GetInstance().Play("SFX/System/cancel");
		this.gameObject.SetActive(false);
	}

	public void OnPressAmountUp()
	{
		this.startPress = Time.realtimeSinceStartup;
		this.modifiedTimes = 0;

		this.modifiedRange = 1;
		this.modifiedRate = BuyItemPanel.modifiedRate_One;
	}

	public void OnPressAmountDown()
	{
		this.startPress = Time.realtimeSinceStartup;
		this.modifiedTimes = 0;

		this.modifiedRange = -1;
		this.modifiedRate = BuyItemPanel.modifiedRate_One;
	}

	public void OnRelease()
	{
		// Moving startPress to float.MaxValue stops Update from stepping until the next press.
		this.startPress = float.MaxValue;
		this.onHold = false;

		this.modifiedTimes = 0;
		this.modifiedRange = 0;
	}
}

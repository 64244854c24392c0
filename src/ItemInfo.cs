/*
 * Handles one clickable card in the lobby item screen, which can be a shop offer, an owned item,
 * an owned skill, or a skill choice for a unit. The card's flags, which its creator sets after
 * instantiating the prefab, decide what a click does. It can open the purchase panel after limit
 * checks, swap a unit's skill slot and commit the change, ask to confirm using an item, or apply
 * the selected item to a skill. Server changes run through the UseItem and CommitSkill coroutines,
 * which wrap ServerUtil.RESTCall and report errors through ShowFailure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;


public class ItemInfo : MonoBehaviour
{
	// shopitem info
	public ShopItemType	itemType;		// item type
	/// <summary>
	/// The 99999 default stays only on cards that no shop list overwrites.
	/// </summary>
	public int			itemPrice = 99999;// item price
	public GameCurrency itemCurrency;	// currency
	public int			itemId;			//item id
	
	public UILabel itemName;
	public UILabel itemAmount;
	public UILabel info;
	public UILabel star;
	
	[HideInInspector]
	public bool isShopItem=false;
	public bool IsSkillSelector;
	public bool IsFragmentSkill;
	/// <summary>
	/// Holds a unit's three skill slots, captured just before a slot is overwritten, so CommitSkill
	/// can restore them.
	/// </summary>
	private int[] previousSkills;
	[HideInInspector]
	public int MaxLimit = 6;
	[HideInInspector]
	public int MaxUnits = 30;
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	void OnEnable ()
	{
		// Read again on every enable, so the default of 30 only applies until the card is first
		// enabled.
		MaxUnits = ClientData.instance.UserData.unitCap;
	}

	/// <summary>
	/// The branches are checked in a fixed order: isShopItem first, then IsSkillSelector, then
	/// itemType. A card with several flags set only takes the first branch that matches.
	/// </summary>
	public void onItemClick()
	{
		if (isShopItem)
		{
			int ownedNum = 0;
			if (itemType == ShopItemType.Item)
			{
				ownedNum = ClientData.instance.GetItemNum(itemId);
			}
			else if (itemType == ShopItemType.Skill)
			{
				ownedNum = ClientData.instance.GetSkillNum(itemId);
			}
			else if (itemType == ShopItemType.Unit)
			{
				UnitObject ownedUnit = ClientData.instance.UserData.units.Find(UO => UO.id == itemId);
				// A value of -1 marks a unit the player does not own. Otherwise the unit's limit
				// counts as the owned number.
				ownedNum = ownedUnit != null ? ownedUnit.limit : -1;
			}

			bool blocked = false;
			string warning = string.Empty;
			// An item or skill is blocked once the player already holds BuyItemPanel.ItemNumLimit
			// or more of it.
			if (itemType != ShopItemType.Unit && ownedNum >= BuyItemPanel.ItemNumLimit)
			{
				warning = Caption.Get("ReachedItemLimit");
				blocked = true;
			}
			else if (itemType == ShopItemType.Unit)
			{
				// For example, with MaxLimit 6 an owned unit at limit 6 is blocked, while one at
				// limit 5 can still be bought.
				if (ownedNum != -1 && ownedNum >= MaxLimit)
				{
					warning = Caption.Get("error_LotteryMalfunctioned");
					blocked = true;
				}
				else if (ownedNum == -1 && ClientData.instance.UserData.units.Count >= MaxUnits)
				{
					warning = Caption.Get("error_NotEnough_unitCap");
					blocked = true;
				}
			}

			if (blocked)
			{
				SystemSFX.GetInstance().Play("SFX/System/tip");
				LobbyMode.instance.MessageBox.Show(Caption.Get("PurchaseItem"), warning);
			}
			else
			{
				SystemSFX.GetInstance().Play("SFX/System/ok");
				BuyItemPanel.GetInstance().Setup(itemType, itemId, itemPrice, itemCurrency);
				BuyItemPanel.GetInstance().gameObject.SetActive(true);
			}
		}
		else if (IsSkillSelector)
		{
			int index = LobbyMode.instance.SkillSelector.SkillSlot;
			UnitObject unitTemp = ClientData.instance.GetUnit( LobbyMode.instance.SkillSelector.UnitID);
			// The snapshot is taken before any slot is written, so a rollback sees the unit's real
			// prior state.
			previousSkills = new int[] { unitTemp.skill1, unitTemp.skill2, unitTemp.skill3 };
			// A skill is refused only if it sits in one of the other two slots. For example, with
			// slots {5,7,9}, picking 7 for slot 1 is refused, while picking 5 again is accepted.
			if (index == 1 && itemId != unitTemp.skill2 && itemId != unitTemp.skill3)
			{
				unitTemp.skill1 = itemId;
			}
			else if (index == 2 && itemId != unitTemp.skill1 && itemId != unitTemp.skill3)
			{
				unitTemp.skill2 = itemId;
			}
			else if (index == 3 && itemId != unitTemp.skill1 && itemId != unitTemp.skill2)//If the selected skill is equipped, show an MessageBox, do nothing
			{
				unitTemp.skill3 = itemId;
			}
			else
			{
				LobbyMode.instance.MessageBox.Show(Caption.Get("ChangeSkillCaption"), Caption.Get("HasExsistedSkill"));
				return;
			}

			
			// The local unit is changed and shown before the server confirms. CommitSkill reverts
			// it if the call fails.
			TeamPanel.instance.UnitDetailInfo.SetUnitID(LobbyMode.instance.SkillSelector.UnitID);
			LobbyMode.instance.SkillSelector.CloseProcess();
			LobbyMode.instance.StartCoroutine(CommitSkill(unitTemp));
			
		}
		else if (itemType == ShopItemType.Item)
		{
			// A card whose owned count is zero or below ignores the click.
			if (ClientData.instance.GetItemNum(itemId) <= 0)
				return;
			//Click Vitality item
			if (itemId >= 14 && itemId <= 16)
			{
				LobbyMode.instance.TeamPanel.SelectTeam4rd(itemId);
				return;
			}

			// Skill and book
			else if (itemId >= 3 && itemId <= 8)
			{
				LobbyMode.instance.itemPanel.selectItemId = itemId;
				LobbyMode.instance.itemPanel.ShowFloatingPanel();
				return;
			}            
			SystemSFX.GetInstance().Play("SFX/System/ok");

			// Item ids outside both ranges above get a confirmation box, and confirming uses one
			// unit of the item.
			string msg = string.Format(Caption.Get("ConfirmItemUseMsg"), Caption.GetItemCaption(ShopItemType.Item, itemId, CaptionType.Name));
			LobbyMode.instance.MessageBox.Show(Caption.Get("ConfirmItemUseTitle"), msg, delegate(GameObject gameobject)
			                                                                                     {
																										   LobbyMode.instance.StartCoroutine(UseItem(itemId, 1));
																								  		}
			                                                                      , null);
		}
		else if (itemType == ShopItemType.Skill)
		{
			if(IsFragmentSkill)
			{
				// The message names the item stored in itemPanel.selectItemId, because on a
				// fragment card itemId holds the skill id.
				string msg = string.Format(Caption.Get("ConfirmItemUseMsg"), Caption.GetItemCaption(ShopItemType.Item, LobbyMode.instance.itemPanel.selectItemId, CaptionType.Name));
				SystemSFX.GetInstance ().Play ("SFX/System/ok");
				LobbyMode.instance.MessageBox.Show (Caption.Get ("ConfirmItemUseTitle"), msg, delegate(GameObject gameobject)
				{
					UseFragment (itemId, LobbyMode.instance.itemPanel.selectItemId);
				}
				                                   , null);
				return;
			}
			else
				return;
		}
	}

	public void UseEXPBook(int unitID, int itemID)
	{
		UnitDataObject unitDataObject = ClientData.GetUnitData(unitID);
		UnitObject unitObject = ClientData.instance.UserData.units.Find(uo => uo.id == unitID);

		if (unitObject == null || unitDataObject == null)
		{
			Debug.LogError(" ????? wrong unit id");
			return;
		}

		// The level cap rises by 5 per limit point. For example, levelCap 40 with limit 2 gives
		// 50, so a unit at level 50 is refused.
		if(unitObject.lv >= (unitDataObject.levelCap + (unitObject.limit*5)))
		{
			StartCoroutine( GiveUseEXPBookCallBack(Caption.Get("Warning"), Caption.Get("error_MaxiuxmUnitLevel")));
			return;
		}
		CoroutineHub.GetInstance().StartCoroutine(UseItem(itemID, 1, unitID, -1));
	}

	/// <summary>
	/// Shows the loading panel for 0.3 seconds, then opens the message box and closes the loading
	/// panel.
	/// </summary>
	IEnumerator GiveUseEXPBookCallBack(string title, string msg, MessageBox.Callback ok=null )
	{
		LobbyMode.instance.LoadingPanel.Show();
		yield return new WaitForSeconds(0.3f);

		LobbyMode.instance.MessageBox.Show(title,msg,ok);
		LobbyMode.instance.LoadingPanel.Close();
	}

	public void UseFragment(int skillID, int itemID)
	{
		SkillObject skillObject = ClientData.instance.GetSkill(skillID);

		if(skillObject == null)
		{
			Debug.LogError(" ??? can't find skill.");
			return;
		}
		// Refused when the skill has no levels left, meaning max level minus current level is 0 or
		// less.
		if(Skill.GetSkill( skillID).GetMaxLv()- skillObject.GetLv() <=0)
		{
			StartCoroutine( GiveUseEXPBookCallBack(Caption.Get("Warning"), Caption.Get("error_MaxiuxmSkillLevel")));
			return;
		}
		CoroutineHub.GetInstance().StartCoroutine(UseItem(itemID, 1, -1, skillID));
	}


	/// <summary>
	/// Sends -1 for whichever of unitID and skillID is unused. On success the whole UserData is
	/// replaced with the returned JSON. The panel refreshes below run whether or not the call
	/// succeeded.
	/// </summary>
	IEnumerator UseItem(int id, int count, int unitID = -1, int skillID = -1)
	{
		LobbyMode.instance.LoadingPanel.Show();
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.LocalDataCache.seqID);
		param.Add("itemID", id);
		param.Add("count", count);
		param.Add("unitID",unitID);
		param.Add("skillID", skillID);
		
		ServerResponseObject SRO = new ServerResponseObject();
		
		IEnumerator call = ServerUtil.RESTCall("UseItem", param, SRO);
		while (call.MoveNext())
			yield return call.Current;
		
		
		if(!ShowFailure(SRO))
		{
			ClientData.instance.UserData = JsonMapper.ToObject<UserDataObject>(SRO.Result);
		}

		// After using an item in the 14–16 range, the team panel closes once none are left.
		// Otherwise an open team panel refreshes its unit info.
		if(id >=14 && id <= 16 && (Item.getItemById(id) == null || ClientData.instance.GetItemNum(id) < 1))
			LobbyMode.instance.TeamPanel.Close();
		else if (LobbyMode.instance.TeamPanel.gameObject.activeSelf)
			LobbyMode.instance.TeamPanel.RefreshUnitInfo();

		// The same rule applies to the 3–8 range and the floating skill panel, which is reopened
		// with fresh levels while items remain.
		if(id >=3 && id <= 8 && (Item.getItemById(id) == null || ClientData.instance.GetItemNum(id) < 1))
			LobbyMode.instance.itemPanel.CloseFloatingPanel();
		else if (LobbyMode.instance.itemPanel.floatingPanel.gameObject.activeSelf)
			LobbyMode.instance.itemPanel.openSkillInFloating();

		// The owned-item list is rebuilt so that counts reflect the new UserData.
		LobbyMode.instance.itemPanel.OpenItemList();
		LobbyMode.instance.LoadingPanel.Close();

	}

	/// <summary>
	/// Sends all three slots for the unit. On failure the previous slots are restored.
	/// </summary>
	private IEnumerator CommitSkill(UnitObject unit)
	{
		// The array is captured now because a later selector click replaces previousSkills with a
		// new array before this call returns.
		int[] previous = previousSkills;
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("skill1", unit.skill1);
		param.Add("skill2", unit.skill2);
		param.Add("skill3", unit.skill3);
		param.Add("UnitID", unit.id);

		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator call = ServerUtil.RESTCall("CommitSkill", param, SRO);
		while (call.MoveNext())
			yield return call.Current;

		// On success the local slots already match what was sent, so nothing more is done.
		if(!ShowFailure(SRO))
			yield break;

		unit.skill1 = previous[0];
		unit.skill2 = previous[1];
		unit.skill3 = previous[2];
		TeamPanel.instance.UnitDetailInfo.SetUnitID(unit.id);
	}

	/// <summary>
	/// Shows the error of a failed call or of an "error_" result, and returns whether there was one.
	/// </summary>
	private static bool ShowFailure(ServerResponseObject SRO)
	{
		// Disconnects get a box whose OK reloads scene index 0. Other failures show the result
		// text inside the error_WithCode caption.
		if(SRO.IsFailed)
		{
			if(SRO.IsDisconnect)
			{
				LobbyMode.instance.MessageBox.Show(Caption.Get("Error"),Caption.Get("Net_Error"),delegate(GameObject go)
				                                                                                 {
				                                                                                    Application.LoadLevel(0);
				                                                                                 },false);
			}
			else
			{
				LobbyMode.instance.MessageBox.Show( "Error", Caption.Get("error_WithCode", SRO.Result));
			}
			return true;
		}
		// A call that did not fail can still return an error key as its result. That key is looked
		// up as a caption.
		if(SRO.Result.StartsWith("error_"))
		{
			LobbyMode.instance.MessageBox.Show(Caption.Get("Error"), Caption.Get(SRO.Result));
			return true;
		}
		return false;
	}
}

/*
 * Runs the lobby panel that lists cards in a scroll grid in four modes: owned items, owned skills,
 * the shop, and the KP shop. Beside the grid is a floating panel that lists the player's skills as
 * targets for an item. Each list method destroys the current cards, instantiates ItemPrefab once
 * per entry, and sets the ItemInfo fields that drive ItemInfo.onItemClick. The two show overloads
 * pick the mode. The area/stage overload enters quest mode, which hides the skill and KP buttons,
 * restricts lists to item ids 0–2, and makes CloseProcess check AP before opening the difficulty
 * panel. Opening and closing animate scale and alpha with HOTween.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class ItemPanel : MonoBehaviour {
	
	/// <summary>
	/// Shows character art loaded from Resources at "UI/shop/&lt;index&gt;".
	/// </summary>
	public UITexture CharacterTexture;
	
	public delegate void Callback(GameObject go);
	/// <summary>
	/// Assigned only by the first OnEnable that finds it null.
	/// </summary>
	private static ItemPanel instance;
	public UILabel panelLabel;
	public BuyItemPanel buyItemPanel;
	public GameObject ItemPrefab;
	public UIGrid ItemGrid;
	public UIScrollView scrollViewUI;
	public UIButton skillButton;
	public UIButton kpShopButton;
	/// <summary>
	/// The callback passed to show or showSkill, invoked by CloseProcess with this panel's
	/// GameObject.
	/// </summary>
	private Callback Close;
	/// <summary>
	/// Blocks a second CloseProcess until the Closing coroutine has finished.
	/// </summary>
	private bool closing;
	public QuestDiffPanel DifficultyPanel;
	
	/// <summary>
	/// AreaID and StageID are set by the quest-mode show overload and used by CloseProcess to look
	/// up the stage's AP cost.
	/// </summary>
	private int AreaID;
	private int StageID;
	
	private Vector3 lastPos;
	/// <summary>
	/// Index of the art currently shown. ChangeCharacter skips reloading and tweening when asked
	/// for the same index.
	/// </summary>
	private int CurrentChar;
	
	private List<ItemInfo> ItemCards = new List<ItemInfo>();
	
	/// <summary>
	/// False means quest mode.
	/// </summary>
	private bool isSkillListEnable=true;
	/// <summary>
	/// FloatingPanel
	/// </summary>
	public UIPanel floatingPanel;
	public UIScrollView floatingScroll;
	public UIGrid floatingGrid;
	public UISprite floatingBG;
	/// <summary>
	/// The owned item chosen before the floating skill list opens. ItemInfo reads it when a
	/// fragment skill card is clicked.
	/// </summary>
	public int selectItemId;
	List<ItemInfo> floatingItemCards = new List<ItemInfo>();
	
	
	/// <summary>
	/// Captured in Awake before any tween moves the texture, so every slide-in ends at the same
	/// place.
	/// </summary>
	private Vector3 originalPosTex;
	
	void Awake(){
		
		originalPosTex = CharacterTexture.transform.localPosition;
	}
	// Use this for initialization
	void Start () {
		
		

	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Fades the texture from alpha 0 to 1 and slides it from 100 units left back to its original
	/// spot, both over 0.5 seconds. For example, an origin x of 200 starts the slide at x 100.
	/// </summary>
	void ChangeCharacter(int i)
	{
		if(CurrentChar == i)
			return;
		
		CurrentChar = i;
		
		CharacterTexture.mainTexture = Resources.Load("UI/shop/"+i.ToString()) as Texture;
		
		
		CharacterTexture.alpha = 0.0f;
		TweenParms parms = new TweenParms();
		parms.Ease(EaseType.EaseInOutSine);
		parms.Prop("alpha",1);
		
		HOTween.To(CharacterTexture,0.5f,parms);
		
		
		
		
		
		parms = new TweenParms();
		CharacterTexture.transform.localPosition = new Vector3(originalPosTex.x-100,originalPosTex.y,originalPosTex.z);
		parms.Prop("localPosition", originalPosTex);
		
		HOTween.To(CharacterTexture.transform,0.5f,parms);
	}
	
	void OnEnable()
	{
		
			
		
		// Reset so that the ChangeCharacter(5) call below always reloads and animates.
		CurrentChar =0;
		
		closing = false;
		if (instance == null)
		{
			instance = this;
		}
		
		if( scrollViewUI == null)
			scrollViewUI = GetComponentInChildren<UIScrollView>();
		
				
		// Toggling the object on and off runs its Awake and OnEnable once while leaving it hidden.
		if( BuyItemPanel.GetInstance() == null)
		{
			buyItemPanel.gameObject.SetActive(true);
			buyItemPanel.gameObject.SetActive(false);
		}
		
		if( QuestDiffPanel.GetInstance() == null)
		{
			DifficultyPanel.gameObject.SetActive(true);
			DifficultyPanel.gameObject.SetActive(false);
		}
		ChangeCharacter(5);
		// The floating panel starts closed on every enable.
		CloseFloatingPanel();
	}
	
	//item 버튼 눌렀을때.
	public void OpenItemList()
	{
		// These public open handlers reset the scroll, play a sound, rebuild the list and set the
		// art. ItemInfo.UseItem also calls this one to refresh counts after an item is used.
		if( scrollViewUI != null)
			scrollViewUI.ResetPosition();
		
		SystemSFX.GetInstance().Play("SFX/System/ok");
		openItemList();
		ChangeCharacter(5);
	}
	//skill 버튼 눌렀을때.
	public void OpenSkillList()
	{
		if( scrollViewUI != null)
			scrollViewUI.ResetPosition();
		
		SystemSFX.GetInstance().Play("SFX/System/ok");
		openSkillList();
		ChangeCharacter(5);
	}
	
	//shop 눌렀을때.
	public void OpenShopList()
	{
		if( scrollViewUI != null)
			scrollViewUI.ResetPosition();
		
		SystemSFX.GetInstance().Play("SFX/System/ok");
		openShopList();
		ChangeCharacter(4);
		LobbyMode.instance.TriggerTutorialEvent("OpenShop", "Tut/Shop", LobbyMode.instance.UICamera.transform);		
		
	}

	//kp 상점.	
	public void OpenKPShopList()
	{
		if( scrollViewUI != null)
			scrollViewUI.ResetPosition();
		
		SystemSFX.GetInstance().Play("SFX/System/ok");
		openKPShopList();
		ChangeCharacter(3);
		LobbyMode.instance.TriggerTutorialEvent("OpenKP", "Tut/KP", LobbyMode.instance.UICamera.transform);		
		
	}	

	//change itempanel's mode to CallQuest
	public void show(Callback closeCallBack)
	{
		// Leaves quest mode and restores the skill and KP shop buttons.
		Close = closeCallBack;
		
		isSkillListEnable = true;
		gameObject.SetActive(true);
		skillButton.gameObject.SetActive(true);
		kpShopButton.gameObject.SetActive(true);
		openItemList();
	}
	
	public void show(Callback closeCallBack, int area, int stage)
	{
		AreaID = area;
		StageID = stage;
		
		isSkillListEnable = false;
		skillButton.gameObject.SetActive(false);
		kpShopButton.gameObject.SetActive(false);
		Close = closeCallBack;
		gameObject.SetActive(true);
		openItemList();
	}
	
	public void showSkill(Callback closeCallBack)
	{
		// Keeps whatever mode the last show call set and opens the item list.
		Close = closeCallBack;
		gameObject.SetActive(true);

		openItemList();
	}
	
	//escape ItemPanel
	public void CloseProcess( )
	{
		// In quest mode, leaving the panel moves on to the quest. For example, with AP 5 and a
		// stage cost of 8 the result is -3, so the AP warning shows instead of the difficulty
		// panel.
		if(isSkillListEnable == false)
		{
			if (ClientData.instance.UserData.GetAP() - QuestObject.GetQuestObject(StageID, AreaID).cost < 0)
			{
				LobbyMode.instance.MessageBox.Show( Caption.Get( "StartQuest"), Caption.Get( "NotEnoughAP"));
			}	
			else
			{
				DifficultyPanel.gameObject.SetActive(true);
				DifficultyPanel.Setup(AreaID, StageID, false);	
			}
		}
		
		if (closing == true)
			return;
		closing = true;		
		SystemSFX.GetInstance().Play("SFX/System/cancel");		
		if( Close != null )
		{
			Close(gameObject);
		}
		
		// The callback has already run by this point, while the close animation starts here.
		StartCoroutine("Closing");
	}
	
	/// <summary>
	/// Cards are destroyed at once, and the panel shrinks to half scale and fades out over 0.45
	/// seconds. It is then hidden and its scale and alpha restored, so the next open starts full
	/// size and opaque.
	/// </summary>
	IEnumerator Closing()
	{
		clearList();
		TweenParms parms = new TweenParms();
		parms.Prop("localScale", new Vector3(0.5f, 0.5f, 0.5f));
		parms.Ease(EaseType.EaseOutExpo);
		HOTween.To(transform, 0.45f, parms);
		
		
		UIPanel p = GetComponent<UIPanel>();
		parms = new TweenParms();
		parms.Prop("alpha", 0f);
		parms.Ease(EaseType.EaseOutExpo);
		HOTween.To(p, 0.45f, parms);
		
		yield return new WaitForSeconds(0.45f);
		
		gameObject.SetActive(false);
		transform.localScale = new Vector3(1f, 1f, 1f);
		p.alpha = 1f;
		yield return new WaitForSeconds(0.45f);
		
		gameObject.SetActive(false);
		closing = false;
	}
	
	/// <summary>
	/// Destroys every card GameObject in the main grid and empties the tracking list. The floating
	/// list is untouched.
	/// </summary>
	private void clearList()
	{
		foreach (var card in ItemCards)
		{
			Destroy(card.gameObject);
		}
		ItemCards.Clear();
	}
	
	private void openShopList()
	{
		if(isSkillListEnable) {
			panelLabel.text = Caption.Get("PurchaseItem");
		}
		else{
			panelLabel.text = Caption.Get("OnlyBuyAP");
		}

		clearList();
		
		for (int i = 0; i < ClientData.instance.shopContent.Length; i++ )
		{
			ClientData.ShopItem shopItem = ClientData.instance.shopContent[i];
			
			// when buymode is quest
			if( isSkillListEnable == false)
			{
				if( shopItem.type != ShopItemType.Item) continue;
				if( shopItem.id > 2) continue;
			}
			
			GameObject go = Instantiate(ItemPrefab) as GameObject;
			go.transform.parent = ItemGrid.transform;
			go.transform.localScale = new Vector3(1f, 1f, 1f);
			
			ItemInfo card = go.GetComponent<ItemInfo>();
			card.itemId = shopItem.id;
			card.itemPrice = shopItem.price;
			card.itemCurrency = shopItem.currency;
			card.itemType = shopItem.type;
			card.itemName.text = Caption.GetItemCaption(shopItem.type, shopItem.id, CaptionType.Name);
			card.itemAmount.text = Caption.GetPriceCaption(shopItem.price, shopItem.currency);			
			card.info.text = Caption.GetItemCaption(shopItem.type, shopItem.id, CaptionType.Info);
			card.isShopItem=true;

			// Skill cards read "[type] Rare:" followed by one star per rarity point, so Rare 3
			// adds "★★★".
			if(shopItem.type == ShopItemType.Skill)
			{
				Skill skill = Skill.GetSkill(shopItem.id);
				
				var itemStar = skill.Rare;
				
				card.star.text = "["+Caption.GetItemCaption(shopItem.type, (int)skill.skillType, CaptionType.SkillType)+"] "+Caption.Get("Rare")+":";
				
				for (int k=0 ; k < itemStar; k++)
				{
					card.star.text += "★";
				}
				
			}
			else if( shopItem.type == ShopItemType.Item)
			{
				Item item = Item.getItemById(shopItem.id);
				
				var itemStar = item.rare;
				
				card.star.text = string.Empty;
				
				for (int k=0 ; k < itemStar; k++)
				{
					card.star.text += "★";
				}
			}
			
			ItemCards.Add(card);
		}
		
		EnforceResetPosition(true, -23f, false);
	}
	
	/// <summary>
	/// Lists owned skills, skipping any with a count of 0 or no Skill definition. Clicking these
	/// cards does nothing, since they are neither shop nor fragment cards.
	/// </summary>
	void openSkillList()
	{
		panelLabel.text = Caption.Get("SkillPossessed");
		clearList();
		
		int i = 0;

		var skillList = ClientData.instance.UserData.skills;
		foreach (var it in skillList)
		{
			Skill skill = Skill.GetSkill(it.id);

			
			int num = ClientData.instance.GetSkillNum(it.id);
			if( num == 0) continue;
			
			if( skill != null)
			{
				GameObject go = Instantiate(ItemPrefab) as GameObject;
				go.transform.parent = ItemGrid.transform;
				go.transform.localScale = new Vector3(1f, 1f, 1f);
				
				ItemInfo card = go.GetComponent<ItemInfo>();
				card.itemId = it.id;
				card.itemName.text = Caption.Get( "Skill_"+it.id);
				card.itemAmount.text = "x"+ClientData.instance.GetSkillNum(it.id).ToString();
				
				
				var itemStar = skill.Rare;
				
				card.star.text = "["+Caption.Get( "Skill_Type_"+((int)skill.skillType))+"] "+Caption.Get("Rare")+":";
				
				for (var k=0 ; k < itemStar; k++)
				{
					card.star.text += "★";
				}

				
				card.info.text = Caption.Get( "Skill_Info_"+it.id);
				card.isShopItem=false;
				card.itemType = ShopItemType.Skill;
				
				ItemCards.Add(card);
				i++;
			}
		}
		
		EnforceResetPosition(true, -23f, false);
		
	}
	
	/// <summary>
	/// Walks item ids upward from 0 and stops at the first id with no Item, so any item after a gap
	/// in the ids is never listed.
	/// </summary>
	private void openItemList()
	{
		if(isSkillListEnable){
			panelLabel.text = Caption.Get("ItemPossessed");
		}
		else{
			panelLabel.text = Caption.Get("OnlyUseAP");
		}

		
		clearList();
		
		int i = 0;
		
		Item item = Item.getItemById(i);
		while (item != null)
		{
			// Every skip must advance i before continue, or the same item would be tested forever.
			if( ClientData.instance.GetItemNum(item.id)==0 )
			{
				item = Item.getItemById(++i);
				continue;
			}
			
			// Quest mode keeps only item ids 0, 1 and 2.
			if( isSkillListEnable == false)
				if(Array.Exists(new int[]{0,1,2}, (x) => item.id == x) == false)
			{
				item = Item.getItemById(++i);
				continue;
			}
			GameObject go = Instantiate(ItemPrefab) as GameObject;
			go.transform.parent = ItemGrid.transform;
			go.transform.localScale = new Vector3(1f, 1f, 1f);
			
			ItemInfo card = go.GetComponent<ItemInfo>();
			card.itemId = Item.getItemById(i).id;
			card.itemName.text = Caption.Get( "Item_"+Item.getItemById(i).id);
			card.itemAmount.text = "x"+ClientData.instance.GetItemNum(item.id).ToString();

			var itemStar = item.rare;
			
			card.star.text = string.Empty;
			
			for (int k=0 ; k < itemStar; k++)
			{
				card.star.text += "★";
			}
			
			card.info.text = Caption.Get( "Item_Info_"+Item.getItemById(i).id);
			card.isShopItem=false;
			card.itemType = ShopItemType.Item;
			
			ItemCards.Add(card);
			item = Item.getItemById(++i);
		}
		
		EnforceResetPosition(true, -23f, false);
	}
	

	/// <summary>
	/// Builds KP shop cards for every entry without a quest-mode filter. Items and skills take item
	/// captions, while units take unit captions and their class and title.
	/// </summary>
	private void openKPShopList()
	{
		panelLabel.text = Caption.Get("KarmaPurchaseItem");
		clearList();

		for (int i = 0; i < ClientData.instance.kpShopContent.Length; i++ )
		{
			ClientData.ShopItem shopItem = ClientData.instance.kpShopContent[i];

			//카드 오브젝트 생성
			GameObject go = Instantiate(ItemPrefab) as GameObject;
			go.transform.parent = ItemGrid.transform;
			go.transform.localScale = new Vector3(1f, 1f, 1f);
			
			ItemInfo card = go.GetComponent<ItemInfo>();
			card.itemId = shopItem.id;
			card.itemPrice = shopItem.price;
			card.itemCurrency = shopItem.currency;
			card.itemType = shopItem.type;
			card.itemAmount.text = Caption.GetPriceCaption(shopItem.price, shopItem.currency);			
			card.isShopItem=true;
			
			//스킬 아이템 표시
			if (shopItem.type == ShopItemType.Item || shopItem.type == ShopItemType.Skill)
			{
				card.itemName.text = Caption.GetItemCaption(shopItem.type, shopItem.id, CaptionType.Name);
				card.info.text = Caption.GetItemCaption(shopItem.type, shopItem.id, CaptionType.Info);
			}
			
			if(shopItem.type == ShopItemType.Skill)
			{
				Skill skill = Skill.GetSkill(shopItem.id);
				
				var itemStar = skill.Rare;
				
				card.star.text = "["+Caption.GetItemCaption(shopItem.type, (int)skill.skillType, CaptionType.SkillType)+"] "+Caption.Get("Rare")+":";
				
				for (int k=0 ; k < itemStar; k++)
				{
					card.star.text += "★";
				}
			}

			//유닛 정보 표시
			if(shopItem.type == ShopItemType.Unit)
			{
				UnitDataObject unitData = ClientData.GetUnitData(shopItem.id);
				
				var itemStar = unitData.rare;
				
				card.star.text = Caption.Get("Rare")+":";
				
				for (int k=0 ; k < itemStar; k++)
				{
					card.star.text += "★";
				}
				
				card.itemName.text = Caption.Get("unit_"+shopItem.id.ToString());
				card.info.text = Caption.Get("class_"+unitData._class.ToString()) + " " + Caption.Get("title_"+shopItem.id.ToString());
			}
			
			ItemCards.Add(card);
		}
		
		EnforceResetPosition(true, -23f, false);
	}
	
	
	
	/// <summary>
	/// The y value is floored to a whole number, so -23 stays -23. ResetPosition is skipped when
	/// donotMove is true. The scroll view moves to (0,y) while its clipOffset moves to (0,-y), so
	/// the clipping window stays fixed as the content shifts.
	/// </summary>
	private void EnforceResetPosition(bool donotMove, float finalPositionY = -20, bool bottomObj = false)
	{
		finalPositionY = Mathf.FloorToInt(finalPositionY);
		
		if ( donotMove == false && bottomObj == false)
		{
			// 아래 경로는 스크롤 바의 마지막 위치로 이동하지 않고 그냥 처음 위치로만...!
			scrollViewUI.ResetPosition();	
		}

		HOTween.To(scrollViewUI.transform, 0.5f, new TweenParms().Prop("localPosition", new Vector3(0,finalPositionY,0)).Ease(EaseType.EaseInQuad));
		HOTween.To(scrollViewUI.GetComponent<UIPanel>(), 0.5f, new TweenParms().Prop("clipOffset", new Vector2(0f, -finalPositionY)).Ease(EaseType.EaseInQuad));
		
		// repositionNow lays the grid out on its next update. With bottomObj the layout also
		// happens immediately.
		if( bottomObj == false)
			ItemGrid.repositionNow = true;
		else
		{
			ItemGrid.Reposition();
			ItemGrid.repositionNow = true;			
		}
		
		
	}
	
	
	
	//////////////////////////////////////// FloatingPanel
	
	
	public void ShowFloatingPanel()
	{
		SystemSFX.GetInstance().Play("SFX/System/ok");
		floatingPanel.gameObject.SetActive(true);

		if (floatingScroll != null)
		{
			floatingScroll.ResetPosition();
		}
		
		CoroutineHub.GetInstance().StartCoroutine(showFloatingPanel());
		openSkillInFloating();
	}
	
	
	/// <summary>
	/// Scales up to full size in 0.27 seconds and fades in over 0.45 seconds.
	/// </summary>
	private IEnumerator showFloatingPanel()
	{
		floatingBG.gameObject.SetActive(true);
		TweenParms parms = new TweenParms();
		parms.Prop("localScale", new Vector3(1f, 1f, 1f));
		parms.Ease(EaseType.EaseOutExpo);
		HOTween.To(floatingPanel.gameObject.transform, 0.27f, parms);
		
		
		parms = new TweenParms();
		parms.Prop("alpha", 1f);
		parms.Ease(EaseType.EaseOutExpo);
		HOTween.To(floatingPanel, 0.45f, parms);
		
		yield return new WaitForSeconds(0.45f);	
	}
	
	
	/// <summary>
	/// Runs on CoroutineHub rather than this component. OnEnable calls it too, so the panel closes
	/// whenever the item panel is enabled.
	/// </summary>
	public  void CloseFloatingPanel()
	{
		CoroutineHub.GetInstance().StartCoroutine(closeFloatingPanel());
	}
	
	/// <summary>
	/// Cards are destroyed and the background hidden at once. The panel shrinks and fades for 0.45
	/// seconds, then is deactivated.
	/// </summary>
	IEnumerator closeFloatingPanel()
	{
		clearFloatingList();
		floatingBG.gameObject.SetActive(false);
		TweenParms parms = new TweenParms();
		parms.Prop("localScale", new Vector3(0.5f, 0.5f, 0.5f));
		parms.Ease(EaseType.EaseOutExpo);
		HOTween.To(floatingPanel.gameObject.transform, 0.45f, parms);
		
		parms = new TweenParms();
		parms.Prop("alpha", 0f);
		parms.Ease(EaseType.EaseOutExpo);
		HOTween.To(floatingPanel, 0.45f, parms);
		
		yield return new WaitForSeconds(0.45f);
		
		floatingPanel.gameObject.SetActive(false);
		
	}

	private void clearFloatingList()
	{
		foreach (var card in floatingItemCards)
		{
			Destroy(card.gameObject);
		}
		floatingItemCards.Clear();
	}
	
	/// <summary>
	/// Lists every skill in skillObjs that has a Skill definition, whatever its count, showing
	/// level, element and EXP. IsFragmentSkill sends clicks to the fragment branch of ItemInfo.
	/// UseItem calls this again to show new levels.
	/// </summary>
	public void openSkillInFloating()
	{
		
		clearFloatingList();
		
		var skillList = ClientData.instance.UserData.skillObjs;
		foreach (var it in skillList)
		{
			Skill skill = Skill.GetSkill(it.id);

			if( skill != null)
			{
				GameObject go = Instantiate(ItemPrefab) as GameObject;
				go.transform.parent = floatingGrid.transform;
				go.transform.localScale = new Vector3(1f, 1f, 1f);
				
				ItemInfo card = go.GetComponent<ItemInfo>();
				card.itemId = it.id;
				card.itemName.text = Caption.Get( "Skill_"+it.id);
				
				card.itemAmount.text = "Lv"+it.GetLv();
				
				
				var itemStar = skill.Rare;
				
				card.star.text = "["+Caption.Get( "Skill_Type_"+((int)skill.skillType))+"] ["+Caption.Get( "Element_"+skill.Element)+"] "+Caption.Get("Rare")+":";
				
				for (var k=0 ; k < itemStar; k++)
				{
					card.star.text += "★";
				}
				
				
				card.info.text ="EXP:"+it.GetExp();
				card.isShopItem=false;
				
				card.IsFragmentSkill = true;
				card.itemType = ShopItemType.Skill;

				floatingItemCards.Add(card);
			}
		}
		floatingGrid.repositionNow = true;
	}
}

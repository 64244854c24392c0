// Lobby pages and their editor settings for the Shop jobs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using static Lobby;

public static class LobbyShop
{
	public static readonly KeyValuePair<string, Type>[] Pages = {
		Lobby.P("/gachacontentpage/", typeof(GachaContentPage)),
		Lobby.P("/rightpage/", typeof(SwitchContentPage)),
		Lobby.P("/shoppage/", typeof(TabPage)),
		Lobby.P("/purchaseitempage/", typeof(PurchaseThingsPage)),
		Lobby.P("/purchaseskillpage/", typeof(PurchaseThingsPage)),
		Lobby.P("/karmapurchasepage/", typeof(PurchaseThingsPage)),
		Lobby.P("/purchasegempage/", typeof(PurchaseThingsPage)),
		Lobby.P("/purchasetradeitempage/", typeof(PurchaseThingsPage)),
		Lobby.P("/giftpage/", typeof(TabPage)),
		Lobby.P("/giftcontentpage/", typeof(GiftContentPage)),
		Lobby.P("/clubpage/", typeof(ClubPage)),
		Lobby.P("/snspage/", typeof(TabPage)),
		Lobby.P("/chatroompage/", typeof(ChatRoomPage)),
		Lobby.P("/managefriendspage/", typeof(ManageFriendsPage)),
		Lobby.P("/friendrequestpage/", typeof(ManageFriendsPage)),
		Lobby.P("/searchfriendspage/", typeof(SearchFriendsPage)),
		Lobby.P("/askchangeroommsg/", typeof(MessagePage)),
	};

	// prefab paths whose component is not named by their last segment
	public static void Register()
	{
		Prefabs.ByPath["PurchaseThingsPage.CardPrefab"] = typeof(UnitsCard);
		Prefabs.ByPath["PurchaseThingsPage.ItemPrefab"] = typeof(ItemCard);
		Prefabs.ByPath["PurchaseThingsPage.SkillPrefab"] = typeof(StuffsCard);
		Prefabs.ByPath["PurchaseThingsPage.GemCardPrefab"] = typeof(PurchaseGemCard);
		Prefabs.ByPath["GiftContentPage.giftCardPrefab"] = typeof(GiftsCard);
		Prefabs.ByPath["GiftsCard.ItemPrefab"] = typeof(ItemCard);
		Prefabs.ByPath["GiftsCard.UnitPrefab"] = typeof(UnitsCard);
		Prefabs.ByPath["GiftsCard.SkillPrefab"] = typeof(StuffsCard);
		Prefabs.ByPath["SearchFriendsPage.CardPrefab"] = typeof(FriendCard);
		Prefabs.ByPath["ShopContent.UnitCardPrefab"] = typeof(UnitsCard);
		Prefabs.ByPath["ShopContent.SkillCardPrefab"] = typeof(StuffsCard);
		Prefabs.ByPath["Misc/LetterPrefab"] = typeof(Animator);
		Prefabs.ByPath["GiftPanel.itemPrefab"] = typeof(GiftCard);
		Prefabs.ByPath["ItemPanel.ItemPrefab"] = typeof(ItemInfo);
		Prefabs.ByPath["BuyGemsPanel.ItemPrefab"] = typeof(BuyGemsCards);
		Prefabs.ByPath["LotteryPanel.itemPrefab"] = typeof(LotteryCard);
	}

	// the additive "Gacha" scene: its root holds the reveal; the back button sits in the unit panel
	public static void Gacha()
	{
		SceneBuilder b = new SceneBuilder();
		UIGacha g = b.Add<UIGacha>("UIGachaLevelObject");
		b.Done(() => b.AddUnder<UIButton>(g.CharPanel, "Back"));
	}

	// a wired object of its own under the parent, awake only once the parent shows
	static T Part<T>(Transform parent, string name) where T : Component
	{
		SceneBuilder s = new SceneBuilder(true);
		T c = s.Add<T>(name);
		s.Done(() => c.transform.parent = parent);
		c.gameObject.SetActive(false);
		return c;
	}

	// after the fields are wired, before the scene wakes
	public static void Wired(SceneBuilder b)
	{
		SwitchContentPage right = Page<SwitchContentPage>(b, "/rightpage/");
		right.StatusBase = Part<Portraits>(right.transform, "StatusBase").gameObject;
		right.targetURL = new[] { "/shop/", "/gacha/", "/gift/", "/sns/" };
		right.targetContent = new[] { Part<ShopContent>(right.transform, "shop").gameObject, new GameObject("gacha"),
			Part<GiftsCard>(right.transform, "gift").gameObject, Part<FriendCard>(right.transform, "sns").gameObject };

		foreach (TabPage tab in new[] { "/shoppage/", "/giftpage/", "/snspage/" }.Select(u => Page<TabPage>(b, u)))
			tab.ActiveTab = null;
		TabPage shop = Page<TabPage>(b, "/shoppage/");
		shop.AllTabs = new[] { "/purchaseitempage/", "/purchaseskillpage/", "/karmapurchasepage/", "/purchasegempage/", "/purchasetradeitempage/" }
			.Select(u => (UIFramePage)Page<PurchaseThingsPage>(b, u)).ToList();
		foreach (PurchaseThingsPage p in b.All<PurchaseThingsPage>())
		{
			p.RootTabPage = shop;
			p.RightPage = right;
		}

		Page<TabPage>(b, "/giftpage/").AllTabs = new List<UIFramePage> { Page<GiftContentPage>(b, "/giftcontentpage/"), Page<ClubPage>(b, "/clubpage/") };
		GachaContentPage gacha = Page<GachaContentPage>(b, "/gachacontentpage/");
		GiftContentPage gift = Page<GiftContentPage>(b, "/giftcontentpage/");
		gift.RightPage = gacha.RightPage = right;
		gift.TheScroll.gameObject.AddComponent<UIPanel>();
		gacha.gachaShowWheel.ModelFrame.charModel = null;
		gacha.gachaShowWheel.UnitSprite.gameObject.AddComponent<UIPanel>();

		TabPage sns = Page<TabPage>(b, "/snspage/");
		sns.AllTabs = new List<UIFramePage> { Page<ChatRoomPage>(b, "/chatroompage/"), Page<ManageFriendsPage>(b, "/managefriendspage/"),
			Page<ManageFriendsPage>(b, "/friendrequestpage/"), Page<SearchFriendsPage>(b, "/searchfriendspage/") };
		ChatRoomPage chat = Page<ChatRoomPage>(b, "/chatroompage/");
		chat.tab = sns;
		chat.InputBox.characterLimit = 100;
		chat.ChatMyCard = Prefabs.Template("ChatMyCard", typeof(FriendCard));
		foreach (ManageFriendsPage p in b.All<ManageFriendsPage>())
		{
			p.chatRoom = chat;
			p.RightPage = right;
			p.TheScroll.gameObject.AddComponent<UIPanel>();
			p.SwitchFirendList.TabSprite = Enumerable.Range(0, 5).Select(i => Part<UISprite>(p.SwitchFirendList.transform, "Tab_" + i)).ToArray();
			// the selected friend is picked at run time
			Object.Destroy(p.ActiveFriend.gameObject);
			p.ActiveFriend = null;
		}
	}

	// the Base lobby's SNS, shop, gift, gems and lottery panels, wired before the scene wakes
	public static void Base(LobbyMode l)
	{
		// the shop fades with its panel; its list and the lottery's scroll in clipped panels
		l.itemPanel.gameObject.AddComponent<UIPanel>();
		l.itemPanel.scrollViewUI.gameObject.AddComponent<UIPanel>();
		l.lotteryPanel.scrollViewUI.gameObject.AddComponent<UIPanel>();
		// the amount picker is saved closed; it buys for the shop it sits in
		BuyItemPanel buy = l.itemPanel.buyItemPanel;
		buy.gameObject.SetActive(false);
		buy.parent = Unset(buy.parent, l.itemPanel);
		// a lottery card's panel is set by the panel that makes the card
		LotteryCard card = l.lotteryPanel.itemPrefab.GetComponent<LotteryCard>();
		card.parent = Unset(card.parent);
	}

	// the Base lobby's chat and friends panel and its gift panel, wired before the scene wakes
	public static void BaseSNS(LobbyMode l)
	{
		SNSPanel sns = l.SNSPanel;
		// its boxes are saved closed and answer to it; a card's panel is set by the panel that makes it
		sns.PostInputPanel.parent = Unset(sns.PostInputPanel.parent, sns);
		sns.addFriendPanel.Parent = Unset(sns.addFriendPanel.Parent, sns);
		sns.ChangeRoomPanel.parent = Unset(sns.ChangeRoomPanel.parent, sns);
		foreach (Component box in new Component[] { sns.PostInputPanel, sns.addFriendPanel, sns.ChangeRoomPanel })
			box.gameObject.SetActive(false);
		ChatObject chat = sns.ChatObjectPrefab.GetComponent<ChatObject>();
		FriendObject friend = sns.FriendObjectPrefab.GetComponent<FriendObject>();
		chat.parent = Unset(chat.parent);
		friend.parent = Unset(friend.parent);
		GiftCard gift = l.giftPanel.itemPrefab.GetComponent<GiftCard>();
		gift.parent = Unset(gift.parent);
		l.giftPanel.scrollViewUI.gameObject.AddComponent<UIPanel>();
	}
}

/*
 * Drives the running game through its lobby pages and the "Base" lobby's panels, then reads the
 * saved server state to check what each shop, gift, chat, friend and club action changed. Each
 * test opens a Play session, which is disposed at the end of its using block. The test reaches a
 * page through small helpers that wait for the page's components and for the "/connecting/" page
 * to close. It then invokes UI handlers with p.Do and answers confirmation dialogs through
 * MessagePage.OnYesCallback. Checks read LobbySetup.Account, LobbySetup.User or p.State() only
 * after the request has settled, and most tests end with p.NoErrors().
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;

public class ShopTests
{
	/// <summary>
	/// Joins every error the session has collected into one string, so a failed wait reports what
	/// went wrong instead of just false.
	/// </summary>
	static string Why(Play p) { return string.Join("\n", p.Errors); }

	// the lobby, then the page that a home icon's URL opens, once what it lists has come
	static T Open<T>(Play p, string url) where T : Component
	{
		LobbySetup.EnterLobby(p);
		UIFrameManager.GoURL(url);
		// Waits until a T is found and no "/connecting/" page is open, giving up after 20. When
		// Until returns false, the assertion fails with the collected errors as its message.
		Assert.True(p.Until(() => p.Find<T>() != null && !LobbySetup.IsOpen("/connecting/"), 20), Why(p));
		return p.Find<T>();
	}

	/// <summary>
	/// Used after actions whose reply must land before the test reads server state or looks for the
	/// next card.
	/// </summary>
	static void Settled(Play p) { Assert.True(p.Until(() => !LobbySetup.IsOpen("/connecting/"), 20), Why(p)); }

	static FriendCard Card(Play p, string uid)
	{
		// Waits for the particular card with this UID, not just any FriendCard, and for the
		// connection page to close. The First call below relies on this wait having seen one.
		Assert.True(p.Until(() => Program.Active<FriendCard>().Any(c => c.UID == uid) && !LobbySetup.IsOpen("/connecting/"), 20), Why(p));
		return Program.Active<FriendCard>().First(c => c.UID == uid);
	}

	[Fact]
	public void AGemDrawRevealsTheUnitAndTheServerTakesTheGems()
	{
		using (Play p = new Play())
		{
			Open<GachaCard>(p, "/gachacontentpage/");
			Assert.True(Play.Shows("英雄召喚") && Play.Shows("友情召喚"));
			// The lottery is bought, then its confirmation dialog is accepted. The draw screen
			// only counts as ready once its Button is active.
			p.Do("call GachaCard.BuyLottery");
			p.Do("call MessagePage.OnYesCallback");
			Assert.True(p.Until(() => p.Find<UIGacha>() != null && p.Find<UIGacha>().Button.activeSelf, 20), Why(p));
			p.Do("call UIGacha.Gacha");
			Assert.True(p.Until(() => p.Find<UIGacha>().BackButton.activeSelf, 20), Why(p));
			// The label is read before Back, because the UIGacha is gone once Back completes.
			string shown = p.Find<UIGacha>().Label.text;
			p.Do("call UIGacha.Back");
			Assert.True(p.Until(() => p.Find<UIGacha>() == null, 20));
			JsonData user = LobbySetup.Account(p)["user"];
			// The account starts with 50 gems, as the refused-purchase tests assert. 45 means the
			// draw took 5.
			Assert.Equal(45, (int)user["gem"]);
			// The revealed text must match GetChar + title + " " + name + "!" for at least one
			// unit the account now owns.
			Assert.Contains(user["units"].Cast<JsonData>(), u => shown == Caption.Get("GetChar") + Caption.Get("title_" + u["id"]) + " " + Caption.Get("unit_" + u["id"]) + "!");
			p.NoErrors();
		}
	}

	[Fact]
	public void BuyingTheSecondItemInTheShopPaysItsGems()
	{
		using (Play p = new Play())
		{
			Open<ItemCard>(p, "/shoppage/item");
			p.Do("call PurchaseThingsPage.SelectCard ItemCard#2");
			// Confirms that the "ItemCard#2" selector landed on the card whose itemID is 2.
			Assert.Equal(2, p.Find<PurchaseThingsPage>().ActiveSelectCard.GetComponent<ItemCard>().itemID);
			p.Do("call ShopContent.CommitPurchse");
			p.Do("call MessagePage.OnYesCallback");
			Assert.True(p.Until(() => Play.Shows(Caption.Get("KarmaPurchaseItem")) && !LobbySetup.IsOpen("/connecting/"), 20), Why(p));
			JsonData user = LobbySetup.Account(p)["user"];
			Assert.Equal(45, (int)user["gem"]);
			// items[1] is the second entry of the saved item list.
			Assert.Equal(3, (int)user["items"][1]["num"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void TheKarmaShopTradesANamedUnitForItsKP()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			UIFrameManager.GoURL("/shoppage/karma");
			// Open is not used here, because the wait must see the UnitsCard for unit 2005
			// specifically.
			Assert.True(p.Until(() => Program.Active<UnitsCard>().Any(c => c.unitID == 2005) && !LobbySetup.IsOpen("/connecting/"), 20), Why(p));
			p.Do("call PurchaseThingsPage.SelectCard UnitsCard[unitID=2005]");
			p.Do("call ShopContent.CommitPurchse");
			// Checked right after CommitPurchse, before any answer, so the price prompt has to
			// appear without a server round trip.
			Assert.True(Play.Shows("要花費50 KP兌換嗎？"));
			p.Do("call MessagePage.OnYesCallback");
			Assert.True(p.Until(() => Play.Shows("已兌換艾莉絲。") && !LobbySetup.IsOpen("/connecting/"), 20), Why(p));
			JsonData user = LobbySetup.User(p);
			// 50 KP left after the 50 KP price shown in the prompt.
			Assert.Equal(50, (int)user["karma"]);
			Assert.Contains(user["units"].Cast<JsonData>(), u => (int)u["id"] == 2005);
			// The trade also queues a "newLib" event for the account.
			Assert.Contains(user["eventQueue"].Cast<JsonData>(), e => (string)e["type"] == "newLib");
			p.NoErrors();
		}
	}

	[Fact]
	public void BuyingASkillInTheShopPaysItsGold()
	{
		using (Play p = new Play())
		{
			Open<StuffsCard>(p, "/shoppage/skill");
			p.Do("call PurchaseThingsPage.SelectCard StuffsCard[skillID=1]");
			p.Do("call ShopContent.CommitPurchse");
			p.Do("call MessagePage.OnYesCallback");
			Assert.True(p.Until(() => Play.Shows("已兌換強力斬擊。") && !LobbySetup.IsOpen("/connecting/"), 20), Why(p));
			JsonData user = LobbySetup.User(p);
			// Only the gold total and the count in skills[0] are checked, not the price on its
			// own.
			Assert.Equal(5300, (int)user["gold"]);
			Assert.Equal(6, (int)user["skills"][0]["num"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void BuyingGemsIsRefusedByTheStoreAndAddsNone()
	{
		using (Play p = new Play())
		{
			// Loads the first scene and waits for it to fetch clientInfo, which the store purchase
			// path needs.
			p.Do("load 0");
			Assert.True(p.Until(() => ClientData.instance.clientInfo != null && p.Find<InitMode>().TouchObject.activeSelf, 30), Why(p));
			Open<PurchaseGemCard>(p, "/shoppage/gem");
			p.Do("call PurchaseThingsPage.PurchaseGem gem_60");
			Assert.True(p.Until(() => Play.Shows(Caption.Get("TradeFail")), 20), Why(p));
			// The gem count stays at its starting 50 when the store reports TradeFail.
			Assert.Equal(50, (int)LobbySetup.Account(p)["user"]["gem"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void TakingAGiftFromTheMailAddsItsGems()
	{
		using (Play p = new Play())
		{
			Open<GiftsCard>(p, "/giftpage/");
			p.Do("call GiftContentPage.ReceiveGift GiftsCard");
			// One gift is left in the client's list once the taken gift has been removed.
			Assert.True(p.Until(() => ClientData.instance.giftslistsObj.Count == 1, 20), Why(p));
			Settled(p);
			JsonData me = LobbySetup.Account(p);
			Assert.Equal(1, me["gifts"].Count);
			// 60 gems is the starting 50 plus the 10 from the gift.
			Assert.Equal(60, (int)me["user"]["gem"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void AChatMessageIsPostedToTheRoom()
	{
		using (Play p = new Play())
		{
			Open<ChatRoomPage>(p, "/snspage/");
			// Creates a second account and returns its UID. Its eventQueue is checked below.
			string other = LobbySetup.OtherPlayer("路人甲");
			p.Do("type InputBox 大家好");
			p.Do("call ChatRoomPage.SendMsg");
			// The fixed wait lets SendMsg issue its request before Settled checks for the
			// connecting page.
			p.Wait(1);
			Settled(p);
			JsonData post = p.State()["posts"][0];
			Assert.Equal("大家好", (string)post["msg"]);
			Assert.Equal(1, (int)post["room"]);
			// Posting notifies the other account by queuing a "newPost" event.
			Assert.Contains(p.State()["accounts"][other]["user"]["eventQueue"].Cast<JsonData>(), e => (string)e["type"] == "newPost");
			p.NoErrors();
		}
	}

	[Fact]
	public void TheClubGiftIsRefusedWithoutAMembershipAndTheStoreRefusesIts30Days()
	{
		using (Play p = new Play())
		{
			// the store's purchase needs the client info that the start's first scene fetches
			p.Do("load 0");
			Assert.True(p.Until(() => ClientData.instance.clientInfo != null && p.Find<InitMode>().TouchObject.activeSelf, 30), Why(p));
			Open<ClubPage>(p, "/clubpage/");
			p.Do("call ClubPage.ReceiveService");
			p.Do("call MessagePage.OnYesCallback");
			p.Wait(2);
			Settled(p);
			// Without a membership the receive is refused, so the success caption must not be
			// shown.
			Assert.False(Play.Shows(Caption.Get("Club_Receive_Success")));
			p.Do("call ClubPage.AddService");
			Assert.True(Play.Shows("要以NT$90延長俱樂部服務30天嗎？"));
			p.Do("call MessagePage.OnYesCallback");
			p.Wait(2);
			Assert.True(Play.Shows(Caption.Get("TradeFail")));
			// The refused store purchase leaves both club fields empty and the gems unchanged.
			Assert.Equal("", (string)LobbySetup.User(p)["clubEndDate"]);
			Assert.Equal("", (string)LobbySetup.Account(p)["user"]["clubLastGetTime"]);
			Assert.Equal(50, (int)LobbySetup.Account(p)["user"]["gem"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void SearchingAPlayerByIdSendsAFriendRequest()
	{
		using (Play p = new Play())
		{
			Open<ChatRoomPage>(p, "/snspage/");
			string other = LobbySetup.OtherPlayer("路人甲");
			p.Do("call TabPage.openTabD");
			Settled(p);
			p.Do("type searchFirendInput " + other);
			p.Do("call SearchFriendsPage.SearchFriends");
			Assert.True(p.Until(() => Play.Shows(Caption.Get("SearchFriendResult")), 20), Why(p));
			// Waits for the search result card before MakeFriend targets it by UID.
			Card(p, other);
			p.Do("call SearchFriendsPage.MakeFriend FriendCard[UID=" + other + "]");
			p.Do("call MessagePage.OnYesCallback");
			Assert.True(p.Until(() => Play.Shows(Caption.Get("FriendRequestSent")), 20), Why(p));
			// The request is saved as invitations[0], with our UID as owner and the searched UID
			// as target.
			JsonData inv = p.State()["invitations"][0];
			Assert.Equal(LobbySetup.UID, (string)inv["owner"]);
			Assert.Equal(other, (string)inv["target"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void AcceptingAFriendRequestMakesBothFriendsAndDeletingEndsIt()
	{
		using (Play p = new Play())
		{
			Open<ChatRoomPage>(p, "/snspage/");
			// The second argument makes the other account send us a friend request carrying that
			// message, which tab C lists.
			string other = LobbySetup.OtherPlayer("路人甲", "交個朋友");
			p.Do("call TabPage.openTabC");
			Card(p, other);
			p.Do("call ManageFriendsPage.Accept FriendCard[UID=" + other + "]");
			Assert.True(p.Until(() => Play.Shows(Caption.Get("NoFriendRequestTips")) && !LobbySetup.IsOpen("/connecting/"), 20), Why(p));
			JsonData state = p.State();
			Assert.Equal(other, (string)state["accounts"][LobbySetup.UID]["user"]["friends"][0]);
			Assert.Equal(LobbySetup.UID, (string)state["accounts"][other]["user"]["friends"][0]);
			// Accepting adds each account to the other's friends and removes the invitation.
			Assert.Equal(0, state["invitations"].Count);

			p.Do("call TabPage.openTabB");
			Card(p, other);
			p.Do("call ManageFriendsPage.DeleteFriend FriendCard[UID=" + other + "]");
			p.Do("call MessagePage.OnYesCallback");
			Assert.True(p.Until(() => Play.Shows(Caption.Get("NoFriendTips")) && !LobbySetup.IsOpen("/connecting/"), 20), Why(p));
			// Deleting empties our friend list. Only our side is checked.
			Assert.Equal(0, LobbySetup.Account(p)["user"]["friends"].Count);
			p.NoErrors();
		}
	}

	[Fact]
	public void MoreUnitPlacesFromTheGachaPageCostGems()
	{
		using (Play p = new Play())
		{
			Open<GachaCard>(p, "/gachacontentpage/");
			p.Do("call BaseLobbyMode.BuyUnitCap");
			p.Do("call MessagePage.OnYesCallback");
			Assert.True(p.Until(() => Play.Shows(Caption.Get("buyUnitCap_content")) && !LobbySetup.IsOpen("/connecting/"), 20), Why(p));
			JsonData user = LobbySetup.Account(p)["user"];
			// The bought unit places leave unitCap at 35 and cost 10 of the starting 50 gems.
			Assert.Equal(35, (int)user["unitCap"]);
			Assert.Equal(40, (int)user["gem"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void MoreFriendPlacesFromTheFriendsPageCostGems()
	{
		using (Play p = new Play())
		{
			Open<ChatRoomPage>(p, "/snspage/");
			p.Do("call TabPage.openTabB");
			Settled(p);
			p.Do("call ManageFriendsPage.BuyFriendCap");
			p.Do("call MessagePage.OnYesCallback");
			// "0/25" is the friend count over the new cap of 25.
			Assert.True(p.Until(() => Play.Shows("0/25") && !LobbySetup.IsOpen("/connecting/"), 20), Why(p));
			Assert.True(Play.Shows(Caption.Get("buyFriendCap_content")));
			JsonData user = LobbySetup.Account(p)["user"];
			Assert.Equal(25, (int)user["friendCap"]);
			Assert.Equal(40, (int)user["gem"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void TheBaseLobbysChatPanelPostsAsksAPosterToBeFriendsAndChangesRoom()
	{
		using (Play p = new Play())
		{
			string other = LobbySetup.OtherPlayer("路人甲");
			// they post in room 1, in a session of their own
			ServerUtil.Session mine = ServerUtil.session;
			// The other player logs in and posts on a fresh session. The saved session is restored
			// before EnterBase so the client keeps acting as the test account.
			ServerUtil.session = new ServerUtil.Session();
			Play.Rest("Login", "UID", other, "password", "路人甲");
			AvatarObject ao = JsonMapper.ToObject<AvatarObject>(Play.Rest("GetAvatarData", "UID", other));
			Play.Rest("PostComment", "UID", other, "name", ao.name, "msg", "有人嗎", "room", 1, "lv", 1, "avatarInfo", ao, "team", new[] { 1000 });
			ServerUtil.session = mine;
			LobbySetup.EnterBase(p);
			p.Do("press LobbySwitchGuildButton");
			p.Wait(1);
			p.Do("press icon_sns");
			// The other player's post must show in the panel before one of its entries can be
			// pressed.
			Assert.True(p.Until(() => Program.Active<ChatObject>().Any(c => c.UID == other), 20), Why(p));
			p.Do("call SNSPanel.OpenInputBox");
			p.Do("type InputBox 大家好");
			p.Do("call PostInputPanel.OK");
			Assert.True(p.Until(() => Program.Active<ChatObject>().Any(c => c.Msg.text == "大家好"), 20), Why(p));
			p.Do("press OKButton");
			p.Do("press ChatObject[UID=" + other + "]");
			p.Do("type InputBox 交個朋友");
			p.Do("call AddFriendPanel.Send");
			Assert.True(p.Until(() => Play.Shows(Caption.Get("FriendRequestSent")), 10), Why(p));
			JsonData ask = p.State()["invitations"][0];
			// Owner, target and message are compared as one array, so any mismatch shows all
			// three.
			Assert.Equal(new[] { LobbySetup.UID, other, "交個朋友" }, new[] { (string)ask["owner"], (string)ask["target"], (string)ask["message"] });
			p.Do("press OKButton");
			p.Do("call SNSPanel.OpenChangeRoom");
			p.Do("type RoomInput 7");
			p.Do("call ChangeRoomPanel.OK");
			// Waits for the saved room to change. The panel's label is checked against the caption
			// afterwards.
			Assert.True(p.Until(() => (int)LobbySetup.User(p)["room"] == 7, 10), Why(p));
			Assert.Equal(Caption.Get("Room") + "7", LobbyMode.instance.SNSPanel.RoomNumber.text);
			p.NoErrors();
		}
	}

	[Fact]
	public void TheBaseLobbysGiftPanelListsTheGiftsAndTakingOneAddsIt()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterBase(p);
			p.Do("press icon_gift");
			// Two gifts are listed, and taking one leaves one card, one saved gift and 10 more
			// gems.
			Assert.True(p.Until(() => Program.Active<GiftCard>().Count() == 2, 20), Why(p));
			Assert.Equal("x10", p.Find<GiftCard>().Amount.text);
			p.Do("call GiftCard.ClickButton");
			Assert.True(p.Until(() => Program.Active<GiftCard>().Count() == 1, 20), Why(p));
			Assert.Equal(1, LobbySetup.Account(p)["gifts"].Count);
			Assert.Equal(60, (int)LobbySetup.User(p)["gem"]);
			p.NoErrors();
		}
	}

	// the legacy lobby "Base" once the day's reward is closed, then the panel that a home icon opens
	static void BaseIcon(Play p, string icon)
	{
		LobbySetup.EnterBase(p);
		p.Do("press " + icon);
		// A fixed two-second wait is used instead of a condition, so the opened panel has time to
		// fill.
		p.Wait(2);
	}

	[Fact]
	public void TheBaseShopListsTheItemsUsesAStoneOnASkillAndBuysPotions()
	{
		using (Play p = new Play())
		{
			BaseIcon(p, "icon_shop");
			// Amounts appear in list order. The stone test below uses up the one-count entry.
			Assert.Equal(new[] { "x3", "x2", "x1" }, Program.Active<ItemInfo>().Select(c => c.itemAmount.text));
			// the stone opens the skills it can go to
			p.Do("call ItemInfo[itemId=3].onItemClick");
			p.Do("call ItemInfo[IsFragmentSkill=True].onItemClick");
			p.Do("press YesButton");
			// Using up the stone removes its card, so the list drops to two.
			Assert.True(p.Until(() => Program.Active<ItemInfo>().Count() == 2, 10), Why(p));
			JsonData user = LobbySetup.User(p);
			Assert.Equal(0, (int)user["items"][2]["num"]);
			// items[2] is the stone's saved entry, now 0. The first skill object reaches 50 exp.
			Assert.Equal(50, (int)user["skillObjs"][0]["exp"]);
			p.Do("call ItemPanel.OpenShopList");
			p.Do("call ItemInfo[itemId=1].onItemClick");
			// AmountUp raises the quantity to buy before Commit.
			p.Do("call BuyItemPanel.AmountUp");
			p.Do("call BuyItemPanel.Commit");
			p.Wait(2);
			p.Do("call ItemPanel.OpenItemList");
			// The item list is reopened, so the amount is read from the refreshed cards.
			Assert.Equal("x5", Program.Active<ItemInfo>().First(c => c.itemId == 1).itemAmount.text);
			user = LobbySetup.User(p);
			Assert.Equal(5, (int)user["items"][0]["num"]);
			Assert.Equal(5300, (int)user["gold"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void TheBaseGemsPanelListsTheProductsAndTheStoreLeavesAPurchaseUnpaid()
	{
		using (Play p = new Play())
		{
			BaseIcon(p, "icon_buygems");
			// Two products are listed, and the first is priced "30 元".
			Assert.True(p.Until(() => Program.Active<BuyGemsCards>().Count() == 2, 10), Why(p));
			Assert.Equal(new[] { "60顆寶石", "俱樂部服務30天" }, Program.Active<BuyGemsCards>().Select(c => c.Title.text));
			Assert.Equal("30 元", Program.Active<BuyGemsCards>().First().Money.text);
			p.Do("call BuyGemsCards.ClickButton");
			Assert.True(p.Until(() => Play.Shows("購買失敗"), 10), Why(p));
			// The store's refusal leaves the gem count at 50.
			Assert.Equal(50, (int)LobbySetup.User(p)["gem"]);
			p.NoErrors();
		}
	}

	// the five-draw shows its units one by one; the download window between them closes each time
	[Fact]
	public void TheBaseGachaListsTheLotteriesAndAGoldFiveDrawShowsItsUnits()
	{
		using (Play p = new Play())
		{
			BaseIcon(p, "icon_gacha");
			Assert.True(p.Until(() => Program.Active<LotteryCard>().Count() == 4, 10), Why(p));
			// The fourth lottery card is the gold five-draw, priced 5000 in the prompt.
			p.Do("call LotteryCard#4.OnClick");
			Assert.True(Play.Shows("要花費5000金幣召喚嗎？"));
			p.Do("press YesButton");
			List<string> shown = new List<string>();
			UIGacha g = null;
			for (int i = 0; i < 5; i++)
			{
				// Each pass waits for either the tap button or the back button, since draws after
				// the first may come straight to the back button.
				Assert.True(p.Until(() => (g = p.Find<UIGacha>()) != null && (g.Button.activeSelf || g.BackButton.activeSelf), 20), Why(p));
				// the first unit comes in its envelope, which the tap opens
				if (g.Button.activeSelf)
				{
					p.Do("call UIGacha.Gacha");
					Assert.True(p.Until(() => g.CharPanel.gameObject.activeSelf, 20), Why(p));
				}
				Assert.True(p.Until(() => g.BackButton.activeSelf, 20), Why(p));
				shown.Add(g.Label.text);
				p.Do("call UIGacha.Back");
				// Gives the download window between draws time to close before the next pass looks
				// for UIGacha.
				p.Wait(3);
			}
			Assert.True(p.Until(() => p.Find<UIGacha>() == null && !LobbyMode.instance.UpdateWindowObject.gameObject.activeSelf, 10), Why(p));
			JsonData user = LobbySetup.User(p);
			// 500 gold must be left after the 5000-gold draw.
			Assert.Equal(500, (int)user["gold"]);
			// Each of the five texts must name a unit the account now owns.
			Assert.All(shown, s => Assert.Contains(user["units"].Cast<JsonData>(), u => s == Caption.Get("GetChar") + Caption.Get("title_" + u["id"]) + " " + Caption.Get("unit_" + u["id"]) + "!"));
			p.NoErrors();
		}
	}
}

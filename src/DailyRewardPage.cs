/*
 * Lists login rewards in a grid. On open, if GetLoginRewardStatus returns false, it fetches the
 * reward list when that list is empty. It then builds a card for each of the first 28 entries and
 * a bonus card from the 29th, and hides the gacha wheel model if that page is active. Closing
 * destroys the cards and shows the model again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DailyRewardPage : UIFramePage {
	public UIGrid TheGrid;
	public GameObject RewardPrefab;
	public GameObject BonusReward;

	public RewardCard TipObj;

	public string Pt_SpriteName;
	public string N_SpriteName;
	public string Pp_SpriteName;

	private List<GameObject> rewardList;

	private GachaContentPage gachaPage;
	
	void Start () {
	
	}
	
	void Update () {
	
	}

	public void SetBGSprite() {
		// Defaults apply only when the inspector fields are left empty.
		if (string.IsNullOrEmpty(Pt_SpriteName)) Pt_SpriteName = "day_prize_01";
		if (string.IsNullOrEmpty(N_SpriteName)) N_SpriteName = "day_prize_02";
		if (string.IsNullOrEmpty(Pp_SpriteName)) Pp_SpriteName = "day_prize_00";
	}

	public override void OnOpen (string[] param) {
		// The gacha page is looked up once by URL and then reused.
		if (gachaPage == null) {
			UIFramePage page = UIFrameManager.GetPageFromURL ("/gachacontentpage/");
			gachaPage = (page != null) ? page.GetComponent<GachaContentPage>() : null;
		}

		SetBGSprite();
		if (!BaseLobbyMode.instance.GetLoginRewardStatus()) {
			openList();
			
			if (gachaPage != null && gachaPage.gameObject.activeInHierarchy) {
				gachaPage.gachaShowWheel.CloseModel();
			}
		}
		
		base.OnOpen(param);
	}

	public override void OnClose () {
		clearList();
		
		if (gachaPage != null && gachaPage.gameObject.activeInHierarchy) {
			gachaPage.gachaShowWheel.OpenModel();
		}
		
		base.OnClose();
	}

	public void clearList() {
		if (rewardList == null) {
			rewardList = new List<GameObject>();
		}
		
		foreach (GameObject obj in rewardList) {
			// Each card is destroyed after a 0.1 s delay, but the list is emptied at once.
			Destroy(obj, 0.1f);
		}
		
		rewardList.Clear();
	}

	public void openList() {
		StopCoroutine("OpenDailyReward");
		StartCoroutine(OpenDailyReward());
	}


	public IEnumerator OpenDailyReward() {
		BaseLobbyMode.instance.OpenConnectingPage();
		clearList();
		if (ClientData.loginRewards == null || ClientData.loginRewards.Count < 1) {
			yield return StartCoroutine(ClientData.GetDailyRewardList());
		}
		
		ClientData.LoginRewardObject bonusObj = null;
		for (int i = 0; i < ClientData.loginRewards.Count; i++) {
			// Index 28 becomes the bonus. Example: 30 entries give day cards 1 to 28 and a bonus
			// card numbered 29; entry 30 is not shown.
			if (i > 27) {
				bonusObj = ClientData.loginRewards[i];
				break;
			}
			
			ClientData.LoginRewardObject rew = ClientData.loginRewards[i];
			RewardCard card = GenCard(false);
			card.parent = this;
			card.Setup((ObjectType)rew.type, rew.id, rew.amount, i + 1);
		}
		if (bonusObj != null) {
			RewardCard card = GenCard(true);
			card.parent = this;
			card.Setup((ObjectType)bonusObj.type, bonusObj.id, bonusObj.amount, 28 + 1);
		}
		
		
		TheGrid.Reposition();
		
		
		BaseLobbyMode.instance.CloseConnectingPage();
		// The coroutine idles here for as long as the page stays active.
		while (gameObject.activeSelf) {
			yield return null;
		}
		yield break;
	}

	public RewardCard GenCard(bool isBonus) {
		GameObject card;
		if (!isBonus) {
			card = Instantiate(RewardPrefab) as GameObject;
		}
		else {
			card = Instantiate(BonusReward) as GameObject;
		}
		// Each card is tracked in rewardList so clearList can destroy it later; clearList creates
		// that list before any card is generated.
		TheGrid.AddChild(card.transform);
		MiscUtilities.ResetLocalTransformation(card.transform);
		rewardList.Add(card);
		card.SetActive(true);
		return card.GetComponent<RewardCard>();
	}


}

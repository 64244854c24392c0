/*
 * Pops up a reward panel naming what was obtained, with a chest icon chosen by rarity, and hides
 * it with a fade. Show builds the text for items, skills or gold. ShowPickPkg and ShowGiftPkg fill
 * the same panel for battle pick-up and first-clear rewards through rewardObj. Close fades the
 * panel out, and OnEnable restores its alpha for the next showing.
 */
using UnityEngine;
using System.Collections;

public class GetItemPanel : MonoBehaviour {

	public GameObject pickTitle;
	public GameObject firstTitle;
	public UILabel label;
	public UISprite icon;
	public UISprite icon2;
	public UIPanel panel;
	public UIPanel childPanel;
	public UIBattleRewardObject rewardObj;
	public GameObject light;

	public void Show(ObjectType type, int id, int num)
	{
		string item = string.Empty;
		int rare = 0;
		// For a type other than item, skill or gold, the name stays empty and rare stays 0, giving
		// chest_1.
		if(type == ObjectType.Item){
			item = Caption.GetItemCaption((ShopItemType)type, id, CaptionType.Name);
			ItemDataObject target = ClientData.GetItemData(id);
			rare = target.rare;
		}
		else if(type == ObjectType.Skill){
			item = Caption.GetItemCaption((ShopItemType)type, id, CaptionType.Name);
			Skill target = Skill.GetSkill(id);
			rare = target.Rare;
		}
		else if(type == ObjectType.Gold){
			item = Caption.Get ("Gold");
			rare = 1;
		}

		// Rarity maps to one of three chest sprites: 5 and up gives chest_3, 3 or 4 gives chest_2,
		// and lower gives chest_1. An item of rare 4 shows chest_2.
		if(rare >= 5){
			rare = 3;
		}
		else if(rare >= 3){
			rare = 2;
		}
		else {
			rare = 1;
		}

		label.text = "得到了 "+item+" x "+num;

		icon.spriteName = "chest_"+rare;
		
		gameObject.SetActive (true);
	}

	public void ShowPickPkg(int rewardRare, DropItem item)
	{
		SetHigherDepth();
		pickTitle.SetActive(true);
		firstTitle.SetActive(false);
		label.text = Caption.Get ("PickItemAtBattleCaption");
		icon.spriteName = "chest_" + rewardRare;
		icon2.spriteName = icon.spriteName;
		// The pick and gift variants differ only in title, caption and the x of the second chest
		// icon: 350 here, 280 for gifts.
		icon2.transform.localPosition = new Vector3(350f, 180f, 0f);
		rewardObj.SetupData(item);
		gameObject.SetActive (true);

	}

	public void ShowGiftPkg(int rewardRare, DropItem item)
	{
		SetHigherDepth();
		pickTitle.SetActive(false);
		firstTitle.SetActive(true);
		label.text = Caption.Get ("FirstCompleteRewardCaption");
		icon.spriteName = "chest_" + rewardRare;
		icon2.spriteName = icon.spriteName;
		icon2.transform.localPosition = new Vector3(280f, 180f, 0f);
		rewardObj.SetupData(item);
		gameObject.SetActive (true);
	}

	public void Close()
	{
		if(panel == null){
			return;
		}
		StartCoroutine (closing());
	}

	private IEnumerator closing()
	{
		Holoville.HOTween.TweenParms param = new Holoville.HOTween.TweenParms ();
		param.Ease (Holoville.HOTween.EaseType.EaseInOutQuad);
		param.Prop ("alpha", 0);

		// The fade takes 0.2 seconds, but the panel stays active until a full second has passed.
		Holoville.HOTween.HOTween.To (panel, 0.2f, param);
		
		yield return new WaitForSeconds (1f);

		gameObject.SetActive (false);
	}


	public void SetHigherDepth()
	{
	}


	private void OnEnable()
	{
		if(panel != null){
			panel.alpha = 1f;
		}
	}

	private void Start(){}



	private void Update()
	{
		// The light turns 90 degrees per second about z.
		light.transform.Rotate(new Vector3(0, 0, Time.deltaTime * 90f));
	}


}

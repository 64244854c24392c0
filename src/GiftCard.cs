/*
 * Shows one gift in a GiftPanel and passes receive or dismiss requests back to it. Receiving hands
 * the gift to the panel at once. Dismissing a unit gift needs two confirmations, and both show the
 * karma the unit sells for.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class GiftCard : MonoBehaviour {

	public UILabel Title;
	public UILabel Detail;
	public UILabel Item;
	public UILabel Amount;
	public UIButton Receive;
	public GameObject DismissBtn;


	public GiftPanel parent;

	public int indexInList { get; set; }


	[HideInInspector]
	public GiftsListsObject GiftCradDetail;
	public void ClickButton()
	{
		parent.tempGiftObj = GiftCradDetail;
		parent.ReceiveGift ();
	}

	public void DismissGiftUnit()
	{
		// indexInList must be a valid index into ClientData's gift list. That gift's value is read
		// as a unit ID, and the unit's KP price fills the confirmation text.
		int unitID = ClientData.instance.giftslistsObj[indexInList].gift.value;
		UnitDataObject dataObj = ClientData.GetUnitData(unitID);
		UnitObject unitObj = UIStatusView.GetUnitObjectFromLirary(unitID);
		string saleKPPrice = unitObj.GetKP().ToString();
		LobbyMode.instance.MessageBox.Show(LanguageLoader.GetInstance().GetCaption("TeamDismissTitle"), LanguageLoader.GetInstance().GetCaption("TeamDismissCaption")+ "\n" + string.Format(Caption.Get("TeamDismissReward"), saleKPPrice, Caption.Get("Karma")),AcceptDismiss);
	}

	public void AcceptDismiss(GameObject go)
	{
		// Stopping by name first leaves at most one second confirmation pending.
		this.StopCoroutine("AcceptingDismiss");
		this.StartCoroutine ("AcceptingDismiss");
	}	

	private IEnumerator AcceptingDismiss()
	{
		// The second box opens 0.3 seconds after the first is accepted.
		yield return new WaitForSeconds(0.3f);
		int unitID = ClientData.instance.giftslistsObj[indexInList].gift.value;
		UnitDataObject dataObj = ClientData.GetUnitData(unitID);
		UnitObject unitObj = UIStatusView.GetUnitObjectFromLirary(unitID);
		string saleKPPrice = unitObj.GetKP().ToString();
		LobbyMode.instance.MessageBox.Show(LanguageLoader.GetInstance().GetCaption("TeamDismissTitle"), LanguageLoader.GetInstance().GetCaption("TeamDismissDoubleCaption")+ "\n" + string.Format(Caption.Get("TeamDismissReward"), saleKPPrice, Caption.Get("Karma")),DoubleAcceptDismiss);
	}

	public void DoubleAcceptDismiss(GameObject go)
	{
		// As in ClickButton, tempGiftObj is set on the panel before the panel call.
		this.parent.tempGiftObj = GiftCradDetail;

		this.parent.DismissGiftUnit();
	}
}
public class giftResult
{
	public string result;
	public List<string> unitAddFail;
}

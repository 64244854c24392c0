using UnityEngine;

// One requirement of a promotion: an item or a currency, with owned/needed and a check mark when met.
public class PromotionCard : MonoBehaviour {

	public UISprite IconSprite;
	public UILabel NameLabel;
	public UILabel NumLabel;
	public UISprite CheckSprite;

	public static void SetReach(bool reach, UISprite check)
	{
		check.gameObject.SetActive(reach);
	}

	public void Setup(int itemID, int need)
	{
		IconSprite.spriteName = ItemCard.GetItemIconName(itemID);
		NameLabel.text = Caption.Get("Item_" + itemID);
		SetCount(ClientData.instance.GetItemNum(itemID), need);
	}

	// currency is "gold", "gem" or "karma".
	public void SetupCurrency(string currency, int need)
	{
		UserDataObject user = ClientData.instance.UserData;
		int have = currency == "gold" ? user.gold : (currency == "gem" ? user.gem : user.karma);
		IconSprite.spriteName = "icon_" + currency;
		NameLabel.text = Caption.Get(char.ToUpper(currency[0]) + currency.Substring(1));
		SetCount(have, need);
	}

	private void SetCount(int have, int need)
	{
		NumLabel.text = have + "/" + need;
		SetReach(have >= need, CheckSprite);
	}
}

/*
 * Fills one lottery card from a LotteryListObject and shows its price. If a "lotteryMul" activity
 * is returned, that price is scaled and drawn next to the struck-out original, with a sale badge.
 * BuyLottery builds a confirmation text from the stored price, origNum and comboAmount. It hides
 * the parent's wheel model and opens a gacha dialog whose callbacks draw once, draw with isCombo,
 * or bring the wheel back. Setup must run before either button handler, since both read the
 * mParent, IDs and prices it stores.
 */
using UnityEngine;

public class GachaCard : MonoBehaviour {
	public UILabel TitleLabel = null;
	public UISprite ItemSprite = null;
	public UISprite CurrencySprite = null;
	public UILabel CurrencyLabel = null;
	public UILabel PriceLabel = null;

	public UITexture GachaTexture = null;
	public GameObject MultiObj = null;
	public UILabel GachaAmountLabel = null;

	public GameObject SingleObj = null;

	public UISprite SaleSprite = null;
	public GameObject DetailBtn = null;

	public int LotteryID = 0;
	public bool isCombo = false;
	public string currency = string.Empty;
	public int comboAmount = 0;
	public int price = 0;
	private string DetailURL = string.Empty;

	private GachaContentPage mParent;

	private int ticketItemID = 10;
	private int origNum = 0;

	void Start () {
	}
	
	void Update () {
	}

	public void Setup(LotteryListObject llObj, GachaContentPage parent) {
		if (llObj == null) {
			Debug.LogError("lottery list object is null ?!!!!!");
			return;
		}
		mParent = parent;

		LotteryID = llObj.lotteryID;
		isCombo = llObj.comboAmount > 1;
		// Capitalises only the first letter, so "gem" becomes "Gem". coinType must have at least
		// one character or Substring throws.
		currency = llObj.coinType.Substring(0,1).ToUpper() + llObj.coinType.Substring(1);
		comboAmount = llObj.comboAmount;
		price = llObj.coinNum;
		// origNum keeps the undiscounted cost so BuyLottery can tell whether a discount applies.
		origNum = llObj.coinNum;

		DetailURL = llObj.URL;
		// The detail button is shown only when the list entry carries a non-empty URL.
		DetailBtn.gameObject.SetActive(!string.IsNullOrEmpty(DetailURL));

		ClientData.ActivityDataObject adbo = ClientData.instance.GetActivityDataObject(
			(data) => {
				if (data.type != "lotteryMul") {
					return false;
				} else {
					return true;
				}
			});

		if (adbo != null) {
			// The activity value acts per mille: coinNum 300 with value 800 gives 300*800/1000 =
			// 240, floored after the float math.
			price = Mathf.FloorToInt((float)llObj.coinNum * adbo.value / 1000f);
		}

		// Keeps the price at least 1; for example, coinNum 1 with value 500 floors to 0 and is
		// raised to 1.
		if (price < 1) {
			price = 1;
		}

		TitleLabel.text = Caption.Get(llObj.caption);

		// Compares against the capitalised currency, so coinType "lotteryTicket" matches. Tickets
		// show item 10's icon in ItemSprite; other currencies use a sprite built from the
		// lower-cased coinType, such as "icon_gem1".
		bool isTicket = currency.Equals("LotteryTicket");
		if (isTicket) {
			ItemSprite.spriteName = ItemCard.GetItemIconName(ticketItemID);
			CurrencyLabel.text = Caption.Get("Item_"+ticketItemID.ToString());
		} else {
			CurrencySprite.spriteName = "icon_"+ llObj.coinType.ToString().ToLower() + "1";
			CurrencyLabel.text = llObj.coinType.ToString();
		}
		ItemSprite.gameObject.SetActive(isTicket);
		CurrencySprite.gameObject.SetActive(!isTicket);

		// The struck-through form appears only when an activity exists and actually changed the
		// price; a value of 1000 leaves the price equal and shows plain text.
		if (adbo != null && price != llObj.coinNum) {
			PriceLabel.text = string.Format("[i][s]{0}[/s][/i]\n{1}", llObj.coinNum, price);
		} else {
			PriceLabel.text = llObj.coinNum.ToString();
		}

		if (isCombo) {
			// GachaAmountLabel is written only for combo cards; single cards leave its text
			// untouched.
			GachaAmountLabel.text = llObj.comboAmount.ToString() + Caption.Get("Gacha10");
		}

		SaleSprite.gameObject.SetActive(adbo != null && price != llObj.coinNum);
	}

	public void BuyLottery() {
		ButtonSFX.ins.Open();

		// The message lists the per-draw cost and, for combos, the total. For example, origNum
		// 300, price 240 and comboAmount 10 give a struck 3000 followed by 2400.
		string msg = Caption.Get("Gacha1") + Caption.Get("LotteryConsume");
		if (price == origNum) {
			msg += price.ToString();
		} else {
			msg += string.Format("[i][s]{0}[/s][/i]{1}", origNum, price);
		}
		msg += Caption.Get("LotteryQuant");
		if (isCombo) {
			msg = msg + '\n' + comboAmount.ToString() + Caption.Get("Gacha10") + Caption.Get("LotteryConsume");
			if (price == origNum) {
				msg += (price * comboAmount).ToString();
			} else {
				msg += string.Format("[i][s]{0}[/s][/i]{1}", origNum * comboAmount, price * comboAmount);
			}
			msg += Caption.Get("LotteryQuant");

			// The extra Gacha10Hint line is added only for Gem-priced combo cards.
			if (currency.Equals("Gem")) {
				msg = msg + '\n' + string.Format(Caption.Get("Gacha10Hint"),comboAmount);
			}

		}

		string chargeName = string.Empty;
		if (currency.Equals("LotteryTicket")) {
			chargeName = Caption.Get("Item_"+ticketItemID.ToString());
		} else {
			chargeName = Caption.Get(currency);
		}

		// The wheel model is closed before the dialog opens; the third callback reopens it.
		mParent.gachaShowWheel.CloseModel();
	    BaseLobbyMode.instance.OpenGachaMsg(Caption.Get("gacha_title"), string.Format(Caption.Get("LotteryAsk"), chargeName, msg)
			, isCombo,
	           delegate(GameObject go) {		                     
				// This callback always draws once, whatever isCombo is; the next callback passes
				// isCombo through.
				BaseLobbyMode.instance.useLottary(LotteryID, false);
		    },
	         delegate(GameObject go) {
				BaseLobbyMode.instance.useLottary(LotteryID, isCombo);
			}, 
	         delegate(GameObject go) {
				mParent.gachaShowWheel.OpenModel();
			}
		);
	}

	public void OpenWebView() {
		ButtonSFX.ins.Open();
		Debug.LogWarning(DetailURL);
		// OpenModel is handed over as the close callback, so the wheel returns when the web view
		// finishes.
		mParent.webView.OpenActivityDetail(DetailURL, mParent.gachaShowWheel.OpenModel);
		mParent.gachaShowWheel.CloseModel();
	}
}

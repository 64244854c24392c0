/*
 * Shows one gem store product from a GameBillerRecord. It shows the base amount, a bonus from a
 * "gemShpAmountMul" activity, a first-purchase bonus when no purchase of this product is recorded,
 * the price string, and a discount caption. productID is stored for later lookups.
 */
using UnityEngine;

// Store.GemItem card
public class PurchaseGemCard : MonoBehaviour {
	public UILabel TitleLabel = null;
	public UILabel GemAmountLabel = null;
	public UILabel GemBonusLabel = null;
	public UISprite SpecialIcon = null;
	public UILabel FirstGemBonusLabel = null;
	public UILabel PriceLabel = null;
	public UILabel GemDiscountLabel = null;

	public string productID;
    private int GemBonus;
    private int FirstGemBonus = 0;

    void Start () {
	}
	
	void Update () {
	}

	public void Setup(GameBillerRecord gbcs, string pID, float unitPrice) {
		if (gbcs != null && gbcs.items.Length>0) {
			GemAmountLabel.text = gbcs.items[0].amount.ToString();
		} else {
			GemAmountLabel.text = "N/A";
		}

		ClientData.ActivityDataObject adbo = ClientData.instance.GetActivityDataObject(
			(data) => {
				if (data.type != "gemShpAmountMul") {
					return false;
				} else {
					return true;
				}
			});

        float calcGem = gbcs.items[0].amount;
		bool bAdbo = adbo != null && gbcs != null && gbcs.items.Length>0;

		if (bAdbo) {
			// The activity value is a per-mille multiplier and only the excess is shown: amount
			// 100 with value 1200 gives 120 - 100 = 20, shown as "+20".
			GemBonus = Mathf.FloorToInt(gbcs.items[0].amount * adbo.value/1000f - gbcs.items[0].amount);
			GemBonusLabel.text = "+" + GemBonus.ToString();			
            calcGem = Mathf.FloorToInt(gbcs.items[0].amount * adbo.value / 1000f - gbcs.items[0].amount);
		}
        if (FirstGemHasBonus(pID))
        {
            FirstGemBonus = Mathf.FloorToInt(gbcs.firstTime[0].amount);
            FirstGemBonusLabel.text =  Caption.Get("FirstGemBonusCaption") + " +" + FirstGemBonus.ToString();
            calcGem += FirstGemBonus; //First bonus 不受 活動 影響，也沒有 折扣
        }

		GemBonusLabel.gameObject.SetActive( bAdbo );
		FirstGemBonusLabel.gameObject.SetActive( FirstGemHasBonus(pID) );

		if (gbcs != null) {
			int dotIndex = PriceLabel.text.IndexOf('.');
			if (dotIndex!=-1 && PriceLabel.text[dotIndex+2]=='0') {
				if (PriceLabel.text[dotIndex+1]=='0')
					PriceLabel.text = PriceLabel.text.Substring(0, dotIndex);
				else
					PriceLabel.text = PriceLabel.text.Substring(0, dotIndex+2);
			}
            // The label finally holds the biller's own formatted price string.
            PriceLabel.text = gbcs.moneyStr;
        }

		productID = pID;

        float discount = 100f;
        // For example, money 300 with unitPrice 3 gives 100. With calcGem 120, the discount is
        // 100/120*10, about 8.33. The caption is shown only because 100 differs from 120.
        float CalcPer = gbcs.money / unitPrice;
        discount = (CalcPer / calcGem) * 10f;//算出折扣幾折 (costM / (money + imountN) = discount/10
        GemDiscountLabel.text = string.Format(Caption.Get("GemDiscountCaption"), discount);
		GemDiscountLabel.gameObject.SetActive(CalcPer != calcGem);
	}

    public bool FirstGemHasBonus(string pid)
    {
        // Returns true when the count dictionary is null, lacks pid, or holds a count below 1; it
        // returns false once a purchase of 1 or more is recorded.
        return GameBiller.GemBuyCounts != null && GameBiller.GemBuyCounts.ContainsKey(pid) && GameBiller.GemBuyCounts[pid]>=1 ? false : true;
    }
}

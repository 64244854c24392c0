/*
 * One entry in the lottery list. Clicking asks for confirmation with the card's price, and on OK
 * it passes its lottery and combo choice to the owning panel to buy.
 */
using UnityEngine;

public class LotteryCard : MonoBehaviour {
    
    public UILabel Title;
    public UITexture Banner;
    
    public int indexInList{
        get; set;
    }

    internal int LotteryID;

    internal bool isCombo;
    
    public LotteryPanel parent;
	
    public void OnClick() {
        LotteryListObject obj = ClientData.instance.lotteryListObject[indexInList];
        string coin = obj.coinType.CompareTo("gem") == 0 ? Caption.Get("Gem") : Caption.Get("Gold");
        int num = obj.coinNum;
        // Combo cards cost coinNum times comboAmount, so 100 gems with a combo of 10 asks for
        // 1000.
        if(isCombo)
            num *= obj.comboAmount;
        MessageBox.Callback ok = new MessageBox.Callback(GoLottery);
        LobbyMode.instance.MessageBox.Show(Caption.Get("gacha_title"), string.Format(Caption.Get("LotteryASk"), num, coin), ok,new MessageBox.Callback( (GameObject go)=>{busying = false;}));
    }
    
    public static bool busying = false;
    
    public void GoLottery(GameObject go){
        // The choice travels through the panel's temp fields, which BuyLottery then reads.
        parent.tempLotteryID = LotteryID;
        parent.tempCombo = this.isCombo;
        parent.BuyLottery();
    }
    
    static MessageBox.Callback air;
}

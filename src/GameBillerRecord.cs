// One product of the game's store as the server lists it (GetPurchaseData); GameBiller fills money and
// moneyStr from the store's price list.
public class GameBillerRecord
{
	public GameBillerItem[] items;
	public GameBillerItem[] firstTime;
	public float money;
	public string moneyStr;
	public string title;
	public string subTitle;
}

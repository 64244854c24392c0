using UnityEngine;

public class BuyGemsCards : MonoBehaviour {
	public UILabel Title;
	public UILabel SubTitle;
	public UIButton MoneyButton;
	public UILabel Money;

	[HideInInspector]
	public BuyGemsPanel parent;
	
	
	[HideInInspector]
	internal string productID;
	// Use this for initialization
	void Start () {
	
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void ClickButton(){	
        SystemSFX.GetInstance().Play("SFX/System/ok");

		Debug.Log(" Buy Gems");
		// Only the string "Purchase" is stopped here; the coroutine started below comes from
		// GameBiller.
		StopCoroutine("Purchase");//檢查是否正在購買
		// productID has to be set by BuyGemsPanel before the card can be clicked.
		StartCoroutine(GameBiller.Purchase(productID));
	}	
	
	
}

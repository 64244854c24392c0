/*
 * Shows the gem shop. On each enable it resets the scroll view and fades the character art in
 * while sliding it 100 units from the left into its original position. updateGemsCardsList turns
 * the product dictionary from GameBiller.GetData into cards, each carrying the product key that
 * BuyGemsCards.ClickButton passes to GameBiller.Purchase. Close deactivates the panel and closes
 * the lobby message box.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections.Generic;

public class BuyGemsPanel : MonoBehaviour {
    public UITexture CharacterTexture;

    public GameObject ItemPrefab;
    public UIGrid ItemGrid  ;
    public List<BuyGemsCards> BuyGemsCards;
	
    public UIScrollView scrollViewUI ;

    private Vector3 originalPosTex;	




    void Awake() {
        // Captured in Awake, before any OnEnable tween moves the texture.
        originalPosTex = CharacterTexture.transform.localPosition;

	}


    void Update() {

	}
	
    void OnEnable() {
        if (scrollViewUI == null) {
            Debug.Log(" Referrence UIScrollView");
            // Falls back to a child scroll view when none is assigned.
            scrollViewUI = GetComponentInChildren<UIScrollView>();

        }
        if (scrollViewUI != null) {
            scrollViewUI.ResetPosition();
        }

        CharacterTexture.alpha = 0;
        var mytween = new TweenParms();
        mytween.Ease(EaseType.EaseInOutSine);
        mytween.Prop("alpha", 1);
        HOTween.To(CharacterTexture, 0.5f, mytween);

        mytween = new TweenParms();
        CharacterTexture.transform.localPosition = new Vector3(originalPosTex.x - 100, originalPosTex.y, originalPosTex.z);
        mytween.Prop("localPosition", originalPosTex);
        HOTween.To(CharacterTexture.transform, 0.5f, mytween);


        
    }


	public void updateGemsCardsList(){

        // Without data, nothing is built and the card list is left as it was.
        data = GameBiller.GetData();
        if (data == null)
        {
            Debug.Log("No data");
            return;
        }
		int cardscount = 0;
		
        foreach (var product in data)
        {
            var BuyGemsCardslua = product.Value;
		    BuyGemsCards[cardscount] = GenGemsCard();
            if (BuyGemsCards[cardscount] != null)
            {
                BuyGemsCards[cardscount].Title.text = BuyGemsCardslua.title;
                BuyGemsCards[cardscount].SubTitle.text = BuyGemsCardslua.subTitle;
                // The price text is the money value followed by the Money caption.
                BuyGemsCards[cardscount].Money.text = BuyGemsCardslua.money.ToString() + " " + Caption.Get("Money");
                BuyGemsCards[cardscount].productID = product.Key;

                cardscount++;
            }
            
        }

        // Asks the grid to lay out the new cards on its next update.
        ItemGrid.repositionNow = true;
	}

    public BuyGemsCards GenGemsCard()
    {
        // Each card is parented under ItemGrid at unit scale, linked back to this panel and
        // appended to BuyGemsCards.
        GameObject pr = Instantiate(ItemPrefab) as GameObject;
        pr.transform.parent = ItemGrid.transform;
        pr.transform.localScale = new Vector3(1, 1, 1);
        BuyGemsCards script = pr.GetComponent<BuyGemsCards>();
        script.parent = this;
        BuyGemsCards.Add(script);
        return script;
    }
    public void Close(){
        SystemSFX.GetInstance().Play("SFX/System/cancel");

		gameObject.SetActive(false);
        LobbyMode.instance.CloseMsgBox();
		
	}

    internal System.Collections.Generic.Dictionary<string, GameBillerRecord> data;
}

/*
 * Lottery shop panel. Each enable fetches the lottery list from the server and rebuilds the cards:
 * one per lottery, plus a second combo card when comboAmount is above 1. It then scrolls to a
 * position chosen from the last purchase and starts loading banners. Banners are cached on disk
 * under a name made from the URL's hash code. Cached files are loaded from disk, new ones are
 * downloaded and then saved, and files whose name matches no current URL are deleted. BuyLottery
 * records where the bought card sat and the scroll offset, so the next rebuild can return there.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

/// <summary>
/// Pairs a banner URL with the card texture it should fill; DownloadBanner walks these in card
/// order.
/// </summary>
public class LotteryBannerCache{
    public string url;
    public UITexture target;
    public LotteryBannerCache(string r_url, UITexture r_target){
        this.url = r_url;
        this.target = r_target;
    }
}

public class LotteryPanel : MonoBehaviour {
    public UITexture CharacterTexture;
    public GameObject itemPrefab;
    public UIGrid itemGrid;
    public List<LotteryCard> lotteryCards;
	
    /// <summary>
    /// Set by LotteryCard.GoLottery just before BuyLottery reads them.
    /// </summary>
    internal int tempLotteryID;
    internal bool tempCombo;
    
    /// <summary>
    /// -1 marks the first load after enable. Otherwise it holds the card count from the latest
    /// list, which is compared against cardPosition to pick a scroll position.
    /// </summary>
    private int newLength;
    private int cardPosition;
    private Vector3 lastPosition;
    
    private List<LotteryBannerCache> lotteryBannerCache;
    
    public UIScrollView scrollViewUI;
    
    public UILabel unitCapNum;

    void Awake () {
        originalPosTex = CharacterTexture.transform.localPosition;
	}

    string cacheDir = string.Empty;
    string cacheWWW = string.Empty;
    void Start(){
        cacheDir = Application.persistentDataPath + "/banner/";
        cacheWWW = "file:///" + Application.persistentDataPath + "/banner/";
    }
	
	void OnEnable(){
		// -1 makes the first list load reset the scroll to the top instead of restoring a saved
		// position.
		newLength = -1; // Init
		cardPosition = 0;
		UpdateLotteryList();
		UpdateUnitCap();	
        // Nearly transparent until the list loads, when updateLotteryList fades it in.
        CharacterTexture.alpha = 0.01f;
	}
    
    public void UpdateUnitCap(){
        if(unitCapNum != null){
            int curlen = ClientData.instance.UserData.units.Count;
            int maxlen = ClientData.instance.UserData.unitCap;
            unitCapNum.text =  curlen.ToString() + "/" + maxlen.ToString();
        }
    }
	
	void UpdateLotteryList(){
		// Restarting drops a fetch still in flight, so only the latest one rebuilds the list.
		StopCoroutine("updateLotteryList");
		StartCoroutine("updateLotteryList");
	}
	
    public IEnumerator updateLotteryList(){
        LobbyMode.instance.LoadingPanel.Show();
        Dictionary<string, object> param = new Dictionary<string, object>();
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator call = ServerUtil.RESTCall("ListLotterys", param, SRO);
        // Steps the REST call's enumerator by hand and passes each yielded value on, so the
        // request runs inside this coroutine and SRO is filled when the loop ends.
        while(call.MoveNext()){
            yield return call.Current;
        }
        if(SRO.IsFailed == true){
            Debug.LogWarning("Failed to get lottery list!!!");
            LobbyMode.instance.LoadingPanel.Close();
            yield break;
        }
        Debug.Log(SRO.Result);
        ClientData.instance.lotteryListObject = LitJson.JsonMapper.ToObject<List<LotteryListObject>>(SRO.Result);
        if(newLength == -1)
            newLength = 0;
        else{
            // Counts combo cards: three lotteries with one combo give newLength 4.
            int combo = 0;
            foreach(var o in ClientData.instance.lotteryListObject){
                if(o.comboAmount > 1)
                    ++combo;
            }
            newLength = ClientData.instance.lotteryListObject.Count + combo;
        }
        loadLotteryData();
        LobbyMode.instance.LoadingPanel.Close();
        TweenParms parms = new TweenParms();
        parms.Ease(EaseType.EaseInOutSine);
        parms.Prop("alpha", 1);
        HOTween.To(CharacterTexture,0.5f,parms);
        parms = new TweenParms();
        // Starts the character 100 units to the left and slides it back over the same 0.5 seconds
        // as the fade.
        CharacterTexture.transform.localPosition = new Vector3(originalPosTex.x - 100, originalPosTex.y, originalPosTex.z);
        parms.Prop("localPosition", originalPosTex);
        HOTween.To(CharacterTexture.transform,0.5f,parms);        yield return null;
    }
    
    void loadLotteryData(){
        clearLotteryList();
        List<LotteryListObject> lotteryData = ClientData.instance.lotteryListObject;
        int total = lotteryData.Count;
        int k = 0;
        for(int i = 0; i < total; ++i){
            LotteryListObject obj = lotteryData[i];
            // GenLotteryCard has already appended the card at index k, so this writes the same
            // card back into that slot. k also advances past combo cards, so card indices run
            // ahead of list indices.
            lotteryCards[k] = GenLotteryCard();
            lotteryCards[k].indexInList = i;
            
            lotteryCards[k].Title.text = obj.caption + "( " + obj.coinNum.ToString() + " " + (obj.coinType.CompareTo("gem") == 0 ? Caption.Get("Gem") : Caption.Get("Gold")) + " )";
            lotteryBannerCache.Add(new LotteryBannerCache(obj.bannerURL, lotteryCards[k].Banner));
            lotteryCards[k].LotteryID = obj.lotteryID;
            lotteryCards[k].isCombo = false;
            ++k;
            if(obj.comboAmount > 1){
                lotteryCards[k] = GenLotteryCard();
                // Both cards point at the same list entry; isCombo alone tells LotteryCard to
                // multiply the price.
                lotteryCards[k].indexInList = i;
                lotteryCards[k].Title.text = Caption.Get("LotteryCombo", obj.comboAmount.ToString(), obj.caption) + "( " + (obj.coinNum * obj.comboAmount).ToString() + " " + (obj.coinType.CompareTo("gem") == 0 ? Caption.Get("Gem") : Caption.Get("Gold")) + " )";
                lotteryBannerCache.Add(new LotteryBannerCache(obj.bannerURL, lotteryCards[k].Banner));
                lotteryCards[k].LotteryID = obj.lotteryID;
                lotteryCards[k].isCombo = true;
                ++k;
            }
        }
        
        // Example with newLength 4: a bought card at cardPosition 3 counts as the last, so the
        // view returns to one cell height above the saved offset and the grid repositions at once.
        // cardPosition 1 keeps the saved offset. A newLength of 2 or less, including the first
        // load's 0, resets to -20.
        if(newLength > 2 && cardPosition >= newLength - 1){
            EnforceResetPosition(false, Mathf.FloorToInt(lastPosition.y - itemGrid.cellHeight), true);
        }
        else if(newLength > 2){
            EnforceResetPosition(true, Mathf.FloorToInt(lastPosition.y));
        }
        else{
            EnforceResetPosition(false, -20);
        }
        // Prunes the cache against the new list before downloads start, so files for current
        // banners survive.
        ClearNonUseBanner();
        StopCoroutine("DownloadBanner");
        StartCoroutine("DownloadBanner");
    }
	
	public LotteryCard GenLotteryCard(){
		GameObject obj = Instantiate(itemPrefab) as GameObject;
		obj.transform.parent = itemGrid.transform;
		MiscUtilities.ResetLocalTransformation(obj.transform);
		LotteryCard card = obj.GetComponent<LotteryCard>();
		card.parent = this;
		lotteryCards.Add(card);
		return card;
	}

	public void BuyLottery(){
		SystemSFX.GetInstance().Play("SFX/System/ok");
		newLength = 0;
		cardPosition = 0;
		
		for(int i = 0; i < ClientData.instance.lotteryListObject.Count; ++i){
			// cardPosition becomes the list index, plus 1 when that lottery has a combo card:
			// index 2 with comboAmount 3 gives 3.
			if(ClientData.instance.lotteryListObject[i].lotteryID.Equals(tempLotteryID)){
				cardPosition = i;
				if(ClientData.instance.lotteryListObject[i].comboAmount > 1)
					cardPosition += 1;
				// Saved so the next rebuild can scroll back to where the user was.
				lastPosition = scrollViewUI.transform.localPosition;
				break;
			}
		}
        LobbyMode.instance.useLottary(tempLotteryID,tempCombo);
	}
	
	private void clearLotteryList(){
		foreach(LotteryCard card in lotteryCards){
			// Destroy takes effect later in the frame, but the list is cleared at once so indices
			// restart at 0.
			Destroy(card.gameObject);
		}
		lotteryCards.Clear();
        if( lotteryBannerCache == null){
            lotteryBannerCache = new List<LotteryBannerCache>();
        }
        else{
            lotteryBannerCache.Clear();
        }
        // Makes sure the banner cache folder exists before ClearNonUseBanner and DownloadBanner
        // use it.
        if(!System.IO.Directory.Exists(cacheDir)){
            System.IO.Directory.CreateDirectory(cacheDir);
        }
	}

	public void Close(){
		SystemSFX.GetInstance().Play("SFX/System/cancel");
		clearLotteryList();
		gameObject.SetActive(false);
		LobbyMode.instance.CloseMsgBox(null);
	}

	private void EnforceResetPosition(bool donotMove, int finalPositionY = -20, bool bottomObj = false)
	{
		// Only the default branch snaps the scroll view back; the other two start the tween from
		// the current offset.
		if(!donotMove && !bottomObj){
			scrollViewUI.ResetPosition();
		}
        // Moving the panel by y and shifting its clip offset by -y together scroll the content
        // while the visible window stays in place.
        HOTween.To(scrollViewUI.transform, 0.5f, new TweenParms().Prop("localPosition", new Vector3(0,(float)finalPositionY, 0)).Ease(EaseType.EaseInQuad));
        HOTween.To(scrollViewUI.GetComponent<UIPanel>(), 0.5f, new TweenParms().Prop("clipOffset", new Vector2(0,(float)-finalPositionY)).Ease(EaseType.EaseInQuad));
		if(!bottomObj){
			itemGrid.repositionNow = true;
		}
		else{
			// Repositions immediately so the grid has its final layout before the tween lands,
			// then flags another pass.
			itemGrid.Reposition();
			itemGrid.repositionNow = true;
		}
	}
    
    public void ClearNonUseBanner(){
        List<LotteryListObject> obj = ClientData.instance.lotteryListObject;
        string[] banners = System.IO.Directory.GetFiles(cacheDir);
        for(int i = 0; i < banners.Length; ++i){
            // File names are the URL hash as text, so the cache folder prefix is stripped before
            // comparing.
            string file = banners[i].Substring(cacheDir.Length);
            bool useless = true;
            for(int j = 0; j < obj.Count; ++j){
                if(obj[j].bannerURL.GetHashCode().ToString().CompareTo(file) == 0){
                    useless = false;
                    break;
                }
            }
            if(useless){
                System.IO.File.Delete(banners[i]);
            }
        }
    }
    
    private List<Texture2D> existedTex = new List<Texture2D>();
    
    IEnumerator DownloadBanner(){
        for (int i = 0; i < lotteryBannerCache.Count; ++i){
            LotteryBannerCache asset = lotteryBannerCache[i];
            bool needSave = true;
            WWW downloadImage;
            if (System.IO.File.Exists(cacheDir + asset.url.GetHashCode())) {
                downloadImage = new WWW(cacheWWW + asset.url.GetHashCode());
                needSave = false;
            }
            else{
                downloadImage = new WWW(asset.url);
            }
            yield return downloadImage;
            if (downloadImage.error == null) {
                // Textures are kept per banner index. Missing slots below i are padded with null,
                // so with a count of 2 and i of 4, slots 2 and 3 hold null.
                if(i >= existedTex.Count){
                    while(existedTex.Count < i){
                        existedTex.Add(null);
                    }
                    existedTex.Add(downloadImage.texture);
                }
                else{
                    // Frees the texture loaded into this slot on an earlier pass before replacing
                    // it.
                    Destroy(existedTex[i]);
                    existedTex[i] = downloadImage.texture;
                }
                asset.target.mainTexture = existedTex[i];
                asset.target.MakePixelPerfect();
                if(needSave){
                    System.IO.BinaryWriter writer = new System.IO.BinaryWriter(System.IO.File.OpenWrite(cacheDir + asset.url.GetHashCode().ToString()));
                    writer.Write(downloadImage.bytes);
                    writer.Flush();
                    writer.Close();
                }
            }
            else {
                // A failed banner is logged and skipped, and the loop continues with the next one.
                Debug.LogWarning("Download banner failed! url=" + asset.url);
            }
        }
    }
    public void BuyUnitCap(){
        LobbyMode.instance.MessageBox.Show(Caption.Get("buyUnitCap_title"),string.Format(Caption.Get("buyUnitCap_Disc"),1,5),new MessageBox.Callback(LobbyMode.instance.buyUnitCap),null);
    }
    
    Vector3 originalPosTex;
}

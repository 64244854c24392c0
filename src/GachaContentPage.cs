/*
 * Shows the lottery list. On open it refreshes activity data, fetches the lotteries from the
 * server, builds one GachaCard per entry in the grid, and starts a model wheel for each distinct
 * pick-up unit. Banner images are filled in afterwards by DownloadBanner, which loads each one
 * from a file cache under persistentDataPath named by the URL's hash code, or else downloads it
 * and saves it there. ClearNonUseBanner deletes cached files that no current lottery uses.
 * lotBannerList pairs each banner URL with its card's texture, in card order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class GachaContentPage : UIFramePage
{
    public SwitchContentPage RightPage;
    public UIScrollView TheScroll;
    public UIGrid TheGrid;
    public GameObject GachaCardPrefab;
    public UILabel UnitCapLabel;
    public int maxUnit = 0;

    public WebViewPage webView;
    public GachaShowWheel gachaShowWheel;
    public GameObject PickUpObj;

    /// <summary>
    /// Pairs of banner URL and card texture, built by GenLotteryCard and read by DownloadBanner.
    /// </summary>
    private List<LotteryBannerCache> lotBannerList;
    private static Dictionary<string, Texture2D> lotBannerCache;
    /// <summary>
    /// Downloaded textures, indexed like lotBannerList, so a later download at the same index
    /// destroys the texture it replaces.
    /// </summary>
    private List<Texture> GachaTextureList = new List<Texture>();

   
    private List<GachaCard> LotteryList = new List<GachaCard>();

    private string cacheDir = string.Empty;
    private string cacheWWW = string.Empty;

    void Start()
    {
        cacheDir = Application.persistentDataPath + "/gachabanner/";
        cacheWWW = "file:///" + Application.persistentDataPath + "/gachabanner/";
    }

    void Update()
    {
        // Runs every frame; UpdateUnitCap takes the stored cap and returns the value kept for the
        // next frame.
        maxUnit = BaseLobbyMode.UpdateUnitCap(UnitCapLabel, maxUnit);

    }

    public override void OnOpen(string[] param)
    {
        if (RightPage != null)
        {
            UIFrameManager.GoURL(RightPage.URL + "gacha/");
            RightPage.SetupPortraits(3000);
        }

        ClientData.MasterDataSwitcher md = ClientData.GetMasterData();
        if (md != null && PickUpObj != null)
        {
            PickUpObj.SetActive(md.lotteryPickUpToken);
        }
       
        UpdateLotteryList();
        base.OnOpen(param);
            
    }
    public override void OnClose()
    {
        gachaShowWheel.Close();

        if (RightPage != null)
        {
            UIFrameManager.CloseURL(RightPage.URL);
        }
        base.OnClose();
    }

    private void UpdateLotteryList()
    {
        // Starting the coroutine by name lets StopCoroutine cancel a refresh still running from an
        // earlier open before the new one begins.
        StopCoroutine("updateLotteryList");
        StartCoroutine("updateLotteryList");
    }
    public IEnumerator updateLotteryList()
    {
        BaseLobbyMode.instance.OpenConnectingPage();

        yield return BaseLobbyMode.instance.UpdateActivity();

        Dictionary<string, object> param = new Dictionary<string, object>();
        ServerResponseObject SRO = new ServerResponseObject();


        yield return ServerUtil.RESTCall("ListLotterys", param, SRO);


        if (SRO.IsFailed)
        {
            Debug.LogWarning("Failed to get lottery list!!!");
            // The connecting page is closed before the error message, whose button sends the
            // player home.
            BaseLobbyMode.instance.CloseConnectingPage();
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("ConnectFail_MsgTip"), delegate(GameObject go)
            {
                BaseLobbyMode.instance.GoHomePage();
            });
            yield break;
        }

        ClientData.instance.lotteryListObject = LitJson.JsonMapper.ToObject<List<LotteryListObject>>(SRO.Result);
        loadLotteryData();


        // Pick-up unit ids from all lotteries are gathered without duplicates, in first-seen
        // order.
        List<int> pickUps = new List<int>();

        foreach (LotteryListObject llObj in ClientData.instance.lotteryListObject)
        {
            if (llObj.pickUpInfos != null && llObj.pickUpInfos.Count > 0)
            {
                foreach (int id in llObj.pickUpInfos)
                {
                    if (pickUps.Contains(id))
                        continue;

                    pickUps.Add(id);
                }
            }
        }

        if (pickUps != null && pickUps.Count > 0)
        {
            // Models are preloaded before the wheel is initialized. One frame passes before the
            // model frame is shown and its loop started, and the connecting page stays up 0.8
            // seconds longer.
            yield return AssetManager.GetInstance().PreLoadUnits(pickUps);
            gachaShowWheel.Initialize(pickUps);
            yield return null;//wait one frame

            gachaShowWheel.ModelFrame.SetVisibility(true);
            gachaShowWheel.StartCoroutine("_loop");
            yield return new WaitForSeconds(.8f);
        }

        BaseLobbyMode.instance.CloseConnectingPage();
        yield return null;
    }

    private void loadLotteryData()
    {
        clearLotteryList();

        if (TheScroll != null)
            TheScroll.ResetPosition();

        List<LotteryListObject> llList = ClientData.instance.lotteryListObject;
        int count = llList.Count;
        int i = 0;
        for (int idx = 0; idx < count; idx++)
        {
            LotteryListObject llObj = llList[idx];
            LotteryList[i] = GenLotteryCard(llObj);
            i++;
        }

        TheGrid.repositionNow = true;
        if (TheScroll != null)
            TheScroll.ResetPosition();

        // Stale cache files are removed before the downloads start on this page's coroutine.
        ClearNonUseBanner();

        StartCoroutine(DownloadBanner());
    }


  private void clearLotteryList()
  {
      foreach (GachaCard gc in LotteryList)
      {
          Destroy(gc.gameObject);
      }

      LotteryList.Clear();
      if (lotBannerList == null)
          lotBannerList = new List<LotteryBannerCache>();
      else
          lotBannerList.Clear();


      // The static banner cache is emptied on every refresh.
      if (lotBannerCache == null)
          lotBannerCache = new Dictionary<string, Texture2D>();

      lotBannerCache.Clear();

      // The directory must exist here because ClearNonUseBanner lists it next, and
      // Directory.GetFiles throws on a missing directory.
      if (!Directory.Exists(cacheDir))
      {
          Directory.CreateDirectory(cacheDir);
      }

  }

   

    public GachaCard GenLotteryCard(LotteryListObject lObj)
    {
        GameObject gcObj = Instantiate(GachaCardPrefab) as GameObject;
        gcObj.transform.parent = TheGrid.transform;
        MiscUtilities.ResetLocalTransformation(gcObj.transform);
        gcObj.SetActive(true);
        GachaCard gc = gcObj.GetComponent<GachaCard>();
        gc.Setup(lObj, this);
        // Recording the URL with the card's texture lets DownloadBanner fill each card later, in
        // the same order.
        lotBannerList.Add(new LotteryBannerCache(lObj.bannerURL, gc.GachaTexture));
        LotteryList.Add(gc);
        return gc;
    }

    public void ClearNonUseBanner()
    {

        List<LotteryListObject> llList = ClientData.instance.lotteryListObject;
        string[] files = Directory.GetFiles(cacheDir);
        for (int i = 0; i < files.Length; i++)
        {
            // Strips the directory prefix to get the bare file name, which is compared with each
            // current banner URL's hash code; files matching none are deleted.
            string filename = files[i].Substring(cacheDir.Length);
            bool needKeep = false;
            for (int idx = 0; idx < llList.Count; idx++)
            {
                if (llList[idx].bannerURL.GetHashCode().ToString().CompareTo(filename) == 0)
                {
                    needKeep = true;
                    break;
                }
            }
            if (!needKeep)
                File.Delete(files[i]);
        }
    }

    private IEnumerator DownloadBanner()
    {
        for (int i = 0; i < lotBannerList.Count; i++)
        {

            LotteryBannerCache aLotteryBannerCache = lotBannerList[i];
            bool needSave = true;
            WWW downloadImage;
            // A cached file is loaded through the file URL and not saved again; otherwise the
            // remote URL is fetched and saved after a successful download.
            if (File.Exists(cacheDir + aLotteryBannerCache.url.GetHashCode().ToString()))
            {
                downloadImage = new WWW(cacheWWW + aLotteryBannerCache.url.GetHashCode().ToString());
                needSave = false;
            }
            else
                downloadImage = new WWW(aLotteryBannerCache.url);

            yield return downloadImage;

            if (downloadImage.error == null)
            {
                if (i >= GachaTextureList.Count)
                {
                    // Pads with nulls so the texture lands at index i. For example, with 1 texture
                    // and i = 3, two nulls are added and the new texture goes to index 3.
                    while (GachaTextureList.Count < i)
                        GachaTextureList.Add(null);
                    GachaTextureList.Add(downloadImage.texture);
                }
                else
                {
                    // Destroys the texture previously loaded for this index before storing the new
                    // one.
                    Destroy(GachaTextureList[i]);
                    GachaTextureList[i] = downloadImage.texture;
                }
                aLotteryBannerCache.target.mainTexture = GachaTextureList[i];
                aLotteryBannerCache.target.MakePixelPerfect();
                if (needSave)
                {
                    BinaryWriter binWriter = new BinaryWriter(File.OpenWrite(cacheDir + aLotteryBannerCache.url.GetHashCode().ToString()));
                    binWriter.Write(downloadImage.bytes);
                    binWriter.Flush();
                    binWriter.Close();
                }
            }
            else
                Debug.LogWarning("Download banner failed! url=" + aLotteryBannerCache.url);
        }//for
    }


}

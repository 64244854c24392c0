/*
 * Runs the title scene: it loads the cached account record into ClientData, shows the news web
 * view, and sends the login button through DoLogin. DoLogin either logs in with the saved seqID or
 * asks the server for a free account. After login, an account with an avatar enters the game
 * through EnterBase. An account without one goes through the user treaty, gender selection and the
 * character generator, and uploadAvatar sends the result. The seqID string "none" marks "no
 * account yet", and Start, DoLogin and CheckLoginData all check for it. Side panels handle account
 * transfer, beta codes, invite codes, cache clearing and a full asset download, and several
 * coroutines wait on myUnit.done so that avatar animations finish before the UI changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using LitJson;

public class TitleMode : MonoBehaviour
{
    public UIInput inputID;
    /// <summary>
    /// Set by the first TitleMode to be enabled; a second one leaves it as it is.
    /// AcceptUserTreaty's accept callback reaches CreateAccount through this field.
    /// </summary>
    public static TitleMode instance;
    public Transition Transition;
    public MyUnitSprite MyUnitSprite;
    /// <summary>
    /// Holds the avatar choices (gender, hair, face and colour ids). It is created in Start and
    /// changed by the Create*Avatar and Change* handlers, and uploadAvatar reads it, so none of
    /// these work before Start has run.
    /// </summary>
    private CharactorGen CharactorGen;
    public UIButton GenderBtn;
    public UILabel GenderLabel;
    public UILabel HairIDLabel;
    public UILabel FaceIDLabel;
    public UISprite HairColorSprite;
    public UISprite SkinColorSprite;
    public UISprite EyesColorSprite;
    public GameObject CharGenUI;
    public GameObject tutorialButton;
    public GameObject clearButton;
    public Window NewsWindow;
    public Window serverRes;
    public UIInput nameInput;
    public UILabel NameLabel;
    public UILabel nameInputLabel;
    public UILabel inviteCodeLabel;
    public Transform unitSpot;
    /// <summary>
    /// Points at whichever of MyUnitMale or MyUnitFemale is current; each of those is instantiated
    /// on its first selection and reused on later ones.
    /// </summary>
    public MyUnit myUnit;
    public MyUnit MyUnitMale;
    public MyUnit MyUnitFemale;
    public GameObject SelectGender;
    public WebViewFrame WebviewObject;
    public NameListTXT nameListObj;
    /// <summary>
    /// One-based positions in the list from GetAvatarHairEyeList, not the ids themselves. Both are
    /// reset to 3 whenever a gender is chosen, and being static they keep their values across scene
    /// reloads until then.
    /// </summary>
    public static int hairStyle = 3;
    public static int faceStyle = 3;
    /// <summary>
    /// Position in the shuffled name list; GenerateAvatarName asks for the entry after it.
    /// </summary>
    private int nameListIndex = 0;
    public Window TransferPanel;
    public GameObject TransferButton;
    public UILabel TransferInputLabel;
    public LoadingFreeze LoadingPanel;
    public Window UpdateWindowObject;
    public UserTreatyPanel TreatyPanel;
    public Window BetaCodePanel;
    public UILabel BetaCodeLabel;
    public Window invitePanel;
    public MessageBox MessageBox;

    //Sprite swap on gender change
    private Vector3 mySpriteOpenPos;
    /// <summary>
    /// The open position mirrored across x. For example, an open position of (120, 40, 0) gives
    /// (-120, 40, 0), so the sprite slides to the opposite side.
    /// </summary>
    private Vector3 mySpriteClosePos;

    /// <summary>
    /// Static, so it would survive a reload of the title scene; Start clears it so the tutorial
    /// button works again.
    /// </summary>
    private static bool isGoTut = false;

    /// <summary>
    /// Upper bound on the untrimmed name length checked in CreateAvatar; a 7-character name is
    /// rejected with this number in the message.
    /// </summary>
    private static int NameLimit = 6;

    void OnEnable()
    {
        if (instance == null) instance = this;
        // Marks the global mode on every enable, even when instance was already set.
        GlobalStates.CurrentMode = GlobalStates.Mode.TitleMode;
    }

    void Awake()
    {
        Transition.gameObject.SetActive(true);

        //Sprite swap on gender change
        mySpriteOpenPos = MyUnitSprite.transform.localPosition;
        // Both positions are captured in Awake, before Start or any tween has moved the sprite.
        mySpriteClosePos = new Vector3(-MyUnitSprite.transform.localPosition.x, MyUnitSprite.transform.localPosition.y, MyUnitSprite.transform.localPosition.z);
    }

    // Use this for initialization
    void Start()
    {
        isGoTut = false;

        GlobalInputHandler.GetInstance();

        // In offline state the record comes from a bundled text asset instead of the device file,
        // and later saves are skipped for the same flag.
        if (SystemConfig.instance.global.ContainsKey("isOfflineState") && SystemConfig.instance.global["isOfflineState"] == "true")
        {
            string tmp = AssetManager.GetInstance().LoadTXT("StaticData/ConfigData/userDataCache.txt");
            ClientData.instance.LocalDataCache = JsonMapper.ToObject<LocalDataCacheObject>(tmp);
        }
        else
        {
            string localSave = LocalFileHandler.instance.Load("userDataCache");
            // An empty load means no saved record. The seqID "none" makes DoLogin request a new
            // free account.
            if (localSave != string.Empty)
            {
                ClientData.instance.LocalDataCache = JsonMapper.ToObject<LocalDataCacheObject>(localSave);
            }
            else
            {
                ClientData.instance.LocalDataCache = new LocalDataCacheObject();
                ClientData.instance.LocalDataCache.seqID = "none";
            }
        }

        // Covers a deserialization that yields null, so later code can read LocalDataCache.seqID
        // without checking.
        if (ClientData.instance.LocalDataCache == null)
        {
            ClientData.instance.LocalDataCache = new LocalDataCacheObject();
            ClientData.instance.LocalDataCache.seqID = "none";
        }

        // Shuffled once per scene load, so GenerateAvatarName walks a different order on each
        // visit.
        nameListObj = JsonMapper.ToObject<NameListTXT>(AssetManager.GetInstance().LoadTXT("StaticData/GenerateNameList.txt"));

        // randomize name list
        if (nameListObj != null)
            MiscUtilities.RandomShuffle(nameListObj.NameList);

        // set fade in
        Transition.gameObject.SetActive(true);
        Transition.FadeIn(false);

        // load the news page
        StartCoroutine(WebOpen());

        // character settings used to customize face, hair
        this.CharactorGen = new CharactorGen();
        MusicManager.play("BGM/title");

        // Prefetch class info before selecting class
        ClientData.instance.GetClassConfig(0);

		TweenParms parms = new TweenParms();
		parms.Prop("alpha", 1f);
		parms.Ease(EaseType.Linear);
		parms.Delay(2.0f);

		// Kept hidden until TestDownloadAll opens it.
		UpdateWindowObject.gameObject.SetActive(false);
    }

    /// <summary>
    /// Appends the seqID from the saved userDataCache file when that file exists. For example, url
    /// "board?uid=" with seqID "12345" gives "board?uid=12345", and with no file the url is
    /// returned unchanged. The file is read from disk, so a seqID held only in memory is not used.
    /// </summary>
    private string GetNewsURL(string url)
    {
        string ret = url;
        if (LocalFileHandler.instance.FileExsist("userDataCache"))
        {
            LocalDataCacheObject tmp = JsonMapper.ToObject<LocalDataCacheObject>(LocalFileHandler.instance.Load("userDataCache"));
            ret += tmp.seqID;
        }


        return ret;
    }

    IEnumerator WebOpen()
    {
        // Waits one frame, a fixed update, the end of a frame and 0.1 s before opening the page.
        yield return null;
        yield return new WaitForFixedUpdate();
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.1f);

        string url = string.Empty;

        // The page is shown only when the announcement map exists and has a TitleBoardURL entry;
        // otherwise nothing happens.
        if (ClientData.instance.webAnnoURLs != null && ClientData.instance.webAnnoURLs.TryGetValue("TitleBoardURL", out url))
        {
			WebviewObject.ShowURL(GetNewsURL(url));
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Plays a sound and shows the loading caption, and does nothing else.
    /// </summary>
    public void LoginOK(JsonData data)
    {
        Debug.Log("LoginOK");
        SystemSFX.GetInstance().Play("SFX/System/tip");

        serverRes.Message(Caption.Get("LoadingData"), -1);
    }

    /// <summary>
    /// Reached from the treaty accept callback. It stops the demo unit, and createAccount then
    /// closes the message after 2 s and shows the gender picker 1 s later.
    /// </summary>
    public void CreateAccount()
    {
        SystemSFX.GetInstance().Play("SFX/System/tip");
        Debug.Log("CreateAccount");
        serverRes.Message(Caption.Get("CreateAvatar"), -1);
        DemoUnit.isStop = true;
        StartCoroutine(createAccount());
    }

    IEnumerator createAccount()
    {
        Debug.Log("createAccount");
        TweenParms parms = new TweenParms();
        parms.Prop("alpha", 0f);
        parms.Ease(EaseType.Linear);
        parms.Delay(2.0f);

        yield return new WaitForSeconds(2.0f);

        serverRes.Close();

        yield return new WaitForSeconds(1.0f);
        SelectGender.SetActive(true);
        yield return null;
    }

    /// <summary>
    /// Waits 1 s, slides the sprite in, then waits for the unit's Show animation so the generator
    /// UI appears only once it has finished.
    /// </summary>
    IEnumerator ShowCharGenUI()
    {

        yield return new WaitForSeconds(1.0f);

        //Sprite swap on gender change
        OpenAvatarPicture();

        while (!myUnit.done)
            yield return null;
        CharGenUI.SetActive(true);
    }

    /// <summary>
    /// Reverses ShowCharGenUI: it hides the generator UI at once, and shows the gender picker only
    /// after at least 1.7 s and after the Back animation is done.
    /// </summary>
    IEnumerator _BackToSelectGender()
    {
        SystemSFX.GetInstance().Play("SFX/System/cancel");
        myUnit.StartCoroutine(myUnit.Back());
        CharGenUI.SetActive(false);
        yield return new WaitForSeconds(1.7f);
        while (!myUnit.done)
            yield return null;

        SelectGender.SetActive(true);
    }

    public void BackToSelectGender()
    {
        StartCoroutine(_BackToSelectGender());
    }

    public void ChangeGender()
    {
        // Taps while the avatar is still animating are ignored.
        if (!myUnit.done) return;
        SystemSFX.GetInstance().Play("SFX/System/add");

        StartCoroutine(_ChangeGender());
    }

    IEnumerator _ChangeGender()
    {
        // The button stays disabled for the whole swap so a second swap cannot start midway.
        GenderBtn.isEnabled = false;

        myUnit.StartCoroutine(myUnit.Back());
        CloseAvatarPicture();
        // At least 0.8 s passes before the old unit's Back animation is checked.
        yield return new WaitForSeconds(0.8f);

        while (!myUnit.done)
            yield return null;

        // Gender 1 is set by CreateMaleAvatar, so this flips male to female and the other way
        // round. Create*Avatar also starts ShowCharGenUI, which slides the sprite back in.
        if (this.CharactorGen.Gender == 1)
        {
           CreateFemaleAvatar();
        }
        else
        {
            CreateMaleAvatar();
        }

        while (!myUnit.done)
            yield return null;
        if (myUnit.done)
            GenderBtn.isEnabled = true;
    }

    //Sprite swap
    void OpenAvatarPicture()
    {
        TweenParms parms = new TweenParms();
        parms.Prop("localPosition", mySpriteOpenPos);
        parms.Ease(EaseType.EaseInOutQuad);
        HOTween.To(MyUnitSprite.transform, 0.47f, parms);
    }

    void CloseAvatarPicture()
    {
        TweenParms parms = new TweenParms();
        parms.Prop("localPosition", mySpriteClosePos);
        parms.Ease(EaseType.EaseInOutQuad);
        HOTween.To(MyUnitSprite.transform, 0.47f, parms);
    }

    /// <summary>
    /// On the first call it loads the model for unit data 1000, instantiates it under unitSpot and
    /// adds MyUnit; later calls reuse that object. It then records gender 1, resets the style
    /// positions, applies the choices to the model, plays Show and starts ShowCharGenUI.
    /// </summary>
    public void CreateMaleAvatar()
    {
        SystemSFX.GetInstance().Play("SFX/System/ok");

        if (MyUnitMale == null) 
        {
            UnitDataObject unit = ClientData.GetUnitData(1000);

            string modelPath = unit.GetModelPath();

            UnityEngine.Object df = AssetManager.GetInstance().LoadAsset(modelPath);

            GameObject obj = Instantiate(df) as GameObject;
            // Parented first and then reset, so the model sits exactly at unitSpot's origin.
            obj.transform.parent = unitSpot;
            MiscUtilities.ResetLocalTransformation(obj.transform);

            if (obj == null) return;
            MyUnitMale = obj.AddComponent<MyUnit>();
            if (MyUnitMale == null) return;
        }
        myUnit = MyUnitMale;
        this.CharactorGen.Gender = 1;
        GenderLabel.text = Caption.Get("Male");
        SelectGender.SetActive(false);


        // update hair info.
        hairStyle = 3;
        // With both positions at 3, the next ChangeHairStyle or ChangeFaceStyle press moves to
        // position 4.
        faceStyle = 3;

        // Applies the current choices to the model before the Show animation plays.
        CharactorGen.MyUnitRefresh(myUnit.gameObject, this.CharactorGen);

        myUnit.SetupAnim();
        myUnit.StartCoroutine(myUnit.Show());
        StartCoroutine(ShowCharGenUI());
    }

    public void CreateFemaleAvatar()
    {
        SystemSFX.GetInstance().Play("SFX/System/ok");

        if (MyUnitFemale == null)
        {
            // Same as CreateMaleAvatar but uses unit data 0 and gender 0.
            UnitDataObject unit = ClientData.GetUnitData(0);

            string modelPath = unit.GetModelPath();

            UnityEngine.Object df = AssetManager.GetInstance().LoadAsset(modelPath);

            GameObject obj = Instantiate(df) as GameObject;
            obj.transform.parent = unitSpot;
            MiscUtilities.ResetLocalTransformation(obj.transform);
            if (obj == null) return;
            MyUnitFemale = obj.AddComponent<MyUnit>();
            if (MyUnitFemale == null) return;
        }
        myUnit = MyUnitFemale;
        this.CharactorGen.Gender = 0;
        GenderLabel.text = Caption.Get("Female");
        SelectGender.SetActive(false);

        // update hair info.
        hairStyle = 3;
        faceStyle = 3;
        CharactorGen.MyUnitRefresh(myUnit.gameObject, this.CharactorGen);
        myUnit.SetupAnim();
        myUnit.StartCoroutine(myUnit.Show());
        StartCoroutine(ShowCharGenUI());
    }

    public void ChangeHairStyle()
    {
        SystemSFX.GetInstance().Play("SFX/System/add");

        // Advances the one-based position and wraps past the end. With 5 ids and hairStyle at 5,
        // it goes to 6, then 6 > 5 resets it to 1, so HairID becomes the list's first entry and
        // the label reads "01".
        hairStyle++;
        // The call with 1 as the last argument is the one used for faces. An empty list would make
        // the index below throw.
        List<int> hairIDList = this.CharactorGen.GetAvatarHairEyeList(this.CharactorGen.Gender == 0, 0);
        if (hairStyle > hairIDList.Count)
        {
            hairStyle = 1;
        }

        this.CharactorGen.HairID = hairIDList[hairStyle - 1];

        // "{0:00}" pads to two digits, so 4 shows as "04".
        HairIDLabel.text = string.Format("{0:00}", hairStyle);
        CharactorGen.MyUnitRefresh(myUnit.gameObject, this.CharactorGen);
    }

    public void ChangeFaceStyle()
    {
        SystemSFX.GetInstance().Play("SFX/System/add");

        // Same wrap as ChangeHairStyle, using the face list.
        faceStyle++;
        List<int> faceIDList = this.CharactorGen.GetAvatarHairEyeList(this.CharactorGen.Gender == 0, 1);
        if (faceStyle > faceIDList.Count)
        {
            faceStyle = 1;
        }

        this.CharactorGen.FaceID = faceIDList[faceStyle - 1];

        FaceIDLabel.text = string.Format("{0:00}", faceStyle);
        CharactorGen.MyUnitRefresh(myUnit.gameObject, this.CharactorGen);
    }

    public void ChangeHairColor()
    {
        SystemSFX.GetInstance().Play("SFX/System/add");

        // Cycles through the rows of otherColors. With 8 rows, 7 goes to 8, which is out of range
        // and resets to 0. Eye colour uses the same palette; skin uses skinColors.
        this.CharactorGen.HairColorID++;
        if (this.CharactorGen.HairColorID >= CharactorGen.otherColors.GetLength(0))
        {
            this.CharactorGen.HairColorID = 0;
        }
        CharactorGen.MyUnitRefresh(myUnit.gameObject, this.CharactorGen);
    }

    public void ChangeEyesColor()
    {
        SystemSFX.GetInstance().Play("SFX/System/add");

        this.CharactorGen.EyesColorID++;
        if (this.CharactorGen.EyesColorID >= CharactorGen.otherColors.GetLength(0))
        {
            this.CharactorGen.EyesColorID = 0;
        }
        CharactorGen.MyUnitRefresh(myUnit.gameObject, this.CharactorGen);
    }

    public void ChangeSkinColor()
    {
        SystemSFX.GetInstance().Play("SFX/System/add");

        this.CharactorGen.SkinColorID++;
        if (this.CharactorGen.SkinColorID >= CharactorGen.skinColors.GetLength(0))
        {
            this.CharactorGen.SkinColorID = 0;
        }
        CharactorGen.MyUnitRefresh(myUnit.gameObject, this.CharactorGen);
    }

    public void CreateAvatar()
    {
        // Both length checks use the untrimmed label text and are skipped when NameLabel is null.
        // A name that is only spaces passes here and is caught in createMyAvatar.
        if (NameLabel != null && NameLabel.text.Length < 1)
        {
            SystemSFX.GetInstance().Play("SFX/System/cancel");
            MessageBox.Show(Caption.Get("Error"), Caption.Get("error_AvatarName_empty"));
            return;
        }

        if (NameLabel != null && NameLabel.text.Length > NameLimit)
        {
            SystemSFX.GetInstance().Play("SFX/System/cancel");
            MessageBox.Show(Caption.Get("Error"), string.Format(Caption.Get("error_AvatarName_Limit"), NameLimit));
            return;
        }

        SystemSFX.GetInstance().Play("SFX/System/tip");

        var temp = ClientData.GetMasterData();
        // When invitations are allowed, the invite panel decides the next step through
        // OnClickInviteCodeOK or OnClickInviteCodeCancel. Both end in createMyAvatar.
        if(temp != null && temp.canUseInvitation)
        {
            invitePanel.Open();
        }
        else
        {
            // Cleared so that uploadAvatar does not send a leftover invite code.
            inviteCodeLabel.text = string.Empty;
            createMyAvatar();
        }
    }

	public void createMyAvatar()
	{
		string s = Caption.Get ("AvatarName");
		nameInputLabel.text = s;
		
		// Strips spaces, full-width spaces and tabs only for this check; uploadAvatar sends
		// NameLabel.text as typed.
		string btrim = NameLabel.text;
		char[] trimChars = { ' ','　','\t' };
		btrim = btrim.Trim(trimChars);
		if(btrim.Length==0) {
			// A name such as "  " trims to empty. The caption is then wrapped in colour tags and
			// restored after 0.3 s, and nothing is uploaded.
			nameInputLabel.text ="[FF0000]" + s + "[-]";
			StartCoroutine(MiscUtilities.DelayedLambda0Arg(0.3f, ()=>{nameInputLabel.text =s;}));
			return;
		}
		// The generator UI is hidden during the upload; uploadAvatar shows it again only for an
		// invalid invite code.
		CharGenUI.SetActive(false);
		StartCoroutine(uploadAvatar());
	}

    public void OnClickClearCache()
    {
        SystemSFX.GetInstance().Play("SFX/System/ok");
        Caching.CleanCache();

        // we have to reborn assetPath again for UnityEngine.Caching of Cache all files that inside of folder.
        if (System.IO.Directory.Exists(AssetManager.GetInstance().cacheAssetPath)) {
            // The recursive delete removes the folder and everything in it. It is recreated empty
            // so later asset writes still find it.
            System.IO.Directory.Delete(AssetManager.GetInstance().cacheAssetPath, true);
            System.IO.Directory.CreateDirectory(AssetManager.GetInstance().cacheAssetPath);
        }

        // we cache quest data, so we need to clear local data also.
        LocalFileHandler.instance.Save(string.Empty, "RC_TacticsSave");
        // Both the saved battle and its key are blanked, so EnterBase goes to UISystem instead of
        // resuming.
        LocalFileHandler.instance.Save(string.Empty, "RC_TacticsSaveKey");

        WebviewObject.SetVisibility(false, true);
        MessageBox.Show(Caption.Get("ClearCache"), Caption.Get("Done"), ReturnToTitle);
    }

    /// <summary>
    /// Message box callback; the GameObject argument is ignored.
    /// </summary>
    void ReturnToTitle(GameObject go)
    {
        Application.LoadLevel("Title");
    }

    public void OnClickTestDownloadAll()
    {
        // Both calls use the string form, so a second tap stops the running polling loop before
        // starting a new one.
        StopCoroutine("TestDownloadAll");
        StartCoroutine("TestDownloadAll");
    }

    public IEnumerator TestDownloadAll()
    {
        WebviewObject.SetVisibility(false, false);
        // The download runs on CoroutineHub, so stopping this object's TestDownloadAll does not
        // stop it.
        CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().DownloadAssetBundles(true));

        UpdateWindowObject.Title(Caption.Get("pre_download_data"));
        UpdateWindowObject.Open();

        UpdateWindowObject.Message(string.Empty, 0);
        // Polls every 0.1 s, showing the debug log and progress, and leaves only when DoneLoading
        // reports true.
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            UpdateWindowObject.Message(AssetManager.GetInstance().GetDebugLog(), AssetManager.GetInstance().GetDLProgress());

            if (AssetManager.GetInstance().DoneLoading())
            {
                break;
            }
        }

        UpdateWindowObject.Close();
        yield return new WaitForSeconds(0.5f);
        WebviewObject.SetVisibility(true, true);
    }

    public void OnClickTransferAccount()
    {
        TransferPanel.Open();
        // The web view stays hidden while the panel is open. Closing the panel or any transfer
        // result restores it.
        WebviewObject.SetVisibility(false, false);
    }

    public void OnClickCloseTransferAccount()
    {
        TransferPanel.Close();
        WebviewObject.SetVisibility(true, true);
    }

    public void OnClickNews()
    {
        SystemSFX.GetInstance().Play("SFX/System/tip");

        string url = string.Empty;
        if (ClientData.instance.webAnnoURLs != null && ClientData.instance.webAnnoURLs.TryGetValue("TitleBoardURL", out url))
            WebviewObject.ShowURL(GetNewsURL(url));
        WebviewObject.SetVisibility(true, true);
    }

    public void OnClickSetTransferAccount()
    {
        WebviewObject.SetVisibility(false, false);
        StartCoroutine(SetTransferAccount());
    }

    IEnumerator SetTransferAccount()
    {
        TransferPanel.Close();
        LoadingPanel.Show();

        // A missing device id is filled from SystemInfo.deviceUniqueIdentifier in memory. It
        // reaches the file only on success, together with the new seqID.
        string deviceId = ClientData.instance.LocalDataCache.deviceID;
        if (string.IsNullOrEmpty(deviceId))
        {
            ClientData.instance.LocalDataCache.deviceID = SystemInfo.deviceUniqueIdentifier;
            deviceId = ClientData.instance.LocalDataCache.deviceID;
        }

        ServerResponseObject SRO = new ServerResponseObject();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param = new Dictionary<string, object>();
        param.Add("deviceID", deviceId);
        param.Add("transferID", TransferInputLabel.text);
        param.Add("platform", Application.platform);
        // MoveNext is called by hand to run the nested request inside this coroutine and pass on
        // each value it yields, so Unity still waits on them; SRO is complete once the loop ends.
        IEnumerator e = ServerUtil.RESTCall("SetTransferAccount", param, SRO);
        while (e.MoveNext())
        {
            yield return e.Current;
        }

        if (SRO.IsFailed)
        {
            Debug.LogWarning("SetTransferAccount failed!!!");
            MessageBox.Show("Error", "SetTransferAccount Error " + SRO.IsFailed, ShowWebView);
            LoadingPanel.Close();
            yield break;
        }

        TransferAcc obj = JsonMapper.ToObject<TransferAcc>(SRO.Result);
        // Result code 1 means a wrong transfer code. Any other code takes the returned UID as
        // seqID and saves it, so the next login uses the transferred account.
        if (obj.code == 1)
        {
            MessageBox.Show(Caption.Get("Error"), Caption.Get("TransferAccountWrongCode"), ShowWebView);
        }
        else
        {
            ClientData.instance.LocalDataCache.seqID = obj.UID;
            string jsonCode = JsonMapper.ToJson(ClientData.instance.LocalDataCache);
            LocalFileHandler.instance.Save(jsonCode, "userDataCache");

            MessageBox.Show(Caption.Get("TransferAccountTitle"), Caption.Get("TransferAccountDone"), ShowWebView);
        }
        LoadingPanel.Close();
        yield break;
    }

    public void ShowWebView(GameObject go)
    {
        WebviewObject.SetVisibility(true, true);
    }

    /// <summary>
    /// Callback type used by CheckLoginData.
    /// </summary>
    delegate void Callback();

    /// <summary>
    /// Follows the same steps as DoLogin but reports the outcome only through the callbacks. fail
    /// is called for a "none" seqID, a failed login, an "err" result, a failed fetch or a missing
    /// avatar. success is called only when an avatar is found, and the loading panel is closed on
    /// every path after it is shown.
    /// </summary>
    IEnumerator CheckLoginData(Callback success, Callback fail)
    {
        if (ClientData.instance.LocalDataCache.seqID == "none")
        {
            fail();
            yield break;
        }
        LoadingPanel.Show();

        ServerResponseObject SRO = new ServerResponseObject();

        IEnumerator e = ServerUtil.LoginProcessing(ClientData.instance.LocalDataCache.seqID, SRO);
        while (e.MoveNext()) yield return e.Current;

        if (SRO.IsFailed)
        {
            LoadingPanel.Close();

            fail();
            yield break;
        }

        // A request can succeed and still return a result starting with "err"; that string is also
        // used as a caption key.
        if (SRO.Result.StartsWith("err"))
        {
            string caption = Caption.Get(SRO.Result);
            Debug.Log("caption:" + caption);
            LoadingPanel.Close();

            fail();
            yield break;
        }

        // call GetAvatarWithUID to get character data
        List<string> uidl = new List<string>();
        uidl.Add(ClientData.instance.LocalDataCache.seqID);

        ServerResponseObject sro = new ServerResponseObject();
        IEnumerator e1 = ClientData.instance.FetchAvatar(uidl, sro);
        while (e1.MoveNext()) yield return e1.Current;

        if (sro.IsFailed)
        {
            LoadingPanel.Close();
            fail();
        }
        else
        {
            AvatarObject ao = ClientData.instance.GetAvatarWithUID(ClientData.instance.LocalDataCache.seqID);
            LoadingPanel.Close();

            if (ao == null)
            {
                fail();
            }
            else
            {
                success();
            }
            yield break;
        }
    }

    public void OnClickLoginBeta()
    {
        OnClickLogin();
    }
    
    /// <summary>
    /// Hides the title controls and the news, and opens the server message panel that DoLogin and
    /// its follow-ups write to.
    /// </summary>
    public void OnClickLogin()
    {
        WebviewObject.SetVisibility(false, false);
        SystemSFX.GetInstance().Play("SFX/System/ok");

        inputID.gameObject.SetActive(false);
        tutorialButton.SetActive(false);
        clearButton.SetActive(false);
        serverRes.Open();
        NewsWindow.Close();
        TransferButton.SetActive(false);
        StartCoroutine(DoLogin());
    }

    public IEnumerator UpdateUserDataAndAvatar()
    {
        Dictionary<string, object> param2 = new Dictionary<string, object>();
        // Sends an empty ignoreArr array with the request.
        param2.Add("ignoreArr", new string[0]);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e2 = ServerUtil.RESTCall("GetUserData", param2, SRO);
        while (e2.MoveNext()) yield return e2.Current;
        if (SRO.IsFailed)
        {
            Debug.Log("GetUserData Failed!");
            yield return new WaitForSeconds(2);
            // On failure it waits 2 s and loads scene 0; the rest of the method is skipped.
            Application.LoadLevel(0);
            yield return null;
            yield break;
        }
        else
        {
            ClientData.instance.UserData = JsonMapper.ToObject<UserDataObject>(SRO.Result);
        }


        Dictionary<string, object> param = new Dictionary<string, object>();
        // Asks for the avatar of the cached seqID and stores the parsed result in
        // ClientData.AvatarData.
        param.Add("UID", ClientData.instance.LocalDataCache.seqID);
        ServerResponseObject GetAvatarDataSRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("GetAvatarData", param, GetAvatarDataSRO);
        while (e.MoveNext()) yield return e.Current;
        if (GetAvatarDataSRO.IsFailed)
        {
            Debug.Log("GetAvatarData Failed!");
            yield return new WaitForSeconds(2);
            Application.LoadLevel(0);
            yield return null;
        }
        else
        {
            ClientData.instance.AvatarData = JsonMapper.ToObject<AvatarObject>(GetAvatarDataSRO.Result);
            Debug.Log(GetAvatarDataSRO.Result);
        }
    }

    /// <summary>
    /// Shows the entering message, then fades out and stops the music over 1.9 s. An empty
    /// RC_TacticsSave loads UISystem. A non-empty one is treated as a first line holding a stage id
    /// followed by the saved battle.
    /// </summary>
    IEnumerator EnterBase()
    {
        Debug.Log("Enter Base now...");

        serverRes.Open();
        serverRes.Message(Caption.Get("EnteringGame"), -1);
        yield return new WaitForSeconds(1.0f);
        Transition.FadeOut(false);
        MusicManager.stop(1.9f);
        yield return new WaitForSeconds(1.9f);

        ClientData.instance.saveString = LocalFileHandler.instance.Load("RC_TacticsSave");
        if (ClientData.instance.saveString != string.Empty)
        {
            Debug.LogWarning("Continue the battle!!");
            // User and avatar data are refreshed before the stage id check, so stageCache is read
            // only after the server round trip. On a failure that coroutine loads scene 0 and waits a
            // frame for the load.
            IEnumerator e = UpdateUserDataAndAvatar();
            while (e.MoveNext()) yield return e.Current;


            // parse (temporary code)
            string keyString = ClientData.instance.saveString.Substring(0, ClientData.instance.saveString.IndexOf("\n"));
            int outKey = -1;

            // On a mismatch the save is wiped and UISystem is requested, and the coroutine ends
            // there without loading Stage.
            if(int.TryParse(keyString, out outKey) && ClientData.instance.stageCache.id == outKey)
            {
                ClientData.instance.saveString = ClientData.instance.saveString.Substring(ClientData.instance.saveString.IndexOf("\n") + 1);
            }
            else
            {
                Debug.LogError("RC_TacticsSave ID Verify Failed, Deleting it!");
                ClientData.instance.saveString = string.Empty;
                LocalFileHandler.instance.Save(string.Empty, "RC_TacticsSave");
                Application.LoadLevel("UISystem");
                yield return null;
                yield break;
            }
            // parse done


            Application.LoadLevel("Stage");
            yield break;
        }

        Application.LoadLevel("UISystem");
        yield return null;
    }

    void ReloadTitle(GameObject go)
    {
        // Starts the parameterless ReloadTitle coroutine by name.
        StartCoroutine("ReloadTitle");
    }

    /// <summary>
    /// Uses the same message, fade and music stop as EnterBase, reads the saved battle into
    /// ClientData, and then reloads Title.
    /// </summary>
    IEnumerator ReloadTitle()
    {
        serverRes.Open();
        serverRes.Message(Caption.Get("EnteringGame"), -1);
        yield return new WaitForSeconds(1.0f);
        Transition.FadeOut(false);
        MusicManager.stop(1.9f);
        yield return new WaitForSeconds(1.9f);

        ClientData.instance.saveString = LocalFileHandler.instance.Load("RC_TacticsSave");
        
        Application.LoadLevel("Title");
        yield return null;
    }

    IEnumerator DoLogin()
    {
        // A "none" seqID skips login and creates a free account instead.
        if (ClientData.instance.LocalDataCache.seqID == "none")
        {
            StartCoroutine(GetFreeAccount());
            yield break;
        }

        ServerResponseObject SRO = new ServerResponseObject();

        // try to login
        IEnumerator e = ServerUtil.LoginProcessing(ClientData.instance.LocalDataCache.seqID, SRO);
        while (e.MoveNext()) yield return e.Current;
        Debug.Log("LoginProcess" + SRO.Result);
        if (SRO.IsFailed)
        {
            // A disconnect shows a retry message and reloads scene 0 after 2 s. Other failures
            // show a warning whose callback decides the next step.
            if(!SRO.IsDisconnect)
            {
                // Status error "-2" is the only case that offers a new free account on the first
                // button; its second button reloads scene 0.
                if (SRO.Status.error == "-2")
                {
                    MessageBox.Show(Caption.Get("Warning"), Caption.Get("FailedToLogin"),
                        go =>
                        {
                            StartCoroutine(GetFreeAccount());
                        },
                        go =>
                        {
                            Application.LoadLevel(0);
                        });
                }
                else
                {
                    MessageBox.Show(Caption.Get("Warning"), Caption.Get("FailedToLoginWithError", 
                        SRO.Status.error),
                        go =>
                        {
                            Application.LoadLevel(0);
                        });
                }
            }
            else
            {
                serverRes.Open();
                serverRes.Message(Caption.Get("FailedToConnectRetrying"), -1);
                yield return new WaitForSeconds(2.0f);
                Application.LoadLevel(0);
            }
        }
        else
        {
            // After an "err" result the code waits, requests scene 0 and stops there.
            if (SRO.Result.StartsWith("err"))
            {
                string caption = Caption.Get(SRO.Result);
                Debug.Log("caption:" + caption);
                serverRes.Open();
                serverRes.Message(caption, -1);
                yield return new WaitForSeconds(2.0f);
                Application.LoadLevel(0);
                yield break;
            }

            // login was successful already
            Debug.Log("Login was successful.");

            // get avatar data to check whether we need to create character or we can just visit character.
            List<string> uidl = new List<string>();
            uidl.Add(ClientData.instance.LocalDataCache.seqID);

            ServerResponseObject sro = new ServerResponseObject();
            IEnumerator e1 = ClientData.instance.FetchAvatar(uidl, sro);
            while (e1.MoveNext()) yield return e1.Current;

            // A failed avatar fetch shows a warning whose only action reloads scene 0.
            if (sro.IsFailed)
            {
                MessageBox.Show(Caption.Get("Warning"), Caption.Get("FailedToConnectRetrying"),
                    go =>{Application.LoadLevel(0);}, false);
            }
            else
            {
                AvatarObject ao = ClientData.instance.GetAvatarWithUID(ClientData.instance.LocalDataCache.seqID);
                // An account with no avatar goes through the treaty and then the character
                // generator.
                if (ao == null)
                {
                    Debug.Log("Account is existed but no avatar.");
                    AcceptUserTreaty();
                }
                else
                {
                    // In offline state the record is left unsaved, because Start reads it from the
                    // bundled asset.
                    if (SystemConfig.instance.global.ContainsKey("isOfflineState") && 
                        SystemConfig.instance.global["isOfflineState"] == "true")
                    {
                        Debug.LogError("Save !!!!!!? fail");
                    }
                    else
                    {
                        string jsonCode = JsonMapper.ToJson(ClientData.instance.LocalDataCache);
                        LocalFileHandler.instance.Save(jsonCode, "userDataCache");
                    }


                    StartCoroutine(EnterBase());
                }
            }
        }
    }


    /// <summary>
    /// Records the device id and the new seqID in userDataCache before logging in. If the login
    /// then fails, the next attempt logs in with the saved seqID and does not ask for another id. A
    /// failed login here shows a retry message and reloads scene 0.
    /// </summary>
    IEnumerator GetFreeAccount()
    {
		// Clears the cached transfer id before a new account is requested.
		ClientData.instance.TransferID = string.Empty;
        // need to first create a account.
        string deviceID = SystemInfo.deviceUniqueIdentifier;

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("deviceID", deviceID);
        param.Add("platform", Application.platform);
        // Sends whatever beta code ConfirmBetaCode cached; this may be empty when none was
        // confirmed.
        param.Add("betaCode", ClientData.instance.cacheBetaCode);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("GetFreeAcountID", param, SRO);
        while (e.MoveNext()) yield return e.Current;
        if (SRO.IsFailed)
        {
            Debug.Log("GetFreeAcountID Failed!");
            serverRes.Open();
            serverRes.Message(Caption.Get("FailedToConnectRetrying"), -1);
            yield return new WaitForSeconds(2.0f);
            Application.LoadLevel(0);
        }
        else
        {
            // there's no account, so create a account and a session first!

            string result = SRO.Result;
            Debug.Log(result);
            ServerResponse res = JsonMapper.ToObject<ServerResponse>(result);

            ClientData.instance.LocalDataCache.deviceID = deviceID;
            // The server's newID becomes seqID, and it is saved before login so a failed login is
            // retried with the same account.
            ClientData.instance.LocalDataCache.seqID = res.newID;
            if (SystemConfig.instance.global.ContainsKey("isOfflineState") && SystemConfig.instance.global["isOfflineState"] == "true")
            {
                Debug.LogError("Save !!!!!!? fail");
            }
            else
            {
                string jsonCode = JsonMapper.ToJson(ClientData.instance.LocalDataCache);
                LocalFileHandler.instance.Save(jsonCode, "userDataCache");
            }

            // try to login
            ServerResponseObject SRO2 = new ServerResponseObject();
            IEnumerator e2 = ServerUtil.LoginProcessing(ClientData.instance.LocalDataCache.seqID, SRO2);
            while (e2.MoveNext()) yield return e2.Current;
            if (SRO2.IsFailed)
            {
                Debug.Log("Error: Do GetFreeAccount() Again");
                serverRes.Open();
                serverRes.Message(Caption.Get("FailedToConnectRetrying"), -1);
                yield return new WaitForSeconds(2.0f);
                Application.LoadLevel(0);
                yield break;
            }

            // A newly created account is taken to have no avatar, so it goes straight to the
            // treaty instead of EnterBase.
            AcceptUserTreaty();
            Debug.Log("Login was successful.");
        }
    }

	/// <summary>
	/// Sends the typed name, the seqID and every generator choice. betaCode and inviteCode are
	/// added only when non-empty. A failed request shows a message and reloads scene 0 after 2 s.
	/// </summary>
	IEnumerator uploadAvatar()
    {
        Debug.Log("CreateAvatar");
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("name", NameLabel.text);
        param.Add("UID", ClientData.instance.LocalDataCache.seqID);
		param.Add("classID", 0); //Temporarily set it as 0
		param.Add("faceID", this.CharactorGen.FaceID);
		param.Add("hairID", this.CharactorGen.HairID);
		param.Add("hairColorID", this.CharactorGen.HairColorID);
		param.Add("skinColorID", this.CharactorGen.SkinColorID);
		param.Add("eyesColorID", this.CharactorGen.EyesColorID);
		param.Add("gender", this.CharactorGen.Gender);

        if (!string.IsNullOrEmpty(ClientData.instance.cacheBetaCode))
        {
            param.Add("betaCode", ClientData.instance.cacheBetaCode);
        }

        if (!string.IsNullOrEmpty(inviteCodeLabel.text))
        {
            param.Add("inviteCode", inviteCodeLabel.text);
        }


        serverRes.Open();
        serverRes.Message(Caption.Get("CreateAvatarInProgress"), -1);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("CreateAvatar", param, SRO);
        while (e.MoveNext()) yield return e.Current;
        if (SRO.IsFailed)
        {
            Debug.Log("CreateAvatar Failed!");
            serverRes.Open();
            serverRes.Message(Caption.Get("FailedToCreateAvatar"), -1);
            yield return new WaitForSeconds(2.0f);

            Application.LoadLevel(0);
        }
        else
        {
            string result = SRO.Result;
            Debug.Log(result);

            // An invalid invite code shows a message for 2 s and then brings back the invite panel
            // and the generator UI, so the player can try again without losing their choices.
            if(result.Equals("error_InviteCodeInvalid"))
            {
                serverRes.Open();
                serverRes.Message(Caption.Get("InvalidInviteCode"), -1);
                yield return new WaitForSeconds(2.0f);
                serverRes.Close();

                yield return new WaitForSeconds(0.2f);
				invitePanel.gameObject.SetActive(true);
                CharGenUI.SetActive(true);
                yield break;
            }

            // Any leftover saved battle is cleared so that the new avatar's EnterBase goes to
            // UISystem.
            LocalFileHandler.instance.Save(string.Empty, "RC_TacticsSave");
            StartCoroutine(EnterBase());
        }
        yield return null;
    }

    public void GoToTutorial()
    {
        // Blocks repeat taps after the first one has started the scene change.
        if (isGoTut) return;
        WebviewObject.SetVisibility(false, false);
        SystemSFX.GetInstance().Play("SFX/System/tip");
        // Resets the quest hand-off state to stage 0 with no co-op, PvP or difficulty, and flags
        // tutorial mode before loading Stage.
        QuestObject.ForceLoadQuests(0);
        GlobalStates.tutorial = true;
        MusicManager.stop();

        QuestPassData.IsCoOp = false;
        QuestPassData.StageID = 0;
        QuestPassData.AreaName = string.Empty;
        QuestPassData.AreaID = 0;
		QuestPassData.OpenedChest = 0;
        QuestPassData.IsPvP = false;
        QuestPassData.difficulty = 0;

        isGoTut = true;
        StartCoroutine(_GoTut());
    }

    IEnumerator _GoTut()
    {
        // Fades out for 1 s before loading Stage.
        Transition.FadeOut(false);
        yield return new WaitForSeconds(1.0f);
        Application.LoadLevel("Stage");
    }

    public void AcceptUserTreaty()
    {

        // Accepting starts the account flow through the static instance; declining reloads the
        // title scene.
        TreatyPanel.Open(go => {

            instance.CreateAccount();

        }, go=> {

            Application.LoadLevel("Title");
        });
    }

    public void GenerateAvatarName()
    {
        if (nameListObj == null) return;

        SystemSFX.GetInstance().Play("SFX/System/add");

        // add on click...
        int tid = MiscUtilities.WrapInt(nameListIndex + 1, nameListObj.NameList.Count, 0);
        if (tid < 0 || tid >= nameListObj.NameList.Count) return;

        nameInput.value = nameListObj.NameList[tid];
        nameListIndex = tid;
    }

    public void OnClickInviteCode()
    {
        invitePanel.Open();
    }

    public void OnClickInviteCodeOK()
    {
        // Hides the panel but keeps the typed code in inviteCodeLabel, which uploadAvatar then
        // sends.
        invitePanel.gameObject.SetActive(false);

        createMyAvatar();
    }

    public void OnClickInviteCodeCancel()
    {
        // Cancelling clears the code and still continues, so the invite code is optional.
        inviteCodeLabel.text = string.Empty;
        invitePanel.Close();

        createMyAvatar();
    }

    public void OnClickBetaCode()
    {
        // An empty code just closes the panel.
        if(string.IsNullOrEmpty(BetaCodeLabel.text))
        {
            OnClickCloseBetaCode();
            return;
        }

        StopCoroutine("ConfirmBetaCode");
        StartCoroutine(ConfirmBetaCode(BetaCodeLabel.text));
    }

    public void OnClickCloseBetaCode()
    {
        BetaCodePanel.Close();
        BetaCodeLabel.text = string.Empty;
    }

    /// <summary>
    /// Calls QueryBetaCode. Only the exact result "true" caches the code, starts login
    /// (GetFreeAccount sends it as betaCode) and closes the panel. Any other result shows an error,
    /// and the loading panel is closed in every case.
    /// </summary>
    private IEnumerator ConfirmBetaCode(string code)
    {
        LoadingPanel.Show();
        ServerResponseObject SRO = new ServerResponseObject();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param = new Dictionary<string, object>();
        param.Add("betaCode", code);
        IEnumerator e = ServerUtil.RESTCall("QueryBetaCode", param, SRO);
        while (e.MoveNext())
        {
            yield return e.Current;
        }

        if (SRO.IsFailed)
        {
            MessageBox.Show("Error", Caption.Get("error_WithCode", SRO.Result), ShowWebView);
        }
        else
        {
            if(string.Equals("true", SRO.Result))
            {
                ClientData.instance.cacheBetaCode = code;

                OnClickLogin();
                OnClickCloseBetaCode();
            }
            else
        	{
        		// The panel is closed and its label cleared only after the player dismisses the
        		// message.
        		MessageBox.Show("Error", Caption.Get("BetaCodeIncorrect"), o => {OnClickCloseBetaCode();});
        	}
        }

        LoadingPanel.Close();
    }
}

/*
 * Runs the lobby scene as a single MonoBehaviour. On the first Update it starts the Enter
 * coroutine, which logs in if needed and pulls user, avatar, shop and activity data from the
 * server into ClientData.instance. It then preloads assets behind a progress window, shows the
 * home page, spawns team models, and plays queued events and notices. Server calls are REST
 * enumerators stepped by hand inside coroutines. Gacha draws, claimed unit gifts and star-key
 * items share the oldUnitLibrary, oldUnits and limitCount snapshots, so each prize is shown
 * against the state from before it. Message boxes and frame pages are looked up once in Awake and
 * reused by the Open* helpers.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseLobbyMode : MonoBehaviour {
    /// <summary>
    /// Set only by the first instance to wake; later instances leave it pointing at the first.
    /// Static helpers such as InitialEventMode reach the cameras through it, as do the Set/Close
    /// window calls made inside coroutines.
    /// </summary>
    public static BaseLobbyMode instance;
    public GameObject socketIoPrefab;
    public GameObject GachaUI;
    public UICamera UICamera;
    public AutoCamara MainCamera;
    string storyFile = string.Empty;
    public GameBiller GameBillers;
    /// <summary>
    /// Hidden head-only unit cards made by CreateCard under the preload grid. LoadCards checks this
    /// list by unitID so each unit gets at most one card. ResetUnitCardsTrans moves every card back
    /// under PreloadTrans.
    /// </summary>
    public List<UnitsCard> unitCards = new List<UnitsCard>();
    /// <summary>
    /// Slots for the team models in the base. RefreshTeammates refuses to run with fewer than four
    /// and puts the i-th shuffled team member in slot i. Each slot needs a BasePositionMark
    /// component.
    /// </summary>
    public Transform[] unitSpots;
    public HintChecker GiftChecker;
    public HintChecker LibChecker;
    public HintChecker PostChecker;
    public GameObject ClubChecker;
    public HintChecker SpellChecker;
    /// <summary>
    /// Frame URLs that Awake uses to find and cache the shared pages. OpenWindowPage appends
    /// "/title/msg" to windowURL when it opens the progress window.
    /// </summary>
    public static string msgBoxURL = "/message/";
    public static string windowURL = "/window";
    public static string numMsgBoxURL = "/nummessage/";
    public static string inputMsgBoxURL = "/inputmessage/";
    public static string gachaMsgBoxURL = "/gachamessage/";
    public static string loginRewardURL = "/dailyrewardpage/";
    public static string sortingPageURL = "/sortingpage/";
    public static string supplySkillURL = "/supplyskillspage/";
    public UISprite fixSprite;
    /// <summary>
    /// Seconds per AP point. UpdateAlarm multiplies the missing AP by it, and UpdateUserData scales
    /// the fractional remainder by it, so with 300 one point takes five minutes.
    /// </summary>
    public static int ADD_AP_TIME = 300;
    /// <summary>
    /// Seconds until the next AP point. UpdateUserData resets it from the fractional part of the AP
    /// value each time user data is loaded.
    /// </summary>
    public float APCounter = ADD_AP_TIME;
    public GameObject PopupLayer;
    public Transform PreloadTrans;
    private UIGrid PreloadGrid;
    /// <summary>
    /// Static, so it keeps its value across scene loads into the lobby. Enter follows it only when
    /// it contains "/questpage/", and empties it after use.
    /// </summary>
    public static string backQuestURL = string.Empty;

    WindowPage windowPage;
    MessagePage msgBox;
    MessagePage numMsgBox;
    MessagePage inputMsgBox;
    MessagePage gachaMsgBox;
    MessagePage noticeMsgBox;
    DailyRewardPage loginRewardPage;
    UISortingPage sortingPage;
    SupplySkillsPage supplySkillPage;
    GachaContentPage gachaPage;

    static string[] animPaths = new string[]{
        "Unit/Animation/Run/0/DemoRun",
        "Unit/Animation/Run/0/RunNoWeapon",
        "Unit/Animation/Run/1/RunLance",
        "Unit/Animation/Run/1/RunWeaponed",
        "Unit/Animation/DemoRunWeaponed",
        "Unit/Animation/DemoRunWeaponed"
    };

    /// <summary>
    /// Set by FirstUpdate so that Enter starts exactly once, on the first frame.
    /// </summary>
    bool isFirstUpdate;
    /// <summary>
    /// Raised by UpdateUserData when the server returns a non-empty event queue. Enter then runs
    /// RunEvent, which clears it at the end.
    /// </summary>
    bool hasEvent;
    Transform storyTrans;
    /// <summary>
    /// Guards useLottary against a second draw while one is running. Every exit path of Lottery
    /// clears it, and so does BackCallBack.
    /// </summary>
    bool lottering;

    /// <summary>
    /// Copies of the unit library and owned units taken before a draw or star-key use. The gacha
    /// screens compare each prize with these to decide whether the unit was already joined and how
    /// far its limit break goes.
    /// </summary>
    internal List<UnitLibraryObj> oldUnitLibrary;
    internal List<UnitObject> oldUnits;
    internal GiftsListsObject tempGiftObj;
    internal List<GiftsListsObject> oldGiftList;
    /// <summary>
    /// Per-unit count of pending limit-break steps. It is filled either by InitGacha from a draw
    /// list or by UnitGiftQueue from claimed gifts, and read and decremented by the gacha setup
    /// methods.
    /// </summary>
    internal Dictionary<int, int> limitCount;

    /// <summary>
    /// Hours that must pass after the player declines the supply-skill prompt before
    /// CanAskSupplySkill returns true again.
    /// </summary>
    int askTimeGap = 23;
    /// <summary>
    /// PopupSpeaker components added to spawned teammates. Update picks one of them at random to
    /// speak.
    /// </summary>
    List<PopupSpeaker> mySpeakerList = new List<PopupSpeaker>();
    public bool isFirstTimeOpenTeam = true;
    public bool isFirstTimeOpenLibrary = true;

    public bool GetLoginRewardStatus() {
        return loginRewardIsEventMode;
    }

    public long GetServerSec() {
        return serverSec;
    }

    /// <summary>
    /// Persisted through ClientFlag as the DateTime's text form and read back with
    /// Convert.ToDateTime. When nothing is stored yet, it writes a time two days in the past. The
    /// first CanAskSupplySkill check then sees about 48 hours elapsed, which exceeds the 23-hour
    /// gap.
    /// </summary>
    public static DateTime dontAskSupplySkillSec {
        get {
            string val = ClientFlag.GetStr("SupplySkillTime");
            if(string.IsNullOrEmpty(val)) {
                DateTime tmp = DateTime.Now;
                tmp = tmp.AddDays(-2);
                val = tmp.ToString();
                ClientFlag.SetStr("SupplySkillTime", val);
            }
            return Convert.ToDateTime(val);
        }
        set {
            string val = value.ToString();
            ClientFlag.SetStr("SupplySkillTime", val);
        }
    }

    public int GetAskTimeGap() {
        return askTimeGap;
    }

    public void SetDontAskSupplySkill() {
        dontAskSupplySkillSec = DateTime.Now;
    }

    /// <summary>
    /// Subtracts ticks and compares the elapsed hours as a double, which must strictly exceed the
    /// gap. Declining at 10:00 keeps this false until just after 09:00 the next day.
    /// </summary>
    public bool CanAskSupplySkill() {
        long elapsed = DateTime.Now.Ticks - dontAskSupplySkillSec.Ticks;
        return new TimeSpan(elapsed).TotalHours > GetAskTimeGap();
    }

    long serverSec;
    bool loginRewardIsEventMode;

    public bool isUseBackQuestURL;
    public bool isSpeaking;
    bool userDataUpdating = false;

    /// <summary>
    /// Static team order as last loaded or committed. needToCommitTeam compares it element by
    /// element with the live team, and its static storage keeps it across scene loads.
    /// </summary>
    public static List<int> teamListCache;

    /// <summary>
    /// True until the first result of a draw has been shown. InitGacha uses it to skip waiting for
    /// the previous reveal, and passes it to the gacha UI as isFirstTime.
    /// </summary>
    bool isFirstResult;

    /// <summary>
    /// Counts, per unit ID, how many single-result gacha screens the one-result InitGacha overload
    /// has set up. It is used with the owned limit to decide when the limit break is already full.
    /// </summary>
    Dictionary<int, int> tempLotteryQueue = new Dictionary<int, int>();
    List<LotteryResponseData> tempLotteryResult = new List<LotteryResponseData>();

    void Awake() {
        if(instance == null) {
            instance = this;
        }
        GlobalInputHandler.GetInstance();
        fixSprite.gameObject.SetActive(true);
        GlobalStates.CurrentMode = GlobalStates.Mode.LobbyMode;
        // Loads the Gacha scene additively. Start then looks for its root object, hides it and
        // keeps it as GachaUI.
        Application.LoadLevelAdditive("Gacha");
        // Seeds teamListCache from the current user data, so needToCommitTeam reports no change
        // until the team is edited.
        if(ClientData.instance.UserData != null) {
            if(teamListCache == null) {
                teamListCache = new List<int>();
            }
            teamListCache.Clear();
            teamListCache.AddRange(ClientData.instance.UserData.GetTeamList());
        }
        Popup.Init(MainCamera.GetComponent<Camera>(), UICamera.GetComponent<Camera>(), 1);

        // A missing prefab returns before the page lookups below, so every cached page field stays
        // null in that case. An existing socket component is reused, so later scene loads do not
        // create a second one.
        if(socketIoPrefab == null) {
            Debug.LogError("Socket IO prefab not found!");
            return;
        } else {
            if(SocketIO.SocketIOComponent.instance == null) {
                GameObject s = Instantiate(socketIoPrefab) as GameObject;
            }
        }
        // Each page is fetched once from the frame manager and cached. A URL with no page leaves
        // its field null.
        if(msgBox == null) {
            UIFramePage u = UIFrameManager.GetPageFromURL(msgBoxURL);
            msgBox = u != null ? u.GetComponent<MessagePage>() : null;
        }
        if(numMsgBox == null) {
            UIFramePage u = UIFrameManager.GetPageFromURL(numMsgBoxURL);
            numMsgBox = u != null ? u.GetComponent<MessagePage>() : null;

        }
        if(inputMsgBox == null) {
            UIFramePage u = UIFrameManager.GetPageFromURL(inputMsgBoxURL);
            inputMsgBox = u != null ? u.GetComponent<MessagePage>() : null;
        }
        if(gachaMsgBox == null) {
            UIFramePage u = UIFrameManager.GetPageFromURL(gachaMsgBoxURL);
            gachaMsgBox = u != null ? u.GetComponent<MessagePage>() : null;
        }

        if(loginRewardPage == null) {
            UIFramePage u = UIFrameManager.GetPageFromURL(loginRewardURL);
            loginRewardPage = u != null ? u.GetComponent<DailyRewardPage>() : null;
        }

        if(sortingPage == null) {
            UIFramePage u = UIFrameManager.GetPageFromURL(sortingPageURL);
            sortingPage = u != null ? u.GetComponent<UISortingPage>() : null;
        }

        if(windowPage == null) {
            UIFramePage u = UIFrameManager.GetPageFromURL(windowURL);
            windowPage = u != null ? u.GetComponent<WindowPage>() : null;
        }
        if(supplySkillPage == null) {
            UIFramePage u = UIFrameManager.GetPageFromURL(supplySkillURL);
            supplySkillPage = u != null ? u.GetComponent<SupplySkillsPage>() : null;
        }
        if(gachaPage == null) {
            UIFramePage u = UIFrameManager.GetPageFromURL("/gachacontentpage/");
            gachaPage = u != null ? u.GetComponent<GachaContentPage>() : null;
        }
        if(noticeMsgBox == null) {
            UIFramePage u = UIFrameManager.GetPageFromURL("/lobbynoticemsg");
            noticeMsgBox = u != null ? u.GetComponent<MessagePage>() : null;
        }
    }

    /// <summary>
    /// If the additive gacha root is found, it is hidden and kept as GachaUI, and the object named
    /// RedundantListener is destroyed.
    /// </summary>
    void Start() {
        GameObject parent = GameObject.Find("UIGachaLevelObject");
        if(parent != null) {
            parent.SetActive(false);
            GachaUI = parent;
            GameObject gc = GameObject.Find("RedundantListener");
            Destroy(gc);
        }
    }

    /// <summary>
    /// Runs once, from the first Update. It frees assets left unused by the previous scene, then
    /// starts the lobby entry sequence.
    /// </summary>
    void FirstUpdate() {
        isFirstUpdate = true;
        Resources.UnloadUnusedAssets();
        StartCoroutine(Enter());
    }

    void Update() {
        if(!isFirstUpdate) {
            FirstUpdate();
        }
        // A speaker is picked only while the UI camera object and the main camera are active and
        // no one is already speaking. Within this class, isSpeaking is reset to false only by
        // RefreshTeammates.
        if(mySpeakerList != null && mySpeakerList.Count > 0 && UICamera.gameObject.activeSelf
            && MainCamera.enabled && !isSpeaking) {
            isSpeaking = true;
            int idx = UnityEngine.Random.Range(0, mySpeakerList.Count);
            if(mySpeakerList[idx] != null) {
                mySpeakerList[idx].StartCoroutine(mySpeakerList[idx].Speak());
            }
        }
    }

    IEnumerator Enter() {
        // The loading page stays up until the delayed close after the home page and teammates are
        // in place.
        OpenLoadingPage();
        if(GlobalStates.tutorial) {
            GlobalStates.tutorial = false;
        }
        QuestPassData.IsCoOp = false;
        // Releases asset bundles from earlier scenes by name prefix. Only the "Tiles_" call passes
        // true.
        AssetManager.GetInstance().ReleaseLoadedAssetBundle("Tiles_", true);
        AssetManager.GetInstance().ReleaseLoadedAssetBundle("Unit_", false);
        AssetManager.GetInstance().ReleaseLoadedAssetBundle("Images_", false);
        AssetManager.GetInstance().ReleaseLoadedAssetBundle("BGM_", false);

        LocalDataCacheObject UserDataCache = null;
        // In offline mode the user cache comes from a bundled text asset; otherwise it comes from
        // the locally saved "userDataCache" file. Either way it becomes
        // ClientData.instance.LocalDataCache, whose seqID is used for login and the avatar
        // request.
        if(SystemConfig.instance.global.ContainsKey("isOfflineState") && SystemConfig.instance.global["isOfflineState"] == "true") {
            string temp = AssetManager.GetInstance().LoadTXT("StaticData/ConfigData/userDataCache.txt");
            UserDataCache = JsonMapper.ToObject<LocalDataCacheObject>(temp);
        } else {
            string data = LocalFileHandler.instance.Load("userDataCache");
            UserDataCache = JsonMapper.ToObject<LocalDataCacheObject>(data);
        }
        // Both flags are set to 1 here. RunEvent later sets them to 0 and shows the gift or post
        // hint when the queue holds a newGift or newPost event.
        ClientFlag.Set("newGift", 1);
        ClientFlag.Set("newPost", 1);

        ClientData.instance.LocalDataCache = UserDataCache;

        Dictionary<string, object> parame = new Dictionary<string, object>();
        parame.Add("op", 2);
        ServerResponseObject eto = new ServerResponseObject();

        // Without a session, a null cache or a seqID of "none" sends the player back to scene 0.
        // Otherwise LoginProcessing is stepped to the end, and a failed login stops Enter.
        if(!ServerUtil.IsLogin()) {
            if(UserDataCache == null) {
                Application.LoadLevel(0);
                yield return null;
            }
            if(UserDataCache.seqID == "none") {
                Application.LoadLevel(0);
                yield return null;
            }
            ServerResponseObject SRO = new ServerResponseObject();
            IEnumerator ee = ServerUtil.LoginProcessing(UserDataCache.seqID, SRO);
            while(ee.MoveNext()) {
                yield return ee.Current;
            }
            if(SRO.IsFailed)
                yield break;
            Debug.Log("Backend");
        }

        // The avatar request enumerator is built here but advanced only after UpdateUserData has
        // been stepped to the end, so user data is drained first.
        IEnumerator e2 = UpdateUserData();
        bool isOK = true;

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.LocalDataCache.seqID);
        ServerResponseObject GetAvatarDataSRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("GetAvatarData", param, GetAvatarDataSRO);
        Debug.Log("UpdateUserData Start;");
        while(e2.MoveNext()) {
            yield return e2.Current;
        }
        Debug.Log("UpdateUserData");
        while(e.MoveNext()) {
            yield return e.Current;
        }
        // Starts lobby preloading on the shared coroutine hub. It then polls every 0.08 seconds,
        // pushing progress and the download count text into the window, until DoneLoading reports
        // true.
        CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadLobbyMode());
        OpenWindowPage(Caption.Get("pre_download_data"), string.Empty);
        while(true) {
            yield return new WaitForSeconds(0.08f);
            instance.SetWindowProgress(AssetManager.GetInstance().GetDLProgress());
            instance.SetWindowMsg(AssetManager.GetInstance().GetPreDownloadNumString());
            if(AssetManager.GetInstance().DoneLoading()) {
                break;
            }
        }
        SetWindowProgress(1);
        // CloseWindowPage may defer the close, so the window stays up at least switchBufferSec
        // seconds from when it was first opened.
        CloseWindowPage();
        yield return new WaitForSeconds(0.25f);
        MusicManager.play("BGM/SystemLobby/base");

        // A failed avatar request waits two seconds and reloads scene 0. isOK then skips the home
        // page, but activity data is still requested below.
        if(GetAvatarDataSRO.IsFailed) {
            Debug.Log("GetAvatarData Failed!");
            yield return new WaitForSeconds(2f);
            Application.LoadLevel(0);
            isOK = false;
        } else {
            ClientData.instance.AvatarData = JsonMapper.ToObject<AvatarObject>(GetAvatarDataSRO.Result);
        }

        IEnumerator e3 = UpdateActivity();
        while(e3.MoveNext()) {
            yield return e3.Current;
        }

        if(isOK) {
            GoHomePage();
            // A quest page URL saved before leaving the lobby is reopened in place of the home
            // page. isUseBackQuestURL records that this happened.
            if(!string.IsNullOrEmpty(backQuestURL) && backQuestURL.Contains("/questpage/")) {
                isUseBackQuestURL = true;
                CloseHomePage();
                UIFrameManager.GoURL(backQuestURL);
                backQuestURL = string.Empty;
            }
            RefreshTeammates();
            // The cover sprite shown since Awake and the loading page are hidden 0.08 seconds
            // after the home page and teammates are set up.
            StartCoroutine(MiscUtilities.DelayedLambda0Arg(0.08f, ()=> {
                    fixSprite.gameObject.SetActive(false);
                    CloseLoadingPage();
                }
            ));
        }
        // Queued server events run only after the home page is shown, and notices and the spell
        // check start only after they finish.
        if(hasEvent) {
            IEnumerator cEvent = RunEvent();
            while(cEvent.MoveNext()) {
                yield return cEvent.Current;
            }
        }
        Resources.UnloadUnusedAssets();
        // Both coroutines are started by name, so StopCoroutine with the same name cancels an
        // earlier run before the restart.
        StopCoroutine("GetNotice");
        StartCoroutine("GetNotice");
        StopCoroutine("PreGetSpell");
        StartCoroutine("PreGetSpell");
    }

    /// <summary>
    /// Fetches the spellbook only while the static SpellPage.pageData is still null, then updates
    /// the spell hint. A missing SpellChecker or a failed request skips the hint.
    /// </summary>
    IEnumerator PreGetSpell() {
        if(SpellChecker == null) {
            yield break;
        }
        if(SpellPage.pageData == null) {
            ServerResponseObject SRO = new ServerResponseObject();
            Dictionary<string, object> param = new Dictionary<string, object>();
            IEnumerator e;
            e = ServerUtil.RESTCall("GetSpellbook", param, SRO);
            while(e.MoveNext()) {
                yield return e.Current;
            }
            if(SRO.IsFailed) {
                yield break;
            }
            SpellPage.pageData = JsonMapper.ToObject<SpellPage.SpellPageData>(SRO.Result);
        }
        CheckOpenSpellHint();
        yield return null;
    }

    /// <summary>
    /// Counts the static spells that have a matching spellbook page entry and a progress ratio of
    /// exactly 1. An optional activity scales the count, and the result drives the spell hint and
    /// the "newSpell" flag.
    /// </summary>
    public void CheckOpenSpellHint() {
        int Tcount = 0;
        SpellObject[] globalSkill = ClientData.instance.StaticSpellData;

        //find all spell can learn
        if(globalSkill == null || SpellPage.pageData == null || SpellPage.pageData.pages == null) {
            return;
        }
        for(int i = 0; i < globalSkill.Length; i++) {
            SpellObject SO = globalSkill[i];
            if(SO == null) {
                continue;
            }
            int ID = globalSkill[i].id;
            SpellPage.SpellPageDatum SPD = SpellPage.pageData.pages.Find((SpellPage.SpellPageDatum x) =>
                {
                    return x != null ? (x.id == ID) : false;
                }
            );
            if(SPD == null) {
                continue;
            }
            float ratio = SpellPage.SpellProgressInRatio(ID, SPD, SO);
            if(ratio == 1f) { //And it can learn
                Tcount++;
            }
        }

        // An active "spellbookSkillAmountMul" activity scales the count by value/1000 with integer
        // division. Three learnable spells and a value of 1500 give 4; one spell and a value of
        // 500 give 0, which counts as none.
        ClientData.ActivityDataObject ado = ClientData.instance.GetActivityDataObject(data =>
            {
                return data != null ? data.type == "spellbookSkillAmountMul" : false;
            }
        );
        if(ado != null) {
            Tcount = Tcount * ado.value / 1000;
        }

        // With something learnable, the hint object is switched on and newSpell is set to 0. With
        // nothing learnable, only newSpell goes back to 1 and the object keeps its current state.
        if(Tcount > 0 && !SpellChecker.gameObject.activeSelf) {
            ClientFlag.Set("newSpell", 0);
            SpellChecker.gameObject.SetActive(true);
        } else if(Tcount <= 0 && SpellChecker.gameObject.activeSelf) {
            ClientFlag.Set("newSpell", 1);
        }
    }

    /// <summary>
    /// Fetches the server notices and handles them strictly one after another. The loop does not
    /// move on until the current event or message box is finished.
    /// </summary>
    private IEnumerator GetNotice() {
        ServerResponseObject SRO = new ServerResponseObject();
        Dictionary<string, object> param = new Dictionary<string, object>();
        IEnumerator e;
        e = ServerUtil.RESTCall("GetNotice", param, SRO);
        while(e.MoveNext()) {
            yield return e.Current;
        }
        if(SRO.IsFailed) {
            yield break;
        }
        var results = JsonMapper.ToObject<List<NoticeMsgResult>>(SRO.Result);

        if(results != null && results.Count > 0) {
            for(int i = 0; i < results.Count; i++) {
                NoticeMsgResult notice = results[i];
                // An "event" notice carries an event script name in msg. An EventMode prefab is
                // created under the UI camera; if the script text loads, the event runs and is
                // waited on, otherwise the object is destroyed. Any other notice is shown in the
                // notice box until that box is closed.
                if(notice.command != null && notice.command == "event") {
                    string eventName = notice.msg;
                    GameObject go = Instantiate(Resources.Load("UI/Prefab/EventMode")) as GameObject;
                    go.SetActive(false);
                    go.transform.parent = UICamera.transform.parent;
                    go.transform.ResetLocalTransformation();
                    go.transform.parent = UICamera.transform;
                    DebugUI.SendMsg("Run Notify Event (" + eventName + ")");
                    TextAsset temp = AssetManager.GetInstance().LoadAsset("Event/" + eventName + ".txt", null) as TextAsset;
                    if(temp != null) {
                        go.SetActive(true);
                        EventMode em = go.GetComponent<EventMode>();
                        em.Load(eventName);
                        // Unity's overloaded equality makes em compare equal to null once its
                        // object is destroyed, so this waits until the event removes itself.
                        while(em != null) {
                            yield return null;
                        }
                    } else {
                        Destroy(go);
                    }
                } else {
                    DebugUI.SendMsg("Pop Notify Msg.");
                    noticeMsgBox.Setup(notice.title, notice.msg, null);
                    while(noticeMsgBox.gameObject.activeSelf) {
                        yield return null;
                    }
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// Creates missing preview cards for the given unit IDs under the preload grid and reports
    /// progress to the window page. A null or empty list does nothing, not even the final progress
    /// update.
    /// </summary>
    public IEnumerator LoadCards(List<int> IDs) {
        if(IDs == null || IDs.Count == 0) {
            yield break;
        }
        GameObject unitscardPrefab = Resources.Load("UI/Prefab/NewUI/UnitCard") as GameObject;
        if(ClientData.instance.UserData != null && unitscardPrefab != null) {
            // CreateCard adds children to PreloadGrid, which is assigned only here, so this method
            // must have run before CreateCard is called on its own.
            PreloadGrid = PreloadTrans.gameObject.GetComponent<UIGrid>();
            for(int i = 0; i < IDs.Count; i++) {
                // Yields one frame at i = 4, 24, 44 and so on, spreading card creation over frames
                // in batches of 20.
                if(i % 20 == 4) {
                    yield return null;
                }
                // Units that already have a card are skipped but still advance the progress bar;
                // with 10 IDs, each ID moves it by 0.1.
                if(unitCards.Exists(x => {
                    return x.unitID == IDs[i];
                })) {
                    SetWindowProgress((float)(i + 1) / (float)IDs.Count);
                    continue;
                }
                CreateCard(IDs[i], unitscardPrefab);
                SetWindowProgress((float)(i + 1) / (float)IDs.Count);
            }
            PreloadGrid.Reposition();
        }
        SetWindowProgress(1);
        yield return null;
    }

    /// <summary>
    /// Instantiates one card, parents it to the preload grid, sets it up for the unit, stores it in
    /// unitCards and leaves it inactive. A null prefab is replaced by the same resource that
    /// LoadCards uses.
    /// </summary>
    public void CreateCard(int id, GameObject prefab) {
        if(prefab == null) {
            prefab = Resources.Load("UI/Prefab/NewUI/UnitCard") as GameObject;
        }
        GameObject tempGo = Instantiate(prefab) as GameObject;
        UnitsCard tempUC;
        tempUC = tempGo.GetComponent<UnitsCard>();
        if(tempUC == null) {
            Debug.LogWarning("!!!!!");
        }
        PreloadGrid.AddChild(tempGo.transform, false);
        // The last Setup argument is false for units already in the player's library and true for
        // all others.
        if(ClientData.instance.UserData.unitsLibrary.Exists(x => {
                return x.id == id;
            })) {
            tempUC.Setup(id, UnitCardType.onlyhead, true, false);
        } else {
            tempUC.Setup(id, UnitCardType.onlyhead, true, true);
        }
        tempUC.transform.ResetLocalTransformation();
        // Pads the ID to five digits; ID 42 gives "Preload00042".
        tempGo.name = string.Format("Preload{0:00000}", id);
        unitCards.Add(tempUC);
        tempGo.SetActive(false);
        DebugUI.SendMsg("CreateCard (" + id + ")");
    }

    public void ResetUnitCardsTrans() {
        unitCards.ForEach(uc => {
                uc.transform.parent = instance.PreloadTrans;
            }
        );
    }

    /// <summary>
    /// Rebuilds the team models in the base from the current team, in a random order, and resets
    /// the speaker list used by Update.
    /// </summary>
    public void RefreshTeammates() {
        if(unitSpots.Length < 4) {
            Debug.LogWarning("Setup unitSpots!!");
            return;
        }

        for(int i = 0; i < unitSpots.Length; i++) {
            // Old models are deactivated at once because Destroy only takes effect at the end of
            // the frame, so they would otherwise stay visible until then.
            foreach(Transform child in unitSpots[i]) {
                child.gameObject.SetActive(false);
                Destroy(child.gameObject);
            }
        }
        // isSpeaking is cleared so that Update can pick a speaker from the new models.
        mySpeakerList.Clear();
        mySpeakerList = new List<PopupSpeaker>();
        isSpeaking = false;

        List<int> teamList = new List<int>(ClientData.instance.UserData.GetTeamList());
        if(teamList == null) {
            return;
        }
        // The shuffle works on a copy of the team list, so the stored team order is untouched.
        // Slot i receives an offset of i/5: 0, 0.2, 0.4, 0.6 for a four-unit team.
        teamList.RandomShuffle();
        for(int i = 0; i < teamList.Count; i++) {
            AddTeammateToBase(teamList[i], unitSpots[i], ((float)i) / 5f);
        }
    }

    /// <summary>
    /// Spawns one unit model into a slot and tags it with a FakeUnit carrying the ID. Units without
    /// data, class config or model path are skipped with a log entry.
    /// </summary>
    private void AddTeammateToBase(int id, Transform trans, float animOffset = 0f) {
        UnityEngine.Object obj;
        UnitDataObject ud = ClientData.GetUnitData(id);
        ClientData.ClassConfig cc = ud != null ? ClientData.instance.GetClassConfig(ud._class) : null;
        // The player's own main unit is the avatar. It gets no lighting refresh and no speaker,
        // and is dressed from AvatarData after placement.
        bool isAvatar = UnitDataObject.IsMyMainUnit(id);

        if(ud == null || cc == null) {
            Debug.LogWarning("Missing unit data or class config: " + id);
            return;
        }
        string modelPath = ud.GetModelPath();
        if(string.IsNullOrEmpty(modelPath)) {
            Debug.LogError("ID:" + id);
            return;
        }
        obj = AssetManager.GetInstance().LoadAsset(modelPath, null);
        GameObject tempModel = Instantiate(obj) as GameObject;
        tempModel.transform.parent = trans;
        tempModel.transform.ResetLocalTransformation();

        FakeUnit fakeUnit = tempModel.AddComponent<FakeUnit>();
        fakeUnit.UnitID = id;
        DebugUI.SendMsg("AddTeammateToBase (" + id + ")");
        if(!isAvatar) {
            AvatarConfig ac = tempModel.GetComponent<AvatarConfig>();
            if(ac != null) {
                ac.Refresh();
                ac.SetGlobalLighting(1f);
            }
            PopupSpeaker ps = tempModel.AddComponent<PopupSpeaker>();
            ps.UnitID = id;
            if(mySpeakerList != null && !mySpeakerList.Contains(ps)) {
                mySpeakerList.Add(ps);
            }
        }

        UnityEngine.Animation anim = tempModel.GetComponent<UnityEngine.Animation>();
        Horse horse = tempModel.GetComponentInChildren<Horse>();
        // Any Horse child object is removed from the spawned model.
        if(horse != null) {
            horse.gameObject.SetActive(false);
            Destroy(horse.gameObject);
        }

        // The slot must carry a BasePositionMark, which receives the spawned model.
        BasePositionMark bpm = trans.gameObject.GetComponent<BasePositionMark>();
        bpm.Setup(tempModel);
        if(isAvatar) {
            CharactorGen cg = new CharactorGen();
            cg.Setup(ClientData.instance.AvatarData);
            CharactorGen.MyUnitRefresh(tempModel, cg);
        }
    }

    public void RefreshUserData() {
        StartCoroutine(UpdateUserData());
    }

    /// <summary>
    /// Refreshes user data, the three shop lists and the club hint from the server. A failed
    /// user-data fetch sends the player back to scene 0.
    /// </summary>
    public IEnumerator UpdateUserData() {
        // Re-entrancy guard: a call made while a refresh is running returns at once, without
        // waiting for that refresh to finish.
        if(userDataUpdating) {
            yield break;
        }
        userDataUpdating = true;
        Dictionary<string, object> param = new Dictionary<string, object>();
        Dictionary<string, object> param2 = new Dictionary<string, object>();
        ServerResponseObject SRO = new ServerResponseObject();
        ServerResponseObject SRO2 = new ServerResponseObject();
        // Both requests are built up front and then drained in turn; GetUserData is sent an empty
        // ignoreArr.
        param.Add("ignoreArr", new string[0]);
        IEnumerator e = ServerUtil.RESTCall("GetUserData", param, SRO);
        IEnumerator e2 = ServerUtil.RESTCall("GetShopContent", param2, SRO2);
        while(e.MoveNext()) {
            yield return e.Current;
        }
        while(e2.MoveNext()) {
            yield return e2.Current;
        }
        // After a failed user-data fetch, it waits two seconds and reloads scene 0, but the shop
        // results below are still processed.
        if(SRO.IsFailed) {
            Debug.Log("GetUserData Failed!");
            yield return new WaitForSeconds(2f);
            userDataUpdating = false;
            Application.LoadLevel(0);
        } else {
            Debug.Log(SRO.Result);
            ClientData.instance.UserData = JsonMapper.ToObject<UserDataObject>(SRO.Result);
            if(ClientData.instance.UserData.eventQueue != null && ClientData.instance.UserData.eventQueue.Count > 0) {
                hasEvent = true;
            }
            // Example: an AP of "12.4" gives 13 − 12.4 = 0.6, and 0.6 × 300 = 180 seconds on
            // APCounter. A whole value such as "12" gives 0.
            float apFracRem = 0f;
            float.TryParse(ClientData.instance.UserData.AP, out apFracRem);
            UpdateAlarm(0f);
            apFracRem = Mathf.Ceil(apFracRem) - apFracRem;
            APCounter = (int)(apFracRem * ADD_AP_TIME);
            // The locally cached public ID is replaced, and the cache file saved, only when the
            // server sends a different, non-empty value.
            if(ClientData.instance.LocalDataCache.publicID != ClientData.instance.UserData.publicID && !string.IsNullOrEmpty(ClientData.instance.UserData.publicID)) {
                ClientData.instance.LocalDataCache.publicID = ClientData.instance.UserData.publicID;
                LocalFileHandler.instance.Save(JsonMapper.ToJson(ClientData.instance.LocalDataCache), "userDataCache");
            }
        }
        if(SRO2.IsFailed) {
            Debug.Log("GetShopContent Failed!");
        } else {
            ClientData.instance.shopContent = JsonMapper.ToObject<ClientData.ShopItem[]>(SRO2.Result);
        }

        Dictionary<string, object> param3 = new Dictionary<string, object>();
        ServerResponseObject SRO3 = new ServerResponseObject();
        e2 = ServerUtil.RESTCall("GetKPShopContent", param3, SRO3);
        while(e2.MoveNext()) {
            yield return e2.Current;
        }
        if(SRO3.IsFailed) {
            Debug.Log("GetKPShopContent Failed!");
        } else {
            ClientData.instance.kpShopContent = JsonMapper.ToObject<ClientData.ShopItem[]>(SRO3.Result);
            List<int> ids = new List<int>();
            // Unit items in the KP shop have their images preloaded. The coroutine polls every
            // frame until the asset manager reports loading done; the trade shop below does the
            // same.
            foreach(var si in ClientData.instance.kpShopContent) {
                if(si.type == ShopItemType.Unit) {
                    ids.Add(si.id);
                }
            }
            CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadUnitImages(ids));
            while(true) {
                yield return null;
                if(AssetManager.GetInstance().DoneLoading()) {
                    break;
                }
            }
            yield return null;
        }

        param3 = new Dictionary<string, object>();
        SRO3 = new ServerResponseObject();
        e2 = ServerUtil.RESTCall("GetTradeShopContent", param3, SRO3);
        while(e2.MoveNext()) {
            yield return e2.Current;
        }
        if(SRO3.IsFailed) {
            Debug.Log("GetShopTradeContent Failed!");
        } else {
            ClientData.instance.shopTradeContent = JsonMapper.ToObject<ClientData.ShopItem[]>(SRO3.Result);
            List<int> ids = new List<int>();
            foreach(var si in ClientData.instance.shopTradeContent) {
                if(si.type == ShopItemType.Unit) {
                    ids.Add(si.id);
                }
            }
            CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadUnitImages(ids));
            while(true) {
                yield return null;
                if(AssetManager.GetInstance().DoneLoading()) {
                    break;
                }
            }
            yield return null;
        }

        // The guard is cleared before the top state label refresh and the club check, so a new
        // refresh may start while those run.
        userDataUpdating = false;
        UIFramePage uf = UIFrameManager.GetPageFromURL("/topstate");
        TopStatePage tsp = uf != null ? uf.GetComponent<TopStatePage>() : null;
        if(tsp != null) {
            tsp.SetUserDataLabel();
        }

        //hook service date here
        bool hasService = false;
        // Club service counts as active while clubEndDate is later than the approximate server
        // time. A non-positive server time falls back to the local clock. The club hint is then
        // shown or hidden from ClubPage.CanReceiveClub.
        if(!string.IsNullOrEmpty(ClientData.instance.UserData.clubEndDate)) {
            DateTime clubEnd = Convert.ToDateTime(ClientData.instance.UserData.clubEndDate);
            long nowTime = ClientData.GetApproxServerTime().Ticks;
            nowTime = nowTime > 0 ? nowTime : DateTime.Now.Ticks;
            long resetDay = clubEnd.Ticks - nowTime;
            hasService = resetDay > 0;
        }

        bool canReceive = ClubPage.CanReceiveClub(hasService);
        if(canReceive && !ClubChecker.gameObject.activeSelf) {
            ClubChecker.gameObject.SetActive(true);
        } else if(!canReceive && ClubChecker.gameObject.activeSelf) {
            ClubChecker.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Adds delta to AP, stores it back as text, and schedules the full-AP notification for the
    /// seconds still needed. For example, AP 12.4 with a maximum of 50 gives (50 − 12.4) × 300 =
    /// 11280 seconds. float.Parse throws FormatException if AP is not numeric text.
    /// </summary>
    public void UpdateAlarm(float delta) {
        UserDataObject udo = ClientData.instance.UserData;
        float fAP = float.Parse(udo.AP) + delta;
        float deltaSec = (udo.GetAPMax() - fAP) * BaseLobbyMode.ADD_AP_TIME;
        udo.AP = fAP.ToString();
        Alarm.StartAlarm(Caption.Get("APFullNotifyName"),
                    Caption.Get("APFullNotifyTitle"),
                    Caption.Get("APFullNotifyLabel"),
                    (int)(deltaSec));
    }

    public void OpenQuestInfoPage() {
        UIFrameManager.GoURL("/questInfo/");
    }

    public void CloseQuestInfoPage() {
        UIFrameManager.CloseURL("/questInfo/");
    }

    /// <summary>
    /// Minimum seconds the progress window stays open, measured from openedTime. openedTime is -1
    /// while no window is being timed.
    /// </summary>
    static float switchBufferSec = 3;
    static float openedTime = -1f;

    public void OpenLoadingPage() {
        UIFrameManager.GoURL("/loading/");
    }

    public void CloseLoadingPage() {
        UIFrameManager.CloseURL("/loading/");
    }

    public void OpenConnectingPage() {
        UIFrameManager.GoURL("/connecting/");
    }

    public void CloseConnectingPage() {
        UIFrameManager.CloseURL("/connecting/");
    }

    public void GoHomePage() {
        UIFrameManager.GoURL("/homepage/");
    }

    public void CloseHomePage() {
        UIFrameManager.CloseURL("/homepage/");
    }

    public bool isWindowOpen() {
        return windowPage == null ? false : windowPage.gameObject.activeSelf;
    }

    /// <summary>
    /// The timer starts only at the first open; reopening while a timed window is up keeps the
    /// original start. A window that has already been open long enough therefore closes without
    /// waiting.
    /// </summary>
    public void OpenWindowPage(string title, string msg = "") {
        UIFrameManager.GoURL(windowURL + "/" + title + "/" + msg);
        SetWindowProgress(0f);
        if(openedTime > 0) {
            return;
        }
        openedTime = Time.realtimeSinceStartup;
    }

    public void SetWindowProgress(float progress) {
        windowPage.RefreshProgress(progress);
    }

    public void SetWindowMsg(string msg) {
        windowPage.RefreshMsg(msg);
    }

    static bool waitingToClose = false;

    /// <summary>
    /// Example: opened at 10.0 s realtime and closed at 11.2 s, remainTime is 1.8, so the close is
    /// retried 1.8 s later. waitingToClose drops calls in between, so only one delayed close runs.
    /// The final close resets openedTime to -1.
    /// </summary>
    public void CloseWindowPage() {
        if(waitingToClose) {
            return;
        }
        float delta = Time.realtimeSinceStartup - openedTime;
        float remainTime = switchBufferSec - delta;
        if(remainTime > 0) {
            waitingToClose = true;
            StartCoroutine(MiscUtilities.DelayedLambda0Arg(remainTime, ()=>{
                waitingToClose = false;
                CloseWindowPage();
            }));
            return;
        }

        waitingToClose = false;
        openedTime = -1f;
        UIFrameManager.CloseURL(windowURL);
    }

    /// <summary>
    /// Closes the window at once and leaves openedTime and waitingToClose as they are.
    /// </summary>
    public void CloseWindowNoWait() {
        UIFrameManager.CloseURL(windowURL);
    }

    /// <summary>
    /// Uses the shared message box with a single OK callback; the overload below passes separate
    /// yes and no callbacks.
    /// </summary>
    public void OpenMsg(string title, string msg, MessagePage.Callback ok = null) {
        Debug.Log("OpenMsg" + title + ":" + msg);
        msgBox.Setup(title, msg, ok);
    }

    public void OpenMsg(string title, string msg, MessagePage.Callback yes, MessagePage.Callback no) {
        msgBox.Setup(title, msg, yes, no);
    }

    public void OpenGachaMsg(string title, string msg, bool isCombo, MessagePage.Callback gacha1, MessagePage.Callback gacha10, MessagePage.Callback no) {
        gachaMsgBox.Setup(title, msg, isCombo, gacha1, gacha10, no);
    }

    public void OpenNumMsg(string title, string msg, MessagePage.Callback yes, MessagePage.Callback no, int maxCount) {
        numMsgBox.Setup(title, msg, yes, no, maxCount);
    }

    public void OpenInputMsg(string title, string content, MessagePage.Callback yes, MessagePage.Callback no,
        string defaultText, int charaLimit = 15, bool showTips = true) {
        inputMsgBox.Setup(title, content, yes, no, defaultText, showTips, charaLimit);
    }

    public void OpenLoginReward() {
        UIFrameManager.GoURL(loginRewardURL);
    }

    public void OpenSortingPage(UIFramePage parent, string sortKey, UIFramePage.SendBack callback) {
        sortingPage.Setup(parent, sortKey, callback);
    }

    public void OpenSupplySkill(int minCheck, int minSupply, List<int> list, int cost, bool openCheckBox, string NoMsg,
        MessagePage.Callback yes, MessagePage.Callback no, MessagePage.Callback cancel) {
        supplySkillPage.SetupSS(minCheck, minSupply, list, cost, openCheckBox, NoMsg, yes, no, cancel);
    }

    /// <summary>
    /// The flag counts hits on the key. A value of 0 plays the story once and sets the flag to 1;
    /// any other value is just incremented.
    /// </summary>
    public void TriggerTutorialEvent(string key, string fileName, Transform t) {
        if(ClientFlag.Get(key) != 0) {
            ClientFlag.Set(key, ClientFlag.Get(key) + 1);
            return;
        }
        ClientFlag.Set(key, 1);
        storyTrans = t;
        storyFile = fileName;
        StartCoroutine(_triggerEvent());
    }

    /// <summary>
    /// With asset bundles enabled, the event's assets are preloaded behind the connecting page
    /// before the script is read. If the script text is missing, the coroutine ends without
    /// creating an EventMode.
    /// </summary>
    private IEnumerator _triggerEvent() {
        if(SystemConfig.instance.global.ContainsKey("isUseAssetBundle") && SystemConfig.instance.global["isUseAssetBundle"] == "true") {
            OpenConnectingPage();
            IEnumerator e2 = AssetManager.GetInstance().PreLoadAllInEvent("Event/" + storyFile);
            while(e2.MoveNext()) {
                yield return null;
            }
            CloseConnectingPage();
        }

        TextAsset temp2 = AssetManager.GetInstance().LoadAsset("Event/" + storyFile + ".txt", null) as TextAsset;
        if(temp2 == null) {
            yield break;
        }
        GameObject go = Instantiate(Resources.Load("UI/Prefab/EventMode")) as GameObject;
        InitialEventMode(go, storyTrans);
        DebugUI.SendMsg("_triggerEvent (" + storyFile + ")");
        EventMode em = go.GetComponent<EventMode>();
        em.Load(storyFile);
    }

    /// <summary>
    /// The parent setter keeps world placement. The object is first put under the target's parent
    /// at unit local scale, which gives it that parent's scale. It is then moved under the target
    /// with that world scale kept, and its local position zeroed. A null target uses the UI camera
    /// and its parent.
    /// </summary>
    public static void InitialEventMode(GameObject go, Transform sTrans) {
        go.transform.parent = sTrans == null ? instance.UICamera.transform.parent : sTrans.parent;
        go.transform.localScale = new Vector3(1f, 1f, 1f);
        go.transform.parent = sTrans == null ? instance.UICamera.transform : sTrans;
        go.transform.localPosition = new Vector3(0f, 0f, 0f);
    }

    /// <summary>
    /// Returns true when the current team is null or empty, or differs from teamListCache in length
    /// or at any position. For example, a cache of [3,5,8] against [3,8,5] returns true.
    /// </summary>
    public static bool needToCommitTeam() {
        if(teamListCache == null) {
            teamListCache = new List<int>();
        }
        List<int> tempList = ClientData.instance.UserData.GetTeamList();
        if(tempList == null || tempList.Count == 0) {
            return true;
        }
        if(teamListCache.Count != tempList.Count) {
            return true;
        }
        for(int i = 0; i < tempList.Count; i++) {
            if(teamListCache[i] != tempList[i]) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sends the whole team and the current team index. teamListCache is replaced only on success,
    /// so after a failed commit needToCommitTeam keeps reporting a change.
    /// </summary>
    public IEnumerator CommitTeamDataBackground() {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("team", JsonMapper.ToJson(ClientData.instance.UserData.team));
        param.Add("teamCurrent", ClientData.instance.UserData.teamCurrent);
        ServerResponseObject SRO = new ServerResponseObject();

        IEnumerator e = ServerUtil.RESTCall("CommitTeamData", param, SRO);
        while(e.MoveNext()) {
            yield return e.Current;
        }

        if(SRO.IsFailed) {
            Debug.Log("CommitTeamDataBackground Failed!");
        } else {
            Debug.Log("CommitTeamDataBackground OK!");
            if(teamListCache == null) {
                teamListCache = new List<int>();
            }
            teamListCache.Clear();
            teamListCache.AddRange(ClientData.instance.UserData.GetTeamList());
        }
    }

    public void useLottary(int lotteryID, bool combo) {
        if(lottering) {
            return;
        }
        StartCoroutine(Lottery(lotteryID, combo));
    }

    /// <summary>
    /// Runs one gacha draw: server call, error handling, a user-data refresh, asset preloads for
    /// each prize, then the reveal sequence and any queued events.
    /// </summary>
    IEnumerator Lottery(int lotteryID, bool combo) {
        lottering = true;
        OpenLoadingPage();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("lotteryID", lotteryID);
        param.Add("combo", combo);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("Lottery", param, SRO);
        while(e.MoveNext()) {
            yield return e.Current;
        }
        if(SRO.IsFailed) {
            Debug.LogWarning("Lottery failed!!!");
            // A disconnect shows a network error that returns to scene 0 on OK. Other failures
            // show the caption for the result text and reopen the gacha wheel model.
            if(SRO.IsDisconnect) {
                CloseLoadingPage();
                OpenMsg(Caption.Get("Error"), Caption.Get("Net_Error"), go => {
                        Application.LoadLevel(0);
                    }
                );
            } else {
                CloseLoadingPage();
                OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), go => {
                        if(gachaPage != null) {
                            gachaPage.gachaShowWheel.OpenModel();
                        }
                    }
                );
            }
            lottering = false;
            yield break;
        }
        Debug.LogWarning(SRO.Result);
        // A response can succeed at transport level yet carry an error code starting with
        // "error_". It is shown like a failure and ends the draw.
        if(SRO.Result.StartsWith("error_")) {
            CloseLoadingPage();
            OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), go => {
                    if(gachaPage != null) {
                        gachaPage.gachaShowWheel.OpenModel();
                    }
                }
            );
            lottering = false;
            yield break;
        }
        var LRDS = JsonMapper.ToObject<List<LotteryResponseData>>(SRO.Result);

        yield return new WaitForSeconds(0.5f);

        // The snapshots are taken before UpdateUserData replaces UserData, so InitGacha compares
        // each prize with the pre-draw library and units.
        oldUnitLibrary = new List<UnitLibraryObj>(ClientData.instance.UserData.unitsLibrary);
        oldUnits = new List<UnitObject>(ClientData.instance.UserData.units);

        e = UpdateUserData();
        while(e.MoveNext()) {
            yield return null;
        }
        // Each prize's assets are preloaded in turn. The window opens only while progress is
        // strictly between 0 and 1, so already-loaded prizes show no window.
        foreach(var LRD in LRDS) {
            CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadLottery(LRD.id));
            while(true) {
                float progress = AssetManager.GetInstance().GetDLProgress();
                if(progress > 0 && progress < 1 && !isWindowOpen()) {
                    OpenWindowPage(Caption.Get("pre_download_data"), string.Empty);
                }
                yield return new WaitForSeconds(0.08f);
                instance.SetWindowProgress(progress);
                instance.SetWindowMsg(AssetManager.GetInstance().GetPreDownloadNumString());
                
                if(AssetManager.GetInstance().DoneLoading()) {
                    break;
                }
            }
            if(isWindowOpen()) {
                instance.SetWindowProgress(1);
                CloseWindowPage();
            }
        }
        yield return new WaitForSeconds(0.5f);
        // Results are stored with isFirstResult raised before InitGacha starts. RunEvent then
        // handles any events that came back with the refreshed user data.
        setLotteryResult(LRDS);
        runLotteryResult();
        lottering = false;
        StartCoroutine(RunEvent());
    }

    private void setLotteryResult(List<LotteryResponseData> res) {
        tempLotteryResult = res;
        isFirstResult = true;
    }

    /// <summary>
    /// An empty result list goes straight back to the lobby view. Otherwise the gift unit queue is
    /// dropped and limitCount is cleared before InitGacha walks the list.
    /// </summary>
    private void runLotteryResult() {
        if(tempLotteryResult == null || tempLotteryResult.Count == 0) {
            BackCallBack();
            return;
        }
        if(limitCount == null) {
            limitCount = new Dictionary<int, int>();
        }
        unitQueue = null;
        limitCount.Clear();
        StopCoroutine("InitGacha");
        StartCoroutine(InitGacha(tempLotteryResult));
    }

    /// <summary>
    /// Returns from the gacha view to the lobby: lobby music, the main camera and the UI camera
    /// come back. If the gacha page is visible, its wheel model reopens and its loop restarts.
    /// </summary>
    void BackCallBack() {
        MusicManager.play("BGM/SystemLobby/base");
        GachaUI.SetActive(false);
        MainCamera.camera.enabled = true;
        UICamera.gameObject.SetActive(true);
        if(gachaPage != null && gachaPage.gameObject.activeSelf && gachaPage.gameObject.activeInHierarchy) {
            gachaPage.gachaShowWheel.OpenModel();
            gachaPage.gachaShowWheel.StartCoroutine("_loop");
        }
        CloseLoadingPage();
        lottering = false;
    }

    /// <summary>
    /// Shows a single unit reveal in quick mode. limitDiffer is passed to QuickShow, and cb, when
    /// given, replaces BackCallBack as the return callback.
    /// </summary>
    public void InitialGacha(int charID, bool setJoin, int limitDiffer = -1, UIGacha.CB_Back cb = null) {
        OpenLoadingPage();

        // Removes every Popup under the UI camera except objects named "Popup" before the lobby
        // cameras are hidden.
        Popup[] childPop = UICamera.GetComponentsInChildren<Popup>();
        for(int i = 0; i < childPop.Length; i++) {
            if(!childPop[i].name.Equals("Popup")) {
                Destroy(childPop[i].gameObject);
            }
        }
        MainCamera.camera.enabled = false;
        UICamera.gameObject.SetActive(false);
        UIGacha uig = GachaUI.GetComponent<UIGacha>();
        uig.CharID = charID;
        uig.wasJoined = setJoin;
        uig.prizeType = ObjectType.Unit;
        uig.isBreakFull = false;
        if(cb == null) {
            uig.CBBack = BackCallBack;
        } else {
            uig.CBBack = cb;
        }
        uig.QuickShow(limitDiffer);
    }

    /// <summary>
    /// Shows each draw result in order on the gacha UI. Unit prizes are checked against the
    /// pre-draw snapshots for joined state and limit-break level.
    /// </summary>
    public IEnumerator InitGacha(List<LotteryResponseData> LRDs, UIGacha.CB_Back cb = null) {
        UIGacha uig = GachaUI.GetComponent<UIGacha>();
        int i = 0;
        while(i < LRDs.Count) {
            MainCamera.camera.enabled = false;
            UICamera.gameObject.SetActive(false);
            // The first result is shown at once; each later one polls every 0.47 seconds until the
            // gacha UI sets canGoBack.
            while(!uig.canGoBack && !isFirstResult) {
                yield return new WaitForSeconds(0.47f);
            }
            LotteryResponseData lrd = LRDs[i];
            int id = lrd.id;
            uig.isFirstTime = isFirstResult;
            uig.prizeType = (ObjectType)lrd.type;
            uig.CharID = id;
            uig.itemCount = lrd.amount;
            if(uig.prizeType == ObjectType.Unit) {
                uig.wasJoined = oldUnitLibrary.Exists(x => {
                        return x.id == id;
                    }
                );

                UnitObject uo = oldUnits.Find(x => {
                        return x.id == id;
                    }
                );

                // The first copy of a unit starts at its owned limit + 1, or 0 if the unit was not
                // owned; each repeat adds one. With an owned limit of 4 and three copies, the
                // counts are 5, 6, 7. The third exceeds 6 after subtracting one, so it is shown as
                // 6 with the break marked full.
                if(!limitCount.ContainsKey(id)) {
                    limitCount.Add(id, (uo != null) ? uo.limit + 1 : 0);
                } else {
                    limitCount[id]++;
                }
                if(limitCount[id] - 1 >= 6) {
                    uig.specifyLimitBreak = 6;
                    uig.isBreakFull = true;
                } else {
                    uig.specifyLimitBreak = limitCount[id];
                    uig.isBreakFull = false;
                }
            } else {
                uig.wasJoined = false;
                uig.specifyLimitBreak = 0;
                uig.isBreakFull = false;
            }
            // Only the last result returns through BackCallBack; earlier ones get cb, which is
            // null unless a caller passes one.
            uig.CBBack = (i == LRDs.Count - 1) ? BackCallBack : cb;
            IEnumerator e = uig.LotteryShow(isFirstResult);
            while(e.MoveNext()) {
                yield return e.Current;
            }
            isFirstResult = false;
            ++i;
        }
    }

    /// <summary>
    /// Shows one prize, either with the full envelope animation or in quick mode. For owned units
    /// it works out how many limit-break steps to show from limitCount and tempLotteryQueue.
    /// </summary>
    public void InitGacha(LotteryResponseData lrd, bool showEnvelop, UIGacha.CB_Back cb = null) {
        if(showEnvelop) {
            OpenLoadingPage();
        }
        Popup[] childPop = UICamera.GetComponentsInChildren<Popup>();
        for(int i = 0; i < childPop.Length; i++) {
            if(!childPop[i].name.Equals("Popup")) {
                Destroy(childPop[i].gameObject);
            }
        }
        MainCamera.camera.enabled = false;
        UICamera.gameObject.SetActive(false);
        UIGacha uig = GachaUI.GetComponent<UIGacha>();
        // wasJoined is set only for type 2 prizes when a snapshot exists; otherwise the gacha UI
        // keeps its previous value.
        if(lrd.type == 2 && oldUnitLibrary != null) {
            uig.wasJoined = oldUnitLibrary.Exists(unit => {
                    return unit.id == lrd.id;
                }
            );
        }
        uig.prizeType = (ObjectType)lrd.type;
        uig.CharID = lrd.id;

        uig.itemCount = lrd.amount;
        int limitDiffer = -1;
        UnitObject uo = oldUnits != null ? oldUnits.Find(x => {
                return x.id == lrd.id;
            }
        ) : null;
        uig.isBreakFull = uo != null ? ((uo.limit >= 6) ? true : false) : false;
        if(uo != null) {
            // Example: owned limit 4 and limitCount 2 give 4 + 2 = 6, which is within 6, so
            // limitDiffer is 2 and limitCount drops to 1. With limit 5 and limitCount 3 the sum is
            // 8, so limitDiffer becomes 3 minus the queue count. A queue count plus limit above 6
            // marks the break as full.
            if(!tempLotteryQueue.ContainsKey(lrd.id)) {
                tempLotteryQueue.Add(lrd.id, 1);
            } else {
                tempLotteryQueue[lrd.id]++;
            }
            if(limitCount != null && limitCount.ContainsKey(lrd.id)) {
                if(uo.limit + limitCount[lrd.id] <= 6) {
                    limitDiffer = limitCount[lrd.id];
                } else if(uo.limit < 6) {
                    limitDiffer = limitCount[lrd.id] - tempLotteryQueue[lrd.id];
                }
                limitCount[lrd.id]--;
            }
            uig.isBreakFull = tempLotteryQueue[lrd.id] + uo.limit > 6 ? true : uig.isBreakFull;
        }
        if(cb == null) {
            uig.CBBack = BackCallBack;
        } else {
            uig.CBBack = cb;
        }
        // showEnvelop selects the full Show with isFirstTime true; otherwise QuickShow runs with
        // the computed limitDiffer.
        uig.isFirstTime = showEnvelop;
        if(!showEnvelop) {
            uig.QuickShow(limitDiffer);
        } else {
            uig.Show();
        }
    }

    internal Queue<int> unitQueue;
    /// <summary>
    /// Compares the gift list saved before claiming with the current one. Every unit gift whose
    /// giftID is no longer present was claimed, and its unit ID is queued. Without a saved list
    /// nothing happens.
    /// </summary>
    public void UnitGiftQueue() {
        if(oldGiftList == null) {
            return;
        }
        unitQueue = new Queue<int>();
        List<GiftsListsObject> tempGiftLists = ClientData.instance.giftslistsObj;
        for(int i = 0; i < oldGiftList.Count; i++) {
            if(!oldGiftList[i].gift.type.Equals("unit")) {
                continue;
            }
            int unitID = oldGiftList[i].gift.value;
            for(int j = 0; j < tempGiftLists.Count; j++) {
                if(!tempGiftLists[j].gift.type.Equals("unit")) {
                    continue;
                }
                if(oldGiftList[i].giftID.Equals(tempGiftLists[j].giftID)) {
                    unitID = -1;
                    break;
                }
            }
            if(unitID > -1) {
                unitQueue.Enqueue(unitID);
            }
        }
        limitCount = new Dictionary<int, int>();
        // Counts copies per unit: claiming two gifts for unit 7 gives a queue of [7, 7] and
        // limitCount {7: 2}.
        foreach(int unitID in unitQueue) {
            if(!limitCount.ContainsKey(unitID)) {
                limitCount.Add(unitID, 1);
            } else {
                limitCount[unitID]++;
            }
        }
    }

    /// <summary>
    /// Shows the next claimed unit, if any, with its remaining count as limitDiffer, then
    /// decrements that count. With {7: 2}, the first call shows 2 and the second shows 1.
    /// </summary>
    public void CheckUnitQueue() {
        if(limitCount == null || unitQueue == null) {
            return;
        }
        bool isJoined = false;
        if(unitQueue.Count > 0) {
            int FIFO = unitQueue.Dequeue();
            if(oldUnitLibrary != null) {
                isJoined = oldUnitLibrary.Exists(unitID => {
                        return unitID.id == FIFO;
                    }
                );
            }
            InitialGacha(FIFO, isJoined, limitCount[FIFO]);
            limitCount[FIFO]--;
        }
    }

    /// <summary>
    /// Closes the gacha wheel model while the confirmation is open. Yes starts the purchase; no
    /// reopens the model.
    /// </summary>
    public void BuyUnitCap() {
        ButtonSFX.ins.Ok();
        if(gachaPage != null && gachaPage.gameObject.activeInHierarchy) {
            gachaPage.gachaShowWheel.CloseModel();
        }
        OpenMsg(Caption.Get("buyUnitCap_title"), Caption.Get("buyUnitCap_Disc"), buyUnitCap, go => {
                if(gachaPage != null && gachaPage.gameObject.activeInHierarchy) {
                    gachaPage.gachaShowWheel.OpenModel();
                }
            }
        );
    }

    public void buyUnitCap(GameObject obj) {
        StopCoroutine("ServiceBuyUnitCap");
        StartCoroutine(ServiceBuyUnitCap());
    }

    /// <summary>
    /// Buys more unit capacity on the server, refreshes user data, and reports the outcome. Every
    /// error path reopens the wheel model on OK, except a disconnect, which returns to scene 0.
    /// </summary>
    private IEnumerator ServiceBuyUnitCap() {
        OpenConnectingPage();
        Dictionary<string, object> param = new Dictionary<string, object>();
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("BuyUnitCap", param, SRO);
        while(e.MoveNext()) {
            yield return e.Current;
        }
        if(SRO.IsFailed) {
            if(SRO.IsDisconnect) {
                OpenMsg(Caption.Get("Error"), Caption.Get("Net_Error"), go => {
                        Application.LoadLevel(0);
                    }
                );
                CloseConnectingPage();
                yield break;
            } else {
                if(SRO.Result.StartsWith("error_")) {
                    OpenMsg("Error", Caption.Get(SRO.Result), go => {
                            if(gachaPage != null && gachaPage.gameObject.activeInHierarchy) {
                                gachaPage.gachaShowWheel.OpenModel();
                            }
                        }
                    );
                    CloseConnectingPage();
                    yield break;
                } else {
                    OpenMsg("Error", Caption.Get("error_WithCode", SRO.Result), go => {
                            if(gachaPage != null && gachaPage.gameObject.activeInHierarchy) {
                                gachaPage.gachaShowWheel.OpenModel();
                            }
                        }
                    );
                    CloseConnectingPage();
                    yield break;
                }
            }
        }
        // Waits for the user-data refresh to finish before the connecting page closes and the
        // result message appears.
        yield return StartCoroutine(UpdateUserData());

        CloseConnectingPage();
        if(SRO.Result.StartsWith("error_")) {
            OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), go => {
                    if(gachaPage != null && gachaPage.gameObject.activeInHierarchy) {
                        gachaPage.gachaShowWheel.OpenModel();
                    }
                }
            );
        } else {
            OpenMsg(Caption.Get("buyUnitCap_title"), Caption.Get("buyUnitCap_content"), go => {
                    if(gachaPage != null && gachaPage.gameObject.activeInHierarchy) {
                        gachaPage.gachaShowWheel.OpenModel();
                    }
                }
            );
        }
    }

    /// <summary>
    /// Returns maxUnit unchanged when there is no user data or no label. With a label, it returns
    /// the server unit cap and writes "owned/cap", for example "42/60".
    /// </summary>
    public static int UpdateUnitCap(UILabel UnitCapLabel, int maxUnit) {
        if(ClientData.instance == null || ClientData.instance.UserData == null) {
            return maxUnit;
        }
        if(UnitCapLabel != null) {
            maxUnit = ClientData.instance.UserData.unitCap;
            int unitAmount = ClientData.instance.UserData.units.Count;
            UnitCapLabel.text = unitAmount + "/" + maxUnit;
        }
        return maxUnit;
    }

    /// <summary>
    /// Uses an item on the server and replaces UserData with the returned data. Disconnect, failure
    /// and "error_" results only show messages.
    /// </summary>
    public IEnumerator UseItem(int id, int count, int unitID = -1, int skillID = -1) {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.LocalDataCache.seqID);
        param.Add("itemID", id);
        param.Add("count", count);
        param.Add("unitID", unitID);
        param.Add("skillID", skillID);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("UseItem", param, SRO);
        while(e.MoveNext()) {
            yield return e.Current;
        }
        if(SRO.IsFailed) {
            if(SRO.IsDisconnect) {
                OpenMsg(Caption.Get("Error"), Caption.Get("Net_Error"), go => { Application.LoadLevel(0); });
            } else {
                OpenMsg("Error", Caption.Get("error_WithCode", SRO.Result), null);
            }
        } else if(SRO.Result.StartsWith("error_")) {
            OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), null);
            // An "error_APFull" result also refreshes user data, so the client AP matches the
            // server.
            if(SRO.Result == "error_APFull") {
                e = UpdateUserData();
                while(e.MoveNext()) {
                    yield return e.Current;
                }
            }
        } else {
            ClientData.instance.UserData = JsonMapper.ToObject<UserDataObject>(SRO.Result);
            // A star-key item takes new snapshots from the updated data, shows unitID through
            // InitialGacha as not previously joined, and then runs queued events.
            if(BackpackContent.IsStarKey(id)) {
                oldUnitLibrary = new List<UnitLibraryObj>(ClientData.instance.UserData.unitsLibrary);
                oldUnits = new List<UnitObject>(ClientData.instance.UserData.units);
                LotteryResponseData LRD = new LotteryResponseData();
                LRD.id = unitID;
                LRD.type = 2;
                LRD.amount = count;
                List<LotteryResponseData> LRDS = new List<LotteryResponseData>();
                LRDS.Add(LRD);
                instance.InitialGacha(unitID, false);
                lottering = false;
                StartCoroutine(RunEvent());
            }
        }
    }

    /// <summary>
    /// Loads data and avatars for a slice of the friend list into ClientData caches, preloads the
    /// leader units the player lacks, and updates serverSec.
    /// </summary>
    public IEnumerator updatingFriendList(int querySize, int tabIdx = 0, bool doPreDownload = false) {
        List<string> queryIDList = new List<string>();
        // A querySize of -1 takes every friend. Otherwise it takes indexes from tabIdx × querySize
        // up to, but not including, (tabIdx + 1) × querySize; with size 20 and tab 2 that is
        // indexes 40 to 59.
        if(querySize == -1) {
            queryIDList = ClientData.instance.UserData.friends;
        } else {
            int startIdx = tabIdx * querySize;
            int endIdx = (tabIdx + 1) * querySize;
            // For tabIdx 4, when the end index reaches or passes the list length, the start
            // becomes 100 − querySize. With size 20 that is index 80.
            if(endIdx >= ClientData.instance.UserData.friends.Count && tabIdx == 4) {
                startIdx = 100 - querySize;
            }
            for(int i = 0; i < ClientData.instance.UserData.friends.Count; i++) {
                if(i < startIdx || i >= endIdx) {
                    continue;
                }
                queryIDList.Add(ClientData.instance.UserData.friends[i]);
            }
        }
        IEnumerator e = ClientData.instance.FetchUserData(queryIDList, userDataList => {
                    // Each cache is cleared before the result arrives and filled only with a
                    // non-empty list, so an empty or failed fetch leaves it null.
                    ClientData.instance.friendUserDataCache = null;
                    if(userDataList == null || userDataList.Count == 0) {
                        return;
                    }
                    ClientData.instance.friendUserDataCache = userDataList;
                }
            ,
                null,
                ManageFriendsPage.friendIgnoreArr);
        while(e.MoveNext()) {
            yield return e.Current;
        }

        IEnumerator e2 = ClientData.instance.FetchAvatar(queryIDList, avatarDataList => {
                    ClientData.instance.friendAvatarCache = null;
                    if(avatarDataList == null || avatarDataList.Count == 0) {
                        return;
                    }

                    ClientData.instance.friendAvatarCache = avatarDataList;
                }
            ,
                null);
        while(e2.MoveNext()) {
            yield return e2.Current;
        }

        // Leaders that are the player's main unit or already in the player's library are skipped.
        // Only the remaining unit IDs are preloaded.
        List<int> newIDs = new List<int>();
        if(ClientData.instance.friendUserDataCache != null) {
            foreach(var udo in ClientData.instance.friendUserDataCache) {
                UnitObject uo = udo.GetLeader();
                if(UnitDataObject.IsMyMainUnit(uo.id)){
                    continue;
                }
                if(ClientData.instance.UserData.unitsLibrary
                    .Exists(ulo => { return ulo.id == uo.id; })) {
                    continue;
                }
                newIDs.Add(uo.id);
            }
            if(newIDs.Count > 0) {
                IEnumerator e3 = AssetManager.GetInstance().PreLoadUnits(newIDs);
                while(e3.MoveNext()) {
                    yield return e3.Current;
                }
            }
        }

        ServerResponseObject sro = new ServerResponseObject();
        Dictionary<string, object> param = new Dictionary<string, object>();
        IEnumerator ce = ServerUtil.RESTCall("GetServerTime", param, sro);
        while(ce.MoveNext()) {
            yield return ce.Current;
        }
        if(!sro.IsFailed) {
            // A successful request with unparseable text sets serverSec to 0, while a failed
            // request keeps the previous value.
            if(!long.TryParse(sro.Result, out serverSec)) {
                serverSec = 0;
            }
        }
    }

    public void buyFriendCap(GameObject go) {
        StopCoroutine("ServiceBuyFriendCap");
        StartCoroutine(ServiceBuyFriendCap());
    }

    /// <summary>
    /// Buys more friend capacity on the server. Disconnects return to scene 0, other errors show a
    /// message, and success plays a bell and shows a confirmation.
    /// </summary>
    private IEnumerator ServiceBuyFriendCap() {
        OpenConnectingPage();
        Dictionary<string, object> param = new Dictionary<string, object>();
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("BuyFriendCap", param, SRO);
        while(e.MoveNext()) {
            yield return e.Current;
        }
        if(SRO.IsFailed) {
            Debug.LogWarning("BuyFriendCap failed!!!");
            if(SRO.IsDisconnect) {
                OpenMsg(Caption.Get("Error"), Caption.Get("Net_Error"),
                    go => {
                        Application.LoadLevel(0);
                    }
                );
                CloseConnectingPage();
            } else {
                OpenMsg("Error", Caption.Get("error_WithCode", SRO.Result), null);
                CloseConnectingPage();
            }
            yield break;
        }
        if(SRO.Result.StartsWith("error_")) {
            OpenMsg("Error", Caption.Get(SRO.Result), null);
            CloseConnectingPage();
            yield break;
        }

        // The refresh is started but not waited on, so the success message appears while user data
        // is still loading.
        StartCoroutine(UpdateUserData());

        CloseConnectingPage();
        SystemSFX.GetInstance().Play("SFX/System/bell");
        OpenMsg(Caption.Get("buyFriendCap_title"), Caption.Get("buyFriendCap_content"), null);
    }

    /// <summary>
    /// Preloads event assets, then handles the user's event queue front to back, and finally
    /// commits the handled event types to the server.
    /// </summary>
    public IEnumerator RunEvent() {
        IEnumerator e = null;
        OpenConnectingPage();
        CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadRunEvent());
        while(true) {
            // The progress window opens only while download progress is strictly between 0 and 1,
            // so with everything cached only the connecting page shows.
            float progress = AssetManager.GetInstance().GetDLProgress();
            if(progress > 0 && progress < 1 && !isWindowOpen()) {
                OpenWindowPage(Caption.Get("pre_download_data"), string.Empty);
            }
            yield return new WaitForSeconds(0.08f);
            instance.SetWindowProgress(progress);
            instance.SetWindowMsg(AssetManager.GetInstance().GetPreDownloadNumString());
            
            if(AssetManager.GetInstance().DoneLoading()) {
                break;
            }
        }
        if(isWindowOpen()) {
            instance.SetWindowProgress(1);
            CloseWindowPage();
        }
        CloseConnectingPage();
        yield return new WaitForSeconds(0.5f);
        loginRewardIsEventMode = false;
        // Each entry is removed only after its handler finishes, and loginRewardIsEventMode is
        // cleared after each one. GetLoginRewardStatus therefore reports true only while a
        // dailyRewardCheck entry is running.
        while(ClientData.instance.UserData.eventQueue.Count > 0) {
            EventQueueObject eventObj = ClientData.instance.UserData.eventQueue[0];
            string eventType = eventObj.type;
            switch(eventType) {
                case "cutscene":
                    // A cutscene waits for avatar data, then runs the named event script and waits
                    // until its EventMode destroys itself.
                    while(ClientData.instance.AvatarData == null) {
                        yield return null;
                    }
                    string eventName = eventObj.param;
                    GameObject go = Instantiate(Resources.Load("UI/Prefab/EventMode")) as GameObject;
                    go.transform.parent = UICamera.transform.parent;
                    go.transform.ResetLocalTransformation();
                    go.transform.parent = UICamera.transform;
                    DebugUI.SendMsg("RunEvent (" + eventName + ")");
                    EventMode em = go.GetComponent<EventMode>();
                    em.Load(eventName);
                    while(em != null) {
                        yield return null;
                    }
                    break;
                case "dailyRewardCheck":
                    loginRewardIsEventMode = true;
                    UIFrameManager.GoURL(loginRewardPage.URL);
                    e = loginRewardPage.OpenDailyReward();
                    while(e.MoveNext()) {
                        yield return e.Current;
                    }
                    break;
                case "questCompletion":
                    e = ShowCompletionPanel(eventObj.param);
                    while(e.MoveNext()) {
                        yield return null;
                    }
                    Debug.LogWarning("quest completion !!!");
                    break;
                // Hint events only set their flag to 0 and switch the matching checker object on.
                case "newGift":
                    ClientFlag.Set("newGift", 0);
                    GiftChecker.gameObject.SetActive(true);
                    break;
                case "newPost":
                    ClientFlag.Set("newPost", 0);
                    PostChecker.gameObject.SetActive(true);
                    break;
                case "newLib":
                    ClientFlag.Set("newLib", 0);
                    LibChecker.gameObject.SetActive(true);
                    break;
                default:
                    break;
            }
            ClientData.instance.UserData.eventQueue.RemoveAt(0);
            loginRewardIsEventMode = false;
        }
        Dictionary<string, object> param = new Dictionary<string, object>();
        // The same three event names are committed whichever events were in the queue. A failed
        // commit is only logged.
        string[] eventNames = new string[] { "questCompletion", "dailyRewardCheck", "cutscene" };
        param.Add("UID", ClientData.instance.LocalDataCache.seqID);
        param.Add("eventNames", eventNames);
        ServerResponseObject SRO = new ServerResponseObject();
        e = ServerUtil.RESTCall("CommitEvent", param, SRO);
        while(e.MoveNext()) {
            yield return e.Current;
        }
        if(SRO.IsFailed) {
            Debug.Log("CommitEvent Background Is Faulted!");
        } else {
            Debug.Log("CommitEvent Background OK!");
        }
        hasEvent = false;
        yield break;
    }

    /// <summary>
    /// Shows the completion reward message for a chapter and waits until the player closes it.
    /// </summary>
    public IEnumerator ShowCompletionPanel(string chapter) {
        OpenConnectingPage();
        int theStage = Convert.ToInt32(chapter);
        string completion = string.Empty;
        // The first value stored for the chapter maps 10, 20 and 30 to 33%, 66% and 100%. Any
        // other value logs a warning and ends the coroutine before the message.
        switch(ClientData.instance.UserData.questComplete[chapter][0]) {
            case 10:
                completion = "33%";
                break;
            case 20:
                completion = "66%";
                break;
            case 30:
                completion = "100%";
                break;
            default:
                Debug.LogWarning(" got wrong completion progress.");
                yield break;
        }
        CloseConnectingPage();
        OpenMsg(
            Caption.Get("CompletionRewardTitle"),
            Caption.Get("CompletionRewardCaption", chapter, completion), null);
        while(msgBox.gameObject.activeSelf) {
            yield return null;
        }
    }

    /// <summary>
    /// Replaces the activity list only on success, so a failed request keeps the previous data that
    /// CheckOpenSpellHint reads.
    /// </summary>
    public IEnumerator UpdateActivity() {
        ServerResponseObject sro = new ServerResponseObject();
        Dictionary<string, object> param = new Dictionary<string, object>();
        IEnumerator ce = ServerUtil.RESTCall("GetActivityNow", param, sro);
        while(ce.MoveNext()) {
            yield return ce.Current;
        }
        if(!sro.IsFailed) {
            ClientData.instance.activityData = JsonMapper.ToObject<List<ClientData.ActivityDataObject>>(sro.Result);
        }
    }

    /// <summary>
    /// Commits one event name and, on success, sets the ClientFlag of the same name to 1. An empty
    /// name sends nothing.
    /// </summary>
    public IEnumerator CommitEvent(string eventName) {
        if(string.IsNullOrEmpty(eventName)) {
            yield break;
        }
        string[] eventNames = new string[] { eventName };
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("eventNames", eventNames);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("CommitEvent", param, SRO);
        while(e.MoveNext()) {
            yield return e.Current;
        }
        if(SRO.IsFailed) {
            Debug.LogWarning("Failed to get gift list!!!");
            yield break;
        }
        ClientFlag.Set(eventName, 1);
    }

    /// <summary>
    /// Sends a lock or unlock for the given units. On success it replaces UserData with the
    /// returned data and calls successCallback. A failure only logs and closes the connecting page,
    /// and the callback is not called.
    /// </summary>
    public IEnumerator lockedunits(List<int> unitIDArr, bool setLock, Action successCallback) {
        if(unitIDArr == null || unitIDArr.Count == 0) {
            yield break;
        }
        OpenConnectingPage();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("unitIDArr", unitIDArr);
        param.Add("setLock", setLock);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e;
        e = ServerUtil.RESTCall("CommitLockUnits", param, SRO);
        while(e.MoveNext()) {
            yield return e.Current;
        }
        if(SRO.IsFailed) {
            Debug.LogWarning("Failed to lock Units!!!");
            CloseConnectingPage();
            yield break;
        }
        ClientData.instance.UserData = JsonMapper.ToObject<UserDataObject>(SRO.Result);
        if(successCallback != null) {
            successCallback();
        }
        CloseConnectingPage();
        yield return null;
    }

    /// <summary>
    /// Buys a list of items in one request. On success it replaces UserData and calls
    /// successCallback. A failure shows the error code message and skips the callback. A null or
    /// empty list sends nothing.
    /// </summary>
    public IEnumerator BuyStuffs(List<Dictionary<string, object>> items, Action successCallback) {
        if(items == null || items.Count == 0)
            yield break;
        OpenConnectingPage();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.LocalDataCache.seqID);
        param.Add("items", items);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("BuyStuffs", param, SRO);
        while(e.MoveNext()) {
            yield return e.Current;
        }
        if(SRO.IsFailed) {
            CloseConnectingPage();
            OpenMsg(Caption.Get("Error"), string.Format(Caption.Get("error_WithCode"), SRO.Result), null);
            yield break;
        }
        Debug.Log(SRO.Result);
        ClientData.instance.UserData = JsonMapper.ToObject<UserDataObject>(SRO.Result);
        if(successCallback != null) {
            successCallback();
        }
        CloseConnectingPage();
        yield return null;
    }
}

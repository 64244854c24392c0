/*
 * Drives the lobby scene. On the first Update it runs Enter, which loads the cached login, logs in
 * if needed, fetches user, shop, guild and avatar data over REST and preloads assets, then spawns
 * the team's units and places the camera. Once avatar data is present, Update ticks the AP
 * regeneration timer and refreshes the header labels every frame. Icon clicks open panels that
 * freeze the 3D scene and hide the icon layer until CloseMsgBox restores them. A lottery draw
 * fetches results, refreshes user data, then plays each result in the additively loaded gacha
 * scene in turn, chaining through a callback until BackCallBack returns to the lobby.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// A Rigidbody is required alongside the BoxCollider added in Awake. The collider is what lets
/// Unity deliver the OnMouseDown, OnMouseDrag and OnMouseUp calls that pan the camera.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class LobbyMode : MonoBehaviour
{
    /// <summary>
    /// Candidate camera placements. Enter picks one random index r and uses CameraPositionBase[r]
    /// together with CameraRotationBase[r] as Euler angles, so the rotation array must be at least
    /// as long as this one.
    /// </summary>
    public Vector3[] CameraPositionBase;
    public Vector3[] CameraPositionGuild;
	
    public Vector3[] CameraRotationBase;
    public Vector3[] CameraRotationGuild;
	
    public GameObject GachaUI;
    public AutoCamara MainCamera;
    public UICamera UICamera;
	
    /// <summary>
    /// Set by the first Awake only. Later instances leave it pointing at the first, and many
    /// methods here reach panels through it.
    /// </summary>
    public static LobbyMode instance;
	
    public SkillSelector SkillSelector;
    public TeamPanel TeamPanel;
    public QuestPanel QuestPanel;
    public SNSPanel SNSPanel;
    public GameObject RaidPanel;
    public PVPSelectorPanel PVPPanel;
    public LoadingFreeze LoadingPanel;
    public Window UpdateWindowObject;
    public UILabel APLabel;
    public UILabel APCounterLabel;
	
    public Transition Transition;
    public MessageBox MessageBox;
    public ItemPanel itemPanel;
    public GiftPanel giftPanel;
    public BuyGemsPanel BuyGemsPanel;
    public GameBiller GameBillers;
    public SystemPanel SystemPanel;
    public LotteryPanel lotteryPanel;
    public DailyRewardPanel dailyRewardPanel;
	
    public UILabel NameLabel;
    public UILabel GoldLabel;
    public UILabel GemLabel;
    public UILabel KarmaLabel;
	
    /// <summary>
    /// Parent transform and event file handed from TriggerTutorialEvent to the _triggerEvent
    /// coroutine. The coroutine reads them after it may have yielded, so a second trigger in the
    /// meantime replaces them for both.
    /// </summary>
    private Transform storyTrans;
    private string storyFile = string.Empty;
	
    /// <summary>
    /// Seconds needed to regenerate one AP point: 300 seconds, that is five minutes.
    /// </summary>
    static int ADD_AP_TIME = 300;

    /// <summary>
    /// Seconds left until the next AP point. It counts down in Update, is reset to ADD_AP_TIME when
    /// a point is added, and is reseeded from the fractional AP value by UpdateUserData.
    /// </summary>
    float APCounter = ADD_AP_TIME;
    /// <summary>
    /// Snapshot of the unit library taken before a lottery refreshes user data. InitGacha uses it
    /// to tell whether a drawn unit was already joined.
    /// </summary>
    private List<UnitLibraryObj> oldUnitLibrary;
    /// <summary>
    /// Lottery results still waiting to be shown; runLotteryResult takes them from the front.
    /// </summary>
    private List<LotteryResponseData> tempLotteryResult = new List<LotteryResponseData>();

    /// <summary>
    /// Makes useLottary ignore a second draw while one is running.
    /// </summary>
    bool lottering = false;	

    /// <summary>
    /// Snapshot of the owned units taken before a lottery refreshes user data. InitGacha uses it to
    /// tell whether a drawn unit was already at limit 6 or more.
    /// </summary>
    List<UnitObject>	oldUnits;	
    /// <summary>
    /// Decides in Start which icon set is shown and in BackCallBack which lobby music plays.
    /// </summary>
    public static bool IsAtGuild = false;
    public GoNextStageButton nextStageButton;
    /// <summary>
    /// Set by UpdateUserData when the server returned a non-empty event queue. Enter then starts
    /// RunEvent, which clears it at the end.
    /// </summary>
    private bool hasEvent = false;
    public GameObject PopupLayer;

    // Guild Mode Requirement.
    public UIButton LobbySwitchGuildButton;
    public UIButton LobbyGoNextStageButton;
    public ChatPostObject[] GuildUnitData;
    public GameObject socketIoPrefab;

    /// <summary>
    /// False until the first Update, which sets it and starts Enter once.
    /// </summary>
    bool isFirstUpdate = false;
    /// <summary>
    /// True only for the first result of a lottery batch. It makes InitGacha fade out and show the
    /// envelope instead of the quick view.
    /// </summary>
    bool isFirstResult = false;
    float x = 0;
    float y = 0;
    /// <summary>
    /// Squared pixel distance of the last drag step; a value over 10 marks the gesture as a drag.
    /// </summary>
    float dragOffsetValue = 0;
    bool isDrag = false;
    /// <summary>
    /// Set after the first completed billing refresh, so the gem panel reloads its products only
    /// once per lobby instance.
    /// </summary>
    bool isBuyGemPanelReady = false;

    /// <summary>
    /// Plays a tutorial story only the first time its flag key is seen. A flag of 0 is set to 1 and
    /// the event starts; any other value is just incremented, so the flag also counts openings.
    /// Example: "OpenItem" at 0 plays Tut/Shop_item and becomes 1, and the next call makes it 2
    /// without playing anything.
    /// </summary>
    public void TriggerTutorialEvent(string key, string fileName, Transform t) {
        if (ClientFlag.Get(key) == 0) /* First Time */ {
            ClientFlag.Set(key, 1);			
            storyTrans = t;
            storyFile = fileName;
            StartCoroutine(_triggerEvent());
        } else {
            ClientFlag.Set(key, ClientFlag.Get(key) + 1);
        }
    }

    /// <summary>
    /// When asset bundles are enabled in the global config, shows the loading panel and steps the
    /// preload enumerator once per frame until it finishes, so the event's assets exist before the
    /// EventMode prefab is created. The prefab is then parented under storyTrans with zero local
    /// position and unit scale, and loaded with storyFile.
    /// </summary>
    IEnumerator _triggerEvent() {
        if (SystemConfig.instance.global.ContainsKey("isUseAssetBundle") &&
            SystemConfig.instance.global["isUseAssetBundle"] == "true") {
            LoadingPanel.Show();
            IEnumerator p = AssetManager.GetInstance().PreLoadAllInEvent("Event/" + storyFile, false);
            while (p.MoveNext()) {
                yield return null;
            }
            LoadingPanel.Close();
        }

        GameObject go = Instantiate(Resources.Load ("UI/Prefab/EventMode")) as GameObject;
        go.transform.parent = storyTrans;
        go.transform.localPosition = new Vector3(0,0,0);
        go.transform.localScale = new Vector3(1,1,1);
        EventMode em = go.GetComponent<EventMode>();
        em.Load(storyFile);
    }

    /// <summary>
    /// Fades out, waits two seconds for the fade, then loads the team scene by its path.
    /// </summary>
    IEnumerator _TeamMode() {
        Transition.FadeOut(false);
        yield return new WaitForSeconds(2.0f);
        Application.LoadLevel("State/Team");
    }

    public void TestTeamMode() {
        StartCoroutine(_TeamMode());
    }

    /// <summary>
    /// Registers the lobby mode and loads the Gacha scene additively so its UI exists for later
    /// draws. The added collider measures 10 by 1 by 10 with its center at (5, -0.5, 5), so it
    /// spans local x 0 to 10, y -1 to 0 and z 0 to 10: this is the surface the mouse handlers react
    /// to.
    /// </summary>
    void Awake() {
        if (instance == null) {
            instance = this;
        }
        GlobalStates.CurrentMode = GlobalStates.Mode.LobbyMode;
        Application.LoadLevelAdditive ("Gacha");

        BoxCollider boxCol = gameObject.AddComponent<BoxCollider>();
        boxCol.size = new Vector3 (10, 1, 10);
        boxCol.center = new Vector3(5, -0.5f, 5);

        BasePositionMark.Reset ();
        // Popup System
        Popup.Init (MainCamera.GetComponent<Camera>(), UICamera.GetComponent<Camera>(), 2);	
		
        // Buy Gem
        GameBiller.parent = BuyGemsPanel;
		
        // Without the prefab, Awake logs an error and stops here. A socket object is only created
        // when no SocketIOComponent instance exists yet, so re-entering the lobby does not add a
        // second one.
        if (socketIoPrefab == null) {
            Debug.LogError("Socket IO prefab not found!");
            return;
        }
        if (SocketIO.SocketIOComponent.instance == null) {
            // Instantiate the socket IO prefab
            GameObject socket = Instantiate(socketIoPrefab) as GameObject;
        }
    }

    /// <summary>
    /// Fetches the posts for the user's room, parses them as ChatPostObject entries, and spawns one
    /// guild avatar per distinct poster UID, skipping the user's own UID. Example: posts by A, B, A
    /// and the user yield units for A and B only. A failed call changes nothing.
    /// </summary>
    IEnumerator GenGuildUnit() {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("room", ClientData.instance.UserData.room);
		
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("Fetch", param, SRO);
        while(e.MoveNext()) {
            yield return e.Current;
        }

        if (SRO.IsFailed) {
            yield break;
        }

        // Parse The chatPostObject!
        string guildInfo = SRO.Result;
        GuildUnitData = JsonMapper.ToObject<ChatPostObject[]>(guildInfo);

        List<string> uniqueList = new List<string>();
        for (int i = 0; i < GuildUnitData.Length; ++i) {
            AvatarObject ao = GuildUnitData[i].avatarInfo;
            if (!uniqueList.Contains(ao.UID) && ao.UID != ClientData.instance.UserData.UID) {
                uniqueList.Add(ao.UID);
                this.AddMyUnitToGuild(ao, GuildUnitData[i]);
            }
        }
    }

    /// <summary>
    /// Refreshes the user data, shop and KP shop content. The first two request enumerators are
    /// created together but driven one after the other, and their results are only checked after
    /// both finish. A failed GetUserData waits two seconds and returns to scene 0, while shop
    /// failures are only logged and keep the previous content.
    /// </summary>
    public IEnumerator UpdateUserData() {
        Dictionary<string, object> param = new Dictionary<string, object>();
        Dictionary<string, object> param2 = new Dictionary<string, object>();
        ServerResponseObject SRO = new ServerResponseObject();
        ServerResponseObject SRO2 = new ServerResponseObject();
        param.Add("ignoreArr", new string[0]);

        IEnumerator e = ServerUtil.RESTCall("GetUserData", param, SRO);
        IEnumerator e2 = ServerUtil.RESTCall("GetShopContent", param2, SRO2);
        while (e.MoveNext()) {
            yield return e.Current;
        }

        while (e2.MoveNext()) {
            yield return e2.Current;
        }

        if (SRO.IsFailed) {
            Debug.Log("GetUserData Failed!");
            yield return new WaitForSeconds(2.0f);
            Application.LoadLevel (0);
        } else {   
            Debug.Log (SRO.Result);
            ClientData.instance.UserData = JsonMapper.ToObject<UserDataObject>(SRO.Result);
			
            if (ClientData.instance.UserData.eventQueue != null &&
                ClientData.instance.UserData.eventQueue.Count > 0) {
                hasEvent = true;
            }
			
            // Reseeds the AP timer from the fractional part of AP. For AP "12.4", Ceil gives 13,
            // 13 - 12.4 = 0.6, and 0.6 * 300 = 180 seconds left. A whole number, or a string that
            // fails to parse (TryParse writes 0), gives 0, so Update adds a point on the next
            // frame if AP is under the maximum.
            float apFracRem = 0.0f;
            float.TryParse(ClientData.instance.UserData.AP, out apFracRem);			
            apFracRem = Mathf.Ceil(apFracRem) - apFracRem;
            APCounter = (int)(apFracRem * ADD_AP_TIME);
        }
        if (SRO2.IsFailed) {
            Debug.Log("GetShopContent Failed!");
        } else {
            ClientData.instance.shopContent = JsonMapper.ToObject<ClientData.ShopItem[]>(SRO2.Result);
        }

        // KP Shop
        Dictionary<string, object> param3 = new Dictionary<string, object>();
        ServerResponseObject SRO3 = new ServerResponseObject();
        IEnumerator e3 = ServerUtil.RESTCall("GetKPShopContent", param3, SRO3);
        while (e3.MoveNext()) {
            yield return e3.Current;
        }

        if (SRO3.IsFailed) {
            Debug.Log("GetKPShopContent Failed!");
        } else {
            ClientData.instance.kpShopContent = JsonMapper.ToObject<ClientData.ShopItem[]>(SRO3.Result);
        }
    }

    /// <summary>
    /// Sends the current team list serialized to JSON and the current team index; the outcome is
    /// only logged.
    /// </summary>
    public IEnumerator CommitTeamDataBackground () {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("team", JsonMapper.ToJson(ClientData.instance.UserData.team));
        param.Add("teamCurrent", ClientData.instance.UserData.teamCurrent);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("CommitTeamData", param, SRO);
        while (e.MoveNext()) {
            yield return e.Current;
        }
		
        if (SRO.IsFailed) {
            Debug.Log("CommitTeamDataBackground Failed!");
            yield break;
        } else {
            Debug.Log("CommitTeamDataBackground OK!");
        }
    }

    /// <summary>
    /// Shows the download count every 0.1 seconds until the RunEvent preload is done, then handles
    /// the user's event queue from the front. Each entry is removed only after its handler
    /// finishes, and entries of unknown type are removed unhandled. Afterwards it commits the three
    /// event names to the server and clears hasEvent whether or not the commit succeeds.
    /// </summary>
    public IEnumerator RunEvent () {
        IEnumerator e = null;
		
        CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadRunEvent());
        UpdateWindowObject.Message(Caption.Get("pre_download_data"), -1);
        UpdateWindowObject.Open();
        while (true){
            yield return (new WaitForSeconds(0.1f));
            if ( AssetManager.GetInstance().DoneLoading())
                break;
            UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString());
        }
        UpdateWindowObject.Close();
        yield return new WaitForSeconds(0.5f);

        while (ClientData.instance.UserData.eventQueue.Count > 0) {
            EventQueueObject eventObj = ClientData.instance.UserData.eventQueue[0];
            string eventType = eventObj.type;
            switch (eventType) {
            // Specific for event
            case "cutscene":
                // Cutscenes need the avatar data, so this waits until Enter has stored it.
                while (ClientData.instance.AvatarData == null) {
                    yield return null;
                }
                string eventName = eventObj.param;
                GameObject go = Instantiate(Resources.Load ("UI/Prefab/EventMode")) as GameObject;
                go.transform.parent = instance.UICamera.transform;
                go.transform.localPosition = new Vector3(0,0,0);
                go.transform.localScale = new Vector3(1,1,1);
                EventMode em = go.GetComponent<EventMode>();
                em.Load(eventName);
                // Unity reports a destroyed object as null, so this loops until the EventMode
                // object is destroyed when the cutscene ends.
                while (em != null) {
                    yield return null;
                }
                break;
            case "dailyRewardCheck":
                e = instance.ShowDailyPanel();
                while (e.MoveNext()) {
                    yield return null;
                }
                break;
            case "questCompletion":
                e = instance.ShowCompletionPanel (eventObj.param);
                while (e.MoveNext()) {
                    yield return null;
                }
                break;
            // Gift and post events only reset the flags that Enter set to 1.
            case "newGift":
                ClientFlag.Set("newGift", 0);
                break;
            case "newPost":
                ClientFlag.Set("newPost", 0);
                break;
            }
            ClientData.instance.UserData.eventQueue.RemoveAt( 0 );
        }
		
        Dictionary<string, object> param = new Dictionary<string, object>();
        string[] eventNames = new string[]{"questCompletion", "dailyRewardCheck", "cutscene"};
        param.Add("UID", ClientData.instance.LocalDataCache.seqID);
        param.Add("eventNames", eventNames);		


        ServerResponseObject SRO = new ServerResponseObject();
        e = ServerUtil.RESTCall("CommitEvent", param, SRO);
        while (e.MoveNext()) {
            yield return e.Current;
        }
		
        if (SRO.IsFailed) {
            Debug.Log("CommitEvent Background Is Faulted!");
        } else {
            Debug.Log("CommitEvent Background OK!");
        }
		
        hasEvent = false;
    }

    /// <summary>
    /// Runs once from the first Update. It freezes the transition, releases bundles from the
    /// previous scene and loads the local data cache: a static text asset in offline state,
    /// otherwise the saved file. It then logs in with the cached seqID if needed and runs
    /// UpdateUserData, GenGuildUnit and GetAvatarData in that order. Finally it preloads lobby
    /// assets and starts the lobby music; when avatar data arrived, it spawns the team and places
    /// the camera.
    /// </summary>
    IEnumerator Enter () {
        this.Transition.gameObject.SetActive(true);
        this.Transition.Freeze(true);

        if (GlobalStates.tutorial) {
            GlobalStates.tutorial = false;
            /* This has been done in battle mode. */
        }

        AssetManager.GetInstance().ReleaseLoadedAssetBundle("Tiles_", true);
        AssetManager.GetInstance().ReleaseLoadedAssetBundle("Unit_", false);
        AssetManager.GetInstance().ReleaseLoadedAssetBundle("Images_", false);
        AssetManager.GetInstance().ReleaseLoadedAssetBundle("BGM_", false);

        LocalDataCacheObject UserDataCache = null;
        if (SystemConfig.instance.global.ContainsKey("isOfflineState") &&
                SystemConfig.instance.global["isOfflineState"] == "true") {
            string ConfigData = AssetManager.GetInstance().LoadTXT("StaticData/ConfigData/userDataCache.txt");
            UserDataCache = JsonMapper.ToObject<LocalDataCacheObject>(ConfigData);
        } else {
            string ConfigData = LocalFileHandler.instance.Load("userDataCache");
            UserDataCache = JsonMapper.ToObject<LocalDataCacheObject>(ConfigData);
        }

        // Marks gifts and posts as new by default; newGift or newPost entries in the event queue
        // reset them to 0.
        ClientFlag.Set("newGift", 1);
        ClientFlag.Set("newPost", 1);

        ClientData.instance.LocalDataCache = UserDataCache;
        Dictionary<string, object> parame = new Dictionary<string, object>();
        parame.Add("op", 2);
        ServerResponseObject eto = new ServerResponseObject();

        // Without a session, a missing cache or a seqID of "none" sends the player back to scene
        // 0. A failed login stops here with the transition still frozen.
        if (ServerUtil.IsLogin() == false) {
            if (UserDataCache == null) {
                Application.LoadLevel (0);
                yield break;
            }
            if (UserDataCache.seqID == "none") {
                Application.LoadLevel (0);
                yield break;
            }
            ServerResponseObject SRO = new ServerResponseObject();
            IEnumerator e = ServerUtil.LoginProcessing(UserDataCache.seqID, SRO);
            while (e.MoveNext()) {
                yield return e.Current;
            }
            if (SRO.IsFailed) {
                yield break;
            }
            Debug.Log("Backend");
        }

        IEnumerator UpdateUserDataE = this.UpdateUserData();

        IEnumerator GenGuildUnitE = GenGuildUnit();

        bool isOK = true;

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.LocalDataCache.seqID);
        ServerResponseObject GetAvatarDataSRO = new ServerResponseObject();
        IEnumerator e3 = ServerUtil.RESTCall("GetAvatarData", param, GetAvatarDataSRO);

        Debug.Log ("UpdateUserData Start;");
        while (UpdateUserDataE.MoveNext()) {
             yield return UpdateUserDataE.Current;
        }
        Debug.Log ("UpdateUserData");

        while (GenGuildUnitE.MoveNext()) {
            yield return GenGuildUnitE.Current;
        }
        Debug.Log ("GenGuildUnit");

        while (e3.MoveNext()) {
            yield return e3.Current; 
        }

        // Polls DoneLoading every 0.1 seconds and shows the pending download count until the lobby
        // preload finishes; the window then closes, followed by a half-second pause.
        CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadLobbyMode());
        UpdateWindowObject.Message(Caption.Get("pre_download_data"), -1);
        UpdateWindowObject.Open();
        while (true){
            yield return (new WaitForSeconds(0.1f));
            if ( AssetManager.GetInstance().DoneLoading())
                break;
            UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString());
        }

        UpdateWindowObject.Close();
        yield return new WaitForSeconds(0.5f);

        MusicManager.play("BGM/SystemLobby/base", 1.0f, 1.0f);

        if (GetAvatarDataSRO.IsFailed) {
            Debug.Log("GetAvatarData Failed!");
            yield return new WaitForSeconds(2.0f);
            Application.LoadLevel (0);
            isOK = false;
        } else {
            ClientData.instance.AvatarData = JsonMapper.ToObject<AvatarObject>(GetAvatarDataSRO.Result);
        }
        Debug.Log ("GetAvatarData");

        // Setup Transition!

        if (isOK) {
            RefreshTeammate();
            this.Transition.Freeze(false);
            this.Transition.FadeIn(false, 0.35f);

            // Random.Range with int arguments excludes the maximum, so r is always a valid index
            // into CameraPositionBase.
            int r = UnityEngine.Random.Range(0, CameraPositionBase.Length);
            MainCamera.transform.position = CameraPositionBase[r];
            MainCamera.transform.rotation = Quaternion.Euler(CameraRotationBase[r]);
        }

        // The next-stage button appears once quest "1" has progress 1 or more. A missing
        // questProgress map or key leaves the button as it was.
        int stageProgress = 0;
        Dictionary<string, int> qp = ClientData.instance.UserData.questProgress;
        if (qp != null && qp.TryGetValue("1", out stageProgress)) {
            if (stageProgress >= 1) {
                if (nextStageButton != null) {
                    nextStageButton.gameObject.SetActive(true);
                }
            }
        }
		
        // Events delivered with the refreshed user data run only after the lobby has been set up.
        if (hasEvent) {
            StopCoroutine("RunEvent");
            StartCoroutine(RunEvent());
        }
    }

    /// <summary>
    /// Calls BasePositionMark.Clear with true, then starts GenGuildUnit by name to fetch and spawn
    /// the guild posters again.
    /// </summary>
    public void RefreshGuild() {
        BasePositionMark.Clear(true);
        this.StartCoroutine("GenGuildUnit");
    }

    /// <summary>
    /// Clears the placed units, then spawns each team member in shuffled order, so the order in
    /// which units reach BasePositionMark differs between refreshes.
    /// </summary>
    public void RefreshTeammate () {
        BasePositionMark.Clear(false);
        List<int> members = new List<int>(
            ClientData.instance.UserData.GetTeamList()
        );
        MiscUtilities.RandomShuffle(members);
        members.ForEach (delegate (int unitId) {
            this.AddTeamateToHouse(unitId);
        });
    }

    /// <summary>
    /// Loads the unit's model, strips weapon slots, adds Walk and Idle clips and plays Idle. Units
    /// other than the user's main unit get their AvatarConfig refreshed with full lighting and a
    /// PopupSpeaker carrying their ID. The main unit is instead restyled from the avatar data. An
    /// unknown ID logs an empty warning and spawns nothing.
    /// </summary>
    private void AddTeamateToHouse(int id) {
        UnitDataObject uData = ClientData.GetUnitData(id);
        bool isMain = UnitDataObject.IsMyMainUnit(id);

        if (uData == null) {
            Debug.LogWarning("");
            return;
        }

        string path = uData.GetModelPath();
        UnityEngine.Object o = AssetManager.GetInstance().LoadAsset(path);
        GameObject go = Instantiate (o, Vector3.zero, Quaternion.identity) as GameObject;
        if (!isMain) {
            AvatarConfig ac = go.GetComponent<AvatarConfig>();
            if (ac != null) {
                ac.Refresh();
                ac.SetGlobalLighting(1.0f);
            }
			
            PopupSpeaker ps = go.AddComponent<PopupSpeaker>();
            ps.UnitID = id;
        }
		
        AnimationClip walk = Resources.Load ("Unit/Animation/DemoWalk") as AnimationClip;
        AnimationClip idle = Resources.Load ("Unit/Animation/DemoIdle") as AnimationClip;
        Animation anim = go.GetComponent<Animation>();

        // Weapon slot objects are destroyed so lobby units appear unarmed.
        WeaponSlot[] ws = go.GetComponentsInChildren<WeaponSlot>();
        foreach (WeaponSlot w in ws) {
            Destroy (w.gameObject);
        }

        anim.AddClip(walk, "Walk");
        anim.AddClip(idle, "Idle");
        anim.Play ("Idle");

        if (isMain) {
            CharactorGen cg = new CharactorGen();
            cg.Setup(ClientData.instance.AvatarData);
            CharactorGen.MyUnitRefresh (go, cg);
        }

        BasePositionMark.AddUnit (go);
    }

    /// <summary>
    /// Builds a guild poster's avatar from the appearance IDs in the post: gender 0 uses the female
    /// prefab, and any other value uses the male one. The unit gets a GuildUnit carrying the
    /// poster's name and post. When BasePositionMark.AddUnit returns false, the object is destroyed
    /// instead of being left unplaced.
    /// </summary>
    private void AddMyUnitToGuild(AvatarObject AvatarData, ChatPostObject cpo) {
        CharactorGen cg = new CharactorGen();
        cg.HairID = AvatarData.hairID;
        cg.FaceID = AvatarData.faceID;
        cg.HairColorID = AvatarData.hairColorID;
        cg.EyesColorID = AvatarData.eyesColorID;
        cg.SkinColorID = AvatarData.skinColorID;

        UnityEngine.Object o;
        if (AvatarData.gender == 0) { 
            o = AssetManager.GetInstance().LoadAsset("Unit/_builtin/AvatarUnit_Female.prefab");
        }
        else {
            o = AssetManager.GetInstance().LoadAsset("Unit/_builtin/AvatarUnit_Male.prefab");
        }

        GameObject go = Instantiate (o, Vector3.zero, Quaternion.identity) as GameObject;

        AnimationClip walk = Resources.Load ("Unit/Animation/DemoWalk") as AnimationClip;
        AnimationClip idle = Resources.Load ("Unit/Animation/DemoIdle") as AnimationClip;
        Animation anim = go.GetComponent<Animation>();

        WeaponSlot[] ws = go.GetComponentsInChildren<WeaponSlot>();
        foreach (WeaponSlot w in ws) {
            Destroy (w.gameObject);
        }

        anim.AddClip(walk, "Walk");
        anim.AddClip(idle, "Idle");
        anim.Play ("Idle");

        CharactorGen.MyUnitRefresh (go, cg);
        GuildUnit gu = go.AddComponent<GuildUnit>();
        gu.Name = cpo.name;
        gu.ChatPostObject = cpo;

        if (!BasePositionMark.AddUnit(go, true)) {
            // overflow ... destroy.
            Destroy(go);
        }

    }

    /// <summary>
    /// Hides the gacha UI root brought in by the additive load, keeps it as GachaUI and destroys
    /// the RedundantListener object. It then shows the guild or home icon set according to
    /// IsAtGuild and hides the update window.
    /// </summary>
    void Start() {
        // This will remove unneccessary GO
        GameObject ugal = GameObject.Find("UIGachaLevelObject");
        if (ugal != null) {
            ugal.SetActive(false);
            GachaUI = ugal;
            ugal = GameObject.Find("RedundantListener");
            Destroy(ugal);
        }

        if (IsAtGuild) {
            FlyingIconObject.homeSetParent.SetActive(false);
            FlyingIconObject.guildSetParent.SetActive(true);
        } else {
            FlyingIconObject.guildSetParent.SetActive(false);
            FlyingIconObject.homeSetParent.SetActive(true);
        }
        UpdateWindowObject.gameObject.SetActive(false);
    }

    void FirstUpdate () {
        // Run First Update Here!
        isFirstUpdate = true;
        StartCoroutine(Enter());
    }

    /// <summary>
    /// Ignores requests while a draw is in progress; otherwise starts a new Lottery coroutine.
    /// </summary>
    public void useLottary(int lotteryID, bool combo) {
        if (lottering) {
            return;
        }
        StopCoroutine("Lottery");
        StartCoroutine(Lottery(lotteryID, combo));
    }

    private void setLotteryResult(List<LotteryResponseData> res) {
        tempLotteryResult = res;
        isFirstResult = true;
    }

    /// <summary>
    /// Shows the front result and passes itself as the gacha's back callback, so closing each
    /// result shows the next one. Example: three results show first with the envelope, then as two
    /// quick views, and the fourth call finds the list empty and calls BackCallBack. isFirstResult
    /// is cleared after the first result.
    /// </summary>
    private void runLotteryResult() {
        if (tempLotteryResult == null || tempLotteryResult.Count == 0) {
            BackCallBack();
            return;
        }

        LotteryResponseData lrd = tempLotteryResult[0];
        InitGacha(lrd, isFirstResult, runLotteryResult);
        isFirstResult = false;
        tempLotteryResult.RemoveAt(0);
    }

    private IEnumerator waitAndRunLottery () {
        yield return new WaitForSeconds(0.5f);
        runLotteryResult();
    }

    /// <summary>
    /// Requests a draw. On success it fades out, snapshots the old unit library and units,
    /// refreshes user data, preloads each drawn item in turn, and finally plays the results. On a
    /// failed call, a disconnect shows a network error that returns to scene 0 when confirmed;
    /// other failures show the error code. A result starting with "error_" is shown through its
    /// caption. Each failure path closes the loading panel and clears lottering.
    /// </summary>
    private IEnumerator Lottery (int lotteryID, bool combo) {
        lottering = true;
        LoadingPanel.Show();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add ("UID", ClientData.instance.UserData.UID);
        param.Add ("lotteryID", lotteryID);
        param.Add ("combo", combo);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("Lottery", param,SRO);

        while (e.MoveNext()) {
            yield return e.Current;
        }
        if (SRO.IsFailed) {
            Debug.LogWarning("Lottery failed!!!");
            if(SRO.IsDisconnect){
                instance.MessageBox.Show(Caption.Get("Error"), Caption.Get("Net_Error"),
                                         delegate (GameObject obj) {
                    Application.LoadLevel(0);
                }, false);
            }else{
                instance.MessageBox.Show("Error", Caption.Get("error_WithCode", SRO.Result),
                                         null,false);
            }
            LoadingPanel.Close();
            lottering = false;
            yield break;
        }
        Debug.LogWarning(SRO.Result);
        if (SRO.Result.StartsWith("error_")) {
            instance.MessageBox.Show("Error", Caption.Get(SRO.Result), null, false);
            LoadingPanel.Close();
            lottering = false;
            yield break;
        }

        List<LotteryResponseData> LRDS = JsonMapper.ToObject<List<LotteryResponseData>>(SRO.Result);
        LoadingPanel.Close();
        this.Transition.FadeOut(true);

        yield return new WaitForSeconds(0.5f);
        // The snapshots must be taken before UpdateUserData replaces the unit lists; otherwise
        // every drawn unit would already appear in the library and look as if it had been joined.
        oldUnitLibrary	= new List<UnitLibraryObj>(ClientData.instance.UserData.unitsLibrary);
        oldUnits = new List<UnitObject>(ClientData.instance.UserData.units);
        StopCoroutine("UpdateUserData");
        IEnumerator e2 = instance.UpdateUserData();
        while(e2.MoveNext()) {
            yield return null;
        }

        // Each drawn item is preloaded in turn, with DoneLoading polled every 0.1 seconds while
        // the window shows the download count.
        foreach (LotteryResponseData LRD in LRDS)	 {
            CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadLottery(LRD.id));
            UpdateWindowObject.Message(Caption.Get("pre_download_data"), -1);
            UpdateWindowObject.Open();
            while (true){
                yield return (new WaitForSeconds(0.1f));
                if ( AssetManager.GetInstance().DoneLoading())
                    break;
                UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString());
            }
            UpdateWindowObject.Close();
        }
        yield return new WaitForSeconds(0.5f);
        setLotteryResult(LRDS);
        runLotteryResult();

        lottering = false;
    }

    /// <summary>
    /// Returns from the gacha view: hides the gacha UI, re-enables the main camera and the UI
    /// camera, fades in, and resumes the music for home or guild. It also clears lottering.
    /// </summary>
    private void BackCallBack () {
        GachaUI.SetActive(false);	
        MainCamera.camera.enabled = true;
        UICamera.gameObject.SetActive(true);
        this.Transition.FadeIn(false, 0.35f);
        if (!IsAtGuild) {
            MusicManager.play("BGM/SystemLobby/base", 1.0f, 1.0f);
        } else if (IsAtGuild) {
            MusicManager.play("BGM/SystemLobby/adventurer_club", 1.0f, 1.0f);
        }
        lottering = false;
    }

    /// <summary>
    /// Shows one character in the gacha view directly, outside a lottery. Popups under the UI
    /// camera are destroyed except one named "Popup", the lobby cameras are switched off, and the
    /// back callback defaults to BackCallBack; limitDiffer is passed on to QuickShow.
    /// </summary>
    public void InitialGacha (int charID, bool setJoin, int limitDiffer = -1, UIGacha.CB_Back cb = null) {
        this.Transition.FadeOut(false);
        Popup[] p = UICamera.GetComponentsInChildren<Popup>();
        for (int i = 0; i < p.Length; ++i) {
            if (!p[i].name.Equals("Popup")) {
                Destroy(p[i].gameObject);
            }
        }

        MainCamera.camera.enabled = false;
        UICamera.gameObject.SetActive(false);

        UIGacha UIGachaObject = GachaUI.GetComponent<UIGacha>();
        UIGachaObject.CharID = charID;
        UIGachaObject.wasJoined = setJoin;
        if (cb == null) {
            UIGachaObject.CBBack = BackCallBack;
        } else {
            UIGachaObject.CBBack = cb;	
        }
        UIGachaObject.QuickShow(limitDiffer);
    }

    /// <summary>
    /// Configures the gacha view for one lottery result. For units, wasJoined is true when the old
    /// library held the ID; other prize types keep its previous value. isBreakFull is true when the
    /// old owned unit had limit 6 or more. The envelope path fades out and calls Show; otherwise
    /// QuickShow(-1) is used.
    /// </summary>
    public void InitGacha(LotteryResponseData lrd, bool showEnvelop, UIGacha.CB_Back cb = null) {
        if (showEnvelop) {
            this.Transition.FadeOut(false);
        }
        Popup[] p = UICamera.GetComponentsInChildren<Popup>();
        for (int i = 0; i < p.Length; ++i) {
            if (!p[i].name.Equals("Popup")) {
                Destroy(p[i].gameObject);
            }
        }
		
        MainCamera.camera.enabled = false;
        UICamera.gameObject.SetActive(false);
		
        UIGacha UIGachaObject = GachaUI.GetComponent<UIGacha>();
        if (lrd.type == (int)ObjectType.Unit) {
            UIGachaObject.wasJoined = this.oldUnitLibrary.Exists(delegate (UnitLibraryObj unit){
                return unit.id == lrd.id;
            });
        }
        UIGachaObject.prizeType = (ObjectType)lrd.type;
        UIGachaObject.CharID = lrd.id;
        UIGachaObject.itemCount = lrd.amount;

        UnitObject u = oldUnits.Find(delegate( UnitObject uo ) { return uo.id == lrd.id; });
        UIGachaObject.isBreakFull = (u != null) ? u.limit >= 6 : false;
        if (cb == null) {
            UIGachaObject.CBBack = BackCallBack;
        } else {
            UIGachaObject.CBBack = cb;
        }
        if (!showEnvelop) {
            UIGachaObject.QuickShow(-1);
        } else {
            UIGachaObject.Show();
        }
    }

    public void buyUnitCap (GameObject obj) {
        StopCoroutine("ServiceBuyUnitCap");
        StartCoroutine(ServiceBuyUnitCap());
    }

    /// <summary>
    /// Buys more unit capacity, waits for the refreshed user data, then plays a bell and confirms;
    /// closing the confirmation updates the capacity in the lottery panel if it is open. On
    /// failure, a disconnect leads back to scene 0, an "error_" result shows its caption, and other
    /// results show the error code.
    /// </summary>
    private IEnumerator ServiceBuyUnitCap() {
        LoadingPanel.Show();
        Dictionary<string, object> param = new Dictionary<string, object>();
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("BuyUnitCap", param, SRO);
        while (e.MoveNext()) {
            yield return e.Current;
        }

        if (SRO.IsFailed) {
            if(SRO.IsDisconnect){
                instance.MessageBox.Show(Caption.Get("Error"), Caption.Get("Net_Error"),
                                         delegate (GameObject obj) {
                    Application.LoadLevel(0);
                }, false);
            }else{
                if (SRO.Result.StartsWith("error_")) {
                    instance.MessageBox.Show("Error", Caption.Get(SRO.Result), null, false);
                    LoadingPanel.Close();
                    yield break;
                }
                instance.MessageBox.Show("Error", Caption.Get("error_WithCode", SRO.Result),
                                         null,false);
            }
            LoadingPanel.Close();
            yield break;
        }

        StopCoroutine("UpdateUserData");
        // Yielding the started coroutine waits for UpdateUserData to finish before the
        // confirmation appears.
        yield return StartCoroutine(instance.UpdateUserData());

        LoadingPanel.Close();
        SystemSFX.GetInstance().Play("SFX/System/bell");
        instance.MessageBox.Show(Caption.Get("buyUnitCap_title"), Caption.Get("buyUnitCap_content"),
                                 delegate(GameObject obj) {
            if (lotteryPanel != null && lotteryPanel.gameObject.activeSelf)
            {
                lotteryPanel.UpdateUnitCap();
            }
        }, false);

    }

    public void buyFriendCap() {
        StopCoroutine("ServiceBuyFriendCap");
        StartCoroutine(ServiceBuyFriendCap());
    }
    /// <summary>
    /// Follows the same flow for friend capacity, but the user data refresh is started without
    /// waiting, so the confirmation can appear before the new data arrives.
    /// </summary>
    private IEnumerator ServiceBuyFriendCap() {
        LoadingPanel.Show();
        Dictionary<string, object> param = new Dictionary<string, object>();
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("BuyFriendCap", param, SRO);
        while (e.MoveNext()) {
            yield return e.Current;
        }

        if (SRO.IsFailed) {
            Debug.LogWarning("BuyFriendCap failed!!!");
             if(SRO.IsDisconnect){
                 instance.MessageBox.Show(Caption.Get("Error"), Caption.Get("Net_Error"),
                                          delegate (GameObject obj) {
                     Application.LoadLevel(0);
                 }, false);
             }else{
                 instance.MessageBox.Show("Error", Caption.Get("error_WithCode", SRO.Result),
                                          null,false);
             }
             LoadingPanel.Close();
            yield break;
        }
        if (SRO.Result.StartsWith("error_")) {
            instance.MessageBox.Show("Error", Caption.Get(SRO.Result), null, false);
            LoadingPanel.Close();
            yield break;
        }

        StopCoroutine("UpdateUserData");
        StartCoroutine(instance.UpdateUserData());

        LoadingPanel.Close();
        SystemSFX.GetInstance().Play("SFX/System/bell");
        instance.MessageBox.Show(Caption.Get("buyFriendCap_title"), Caption.Get("buyFriendCap_content"), null, false);
    }

    /// <summary>
    /// Starts Enter on the first frame. Once avatar data exists, it finds the main unit and ticks
    /// the AP timer. When the timer drops below zero while AP is under the level's maximum, it adds
    /// one AP, resets the timer to 300 and refreshes user data.
    /// </summary>
    void Update () {
        if (!isFirstUpdate) {
            FirstUpdate();
        }
        if (ClientData.instance.AvatarData != null){
            UnitObject uo = ClientData.instance.UserData.units.Find(delegate(UnitObject p){
                return UnitDataObject.IsMyMainUnit(p.id);
            });

            APCounter-= Time.deltaTime;
            // Shows minutes and seconds: 125.7 seconds truncates to 125, 125 / 60 = 2 and 125 % 60
            // = 5, giving "2:05".
            APCounterLabel.text = ((int)APCounter / 60).ToString() + ":" + string.Format("{0:00}",(int)APCounter % 60);
            // While AP is full the timer keeps falling below zero, so a point is added on the
            // first frame after AP drops under the maximum.
            if (APCounter < 0 && ClientData.instance.UserData.GetAP() < UserDataObject.GetMaxAPFromLevel(uo.lv)) {
                ClientData.instance.UserData.AddAP(1);
                APCounter = ADD_AP_TIME;
                StopCoroutine("UpdateUserData");
                StartCoroutine("UpdateUserData");
            }
			
            APLabel.text  = ClientData.instance.UserData.GetAP()+" / "+UserDataObject.GetMaxAPFromLevel(uo.lv);
            // At full AP the countdown text is replaced by the APFull caption.
            if (ClientData.instance.UserData.GetAP() >= UserDataObject.GetMaxAPFromLevel(uo.lv))
            {
                APCounterLabel.text = Caption.Get("APFull");
            }
            NameLabel.text = ClientData.instance.AvatarData.name;
            // The "0,0" format adds the current culture's group separators and pads to at least
            // two digits, so 5 shows as "05" and 12345 as "12,345" with a comma separator.
            GoldLabel.text =string.Format("{0:0,0}",ClientData.instance.UserData.gold);
            GemLabel.text = string.Format("{0:0,0}", ClientData.instance.UserData.gem);
            KarmaLabel.text = string.Format("{0:0,0}", ClientData.instance.UserData.karma);
        }
    }

    /// <summary>
    /// Records the press position that OnMouseDrag measures its first step from.
    /// </summary>
    void OnMouseDown() {
        x = Input.mousePosition.x;
        y = Input.mousePosition.y;
    }

    /// <summary>
    /// Only resets the drag flag; releasing after a drag does nothing further.
    /// </summary>
    void OnMouseUp() {
        if (isDrag)
        {
            this.isDrag = false;
            return;
        }
    }

    /// <summary>
    /// Pans the camera by the mouse movement since the last call, at 0.01 units per pixel:
    /// horizontal motion moves along (1,0,1) and vertical motion along (-1,0,1). Moving the mouse
    /// 10 pixels left gives x - mouse = 10 and an offset of (0.1, 0, 0.1). A step applies only if
    /// the new position keeps x between 11 and 18 and z between -7.5 and 0; otherwise it is
    /// dropped.
    /// </summary>
    void OnMouseDrag() {
        Vector3 offset;
		
        offset = new Vector3();
        offset += (new Vector3(1, 0, 1)) * (x - Input.mousePosition.x) * 0.01f;
        offset += (new Vector3(-1, 0, 1)) * (y - Input.mousePosition.y) * 0.01f;

        if (MainCamera.transform.position.x + offset.x < 18 && MainCamera.transform.position.x + offset.x > 11 &&
            MainCamera.transform.position.z + offset.z > -7.5f && MainCamera.transform.position.z + offset.z < 0) {
            MainCamera.transform.position = MainCamera.transform.position + offset;
        }

        // Squared length of this step: moves of 3 and 2 pixels give 9 + 4 = 13, which is over 10,
        // so the gesture counts as a drag.
        dragOffsetValue = (x - Input.mousePosition.x) * (x - Input.mousePosition.x) + 
            (y - Input.mousePosition.y) * (y - Input.mousePosition.y);
        if (dragOffsetValue > 10) {
            this.isDrag = true;
        }

        // Storing the current position makes each call measure only the movement since the
        // previous one.
        x = Input.mousePosition.x;
        y = Input.mousePosition.y;
    }

    /// <summary>
    /// Hides the flying icons and disables the guild and next-stage buttons, then opens the panel
    /// for the icon ID. An unknown ID opens nothing and leaves them hidden. Panels restore the
    /// lobby through CloseMsgBox.
    /// </summary>
    public void OnIconClick(string ID) {
        Debug.Log (ID);
        SystemSFX.GetInstance().Play("SFX/System/ok");
        FlyingIconObject.ParentLayer.SetActive(false);

        ControlGoUIButton(false);

        if (ID == "icon_quest") {
            StartCoroutine(LaunchQuestPanel());
        }
        if (ID == "icon_team") {
            GoNewTeam();
        }
        if (ID == "icon_pvp") {
            StartCoroutine(LaunchPvPPanel());
        }
        if (ID == "icon_sns") {
            StartCoroutine(LaunchSNSPanel());
        }
        if (ID == "icon_shop") {
            StartCoroutine(LaunchShopPanel());
        }
        if (ID == "icon_gift") {
            StartCoroutine(LaunchGiftPanel());
        }
        if (ID == "icon_sys") {
            StartCoroutine(LaunchSystemPanel());
        }
        if (ID == "icon_buygems") {
            StartCoroutine(LaunchBuyGemsPanel());
        }
        if (ID == "icon_gacha") {
            StartCoroutine(LaunchGachaPanel());
        }
        if (ID == "icon_raid") {
            StartCoroutine(LaunchRaid());
        }

    }

    public void ControlGoUIButton(bool setEnable) {
        this.LobbySwitchGuildButton.isEnabled = setEnable;
        this.LobbyGoNextStageButton.isEnabled = setEnable;
    }

    /// <summary>
    /// Undoes what OnIconClick and the panel launchers did: unfreezes the scene, shows the icons
    /// and re-enables the two buttons. The GameObject parameter lets it serve as a close callback.
    /// </summary>
    public void CloseMsgBox(GameObject go = null) {
        instance.MainCamera.FreezeScene(false);
        FlyingIconObject.ParentLayer.SetActive(true);
        ControlGoUIButton(true);
    }

    private IEnumerator LaunchPvPPanel () {
        instance.MainCamera.FreezeScene(true);
        this.PVPPanel.gameObject.SetActive(true);
        yield return null;
    }

    private IEnumerator LaunchSNSPanel() {
        TriggerTutorialEvent("OpenSNS",  "Tut/SNS", instance.UICamera.transform);
        instance.MainCamera.FreezeScene(true);
        this.SNSPanel.gameObject.SetActive(true);
        yield return null;
    }

    private IEnumerator LaunchRaid () {
        instance.MainCamera.FreezeScene(true);
        this.RaidPanel.SetActive(true);
        yield break;
    }

    private IEnumerator LaunchShopPanel () {
        TriggerTutorialEvent("OpenItem", "Tut/Shop_item", instance.UICamera.transform);
        instance.MainCamera.FreezeScene(true);
        itemPanel.show(CloseMsgBox);
        yield return null;
    }

    private IEnumerator LaunchSystemPanel () {
        instance.MainCamera.FreezeScene(true);
        this.SystemPanel.gameObject.SetActive(true);
        yield return null;
    }

    /// <summary>
    /// Stores the current activities on success; a failure keeps the previous data.
    /// </summary>
    private IEnumerator UpdatingActivity() {
        ServerResponseObject sro = new ServerResponseObject();
        Dictionary<string, object> param = new Dictionary<string, object>();
        IEnumerator e = ServerUtil.RESTCall("GetActivityNow", param, sro);
        while(e.MoveNext()){
            yield return e.Current;
        }
        if (!sro.IsFailed) {
            ClientData.instance.activityData = JsonMapper.ToObject<List<ClientData.ActivityDataObject>>(sro.Result);
        }
    }

    /// <summary>
    /// Keeps the loading panel up while activities refresh and for a further 0.6 seconds, then
    /// opens the main quest view and triggers the quest tutorial on top of it.
    /// </summary>
    private IEnumerator LaunchQuestPanel() {
        LoadingPanel.Show();

        IEnumerator e = UpdatingActivity();
        while (e.MoveNext()) {
            yield return null;
        }

        yield return new WaitForSeconds(0.60f);
        this.QuestPanel.gameObject.SetActive(true);
        this.QuestPanel.openMainQuest();
        LoadingPanel.Close();
        TriggerTutorialEvent("OpenQuest", "Tut/Quest", instance.UICamera.transform);
    }

    private IEnumerator LaunchTeamPanel() {
        LoadingPanel.Show();
        yield return new WaitForSeconds(0.60f);
        this.TeamPanel.gameObject.SetActive(true);
        LoadingPanel.Close();
        yield return null;
    }

    public void GoNewTeam() {
        StopCoroutine("LaunchNewTeamPanel");
        StartCoroutine(LaunchNewTeamPanel());
    }

    /// <summary>
    /// Fades out and switches to the Team scene after 0.6 seconds.
    /// </summary>
    private IEnumerator LaunchNewTeamPanel() {
        this.Transition.FadeOut(false);
        yield return new WaitForSeconds(0.60f);
        Application.LoadLevel("Team");
        yield return null;
    }

    private IEnumerator LaunchGiftPanel() {
        TriggerTutorialEvent("OpenGift", "Tut/Gift", instance.UICamera.transform);
        instance.MainCamera.FreezeScene(true);
        this.giftPanel.gameObject.SetActive(true);
        yield return null;
    }

    /// <summary>
    /// Opens the gem shop. The first time, it resets the scroll position and waits for the billing
    /// refresh under the loading panel before building the gem cards.
    /// </summary>
    private IEnumerator LaunchBuyGemsPanel() {
        TriggerTutorialEvent("OpenBuyGems", "Tut/Gem", instance.UICamera.transform);
        instance.MainCamera.FreezeScene(true);
        this.BuyGemsPanel.gameObject.SetActive(true);
        if (!isBuyGemPanelReady) {
            this.BuyGemsPanel.scrollViewUI.ResetPosition();
            instance.LoadingPanel.Show();
            IEnumerator e = GameBiller.Refresh();
            while (e.MoveNext()) {
                yield return e.Current;
            }
            this.BuyGemsPanel.updateGemsCardsList();
            instance.LoadingPanel.Close();
            isBuyGemPanelReady = true;
        }
        yield return null;
    }

    private IEnumerator LaunchGachaPanel() {
        TriggerTutorialEvent("OpenGacha", "Tut/Gacha", instance.UICamera.transform);
        instance.MainCamera.FreezeScene(true);
        this.lotteryPanel.gameObject.SetActive(true);
        yield return null;
    }

    /// <summary>
    /// Refreshes the daily reward panel, shows the reward message with the login counter, and waits
    /// until the message box closes before unfreezing the scene and showing the icons. RunEvent
    /// waits for this whole sequence.
    /// </summary>
    public IEnumerator ShowDailyPanel() {
        FlyingIconObject.ParentLayer.SetActive(false);
        instance.MainCamera.FreezeScene(true);
        IEnumerator e = this.dailyRewardPanel.Refresh();
        while (e.MoveNext()) {
            yield return null;
        }

        this.MessageBox.Show(Caption.Get("DailyRewardTitle"),
                             Caption.Get("DailyRewardCaption", ClientData.instance.UserData.loginRewardCounter.ToString()),
                             null, false);

        while (MessageBox.instance.gameObject.activeSelf) {
            yield return null;
        }
        instance.MainCamera.FreezeScene(false);
        FlyingIconObject.ParentLayer.SetActive(true);
    }

    public void handleNotEnoughAP(int areaID, int stageID) {
        instance.MainCamera.FreezeScene(true);
        itemPanel.show(CloseMsgBox, areaID, stageID);
    }

    public void handleLaunchTeamPanel () {
        StopCoroutine("LaunchTeamPanel");
        StartCoroutine(LaunchTeamPanel());
    }

    /// <summary>
    /// Maps the first value stored for the chapter in questComplete to a percentage: 10 is 33%, 20
    /// is 66%, 30 is 100%. Any other value logs a warning and ends without showing a message.
    /// Otherwise it waits for the message box to close, as ShowDailyPanel does.
    /// </summary>
    public IEnumerator ShowCompletionPanel (string chapter) {
        FlyingIconObject.ParentLayer.SetActive(false);
        instance.MainCamera.FreezeScene(true);
        // Convert.ToInt32 throws a FormatException for a non-numeric chapter string.
        int theStage = Convert.ToInt32 (chapter);
        string completion = string.Empty;
        switch (ClientData.instance.UserData.questComplete [chapter] [0]) {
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
                Debug.LogWarning (" got wrong completion progress.");
            yield break;
        }

        this.MessageBox.Show(Caption.Get("CompletionRewardTitle"),
                             Caption.Get("CompletionRewardCaption", chapter, completion),
                             null, false);

        while (MessageBox.instance.gameObject.activeSelf) {
            yield return null;
        }
        instance.MainCamera.FreezeScene(false);
        FlyingIconObject.ParentLayer.SetActive(true);
    }

    /// <summary>
    /// Builds the gacha event name for the next limit stage and returns it only when its text asset
    /// loads. Example: unit 12 at limit stage 0 gives "Gacha/12_g1", which is checked as
    /// "Event/Gacha/12_g1.txt"; if that asset does not load, the result is null.
    /// </summary>
    public static string CheckGachaEventFile (int unitID, int limitStage) {
        string firstContent = "Gacha/"+unitID+"_g"+(limitStage + 1);
        TextAsset rdText = null;
        if ( string.IsNullOrEmpty(firstContent)) {
            return null;
        } else {
            rdText = AssetManager.GetInstance().LoadAsset("Event/"+firstContent+".txt") as TextAsset;
            if ( rdText == null ) {
                return null;
            }
        }
        return firstContent;
    }
}

/*
 * Runs the title screen. On start it fades in, shows the stored player ID and runs a startup
 * sequence that fetches client info from the server, checks the app version, preloads assets, sets
 * up master and language data, and then shows the logo and touch prompt. Client info comes from a
 * separate coroutine that retries every 15 seconds. It reports through private flags and an error
 * string, which the startup coroutine polls every 0.1 seconds to update the update window. Go
 * chooses between the tutorial stage and the Op scene, and Going fades out before loading it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Holoville.HOTween;

public class InitMode : MonoBehaviour
{
    private string serverErrorInfo = string.Empty;

	public GameObject LogoObject;
	public GameObject TouchObject;

	public Window UpdateWindowObject;
	public Transition TransitionObject;

    public UILabel version;
    public UILabel playerIDLabel;

    public MessageBox msgBox;

    /// <summary>
    /// Set by DownloadClientInfo and polled by UpdateProcess. The downloaded flag becomes true only
    /// after a successful response.
    /// </summary>
    private bool isClientInfoDownloaded;
    private bool isClientInfoRetryDownload;

    /// <summary>
    /// Set on failure so the update window shows serverErrorInfo.
    /// </summary>
    private bool displayOtherInfo;

    private bool toTutorial;

    #region Awake OnEnable Start Update
    void OnEnable()
    {
        GlobalStates.CurrentMode = GlobalStates.Mode.InitMode;

        // Entering the title mode clears these two cached values.
        ClientData.instance.cacheBetaCode = string.Empty;
        ClientData.instance.TransferID = string.Empty;
    }

    void Start()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            FB.Init(() =>
            {
                FB.ActivateApp();
            });
        }

        if (FB.IsInitialized)
        {
            FB.AppEvents.LogEvent("Title Mode", null, null);
        }

        GlobalInputHandler.GetInstance();

        // The logo, touch prompt and update window start hidden, and UpdateProcess reveals them in
        // order.
        TransitionObject.FadeIn(false, 0.35f);
		LogoObject.SetActive (false);
		TouchObject.SetActive (false);
		UpdateWindowObject.gameObject.SetActive (false);

		StartCoroutine(UpdateProcess ());

        // The player ID comes from the locally cached JSON; without the cache the label is blank.
        if(LocalFileHandler.instance.FileExsist("userDataCache"))
        {
            LocalDataCacheObject localData = JsonMapper.ToObject<LocalDataCacheObject>(LocalFileHandler.instance.Load("userDataCache"));
            this.playerIDLabel.text = "ID:" + localData.publicID;
        }
        else
        {
            this.playerIDLabel.text = string.Empty;
        }

    }

    void Update()
    {
    }
    #endregion

    public void Go()
	{
        Debug.Log("GO");
        this.toTutorial = false;
        TouchObject.SetActive(false);
        SystemSFX.GetInstance().Play("SFX/System/ok");
        // Without a local cache the player is asked: confirming sets toTutorial, declining clears
        // it, and either button starts Going. With a cache the tutorial is skipped.
        if (!LocalFileHandler.instance.FileExsist("userDataCache"))
        {
            msgBox.Show("序章", "沒有本機資料，是否進入序章(教學關卡)?", (GameObject go) =>
                {
                    this.toTutorial = true;
                    StartCoroutine(this.Going());
                },
                (GameObject go) =>
                {
                    this.toTutorial = false;
                    StartCoroutine(this.Going());
                });
        }
        else
        {
            this.toTutorial = false;
            StartCoroutine(this.Going());
        }
	}

    private IEnumerator Going()
    {
        TransitionObject.FadeOut(false);
        MusicManager.stop(1.9f);

        // This wait covers the fade-out and the 1.9 second music fade before the scene switch.
        yield return new WaitForSeconds(2f);

        if (this.toTutorial)
        {
            // Quest data is reset to stage 0, with no area, chest, co-op or PvP, before loading
            // Stage.
            GlobalStates.tutorial = true;
            MusicManager.stop(0);
            QuestPassData.IsCoOp = false;
            QuestPassData.StageID = 0;
            QuestPassData.AreaName = string.Empty;
            QuestPassData.AreaID = 0;
            QuestPassData.OpenedChest = 0;
            QuestPassData.IsPvP = false;
            QuestPassData.difficulty = 0;

            Application.LoadLevel("Stage");

        }
        else
        {
            GlobalStates.tutorial = false;
            Application.LoadLevel("Op");
        }
    }

	#region Private Tools


    private IEnumerator DownloadClientInfo()
    {
        isClientInfoDownloaded = false;
        isClientInfoRetryDownload = false;
        this.displayOtherInfo = false;
        while (true)
		{
			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add("UID", "none");
			ServerResponseObject SRO = new ServerResponseObject();
			IEnumerator call = ServerUtil.RESTCall("GetClientInfo", param, SRO);
			// Steps the REST call's enumerator by hand and yields each value, so the request runs
			// inside this coroutine and SRO is filled when the loop ends.
			while (call.MoveNext())
			{
				yield return call.Current;
			}

            if (SRO.IsFailed)
            {
                isClientInfoRetryDownload = true;

                this.displayOtherInfo = true;
                this.serverErrorInfo = SRO.Result;

                // Connection failures and empty results both become the same readable message.
                if (this.serverErrorInfo == "errorConnectFail")
                {
                    this.serverErrorInfo = "連線錯誤";
                }
				if (string.IsNullOrEmpty (this.serverErrorInfo)) {
					this.serverErrorInfo = "連線錯誤";
				}
			}
            else
            {
                this.displayOtherInfo = false;
                isClientInfoRetryDownload = false;

                // On success the result JSON becomes the shared client info, and its file URL
                // becomes the asset bundle base URL before the loop ends.
                ClientData.ClientInfo clientInfo = JsonMapper.ToObject<ClientData.ClientInfo>(SRO.Result);

                ClientData.instance.clientInfo = clientInfo;

                AssetManager.GetInstance().SetBundleBaseURL(clientInfo.fileurl);

                break;
            }
            // Reached only after a failure; waits 15 seconds before the next attempt.
            yield return new WaitForSeconds(15);
		}
        isClientInfoDownloaded = true;
    }

	//判斷版本
	//判斷更新
	//進入遊戲
	private IEnumerator UpdateProcess()
	{
        this.version.text = "ver. " + SystemConfig.instance.global["game_server_version"];

		yield return new WaitForSeconds(1);

        MusicManager.play("BGM/op");
		UpdateWindowObject.Message("版本確認...");
		UpdateWindowObject.Open();

		yield return new WaitForSeconds(1f);


        // Runs concurrently; the loop below only watches its flags.
        StartCoroutine(DownloadClientInfo());

        UpdateWindowObject.Message(string.Empty, 0f);//clear

		while (true)
		{
            if (isClientInfoRetryDownload)
            {
                if (this.displayOtherInfo)
                {
                    UpdateWindowObject.Message("\n" + serverErrorInfo);
                }
                else
                {
                    UpdateWindowObject.Message("設定檔下載失敗\n請檢查網路狀況\n自動重試中");
                }
            }
            else
            {
                UpdateWindowObject.Message("設定檔下載中\n請確保網路順暢", AssetManager.GetInstance().GetDLProgress());
            }

            yield return new WaitForSeconds(0.1f);
            // Checked after the wait, so the window shows at least one status message before the
            // loop exits.
            if (isClientInfoDownloaded)
            {
                break;
            }
        
		}

        ClientData.ClientInfo clientInfo = ClientData.instance.clientInfo;

        //check client version.
        string bigVersion = clientInfo.game_server_version.Substring(0, clientInfo.game_server_version.LastIndexOf("."));
        // The server version is cut at its last dot, then both versions are split: server 1.4.7
        // gives [1,4] and local 1.3.9 gives [1,3,9]. Major parts are compared as strings and minor
        // parts as numbers, so 3 < 4 requires an update, while a local 1.5.0 passes. The server's
        // last part is ignored. The server string needs at least three parts and the local one at
        // least two.
        string[] bigVersionStr = bigVersion.Split('.');
        string[] myVersionStr = SystemConfig.instance.global["game_server_version"].Split('.');


        int bigVer = int.Parse(bigVersionStr[1]);
        int myVer = int.Parse(myVersionStr[1]);


        if (bigVersionStr[0] != myVersionStr[0] || myVer < bigVer)
        {
            UpdateWindowObject.Close();
            Debug.LogWarning("伺服器版本不正確 server:" + clientInfo.game_server_version + " local:" + SystemConfig.instance.global["game_server_version"]);

            string storePageURL = string.Empty;
            
                storePageURL = clientInfo.googleplay;


            msgBox.Show("版本錯誤", "點擊確定至商店頁面更新App",(GameObject go)=>
                {
                    Application.OpenURL(storePageURL);
                }, false);
            // Ends the sequence here, so the logo and touch prompt never appear and only the store
            // link is offered.
            yield break;
        }

        // The preload runs on the coroutine hub rather than on this object. Its progress is polled
        // every 0.1 seconds until DoneLoading reports true.
        CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadInitMode());
		UpdateWindowObject.Message(string.Empty, 0f);//clear

        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString(), AssetManager.GetInstance().GetDLProgress());

            if (AssetManager.GetInstance().DoneLoading())
            {
                break;
            }
        }

		UpdateWindowObject.Message("完成", 1);
		yield return new WaitForSeconds(0.5f);
		UpdateWindowObject.Close();

		yield return new WaitForSeconds(0.5f);
		// Master data and language files are set up only after the preload has finished.
		ClientData.instance.SetupMasterData();
		LanguageLoader.GetInstance ().InitLanguageFile ();
		UpdateWindowObject.Open();

		UpdateWindowObject.Message("正在登入...");

		yield return new WaitForSeconds(1f);
		UpdateWindowObject.Close();

        yield return new WaitForSeconds(0.5f);

        LogoObject.SetActive(true);
        yield return new WaitForSeconds(1f);
		// The touch prompt appears last, one second after the logo.
		TouchObject.SetActive (true);
	}
	#endregion
}

/*
 * Drives a battle stage scene: it claims the current-mode slot, runs the entry sequence and
 * handles the in-battle menus and the retreat flow. Enter covers the screen and loads or continues
 * the quest, or applies co-op settings. It waits for asset preloading, sets up the stage by mode,
 * fades in, runs opening events and hands control to the stage input handler. The menu and buff
 * panels share one pattern: freeze table input, play a sound, tween panel alpha. Retreating
 * reports the result for a logged-in user, clears the local save and changes scene.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using LitJson;

public class StageMode : MonoBehaviour
{
	/// <summary>
	/// Set only by the first instance enabled; later ones leave it pointing at the first.
	/// </summary>
	public static StageMode instance;
    public GameObject StageUI;
	public GameObject BattleResultUI;
    public Window UpdateWindowObject;
	public GameObject UIMenuObject;
    public GameObject UIBuffViewObject;
    public GameObject UIBuffRelationObject;
	public UIThinkingTime TimeBoard;
	public GameObject UIParent;
    public Transition transition;
    public MessageBox MsgBox;
    public StageClearPanel StageClearPanel;
    public AddFriendPanel addFriendPanel;
    public LoadingFreeze loadingFreeze;
    /// <summary>
    /// True when a saved battle string exists; Enter uses it to choose between continuing that save
    /// and starting fresh.
    /// </summary>
    public bool shouldContinue;
    public TipsHintBox Tips;
    public Window AllyArriveWindow;
	UIPanel uiMenuPanel;
    UIPanel uiBuffViewPanel;
    UIPanel uiBuffRelationPanel;

	void OnEnable()
	{
		if( instance == null )
		{
			instance = this;
		}
		GlobalStates.CurrentMode = GlobalStates.Mode.StageMode;
        // Must be set before Enter starts, since Enter reads it both when loading the quest and
        // when setting up the stage.
        shouldContinue = ClientData.instance.saveString != string.Empty;
        StartCoroutine( Enter() );

        // Panels are cached for the alpha tweens used by the menu and buff methods; a missing
        // UIPanel only logs a warning.
        uiMenuPanel = UIMenuObject.GetComponent<UIPanel>();
        if ( uiMenuPanel == null )
        {
            Debug.LogWarning("UIMenuObject doesn't have UIPanel!!");
        }
        uiBuffViewPanel = UIBuffViewObject.GetComponent<UIPanel>();
        if (uiBuffViewPanel == null)
        {
            Debug.LogWarning("UIBuffViewObject doesn't have UIPanel!!");
        }
        uiBuffRelationPanel = UIBuffRelationObject.GetComponent<UIPanel>();
        if ( uiBuffRelationPanel == null )
        {
            Debug.LogWarning("uiBuffRelationObject doesn't have UIPanel!!");
        }
	}

	void Awake()
	{
		// Keeps the screen awake during battle; OnDestroy restores the system setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		// To prevent null error
		GlobalInputHandler.GetInstance();
		// Loads the battle result scene on top of this one; Start then looks for its root and
		// hides it.
		Application.LoadLevelAdditive("BattleResult");
	}
	
	// Use this for initialization
	void Start()
	{
		TimeBoard.Close();
		// If the result scene's root isn't found, BattleResultUI keeps whatever reference it
		// already had.
		GameObject temp = GameObject.Find( "UIBattleResultScene" );
		if( temp != null )
		{
			temp.SetActive( false );
			BattleResultUI = temp;
		}
        UpdateWindowObject.gameObject.SetActive(false);
	}

    /// <summary>
    /// Does nothing when no unit is selected or it has no passive skill. The caption keys are built
    /// from the skill id, so id 12 reads "P_Skill_12" and "P_Skill_Info_12".
    /// </summary>
    public void OnPSkillButton()
    {
        if (BattlePanel.CurrentUnit == null) { return; }
        var PS = BattlePanel.CurrentUnit.passiveSkills;
        if (PS == null) { return; }
        var sID = PS.id.ToString();

        var detail = PassiveSkill.GetDetailedDesc(PS.id);
        if (!string.IsNullOrEmpty(detail))
        {
            detail = detail.Replace(((char)44).ToString(), ((char)65292).ToString()); //, -> ，
            // A non-empty detail is shown in parentheses; an empty or null one becomes an empty
            // label.
            detail = "（" + detail + "）";
        }
        else
        {
            detail = string.Empty;
        }

        Tips.NameLabel.text = Caption.Get( "P_Skill_" + sID );
        Tips.InfoLabel.text = Caption.Get("P_Skill_Info_" + sID);
        Tips.DetailLabel.text = detail;
        Tips.gameObject.SetActive(true);
        // Alpha is set to 1 so the box shows fully even if it was faded out before.
        Tips.GetComponent<UIPanel>().alpha = 1f;
    }

	// Update is called once per frame
	void Update()
	{
		
	}

    void OnDisable()
    {
        // Refreshes saveString from the local save key, which backToBase empties on retreat; this
        // is the value the next OnEnable tests.
        ClientData.instance.saveString = LocalFileHandler.instance.Load("RC_TacticsSave");
    }

	void OnDestroy()
	{
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}

  	public void BackToBase(GameObject go)
    {
        SceneController sc = SceneController.GetInstance();

        if (sc.quest != null && sc.quest.events != null)
        {
            sc.quest.events.RemoveAll(e => e.eventID.Equals("reinforcementHasArrived"));
        }

        CloseMenu();
        StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.defeat));
        StartCoroutine(backToBase());
        Destroy(TrashMan.instance.gameObject);
    }

    public void DoNotExit(GameObject go)
    {
        
    }

    public void Exit()
    {
        TableCreator.Freeze(true);
        // Table input stays frozen while the confirmation box is up; confirming calls BackToBase,
        // which unfreezes through CloseMenu.
        MsgBox.Show(Caption.Get("RetreatTitle"), Caption.Get("RetreatMsg"), BackToBase, DoNotExit);
    }

    public void OpenMenu()
    {        
        TableCreator.Freeze(true);
        SystemSFX.GetInstance().Play("SFX/System/tip");
        // Starts transparent so the 0.2 s tween fades the menu in from nothing.
        uiMenuPanel.alpha = 0;
        UIMenuObject.SetActive(true);
        TweenParms tp = new TweenParms();       
        tp.Prop("alpha", 1f);
        tp.Ease(EaseType.Linear);
        HOTween.To(uiMenuPanel, 0.2f, tp);
    }

    public void CloseMenu()
    {
        TableCreator.Freeze( false );
        SystemSFX.GetInstance().Play("SFX/System/cancel");  
        TweenParms tp = new TweenParms();
        tp = new TweenParms();
        tp.Prop("alpha", 0f);
        tp.Ease(EaseType.Linear);
        // After fading out, the object is hidden and alpha put back to 1, leaving the panel ready
        // for OpenMenu's own reset to 0.
        tp.OnComplete(() =>
        {
            UIMenuObject.SetActive(false);
            uiMenuPanel.alpha = 1f;
        }
         );

        HOTween.To(uiMenuPanel, 0.25f, tp);
    }

    public void OpenBuffRelation()
    {
        TableCreator.Freeze(true);
        SystemSFX.GetInstance().Play("SFX/System/tip");
        // No alpha reset here: the fade-in relies on CloseBuffRelation having left alpha at 0, or
        // on the panel's starting value on first open.
        uiBuffRelationPanel.gameObject.SetActive(true);
        TweenParms tp = new TweenParms();
        tp.Prop("alpha", 1f);
        tp.Ease(EaseType.EaseInOutExpo);
        HOTween.To(uiBuffRelationPanel, 0.3f, tp);
    }

    public void CloseBuffRelation()
    {
        TableCreator.Freeze(false);
        SystemSFX.GetInstance().Play("SFX/System/cancel");
        TweenParms tp = new TweenParms();
        tp.Prop("alpha", 0f);
        tp.Ease(EaseType.EaseInOutExpo);
        tp.OnComplete(() =>
        {
            uiBuffRelationPanel.gameObject.SetActive(false);
        }
         );

        HOTween.To(uiBuffRelationPanel, 0.3f, tp);
    }

    public void OpenUnitBuffView()
    {
        // Shared fade-in first, then the panel chooses which buff list to show.
        OpenBuffView();
        UIBuffViewObject.GetComponent<BuffViewPanel>().OpenUnitBuffView();
    }

    public void OpenTotalBuffView()
    {
        OpenBuffView();
        UIBuffViewObject.GetComponent<BuffViewPanel>().OpenTotalBuffView();
    }

    private void OpenBuffView()
    {
        TableCreator.Freeze(true);
        SystemSFX.GetInstance().Play("SFX/System/tip");
        uiBuffViewPanel.alpha = 0;
        UIBuffViewObject.SetActive(true);
        TweenParms tp = new TweenParms();
        tp.Prop("alpha", 1f);
        tp.Ease(EaseType.Linear);
        HOTween.To(uiBuffViewPanel, 0.2f, tp);
    }

    public void CloseBuffView()
    {
        TableCreator.Freeze(false);
        SystemSFX.GetInstance().Play("SFX/System/cancel");
        TweenParms tp = new TweenParms();
        tp = new TweenParms();
        tp.Prop("alpha", 0f);
        tp.Ease(EaseType.Linear);
        tp.OnComplete(() =>
        {
            UIBuffViewObject.SetActive(false);
            uiBuffViewPanel.alpha = 1f;
        }
         );

        HOTween.To(uiBuffViewPanel, 0.25f, tp);
    }

    /// <summary>
    /// Tutorial stages skip the server report. They clear events, fade out, wait 1 s, reload the
    /// area's quests, release cached effects and load "Op".
    /// </summary>
    private IEnumerator backToBase()
    {
        if (GlobalStates.tutorial)
        {
            var e = SceneController.GetInstance().ClearEvent();
            while (e.MoveNext()) yield return e.Current;
            transition.FadeOut();
            yield return new WaitForSeconds(1f);
            QuestObject.ForceLoadQuests(QuestPassData.AreaID);
            SceneController.GetInstance().ReleaseVFXCache();
            Application.LoadLevel("Op");
            yield break;
        }

        transition.FadeOut();
        // Quests for the area are reloaded before the scene changes in both non-tutorial branches.
        QuestObject.ForceLoadQuests(QuestPassData.AreaID);
        if (ClientData.instance.UserData != null)
        {
            // Reports a retreat: result "false", openedCount and turnCount 0, plus the skill log,
            // ally UID and non-enemy death count.
            var param = new System.Collections.Generic.Dictionary<string, object>();
            param.Add("UID", ClientData.instance.UserData.UID);
			param.Add("openedCount", 0);
			param.Add("result","false");
			param.Add("turnCount",0);
			param.Add("skillLog", JsonMapper.ToJson(ClientData.instance.UserData.skills));
			param.Add("allyUID", QuestPassData.allyUID);
            param.Add("numNonEnemyDeath", SceneController.GetInstance().numNonEnemyDeath);

            var SRO = new ServerResponseObject();
            var e = ServerUtil.RESTCall("CommitBattleResult", param, SRO);
            while (e.MoveNext()) yield return e.Current;
            
            // The local save is emptied on success and on failure, so the continue check later
            // reads an empty save.
            if (SRO.IsFailed)
            {

                LocalFileHandler.instance.Save(string.Empty, "RC_TacticsSave");
                
                yield return new WaitForSeconds(2f);
                // On failure the error box shows the server's result code and loads scene 0 once
                // confirmed.
                instance.MsgBox.Show(Caption.Get("Error"), Caption.Get("error_WithCode", SRO.Result), (go) =>
                {                 
                    SceneController.GetInstance().ReleaseVFXCache();
                    Application.LoadLevel(0);                    
                }, false);
                
            }
            else
            {
                LocalFileHandler.instance.Save(string.Empty, "RC_TacticsSave");
                yield return new WaitForSeconds(2f);
                SceneController.GetInstance().ReleaseVFXCache();
                Application.LoadLevel("UISystem");
                yield return null;
            }           

            

        }
        else
        {            
            yield return new WaitForSeconds(2f);
            SceneController.GetInstance().ReleaseVFXCache();
            Application.LoadLevel("UISystem");
            yield return null;
        }
    }

    private IEnumerator Enter()
    {
        transition.gameObject.SetActive(true);

        var p = transition.Mask as UISprite;//the mask
        // The transition mask covers the screen at full alpha until the fade-in near the end.
        p.alpha = 1;

        yield return new WaitForSeconds(0.1f);
		var sc = SceneController.GetInstance();
        // Co-op stages take their setup from QuestPassData; solo stages load the quest, from the
        // saved string when continuing.
        sc.IsCoOp = QuestPassData.IsCoOp;

        if (sc.IsCoOp)
        {
            sc.AssignSettingData(QuestPassData.multiData);
            sc.raidCommSwitch.SetActive(true);
        }
        else
        {
			if (shouldContinue)
			{
				sc.LoadQuestObject(shouldContinue, ClientData.instance.saveString);
			}
			else
			{
				sc.LoadQuestObject(shouldContinue);
			}
            sc.raidCommSwitch.SetActive(false);
        }

        Resources.UnloadUnusedAssets();

        if (sc.IsCoOp)
        {
            var unitIDs = sc.GetCoOpUnitIDs();
            // Co-op also preloads the unit IDs the controller reports. Preloads run on
            // CoroutineHub while the loop below polls DoneLoading every 0.1 s and updates the
            // progress window.
            CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadUnits(unitIDs));
            CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadStageMode());
        }
        else
        {
            CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadStageMode());
        }
        
        UpdateWindowObject.Title(Caption.Get("pre_download_data"));
        UpdateWindowObject.Open();

        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString(), AssetManager.GetInstance().GetDLProgress());
            if (AssetManager.GetInstance().DoneLoading())
                break;
        }

        UpdateWindowObject.Close();
        TimeBoard.Close();
        yield return new WaitForSeconds(0.5f);

        // Co-op and playback rebuild from stage settings, and playback also loads recorded
        // commands. A continued solo game restores the save; otherwise the stage gets a fresh
        // setup.
        if (sc.IsCoOp)
        {
            sc.SetupFromStageSetting();
        }
        else
        {
            if (sc.playback)
            {
                sc.SetupFromStageSetting();
                sc.LoadStageCmds();
            }
            else
            {
				if (shouldContinue)
				{
                    sc.ContinueStage(ClientData.instance.saveString);
				}
				else
				{
					sc.Setup();
				}
            }
        }

        sc.LookAtNext();

		yield return null;
        if (!sc.playback && !sc.IsCoOp)
        {
			System.DateTime dt = System.DateTime.Now;
			// Solo non-playback play reseeds the random table from the clock: at 12.345 s past the
			// minute the seed is 345 * 10 + 12 = 3462, so seeds range from 0 to 10049.
			BattleLogic.InitRTable( dt.Millisecond * 10 + dt.Second, 2000 );
            if (ClientData.instance.UserData != null)
            {                
                // Battle status is saved only for a logged-in user.
                sc.SaveBattleStatus();
            }
        }

        if (sc.recording)
        {
            // When recording, the stage settings are baked after setup and seeding.
            sc.BakeStageSetting();
        }

        sc.CacheVFX();

        transition.FadeIn(false,2f);

        var checkEvent = sc.CheckEvent();
        while (checkEvent.MoveNext()) yield return checkEvent.Current;

        if (ClientData.instance.UserData != null && !sc.IsCoOp && !shouldContinue)
        {
            
            // On a stage not yet passed, a new solo game opens the menu for up to 4 s. The delayed
            // lambda closes it if it is still open, and the loop holds the sequence until it
            // closes either way.
            if (!ClientData.instance.UserData.QuestPassed(QuestPassData.AreaID, QuestPassData.StageID, -1))
            {
                OpenMenu();
                StartCoroutine( MiscUtilities.DelayedLambda0Arg(4f, () =>
                {
                    if (UIMenuObject.activeSelf)
                    {
                        CloseMenu();
                    }
                } ) );

                while( UIMenuObject.activeSelf )
                {
                    yield return null;
                }

                
            }
            
        }

        if (sc.playback)
        {
            // Playback disables player input; otherwise input starts in its initial state.
            StageInputHandler.GetInstance().ChangeState<DisabledState>();
        }
        else
        {
            StageInputHandler.GetInstance().ChangeState<InitialState>();
        }

        Popup.Init(sc.MainCamera.GetComponent<Camera>(), instance.UIParent.GetComponent<Camera>(), 2);

        sc.StageStart();

		yield return null;
    }
}

/*
 * Drives a "next stage" button that shows its area and stage as "AA-SS" and jumps to that stage.
 * Each enable recomputes the stage from the user's quest progress into static AreaID and StageID,
 * which are shared by all instances and readable through GetProgress. The button hides itself when
 * no stage qualifies, and it also starts a fetch of current activity data. A click shows the
 * connecting page, blocks repeat clicks with a static flag, and navigates after short delays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 介面上的「下一關」按鈕
/// 會顯示「下一關」資訊(區域、關卡),並提供快捷前往下一關的功能
/// </summary>
public class NewNextStage : MonoBehaviour
{
    public UILabel CaptionText;
    public QuestDiffPanel DifficultyPanel;

    static NewNextStage instance;

    /// <summary>
    /// Both values are -1 until GetLastStage finds progress, and they persist between calls.
    /// </summary>
    static int AreaID = -1;
    static int StageID = -1;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnEnable()
    {
        Setup();
        StopCoroutine("UpdateActivity");
        // The activity fetch runs on the CoroutineHub instance, not on this component.
        CoroutineHub.GetInstance().StartCoroutine(UpdateActivity());
    }
    /// <summary>
    /// 更新玩家可進行的最後一個關卡
    /// </summary>
    public void Setup()
    {
        if (!GetLastStage())
        {
            gameObject.SetActive(false);
        }

        // For example, AreaID 3 and StageID 5 are shown as "03-05".
        CaptionText.text = string.Format("{0:00}-{1:00}", AreaID, StageID);
    }

    /// <summary>
    /// 更新活動資訊
    /// </summary>
    /// <returns></returns>
    IEnumerator UpdateActivity()
    {
        ServerResponseObject sro = new ServerResponseObject();

        System.Collections.Generic.Dictionary<string, object> param = new System.Collections.Generic.Dictionary<string, object>();
        IEnumerator etr = ServerUtil.RESTCall("GetActivityNow", param, sro);
        // Steps the REST enumerator by hand and passes each of its yields up to Unity.
        while (etr.MoveNext())
        {
            yield return etr.Current;
        }

        if (!sro.IsFailed)
        {
            // On success, the response JSON replaces the activity list. On failure, the button is
            // hidden.
            ClientData.instance.activityData = LitJson.JsonMapper.ToObject<List<ClientData.ActivityDataObject>>(sro.Result);
        }
        else
        {
            gameObject.SetActive(false);

        }

        yield break;
    }

    /// <summary>
    /// 輸出目前記下的最後進度關卡 areaID 與 stageID
    /// </summary>
    public static void GetProgress(out int area, out int stage)
    {
        area = AreaID;
        stage = StageID;
    }


    /// <summary>
    /// 取得最後進度關卡, 並記下其 areaID 與 stageID。
    /// 進度為從 Client Data 中自動取得
    /// </summary>
    bool GetLastStage()
    {
        if (ClientData.instance.UserData == null)
        {
            return false;
        }

        Dictionary<string, int> questObj = ClientData.instance.UserData.questProgress;

        int result = 0;

        if (questObj == null)
            return false;

        // Keys are area numbers as strings, checked from "1" upward; the first missing key stops
        // the scan. The next stage is the stored value plus one. For example, {"1":10,"2":3} gives
        // area 2, stage 4.
        for (int i = 1; i <= questObj.Count; i++)
        {
            if(!questObj.TryGetValue(i.ToString(), out result))
            {//查不到進度鍵
                break;
            }
            else
            {
                AreaID = i;
                StageID = result + 1;
            }
            
            
        }

        if (AreaID <= 0)
        {
            return false;
        }

        QuestObject[] stageList = QuestObject.GetQuestObjects(AreaID);
        if (stageList == null)
        {
            return false;
        }
        // Rolls past the area's last stage into the next area. For example, if area 2 has 4 stages
        // and its value is 4, StageID 5 becomes area 3, stage 1.
        if (StageID > stageList.Length)
        {
            AreaID++;
            StageID = 1;
        }

        QuestGroupObject questArea = QuestGroupObject.GetQuestArea(AreaID);


        // No area data, or a groupCondition of zero or less, means no stage is offered.
        if (questArea == null
            || questArea.groupCondition <= 0)
        {
            return false;
        }

        if (questArea.prevQuests.Count > 0)
        {
            // Rejects the area when any of its prerequisite area ids is larger than the area
            // itself.
            if (questArea.prevQuests.Exists(preQArea => (preQArea > AreaID)))
            {
                return false;
            }
        }
        return true;
        
    }


    /// <summary>
    /// Static, so one pending click blocks clicks on every instance. It is cleared after the first
    /// 0.5 s delay.
    /// </summary>
    static bool _bump = false;
    public void Click()
    {
        if (_bump)
            return;
        BaseLobbyMode.instance.OpenConnectingPage();
        _bump = true;
        CoroutineHub.GetInstance().StartCoroutine(_GoNextStage());
        
    }

    IEnumerator _GoNextStage()
    {
        
        yield return new WaitForSeconds(0.5f);
        _bump = false;
        GoNextStage();
        yield return new WaitForSeconds(0.5f);
        BaseLobbyMode.instance.CloseConnectingPage();
        yield break;
    }

    /// <summary>
    /// 前往下一關。為按鈕呼叫用
    /// </summary>
    public void GoNextStage()
    {
        // Note the argument order here: stage first, then area.
        QuestObject questObject = QuestObject.GetQuestObject(StageID, AreaID);

        if (questObject == null)
        {
            Debug.LogWarning(" [go next stage button] get quset fail.");
            return;
        }

        // The stage page is fetched before the home page is closed, so it can be repositioned once
        // the navigation scheduled at 0.1 s has run.
        UIFramePage stagePanelObj = UIFrameManager.GetPageFromURL("/mainstage/");
        QuestStagePage TargetPage = stagePanelObj.GetComponent<QuestStagePage>();

        BaseLobbyMode.instance.CloseHomePage();

        CoroutineHub.GetInstance().StartCoroutine(MiscUtilities.DelayedLambda0Arg(0.1f, () =>{
                UIFrameManager.GoURL("/questpage/" + AreaID);
        }));

        // Schedules repeated Reposition calls at 0.02 s steps from 0.1 s to about 0.2 s.
        for (float t = 0.1f; t <= 0.2f; t += 0.02f)
        {
            CoroutineHub.GetInstance().StartCoroutine(MiscUtilities.DelayedLambda0Arg(t, () => { TargetPage.Reposition(); }));
        }
    }

}

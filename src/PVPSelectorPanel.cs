/*
 * Lists PvP opponents and starts a match against the one picked. A refresh runs one coroutine
 * through several steps. It sums the levels of the current team's units, sends that total to
 * "GetPVPList", fetches avatars for the returned user ids, loads the player's score, then builds
 * one card per entry. The ranking and avatar lists are kept in ClientData. A card's indexInList
 * points into the ranking list. A click uses it to find the matching avatar, stores both indices,
 * and starts a random stage from the PvP area. Close destroys every card.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;


public class PVPObject : MonoBehaviour
{
    public UILabel RankLabel;
    public UILabel NameLabel;
    public UILabel LevelLabel;
    public MyUnitSprite Face;

    public PVPSelectorPanel parent;

    public int indexInList { get; set; }

    /// <summary>
    /// 對戰用的地下城區域 ID
    /// </summary>
    public static int PvPAreaID = 9999;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void onClick()
    {
        // Records which ranking entry was picked, for later use in the match.
        Debug.Log("click " + indexInList);
        ClientData.instance.PvPRankingObjIndex = indexInList;

        QuestObject[] list = QuestObject.GetQuestObjects(PvPAreaID);

        if (list == null || list.Length == 0)
        {
            Debug.LogWarning("Failed to load any PvP map!!!");
            return;
        }

        // 尋找選取的對手
        ClientData.instance.PvPAvatarObjIndex = -1;
        RankingObject rankData = ClientData.instance.PvPRankingDataList[indexInList];
        for (int i = 0; i < ClientData.instance.PvPAvatarData.Count; i++)
        {
            if (ClientData.instance.PvPAvatarData[i].UID.Equals(rankData.UID))
            {
                ClientData.instance.PvPAvatarObjIndex = i;
                break;
            }
        }

        // 亂數取得地下城
        int stageID = UnityEngine.Random.Range(0, list.Length);
        stageID = list[stageID].id;

        // A throwaway object hosts the QuestInfo. Every field is filled in before GoStage, with
        // zero cost and the PvP flag set.
        GameObject gotoQuestInfo = new GameObject();
        QuestInfo QI = gotoQuestInfo.AddComponent<QuestInfo>();
        QI.StageID = stageID;
        QI.AreaID = PvPAreaID;
        QI.AreaName = string.Empty;
        QI.Cost = 0;
        QI.isPvP = true;
        QI.GoStage();
        
    }
}

public class PVPSelectorPanel : MonoBehaviour
{
    public GameObject itemPrefab;
    public UIGrid itemGrid;
    public List<PVPObject> Cards;
    public UILabel scoreText;
    public UILabel oldScoreText;
    public UIScrollView scrollViewUI;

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
        if (scrollViewUI == null)
        {
            scrollViewUI = GetComponentInChildren<UIScrollView>();
        }
        UpdatePVPList();
    }

    public void OpenPVPList()
    {
        SystemSFX.GetInstance().Play("SFX/System/tip");
        if (scrollViewUI != null)
        {
            scrollViewUI.ResetPosition();
        }
        UpdatePVPList();
    }

    public void UpdatePVPList()
    {
        // The string form of StopCoroutine only stops runs started by name. Starting by name here
        // lets each refresh cancel the previous one.
        StopCoroutine("updatePVPList");
        StartCoroutine("updatePVPList");
    }

    IEnumerator updatePVPList()
    {
        LobbyMode.instance.LoadingPanel.Show();
        Dictionary<string, object> param = new Dictionary<string, object>();
        int totalLv = 0;
        if (ClientData.instance.UserData.GetTeamList(-1) == null)
        {
            // When there is no team list, this closes the loading panel and returns.
            LobbyMode.instance.LoadingPanel.Close();
            yield break;
        }

        // Each team member ID is matched against unit IDs, and only the first unit with each ID
        // is counted.
        for (int i = 0; i < ClientData.instance.UserData.GetTeamList(-1).Count; i++)
        {
            for (int j = 0; j < ClientData.instance.UserData.units.Count; j++)
            {
                // Linear search per team member; the inner break keeps duplicate unit ids from
                // being counted twice.
                if (ClientData.instance.UserData.units[j].id == ClientData.instance.UserData.GetTeamList(-1)[i])
                {
                    totalLv += ClientData.instance.UserData.units[j].lv;
                    break;
                }
            }
        }
        param.Add("totalLevel", totalLv);

        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator etr = ServerUtil.RESTCall("GetPVPList", param, SRO);
        while (etr.MoveNext())
        {
            yield return etr.Current;
        }

        if (SRO.IsFailed)
        {
            Debug.LogWarning("Failed to get PvP list!!!");
            LobbyMode.instance.LoadingPanel.Close();
            yield break;
        }

        // Replaces the ranking list; card indices refer to this new list.
        ClientData.instance.PvPRankingDataList = JsonMapper.ToObject<List<RankingObject>>(SRO.Result);

        List<string> idList = new List<string>();
        for (int i = 0; i < ClientData.instance.PvPRankingDataList.Count; i++)
        {
            idList.Add(ClientData.instance.PvPRankingDataList[i].UID);
        }

        SRO = new ServerResponseObject();
        etr = ClientData.instance.FetchAvatar(idList, SRO);
        while (etr.MoveNext())
        {
            yield return etr.Current;
        }

        // An avatar fetch failure is only logged, and the refresh goes on.
        if (SRO.IsFailed)
        {
            Debug.LogWarning("Failed to get PvP list!!!");
        }

        // Copies the cache into a new list. A null cache leaves the previous avatar list in place.
        if (ClientData.instance.FetchAvatarCache != null)
        {
            ClientData.instance.PvPAvatarData = new List<AvatarObject>(ClientData.instance.FetchAvatarCache);
        }

        etr = ClientData.instance.GetPvPScore();
        while (etr.MoveNext())
        {
            yield return etr.Current;
        }

        if (scoreText != null && oldScoreText != null)
        {
            scoreText.text = ClientData.instance.pvpScore.score.ToString();
            oldScoreText.text = ClientData.instance.pvpScore.oldScore.ToString();
        }

        LobbyMode.instance.LoadingPanel.Close();
        // Cards are built only after every request has finished and the loading panel is closed.
        loadData();
        yield break;
    }

    void loadData()
    {
        // The card count follows the avatar list, and each i indexes both the ranking and avatar
        // lists.
        int count = ClientData.instance.PvPAvatarData.Count;
        for (int i = 0; i < count; i++)
        {
            RankingObject rankData = ClientData.instance.PvPRankingDataList[i];
            int rank = rankData.score;
            // The card face comes from the first team member.
            PVPObject card = GenCard(rankData.team[0]);
            card.indexInList = i;

            int avatarIndex = 0;
            // Finds the avatar whose UID matches. If none matches, avatarIndex ends at count and
            // the name label keeps its prefab text.
            for (; avatarIndex < count; avatarIndex++)
            {
                if (rankData.UID.Equals(ClientData.instance.PvPAvatarData[avatarIndex].UID))
                {
                    card.NameLabel.text = ClientData.instance.PvPAvatarData[avatarIndex].name;
                    break;
                }
            }

            // A main unit cannot be shown by image id, so it is drawn from the opponent's avatar
            // layers instead.
            if (UnitDataObject.IsMyMainUnit(rankData.team[0]) && avatarIndex < count)
            {
                AvatarObject avatar = ClientData.instance.PvPAvatarData[avatarIndex];
                card.Face.Setup(avatar.gender, avatar.faceID, avatar.hairID, avatar.eyesColorID, avatar.hairColorID, avatar.skinColorID);
            }

            card.LevelLabel.text = "Lv " + rankData.totalLevel;
            // The rank label shows the entry's score value.
            card.RankLabel.text = "Rank " + rank;
        }
        // NGUI repositions the grid on its next update, after all cards are added.
        itemGrid.repositionNow = true;
    }

    public void ResetScrollPostion()
    {

    }

    public PVPObject GenCard(int resourceId)
    {
        GameObject cardObj = Instantiate(itemPrefab) as GameObject;
        // Assigning transform.parent keeps the world scale, so the local scale is reset to 1 under
        // the grid.
        cardObj.transform.parent = itemGrid.transform;
        cardObj.transform.localScale = new Vector3(1, 1, 1);

        PVPObject card = cardObj.GetComponent<PVPObject>();
        card.parent = this;
        // Unit faces are set by image lookup here; main units are left for loadData to draw from
        // avatar data.
        if (card.Face != null && !UnitDataObject.IsMyMainUnit(resourceId))
        {
            card.Face.Setup(resourceId, false);
        }

        Cards.Add(card);
        return card;
    }

    public void Close()
    {
        SystemSFX.GetInstance().Play("SFX/System/cancel");
        gameObject.SetActive(false);
        // Destroys every generated card and empties the list, so the next refresh starts from an
        // empty grid.
        foreach (PVPObject card in Cards)
        {
            Destroy(card.gameObject);
        }
        Cards.Clear();
        LobbyMode.instance.CloseMsgBox(null);
    }
}

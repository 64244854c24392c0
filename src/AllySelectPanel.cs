/*
 * Lists the player's friends as selectable allies for a quest. On enable, updateAllyList fetches
 * friend user data and avatars into ClientData caches and reads the server time. SetupCards then
 * builds one AllyCard per friend with a team, filling level, class, HP and any remaining cooldown.
 * Picking a card passes its cache index to the QuestDiffPanel, and Close destroys the cards and
 * shows the parent panel again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AllySelectPanel : MonoBehaviour {

    public GameObject itemPrefab;
    public UIGrid itemGrid;
    public List<AllyCard> Cards;

    public UILabel scoreText, oldScoreText;
    
    public UIScrollView scrollViewUI;
    public QuestDiffPanel parent;

    long serverSec;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnEnable()
    {
        if (scrollViewUI == null)
        {
            scrollViewUI = this.GetComponentInChildren<UIScrollView>();
        }

        UpdateAllyList();
    }

    public void OpenAllyList()
    {
        SystemSFX.GetInstance().Play("SFX/System/tip");

        gameObject.SetActive(true);
    }

    public void UpdateAllyList()
    {
        StopCoroutine("updateAllyList");
        StartCoroutine(updateAllyList());
    }

    IEnumerator updateAllyList()
    {
        LobbyMode.instance.LoadingPanel.Show();


        // The callback clears the cache first and keeps only non-empty results, so an empty answer
        // leaves the cache null and SetupCards builds no cards.
        IEnumerator userDataIter = ClientData.instance.FetchUserData(
            ClientData.instance.UserData.friends,
            new System.Action<List<UserDataObject>>(udo =>
            {
                ClientData.instance.friendUserDataCache = null;
                if (udo == null || udo.Count == 0)
                    return;
                else
                    ClientData.instance.friendUserDataCache = udo;
            }), null, ManageFriendsPage.friendIgnoreArr);
        // Each fetch is advanced one step before either is drained, so both requests are under way
        // before the loops below finish them in order.
        if (userDataIter.MoveNext())
            yield return userDataIter.Current;
        

        IEnumerator friendAvatarIter = ClientData.instance.FetchAvatar(
            ClientData.instance.UserData.friends,
            new System.Action<List<AvatarObject>>(ao =>
            {
                ClientData.instance.friendAvatarCache = null;
                if (ao == null || ao.Count == 0)
                    return;
                else
                    ClientData.instance.friendAvatarCache = ao;
            }), null);
        if (friendAvatarIter.MoveNext())
            yield return friendAvatarIter.Current;


        int count = 0;
        for ( ; userDataIter.MoveNext() ; ) {
            yield return userDataIter.Current;
        }

        count = 0;
        for ( ; friendAvatarIter.MoveNext() ; ) 
        {
            yield return friendAvatarIter.Current;
        }


        Dictionary<string, object> param = new Dictionary<string, object>();

        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator serverTimeIter = ServerUtil.RESTCall("GetServerTime", param, SRO);
        while (serverTimeIter.MoveNext())
            yield return serverTimeIter.Current;

        // On failure serverSec keeps its previous value, which starts at 0.
        if (!SRO.IsFailed)
        {
            serverSec = long.Parse(SRO.Result);
        }

        LobbyMode.instance.LoadingPanel.Close();
        SetupCards();

        yield break;
    }

    void SetupCards()
    {
        if (ClientData.instance.friendUserDataCache == null)
            return;

        int count = ClientData.instance.friendUserDataCache.Count;
        Debug.LogWarning(count);

        for (int i = 0; i < count ; i++)
        {
            UserDataObject userData = ClientData.instance.friendUserDataCache[i];

            // Skipped friends still use up their index i, so card indices stay aligned with
            // friendUserDataCache for SetAllyWithIndex.
            if (userData == null || userData.GetTeamList(-1) == null || userData.GetTeamList(-1).Count <= 0)
            {
                Debug.LogError("Bad team data!");
                continue;
            }

            UnitObject leader = userData.GetLeader();
            UnitDataObject metaUnitData = ClientData.GetUnitData(leader.id);

            //add card
            AllyCard card = GenCard(userData.GetTeamList(-1)[0]);
            card.indexInList = i;

            AvatarObject ao = null;
            // The avatar is looked up by UID and may be missing, in which case face and name are left as is.
            ao = ClientData.GetAvatarFromListWithUID(ClientData.instance.friendAvatarCache, userData.UID);

            // The avatar-built face is used only when the leader is a main unit. Other faces were
            // already set from the resource id in GenCard.
            if(ao != null && UnitDataObject.IsMyMainUnit(leader.id))
                card.Face.Setup((int)ao.gender, ao.faceID, ao.hairID, ao.eyesColorID, ao.hairColorID, ao.skinColorID);

            if (ao != null)
                card.NameLabel.text = ao.name;
            card.LevelLabel.text = "Lv." + leader.lv;
            card.ClassLabel.text = Caption.Get("class_" + metaUnitData._class);

            int resultHp = UnitNumericalData.getNewHp(
                metaUnitData.maxHP,
                (UnitNumericalData.TalentType)metaUnitData.curveHP,
                leader.lv);

            card.HPLabel.text = resultHp + "";
            
            card.sec = 0;
            // A card takes the cooldown of every matching entry, so the last match wins.
            for(int j = 0 ; j < ClientData.instance.UserData.allyCoolDownSecs.Count; j++)
            {
                UserDataObject.AllyCoolDownSecObject cool = ClientData.instance.UserData.allyCoolDownSecs[j];
                if (cool.allyUID == userData.UID)
                {
                    // Adds one day (86400 s) to the stored value and subtracts the server time.
                    // With cool.sec 1000 and serverSec 50000 the card waits 37400 seconds; a
                    // result of 0 or less leaves it free.
                    card.sec = (int)(cool.sec - serverSec + 86400);
                    if (card.sec > 0)
                        card.StartUpdateCD();
                }

            }
        }

        // Asks the UIGrid to lay out the new cards again.
        itemGrid.repositionNow = true;
    }

    public void ResetScrollPostion()
    {
    }

    public AllyCard GenCard(int resourceId)
    {
        // Parents the card under the grid with zero position and unit scale, and records it in
        // Cards so Close can destroy it.
        GameObject appliedItemOrder = Instantiate(itemPrefab) as GameObject;
        appliedItemOrder.transform.parent = itemGrid.transform;
        appliedItemOrder.transform.localPosition = Vector3.zero;
        appliedItemOrder.transform.localScale = new Vector3(1, 1, 1);

        AllyCard card = appliedItemOrder.GetComponent<AllyCard>();
        card.parent = this;

        if(card.Face != null)
        {
            if(!UnitDataObject.IsMyMainUnit(resourceId))
                card.Face.Setup(resourceId, false);
        }

        Cards.Add(card);
        return card;
    }

    public void SetAlly(int index)
    {
        parent.SetAllyWithIndex(index);

        Close();
    }

    public void Close()
    {

        SystemSFX.GetInstance().Play("SFX/System/cancel");
        gameObject.SetActive(false);

        // Destroys every generated card so the next opening rebuilds the list from fresh data.
        foreach(AllyCard card in Cards)
        {
            Destroy(card.gameObject);
        }

        Cards.Clear();

        LobbyMode.instance.CloseMsgBox();


        if(parent != null)
            parent.gameObject.SetActive(true);
    }
}

/*
 * Ally selection for DeployPage. On open it finds the parent DeployPage through the back button's
 * URL. CheckFriendData then loads one page of friend data for the current tab, and openFriendsList
 * shows each friend's team leader as a UnitsCard with cooldown and selection state. Cards are
 * pooled in allyCard and only hidden on close, to be reused on the next fill. Choosing a card
 * passes unit and UID to DeployPage and goes back. SortUnit orders cards by renaming each to a
 * zero-padded key before the grid repositions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SelectAllyPage : UIFramePage{
    public ButtonController goBackButton = null;
    public DeployPage theParent = null;

    public GameObject customCard = null;
    public UIScrollView TheScroll = null;
    public UIGrid TheGrid = null;

    public UILabel TopTitle = null;
    public UILabel HasFriendLabel = null;

    /// <summary>
    /// Pool of created cards, reused by index on each fill; extra entries stay hidden.
    /// </summary>
    public List<UnitsCard> allyCard;

    //排序將資訊存在sortKey中
    public UILabel sortKeyLabel;
    public ButtonController sortBtn;
    public SecondTabSwitcher SwitchTab = null;

    /// <summary>
    /// Friends per tab page, used to work out how many tabs are needed.
    /// </summary>
    private int displayRange
    {
        get
        {
            return 21;
        }
    }

	// Use this for initialization
	void Start () {
        InitialSortKey();
	}
	
	// Update is called once per frame
	void Update () {
	}
    /*<Summary>
     *  處理每次打開必須重新重置的資訊
     *</Summary>*/
    void InitialSortKey()
    {
        // Level is set only when no key exists yet, so a key chosen earlier survives reopening.
        if (string.IsNullOrEmpty(sortingKey))
        {
            sortingKey = "Level";
            RefreshSortCap();
            if (sortKeyLabel != null)
            {
                sortKeyLabel.text = sortCap;
            }
        }
    }
    /*<Summary>
     *  UIFrame開啟與關閉時呼叫的方法
     *</Summary>*/
    public override void OnOpen(string[] param)
    {
        // theParent must resolve here, since card setup and ally selection both use it.
        theParent = UIFrameManager.GetPageFromURL(goBackButton.goURL).GetComponent<DeployPage>();     //透過消息連結去確認上一個是誰
        base.OnOpen(param);

        updateFriendList();
    }

    public override void OnClose()
    {
        clearList();
        base.OnClose();
    }
    /*<Summary>
     *  設定要顯示的好友群
     *</Summary>*/
    public void SetFriendList(GameObject tab)
    {
        // The whole remainder after "Tab_" is parsed, and tapping the current tab does nothing.
        string TeamIdxStr = tab.name.Substring("Tab_".Length);
        int TeamIdx = int.Parse(TeamIdxStr);

        if (SwitchTab.GetTabIdx() == TeamIdx)
        {
            return;
        }

        SwitchTab.selectTab_Idx(tab);

        updateFriendList();
    }
    /*<Summary>
     *  統一取更新好友隊伍資訊的Method
     *</Summary>*/
    public void updateFriendList()
    {
        StopCoroutine("CheckFriendData");
        StartCoroutine(CheckFriendData());
    }
    public IEnumerator CheckFriendData()
    {
        BaseLobbyMode.instance.OpenConnectingPage();

        // 42 friends give 42/21+1 = 3, and 42%21 == 0 drops that to 2, so tabs from 2 on are
        // disabled; 43 friends keep 3, and 0 friends disable every tab.
        int disableIdx = ClientData.instance.UserData.friends.Count / displayRange + 1;
        if (ClientData.instance.UserData.friends.Count % displayRange == 0)
        {
            disableIdx--;
        }
        SwitchTab.SetDisableStartIdx(disableIdx);

        yield return StartCoroutine(BaseLobbyMode.instance.updatingFriendList(displayRange, SwitchTab.GetTabIdx(), true));       //隊伍按鈕的ID + 第一個隊伍 = 真正的隊伍編號 所以判斷不能一樣
        // Cards are rebuilt only after the friend update has finished.
        openFriendsList();

        BaseLobbyMode.instance.CloseConnectingPage();
    }
    /*<Summary>
     *  將好友列表秀出來的Method
     *</Summary>*/
    public void openFriendsList()
    {
        clearList();
        if(TheScroll != null)
        {
            TheScroll.ResetPosition();
        }

        if((ClientData.instance.friendUserDataCache == null))
        {
            return;
        }

        int thisAmount = ClientData.instance.friendUserDataCache.Count;             //真實的朋友數量

        for(int i=0; i<thisAmount; i++)
        {
            UserDataObject udo = ClientData.instance.friendUserDataCache[i];
            // Friends without a team get no card.
            if(udo == null || udo.GetTeamList() == null || udo.GetTeamList().Count <= 0)
            {
                continue;
            }
            UnitObject uo = udo.GetLeader();                                        //取得隊伍的隊長
            UnitDataObject udobj = ClientData.GetUnitData(uo.id);

            AvatarObject ao = ClientData.GetAvatarFromListWithUID(ClientData.instance.friendAvatarCache, udo.UID);

            bool CreateCard = false;
            GameObject go = null;
            // The pooled card at this index is reused; otherwise a new one is made under the grid
            // and added to the pool after setup.
            if (i < allyCard.Count)
            {
                go = allyCard[i].gameObject;
            }
            else
            {
                go = Instantiate(customCard) as GameObject;                             //生一個客製化的年輕人
                TheGrid.AddChild(go.transform);
                CreateCard = true;
            }
            MiscUtilities.ResetLocalTransformation(go.transform);

            UnitsCard uc = go.GetComponent<UnitsCard>();
            uc.Setup(udo.GetTeamList()[0], UnitCardType.onlyhead, false, false, udo.UID, ao);       //UnitID，CardType，是否顯示rank，是否點擊發出命令，UID，AvatarOBJ
            uc.ResetName(ao);
            uc.gameObject.SetActive(true);

            //處理冷卻時間
            UserDataObject.AllyCoolDownSecObject cooldown = ClientData.instance.UserData.allyCoolDownSecs.Find(
                cooldown1 => cooldown1.allyUID == udo.UID
                );

            if (cooldown != null) //如果有冷卻時間資料
            {
                int AllycooldownTime = int.Parse(ClientData.instance.StaticRuleConfig["allyCoolDownSec"]);
                // Remaining cooldown is last use plus configured cooldown minus server time; use
                // at 1000 with 3600 at server time 2000 gives 2600.
                uc.SetCooldown((cooldown.sec + AllycooldownTime) - BaseLobbyMode.instance.GetServerSec());    //送出冷卻時間的資料
            }
            else
            {
                uc.SetCooldown(0);
            }

            //From server fetched invited ally
            int allyPosition = -1;
            string allyUID = string.Empty;

            // The card is highlighted when DeployPage already has this friend as ally.
            theParent.GetAllyID(out allyPosition, out allyUID);

            if (allyPosition != -1 && allyUID.Equals(udo.UID))
            {
                uc.SelectCard(true);
            }

            if (CreateCard)
            {
                allyCard.Add(uc);
            }
        }
        // The empty-list label follows the cache count, not the number of cards shown.
        HasFriendLabel.gameObject.SetActive(thisAmount == 0);

        if(TheScroll != null)
        {
            TheScroll.ResetPosition();
        }
        SortUnit();
    }
    /*<Summary>
     *  把場上不需要的隊伍隱藏
     *</Summary>*/
    public void clearList()
    {
        foreach (UnitsCard uc in allyCard)          //把場上的隊伍隱藏掉
        {                                           //下次可使用
            uc.gameObject.SetActive(false);
        }
    }

    /*<Summary>
     *  設定要使用的同盟對象，由UnitsCard的點擊Event來連結
     *</Summary>*/
    public void SetAllyID(UnitsCard target)
    {                                                              //此功能不做編隊上限的檢查
        if (target.isCoolDown)
        {
            //選到冷卻中的隊伍
            return;
        }

        // Passes the leader unit and UID to DeployPage, then leaves through the back button.
        theParent.SetAllyID(target.unitID, target.UID);
        goBackButton.OnIconClick();
    }
    /*<Summary>
     *  對關卡連結後開啟排序介面
     *</Summary>*/
    public void SortList()
    {
        // Proceeds only when the sort button points to the sorting page; SortUnit is the callback
        // after a key is chosen.
        if (sortBtn == null || !sortBtn.goURL.Contains(BaseLobbyMode.sortingPageURL))
        {
            return;
        }

        BaseLobbyMode.instance.OpenSortingPage(this, sortingKey, SortUnit);
        sortBtn.OnIconClick();
    }
    /*<Summary>
     *  確認離開時，三個Mode要修復的頁面
     *</Summary>*/
    public void BackPreparePageSetting()
    {
        //回復DeployPage的原始樣子
        theParent.Setup(theParent.section, theParent.stage, theParent.difficulty, theParent.isPvP);
    }

    /*<Summary>
     *  依照Key值進行排序
     *</Summary>*/
    public void SortUnit()
    {
        if (TheScroll != null)
        {
            TheScroll.ResetPosition();
        }

        foreach (Transform child in TheGrid.GetChildList())
        {
            UnitsCard uc = child.GetComponent<UnitsCard>();
            int sortNum = GetSortIndex(uc);
            // Cards are renamed to a six-digit key so that name order follows the sort value,
            // higher values first.
            uc.gameObject.name = string.Format("{0:000000}", sortNum);
        }
        TheGrid.Reposition();
        if (sortKeyLabel != null)
        {
            sortKeyLabel.text = sortCap;
        }
        if (TheGrid.cullUnseen)
        {
            TheGrid.CullContent();
        }
        if(TheScroll != null)
        {
            TheScroll.ResetPosition();
        }

        // Schedules toggles from 0.1 s up to about 0.2 s in 0.02 s steps, re-enabling each visible
        // card several times after the grid settles.
        for (float i = 0.1f; i <= 0.2f; i += 0.02f)
        {
            CoroutineHub.GetInstance().StartCoroutine(
                MiscUtilities.DelayedLambda0Arg(
                    i, () =>
                    {
                        foreach (Transform child in TheGrid.GetChildList())
                        {
                            if (!child.gameObject.activeSelf)
                            {
                                continue;
                            }
                            child.gameObject.SetActive(false);
                            child.gameObject.SetActive(true);
                        }
                    }));
        }
    }

    private int GetSortIndex(UnitsCard uc)
    {
        List<string> uidList = new List<string>();
        foreach(UserDataObject tmpUdo in ClientData.instance.friendUserDataCache)
        {
            uidList.Add(tmpUdo.UID);
        }

        UserDataObject targetData = ClientData.instance.friendUserDataCache.Find(x => x.UID.Equals(uc.UID));
        if (targetData == null)
        {
            Debug.LogError("what ?! udo missing.");
            return 0;
        }

        UnitObject targetUO;

        // A main unit is found by the main-unit test instead of by id.
        if (UnitDataObject.IsMyMainUnit(uc.unitID))
        {
            targetUO = targetData.units.Find(unitobject => UnitDataObject.IsMyMainUnit(unitobject.id));
        }
        else
        {
            targetUO = targetData.GetUnitObjByID(uc.unitID);
        }

        if (targetUO == null)
        { 
            Debug.LogError("what ???????");
            return 0;
        }

        int tmp = -1;
        // The ID key sorts by the number after the UID's first character.
        if (sortingKey.Equals("ID"))
        {
            tmp = int.Parse(targetData.UID.Substring("U".Length));
        }
        else
        {
            tmp = targetUO.GetPropertyByStr(sortingKey);
        }

        //把 大-小 改成 (大+個i)-小
        tmp = tmp + 1;

        // Larger values give smaller keys; tmp 10 becomes 11 and returns 999988.
        return (999999 - tmp);
    }
}

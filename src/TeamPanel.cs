/*
 * Shows the player's units as cards in a grid, in one of four modes held in CurrentTeam: 1 lists
 * team members, 2 all owned units, 3 units whose class has a chosen skill, and 4 all units for an
 * item. RefreshUnitInfo destroys the old cards, builds new ones through GenCard, and sets the
 * title, counter and team buttons for the mode. ChangeTeam edits the list from GetTeamList in
 * place. Modes 3 and 4 raise the panel depths; Close lowers them again from those modes and
 * returns to the last team mode. If needRefresh is set, Close also commits the team data in the
 * background.
 */
#region

using System;
using System.Collections.Generic;

using UnityEngine;

#endregion

public class TeamPanel : LobbyPanel
{
    public SpringPanel SpringPanel;
    public UIGrid Grid;
    public UnitDetailInfo UnitDetailInfo;
    public Skill targetSkill;

    /// <summary>
    /// When true, Close refreshes the lobby teammates and starts the background commit, then clears
    /// the flag.
    /// </summary>
    public bool needRefresh = false;
    public UnityEngine.GameObject UnitCardPrefab;
    public UIButton Button1stTeam;
    public UIButton Button2ndTeam;
    public UILabel LimitLabel;
    /// <summary>
    /// CurrentTeam picks the mode from 1 to 4. lastCurrentTeam remembers the last mode 1 or 2 so
    /// Close can return to it after modes 3 or 4.
    /// </summary>
    int CurrentTeam = 1;
    int lastCurrentTeam = 1;

    /// <summary>
    /// Largest team size: ChangeTeam refuses to add past it, and mode 1 shows it as the counter's
    /// denominator.
    /// </summary>
    int TeamLimit = 4;

    /// <summary>
    /// Shown only as the denominator of the mode 2 counter; nothing here enforces it.
    /// </summary>
    private int RoomLimit = 30;

    public UILabel troopsTitleLabel;
    public UILabel troopsLimitLabel;

    public UIPanel teamRootPanel;
    public UIPanel scrollPanel;
    public UIPanel bgPanel;

    public static TeamPanel instance;
    /// <summary>
    /// Item ID handed to every new card; it stays -1 until SelectTeam4rd sets it.
    /// </summary>
    private int itemID = -1;

    /// <summary>
    /// Cards made by GenCard; Clear destroys their objects and empties the list before each
    /// rebuild.
    /// </summary>
    private List<UnitInfo> UnitCards = new List<UnitInfo>();

    private void Clear()
    {
        foreach (var item in UnitCards)
        {
            Destroy(item.gameObject);
        }
        UnitCards.Clear();
    }

    public override void Close()
    {
        Debug.Log("needRefresh: " + needRefresh);

        if (needRefresh)
        {
            LobbyMode.instance.RefreshTeammate();
            Commit();
            needRefresh = false;
        }

        // Modes 3 and 4 raise the depths to 22/23. Here they drop back to 17/18, the mode returns
        // to the last team mode, and the change buttons that mode 3 hid are shown again.
        if (CurrentTeam >= 3)
        {
            teamRootPanel.depth = 17;
            scrollPanel.depth = 18;
            bgPanel.depth = 18;
            this.CurrentTeam = lastCurrentTeam;
            for (int i = 0; i < UnitCards.Count; i++)
            {
                UnitCards[i].ChangeButton.gameObject.SetActive(true);
            }
        }

        Clear();
        base.Close();
    }

    public void ResetScrollPostion()
    {
        // Fixed scroll target; enabling the SpringPanel animates the grid back to it.
        SpringPanel.target = new Vector3(-463, 231, 0);
        SpringPanel.enabled = true;
    }

    public void RefreshUnitInfo()
    {
        Clear();

        int UnitCount = 0;

        // Mode 1: one card per team member in team-list order, and UnitCount counts the cards
        // created.
        if (CurrentTeam == 1)
        {
            var team = ClientData.instance.UserData.GetTeamList();
            for (int i = 0, j = team.Count; i < j; i++)
            {
                var p_ID = team[i];
                GameObject UnitCard = null;
                UnitObject unitObject = ClientData.instance.UserData.units.Find((UnitObject p) => p.id == p_ID);
                UnitCard = GenCard(p_ID);
                if (UnitCard != null)
                {
                    UnitCount++;
                }
            }
        }
        else if (CurrentTeam == 2)
        {
            // Mode 2: one card for every owned unit.
            for (int i = 0, j = ClientData.instance.UserData.units.Count; i < j; i++)
            {
                GameObject UnitCard = null;
                UnitCard = GenCard(ClientData.instance.UserData.units[i].id);

                if (ClientData.instance.UserData.GetTeamList().Contains(ClientData.instance.UserData.units[i].id) ==
                    false)
                {
                    UnitInfo UI = UnitCard.GetComponent<UnitInfo>();
                }

                if (UnitCard != null)
                {
                    UnitCount++;
                }
            }
        }
        else if (CurrentTeam == 3)
        {
            // Mode 3 works in two passes. The first collects each class whose skill list holds the
            // target skill's type, adding each class once because of the break. The second makes a
            // card for each owned unit whose class is in that list. For example, if classes 2 and
            // 5 list the skill, a class-5 unit gets a card and a class-3 unit does not.
            List<int> tempList = new List<int>();
            for (int p = 0; p < ClientData.instance.StaticClassData.Length; p++)
            {
                ClassObject item = ClientData.instance.StaticClassData[p];
                for (int m = 0; m < item.skill.Count; m++)
                {
                    if (item.skill[m] == (int) targetSkill.skillType)
                    {
                        tempList.Add(item.id);
                        break;
                    }
                }
            }

            for (int i = 0; i < ClientData.instance.UserData.units.Count; i++)
            {
                UnitDataObject unitData = ClientData.GetUnitData(ClientData.instance.UserData.units[i].id);
                for (int j = 0; j < tempList.Count; j++)
                {
                    if (unitData._class == tempList[j])
                    {
                        GameObject UnitCard = null;
                        UnitCard = GenCard(unitData.id);
                        // The break stops after the first matching class, so each unit gets at
                        // most one card.
                        break;
                    }
                }
            }
        }
        else if (CurrentTeam == 4)
        {
            // Mode 4: one card for every owned unit.
            for (int i = 0; i < ClientData.instance.UserData.units.Count; i++)
            {
                GameObject UnitCard = null;
                UnitCard = GenCard(ClientData.instance.UserData.units[i].id);
                if (
                    ClientData.instance.UserData.GetTeamList().Contains(ClientData.instance.UserData.units[i].id) ==
                    false)
                {
                    UnitInfo UI = UnitCard.GetComponent<UnitInfo>();
                }

                if (UnitCard != null) UnitCount++;
            }
        }


        // Modes 3 and 4 blank the counters and hide the team buttons. Modes 1 and 2 show them and
        // record the mode in lastCurrentTeam.
        if (CurrentTeam == 4)
        {
            this.troopsTitleLabel.text = Caption.Get("AllUnits");
            this.troopsLimitLabel.text = "";
            this.LimitLabel.text = "";
            this.Button1stTeam.gameObject.SetActive(false);
            this.Button2ndTeam.gameObject.SetActive(false);
        }

        else if (CurrentTeam < 3)
        {
            this.troopsTitleLabel.text = Caption.Get("Troops");
            this.troopsLimitLabel.text = Caption.Get("TroopsLimit");
            this.Button1stTeam.gameObject.SetActive(true);
            this.Button2ndTeam.gameObject.SetActive(true);
            lastCurrentTeam = CurrentTeam;
        }
        else
        {
            this.troopsTitleLabel.text = Caption.Get("changeSkillInShop");
            this.troopsLimitLabel.text = "";
            this.LimitLabel.text = "";
            this.Button1stTeam.gameObject.SetActive(false);
            this.Button2ndTeam.gameObject.SetActive(false);
        }

        // Mode 1 shows cards against TeamLimit, e.g. "3/ 4". Mode 2 shows the owned count against
        // RoomLimit, e.g. "12/ 30".
        if (CurrentTeam == 1)
        {
            LimitLabel.text = UnitCount.ToString() + "/ " + TeamLimit.ToString();
        }
        else if (CurrentTeam == 2)
        {
            LimitLabel.text = ClientData.instance.UserData.units.Count.ToString() +
                              "/ " +
                              RoomLimit.ToString();
        }

        // Asks the grid to lay out the freshly added cards on its next update.
        Grid.repositionNow = true;
    }

    /// <summary>
    /// Mode 1 only removes the unit, then rebuilds because its card must disappear. Every other
    /// mode toggles membership: it adds the unit if there is room under TeamLimit, otherwise shows
    /// an error, and it removes a member unless that would empty the team. Those modes do not
    /// rebuild the cards.
    /// </summary>
    public void ChangeTeam(int id)
    {
        SystemSFX.GetInstance().Play("SFX/System/ok");

        var team = ClientData.instance.UserData.GetTeamList();
        if (CurrentTeam == 1)
        {
            // A team of one cannot lose its last member, so removal is refused with an error.
            if (team.Count <= 1)
            {
                LobbyMode.instance.MessageBox.Show(Caption.Get("Error"), Caption.Get("TeamSizeCanNotBeZero"), null);
                return;
            }

            team.Remove(id);
            RefreshUnitInfo();
        }
        else //点二号队伍
        {
            if (!team.Contains(id))
            {
                if (team.Count < TeamLimit)
                {
                    team.Add(id);
                }
                else
                {
                    LobbyMode.instance.MessageBox.Show(Caption.Get("Error"), Caption.Get("TeamSizeLimitReached"),
                        null);
                }
            }
            else
            {
                if (team.Count <= 1)
                {
                    LobbyMode.instance.MessageBox.Show(Caption.Get("Error"), Caption.Get("TeamSizeCanNotBeZero"),
                        null);
                    return;
                }

                team.Remove(id);
            }
        }
    }

    /// <summary>
    /// Does nothing when mode 1 is already showing; otherwise it rebuilds, marks the first-team
    /// label as active by alpha, and resets the scroll.
    /// </summary>
    public void SelectTeam1st()
    {
        SystemSFX.GetInstance().Play("SFX/System/ok");

        if (CurrentTeam == 1)
        {
            return;
        }

        this.CurrentTeam = 1;
        RefreshUnitInfo();
        Button1stTeam.GetComponentInChildren<UILabel>().alpha = 1;
        Button2ndTeam.GetComponentInChildren<UILabel>().alpha = 0.5f;
        this.UnitDetailInfo.isOpenByItemPanelSkill = false;

        ResetScrollPostion();
    }

    public void SelectTeam2nd()
    {
        SystemSFX.GetInstance().Play("SFX/System/ok");

        if (CurrentTeam == 2)
        {
            return;
        }

        this.CurrentTeam = 2;
        RefreshUnitInfo();
        Button1stTeam.GetComponentInChildren<UILabel>().alpha = 0.5f;
        Button2ndTeam.GetComponentInChildren<UILabel>().alpha = 1;
        this.UnitDetailInfo.isOpenByItemPanelSkill = false;

        ResetScrollPostion();
    }

    /// <summary>
    /// Sets the skill filter and raises the panel depths. With isFirstTime it skips the rebuild and
    /// scroll reset, leaving the cards to a later RefreshUnitInfo, such as the one in Init when the
    /// panel is enabled.
    /// </summary>
    public void SelectTeam3rd(int skillID, bool isFirstTime = false)
    {
        this.CurrentTeam = 3;
        this.targetSkill = Skill.GetSkill(skillID);
        teamRootPanel.depth = 22;
        scrollPanel.depth = 23;
        bgPanel.depth = 23;

        this.UnitDetailInfo.isOpenByItemPanelSkill = true;

        if (!isFirstTime)
        {
            RefreshUnitInfo();
            ResetScrollPostion();
        }
    }

    /// <summary>
    /// No rebuild happens here directly. Activating an inactive panel runs OnEnable, then Init,
    /// then RefreshUnitInfo in mode 4; an already active panel keeps its current cards.
    /// </summary>
    public void SelectTeam4rd(int targetItemID)
    {
        SystemSFX.GetInstance().Play("SFX/System/ok");
        this.itemID = targetItemID;
        this.CurrentTeam = 4;

        teamRootPanel.depth = 22;
        scrollPanel.depth = 23;
        bgPanel.depth = 23;

        if (!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Creates a card under the grid and links it back to this panel with the unit and item IDs
    /// before refreshing it. It hides the change button in mode 3 and records the card so Clear can
    /// destroy it.
    /// </summary>
    public GameObject GenCard(int id)
    {
        GameObject go = Instantiate(UnitCardPrefab) as GameObject;
        go.transform.parent = this.Grid.transform;
        go.transform.localScale = new Vector3(1, 1, 1);

        UnitInfo UI = go.GetComponent<UnitInfo>();
        UI.TeamPanel = this;
        UI.UnitID = id;
        UI.itemID = this.itemID;
        UI.Refresh();

        if (CurrentTeam == 3)
        {
            UI.ChangeButton.gameObject.SetActive(false);
        }

        UnitCards.Add(UI);

        return go;
    }

    /// <summary>
    /// The first panel to run Init becomes the static instance; every Init rebuilds the cards and
    /// resets the scroll.
    /// </summary>
    protected override void Init()
    {
        if (instance == null)
            instance = this;


        base.Init();
        RefreshUnitInfo();
        ResetScrollPostion();
    }

    private void OnEnable()
    {
        Init();
    }

    private void Update() { }

    public void Commit()
    {
        Debug.Log("CommitTeamDataBackground");
        // Runs on LobbyMode's coroutine, so the commit carries on after this panel is deactivated.
        LobbyMode.instance.StartCoroutine(LobbyMode.instance.CommitTeamDataBackground());
    }

    public int getCurrentTeam()
    {
        return CurrentTeam;
    }

    /// <summary>
    /// Returns the unit IDs of the current cards in the order they were created.
    /// </summary>
    public List<int> gotUnitCradIDList()
    {
        List<int> result = new List<int>();
        for (int i = 0; i < UnitCards.Count; i++)
        {
            result.Add(UnitCards[i].UnitID);
        }
        return result;
    }
}

/*
 * Shows a team of unit cards plus an optional ally card, and keeps the lobby's team and ally state
 * in step with them. RefreshCards makes the given index the current team in ClientData and fills
 * each card slot from that team's list. When the index changed or a drag swap was flagged, it
 * starts a coroutine that commits team data and asks the lobby to refresh teammates. RefreshAlly
 * finds the chosen ally in the friend caches, sets up the ally card, and writes the result to the
 * ClientData ally caches and QuestPassData. SetAllyVisible calls SetAllyUsage, which calls
 * SetAllySprite, so visibility decides usability and the button sprite.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShareTeamListPage : MonoBehaviour
{
    
    /// <summary>
    /// Its EditTeamPage decides whether empty slots show a question mark and whether portrait
    /// gossip is refreshed; its UIFramePage URL decides how CheckBlockCommitTeam commits.
    /// </summary>
    public GameObject parent;
    /// <summary>
    /// RefreshCards indexes every slot without a null check, while SwitchStatusDisplay skips null
    /// entries.
    /// </summary>
    public UnitsCard[] card;

    //Ally
    public UIPanel AllyPanel;
    public GameObject AllyObj;

    public UILabel CantUseTeamLabel;
    public UILabel CantUseAllyLabel;
    public UIGrid GridUI;
    public ButtonController allyButton;
    public UISprite allySprite;
    public ShiningSprite shiningState;
    /// <summary>
    /// Disabled when the ally can't be used, enabled otherwise, and selected when SetAllySprite
    /// gets likeButton true.
    /// </summary>
    private string disableSpriteName = "button_05_2";
    private string enableSpriteName = "button_05";
    private string selectSpriteName = "button_05_1";

    /// <summary>
    /// When false, RefreshCards returns at once and the shown cards stay as they are.
    /// </summary>
    public bool CanUseTeam = true;

    public bool ShowAlly = false;
    public bool CanUseAlly = false;

    //Ally
    private UnitsCard allyCard = null;
    /// <summary>
    /// Stays true until RefreshAlly matches a friend by UID; CallOffAlly reads it to choose between
    /// clearing the ally and opening the ally picker.
    /// </summary>
    public bool noAlly = true;

    /// <summary>
    /// update team cards only when card changed
    /// </summary>
    private bool needRefresh = false;
    /// <summary>
    /// Read and reset by CheckBlockCommitTeam; the connecting-page commit path runs only while this
    /// is true.
    /// </summary>
    public bool isSwitchTeam = false;

    void Awake()
    {
        // RefreshAlly looks this card up again if it is still null here.
        if (AllyPanel != null)
            allyCard = AllyPanel.GetComponentInChildren<UnitsCard>();

        // If the serialized names were cleared, the defaults are restored.
        if (string.IsNullOrEmpty(disableSpriteName))
            disableSpriteName = "button_05_2";
        if (string.IsNullOrEmpty(enableSpriteName))
            enableSpriteName = "button_05";
        if (string.IsNullOrEmpty(selectSpriteName))
            selectSpriteName = "button_05_1";

        // Starts the hint pulse, which ShiningSprite keeps running until its selector is first
        // selected.
        if (shiningState != null)
            shiningState.ShiningStarted = true;
    }

    void Start()
    {
    }

    void Update()
    {
    }

    public void SetAllySprite(bool likeButton = false)
    {
        if (CanUseAlly)
        {
            if (likeButton)
                allySprite.spriteName = selectSpriteName;
            else
                allySprite.spriteName = enableSpriteName;
        }
        else
        {
            if (allySprite != null)
                allySprite.spriteName = disableSpriteName;
        }
    }

    public void SwitchStatusDisplay()
    {
        // The hint is hidden once the player toggles status while it is animating.
        if (shiningState != null && shiningState.isSpritePlaying())
            shiningState.gameObject.SetActive(false);

        if (card == null)
            return;

        ButtonSFX.ins.Switch();

        foreach (UnitsCard temp in card)
        {
            if (temp == null)
                continue;

            // Passing the current visibility of the ability view makes each card flip to the other
            // status view.
            temp.SwitchStatus(temp.StatusAbility.activeInHierarchy);
        }

        if (ShowAlly)
        {
            if (allyCard != null)
                allyCard.SwitchStatus(allyCard.StatusAbility.activeInHierarchy);
        }
    }

    /// <summary>
    /// Only true sets the flag, so a false call never cancels a pending commit.
    /// </summary>
    public void DragSwapCard(bool isSwap)
    {
        if (isSwap)
            needRefresh = isSwap;
    }

    public void RefreshCards(int idx)
    {
        if (!CanUseTeam)
            return;

        // This check runs before teamCurrent is overwritten below; otherwise a change of team
        // could never be detected.
        if (ClientData.instance.UserData.teamCurrent != idx)
            needRefresh = true;

        EditTeamPage editPage = parent.GetComponent<EditTeamPage>();

        // new style, switch indexed team 
        ClientData.instance.UserData.teamCurrent = idx;
        List<int> temp = ClientData.instance.UserData.GetTeamList(idx);
        // teamCurrent has already been changed by now, and a pending needRefresh stays set for a
        // later call.
        if (temp == null)
            return;

        // Example: 5 slots and a team list of 3 IDs give slots 3 and 4 the ID -1, which shows a
        // question mark only on the edit page.
        for (int j = 0; j < card.Length; j++)
        {
            int tempID = -1;
            if (j < temp.Count)
                tempID = temp[j];

            card[j].Setup(tempID, UnitCardType.shortdata);
            card[j].OpenIdentitySprite(tempID == ClientData.instance.UserData.GetLeader().id, "leader");
            card[j].OpenQuestionMark(editPage != null && tempID < 0);
        }

        // Clearing the flag means a later refresh with the same index and no swap commits nothing.
        if (needRefresh)
        {
            CoroutineHub.GetInstance().StartCoroutine(CheckBlockCommitTeam());
            BaseLobbyMode.instance.RefreshTeammates();
            needRefresh = false;
        }

        if (editPage != null)
            SwitchContentPage.SetupPortraitGossip(editPage.RightPage, ListType.Teammate);
    }

    private IEnumerator CheckBlockCommitTeam()
    {
        // this is temporary block commit team function
        // because it's really high frequency to upload team
        // => commit when isSwitchTeam is on
        if (parent != null)
        {
            UIFramePage pFrame = parent.GetComponent<UIFramePage>();
            if (pFrame != null
                && pFrame.URL.Contains("deploy") //for quest page
                && isSwitchTeam)
            {
                isSwitchTeam = false;
                BaseLobbyMode.instance.OpenConnectingPage();
                IEnumerator commit = BaseLobbyMode.instance.CommitTeamDataBackground();
                // Stepping the commit by hand keeps it inside this coroutine, so the connecting
                // page closes only after the commit ends.
                while (commit.MoveNext())
                    yield return commit.Current;
                BaseLobbyMode.instance.CloseConnectingPage();
                yield break;
            }
        }
        
        // Any other case commits on its own coroutine with no connecting page, and isSwitchTeam is
        // left unchanged.
        CoroutineHub.GetInstance().StartCoroutine(BaseLobbyMode.instance.CommitTeamDataBackground());
    }

    /// <summary>
    /// Passing -1 and an empty UID clears the ally, as CallOffAlly does.
    /// </summary>
    public void RefreshAlly(int id, string UID = "")
    {
        if ( AllyPanel != null && allyCard == null )
    	    allyCard = AllyPanel.GetComponentInChildren<UnitsCard>();

        if ( allyCard == null )
	    return;

        // The cache is reset first, so a UID that matches no friend leaves it null, which the
        // branch below treats as no ally.
        ClientData.instance.allyUserCache = null;

        if ( ClientData.instance.friendUserDataCache != null )
        {
            foreach ( UserDataObject user in ClientData.instance.friendUserDataCache )
            {
                // Only the UID selects the friend; the unit id does not.
                if ( user.UID != UID )
                    continue;

                UnitObject unit = user.units.Find( uo => uo.id == id );
                ClientData.instance.allyUserCache = user;
                break;
            }

            if ( ClientData.instance.friendAvatarCache != null )
                ClientData.instance.allyAvatarCache = ClientData.instance.friendAvatarCache.Find(x => x.UID.Equals(UID));
        }

        allyCard.Setup(id, UnitCardType.shortdata, false, false, UID, ClientData.instance.allyAvatarCache);
        allyCard.ResetName(ClientData.instance.allyAvatarCache);
        allyCard.OpenIdentitySprite(true, "friend");
        allyCard.OpenQuestionMark(id < 0);

        // A ShiningSprite is added if the selector lacks one, and AlwaysShining keeps it pulsing.
        ShiningSprite allySelector = allyCard.selector.gameObject.GetComponent<ShiningSprite>();
        if (allySelector == null)
            allySelector = allyCard.selector.gameObject.AddComponent<ShiningSprite>();

        allySelector.AlwaysShining = true;

        // With no matched friend, every ally cache and the QuestPassData ally fields are cleared.
        if ( ClientData.instance.allyUserCache == null )
        {
            noAlly = true;

            ClientData.instance.allyUserCache = null;
            ClientData.instance.allyAvatarCache = null;

            QuestPassData.allyIsFriend = false;
            QuestPassData.allyUID = "";
        }
        else
        {
            noAlly = false;
    
            QuestPassData.allyIsFriend = true;
            // The UID comes from the matched friend in the user cache.
            QuestPassData.allyUID = ClientData.instance.allyUserCache.UID;
        }
    }

    public void SetTeammateUsgae(bool usage)
    {
        CanUseTeam = usage;
        GridUI.gameObject.SetActive(CanUseTeam);
        if (CantUseTeamLabel != null)
            CantUseTeamLabel.gameObject.SetActive(!CanUseTeam);
    }

    public void SetAllyUsage(bool usage)
    {
        CanUseAlly = usage;

        // SetAllySprite reads CanUseAlly, so it must run after the assignment above.
        SetAllySprite();

        if (AllyObj != null)
            AllyObj.SetActive(CanUseAlly);

        if (CantUseAllyLabel != null)
            CantUseAllyLabel.gameObject.SetActive(!CanUseAlly);
    }

    public void SetAllyVisible(bool visible)
    {
        ShowAlly = visible;
        if ( AllyPanel != null )
            AllyPanel.gameObject.SetActive(ShowAlly);

        // A missing AllyPanel counts as unusable even when visible is true.
        if (!ShowAlly || AllyPanel == null)
            SetAllyUsage(false);
        else
            SetAllyUsage(true);
    }

    public void CallOffAlly()
    {
        if (!CanUseAlly)
            return;

        if (!noAlly)
            RefreshAlly(-1, "");
        else
            allyButton.OnIconClick();
    }

    /// <summary>
    /// Matches by unitID, so with duplicate IDs the first slot wins; -1 when card is null or no
    /// slot matches.
    /// </summary>
    public int GetTeammateIdx(UnitsCard target)
    {
        if (card == null)
            return -1;

        for (int i = 0; i < card.Length; i++)
        {
            if (card[i].unitID == target.unitID)
                return i;
        }

        return -1;
    }
}

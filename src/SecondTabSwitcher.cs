/*
 * Team tab bar. TabSprite holds one sprite per tab, drawn as selected, enabled or disabled, and a
 * changed TabIdx is passed to ShareTeamListPage.RefreshCards. A tab is usable only when
 * isEnableIdx allows it. It must lie within TabSprite, below the user's team cap when a team page
 * is linked, and below disableStartIdx when that is set. While the linked page reports it can't
 * use teams, selecting greys every tab until a later selection finds teams usable.
 */
using UnityEngine;
/*<Summary>
 *  切換隊伍的Tab
 *  包含圖示的呈現與對外介面
 *</Summary>*/
public class SecondTabSwitcher : MonoBehaviour {
    public ShareTeamListPage switchTeam = null;
    public int TabIdx = 0;
    public UISprite[] TabSprite;
    public bool refreshFirst = false;

    /// <summary>
    /// True while SetAllTab has greyed every tab; the next usable selection restores them.
    /// </summary>
    private bool isSetDisable = false;
    private string disableSpriteName = "button_05_2";
    private string enableSpriteName = "button_05";
    private string selectSpriteName = "button_05_1";

    /// <summary>
    /// -1 sets no limit; otherwise tabs at or above this index are disabled.
    /// </summary>
    private int disableStartIdx = -1;
    void Awake()
    {
        // Runs before switchTeam is looked up, so the team cap isn't checked in this pass when
        // switchTeam isn't assigned.
        SetupSprite();

        if (string.IsNullOrEmpty(disableSpriteName))
        {
            disableSpriteName = "button_05_2";
        }
        if (string.IsNullOrEmpty(enableSpriteName))
        {
            enableSpriteName = "button_05";
        }
        if (string.IsNullOrEmpty(selectSpriteName))
        {
            selectSpriteName = "button_05_1";
        }
        if (switchTeam == null) {
            switchTeam = GetComponentInChildren<ShareTeamListPage>();
        }
        // Marks the starting tab selected whether or not it is enabled; TabIdx must lie within
        // TabSprite.
        TabSprite[TabIdx].spriteName = selectSpriteName;
	}
	void Start () {
	
	}
	
	void Update () {
	
	}

    /// <summary>
    /// Each of these seven handlers flags the linked page as switching team and selects a fixed
    /// tab, from A as 0 to G as 6.
    /// </summary>
    public void selectTabA()
    {
        if (switchTeam != null) {
            switchTeam.isSwitchTeam = true;
        }
        SetTeamSprite(0);
    }

    public void selectTabB()
    {
        if (switchTeam != null) {
            switchTeam.isSwitchTeam = true;
        }
        SetTeamSprite(1);
    }

    public void selectTabC()
    {
        if (switchTeam != null) {
            switchTeam.isSwitchTeam = true;
        }
        SetTeamSprite(2);
    }

    public void selectTabD()
    {
        if (switchTeam != null) {
            switchTeam.isSwitchTeam = true;
        }
        SetTeamSprite(3);
    }

    public void selectTabE()
    {
        if (switchTeam != null) {
            switchTeam.isSwitchTeam = true;
        }
        SetTeamSprite(4);
    }

    public void selectTabF()
    {
        if (switchTeam != null) {
            switchTeam.isSwitchTeam = true;
        }
        SetTeamSprite(5);
    }

    public void selectTabG()
    {
        if (switchTeam != null) {
            switchTeam.isSwitchTeam = true;
        }
        SetTeamSprite(6);
    }

    public void selectTab_Idx(GameObject btn)
    {
        // Only one character after "Tab_" is read, so Tab_3 gives 3 and Tab_12 would give 1.
        string TeamIdxStr = btn.name.Substring("Tab_".Length, 1);
        int TeamIdx = int.Parse(TeamIdxStr);
        SetTeamIdx(TeamIdx);
    }

    public void SetTeamIdx(int idx)
    {
        SetTeamSprite(idx);
    }

    public int GetTeamIdx()
    {
        // Falls back to 0 once the stored tab has become disabled, for example after
        // disableStartIdx dropped.
        if (isEnableIdx(TabIdx))
        {
            return TabIdx;
        }
        else
        {
            return 0;
        }
    }

    private void SetAllTab(bool isEnable)
    {
        isSetDisable = !isEnable;
        foreach(UISprite tabsp in TabSprite)
        {
            tabsp.spriteName = isSetDisable ? disableSpriteName : enableSpriteName;
        }
    }

    public void SetTeamSprite(int idx)
    {
        // Order matters: an unusable index is ignored, then an unusable team page greys all tabs
        // and stops, then greyed tabs are restored.
        if (!isEnableIdx(idx))
        {
            return;
        }
        if(switchTeam != null && !switchTeam.CanUseTeam)
        {
            if(!isSetDisable)
                SetAllTab(false);
            return;
        }
        if (isSetDisable)
        {
            SetAllTab(true);
        }
        // A repeat tap on the current tab does nothing unless refreshFirst forces one refresh.
        if (!refreshFirst && idx == TabIdx) return;

        if (refreshFirst) refreshFirst = false;
        ButtonSFX.ins.Switch();

        // The previous tab returns to the enabled sprite only if it is still usable.
        if (isEnableIdx(TabIdx))
        {
            TabSprite[TabIdx].spriteName = enableSpriteName;
        }
        TabIdx = idx;
        TabSprite[TabIdx].spriteName = selectSpriteName;
        if (switchTeam != null)
        {
            switchTeam.RefreshCards(TabIdx);
        }
    }

    public void SetupSprite()
    {
        if (TabSprite == null) return;

        for (int i = 0; i < TabSprite.Length; i++)
        {
            if (TabSprite[i] == null) continue;
            if(isEnableIdx(i))
            {
                if (i == TabIdx)
                {
                    TabSprite[i].spriteName = selectSpriteName;
                }
                else
                {
                    TabSprite[i].spriteName = enableSpriteName;
                }
            }
            else
            {
                TabSprite[i].spriteName = disableSpriteName;
            }
            // The tab's button is switched off too, so disabled tabs can't be tapped.
            UIButton tabBtn = TabSprite[i].GetComponentInParent<UIButton>();
            if (tabBtn != null)
            {
                tabBtn.enabled = isEnableIdx(i);
            }
        }
    }

    public void SetDisableStartIdx(int idx)
    {
        disableStartIdx = idx;
        SetupSprite();
    }

    public bool isEnableIdx(int idx)
    {
        if (idx < 0)
            return false;

        // The team cap only applies when a team page is linked.
        if (switchTeam != null && idx >= ClientData.instance.UserData.teamCap)
        {
            return false;
        }

        if(TabSprite == null || idx >= TabSprite.Length)
        {
            return false;
        }

        if(disableStartIdx > -1 && idx >= disableStartIdx)
        {
            return false;
        }

        return true;
    }

    public int GetTabIdx()
    {
        return TabIdx;
    }
}

/*
 * Fills a scrolling grid with either skill cards or unit cards, depending on which prefab is
 * assigned, and lets the player filter, sort and select them. Opening the page calls openList,
 * which restarts AddCardCoroutine. That coroutine shows a waiting page, builds the cards across
 * frames, sorts them, closes the waiting page and commits the "newLib" event. Sorting renames each
 * card to a zero-padded number derived from sortingKey and then repositions the grid. Selecting a
 * card deselects the previous one and hands the new one to RightPage.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class UnitLibraryPage : UIFramePage
{
    //上方分頁
    public UIFramePage RootTabPage;
    //右方物件分頁
    public SwitchContentPage RightPage;

    public SecondTabSwitcher TabSwitcher;

    public GameObject ActiveSelectCard = null;
    public UIScrollView TheScroll;
    public UIGrid TheGrid;
    public GameObject ucPrefab;
    public GameObject scPrefab;
    public ButtonController cardBehavior;

    /// <summary>
    /// Shared by every instance. OnOpen creates it if it is null, and SortUnit rebuilds it with the
    /// IDs of the shown unit cards in grid order.
    /// </summary>
    public static List<int> sortedUnitIDLib = null;

    public ButtonController sortBtn;
    public UILabel sortKeyLabel;

    /// <summary>
    /// Element filter for skill cards. A value of -1 shows every element; any other value shows
    /// only skills whose Element matches it. Start resets it to 0.
    /// </summary>
    private int skillElem = 0;
    private string prop;
    private bool isAddingCard = false;

    void Start()
    {
        skillElem = 0;
        InitialSortKey();
    }

    void Update()
    {

    }

    /// <summary>
    /// Sets the default key "ID" only when no key is set yet, so a key chosen earlier is kept, and
    /// updates the caption label.
    /// </summary>
    private void InitialSortKey()
    {
        if(string.IsNullOrEmpty(sortingKey))
        {
            sortingKey = "ID";
            RefreshSortCap();
            
            if(sortKeyLabel != null)
            {
                sortKeyLabel.text = sortCap;
            }            
        }        
    }

 
    public override void OnOpen(string[] param)
    {
        if (RightPage != null)
        {
            UIFrameManager.GoURL(RightPage.URL + "library/");
        }

        if(sortedUnitIDLib == null)
        {
            sortedUnitIDLib = new List<int>();
        }

        openList();

        base.OnOpen(param);
    }

    public override void OnClose()
    {       
        isAddingCard = false;
        if (RightPage != null)
        {
            UIFrameManager.CloseURL(RightPage.URL);
        }
        // ActiveSelectCard is cleared only after SetCard(false), so the last selected card still
        // gets deselected.
        clearList();

        SetCard(false);
        ActiveSelectCard = null;
        base.OnClose();
    }


    public void SelectCard(GameObject target)
    {
        if(RightPage == null)
        {
            return;
        }

        ButtonSFX.ins.Ok();

        //被選中的前一個card
        SetCard(false);

        // SetCard acts on ActiveSelectCard, so the previous card is deselected before the field
        // changes and the new card is selected after it.
        ActiveSelectCard = target;
        RightPage.SetDisplayObject(target); //SelectCard的role object
        SetCard(true);
    }


    /// <summary>
    /// Checks for a StuffsCard first and then a UnitsCard. For a skill card it also refreshes
    /// RightPage with that skill's library content, on both select and deselect.
    /// </summary>
    public void SetCard(bool open)
    {
        if (ActiveSelectCard == null)
            return;

        StuffsCard Scard = ActiveSelectCard.GetComponent<StuffsCard>();

        if (Scard != null)
        {
            Scard.SelectCard(open);

            RightPage.SetupLibraryContent(Scard.skillID);
        }
        else
        {
            UnitsCard Ucard = ActiveSelectCard.GetComponent<UnitsCard>();
            if (Ucard != null)
            {
                Ucard.SelectCard(open);
            }
        }
    }

    
    public void SetSkillElem(GameObject tab)
    {
        // Tab names carry the element number after the "Elem_" prefix, so a tab named "Elem_3"
        // filters to element 3. int.Parse throws if the rest of the name is not a number.
        string eStr = tab.name.Substring("Elem_".Length);
        int eInt = int.Parse(eStr);
        skillElem = eInt;
        openList();
    }

    public void CycleSortingKey()
    {
        // Only opens the sorting page when the sort button points at the sorting page URL. The
        // chosen key is applied when the page calls SortUnit back.
        if(sortBtn == null || !sortBtn.goURL.Contains(BaseLobbyMode.sortingPageURL))
        {
            return;
        }

        BaseLobbyMode.instance.OpenSortingPage(this, sortingKey, new SendBack(SortUnit));

        sortBtn.OnIconClick();
    }

    public void openList()
    {
        // Restarting by name stops any earlier build that is still running before a new one
        // starts.
        clearList();
        StopCoroutine("AddCardCoroutine");
        StartCoroutine("AddCardCoroutine");
    }

    IEnumerator AddCardCoroutine()
    {
        // Skill lists show the connecting page. Unit lists show the create-card window the first
        // time the library opens and the connecting page after that.
        if(scPrefab != null)
        {
            BaseLobbyMode.instance.OpenConnectingPage();
        }
        else if(ucPrefab != null)
        {
            if(BaseLobbyMode.instance.isFirstTimeOpenLibrary)
            {
                BaseLobbyMode.instance.OpenWindowPage(Caption.Get("CreateCard_Title"), Caption.Get("CreateCard_Msg"));
            }
            else
            {
                BaseLobbyMode.instance.OpenConnectingPage();
            }
        }

        if (TheScroll != null)
        {
            TheScroll.ResetPosition();
        }

        if(scPrefab != null)
        {
            List<SkillObject> skills = ClientData.instance.UserData.skillObjs;
            foreach (SkillObject sData in skills)
            {
                // For example, with skillElem 2 a skill whose Element is 1 is skipped, while with
                // skillElem -1 nothing is skipped.
                if(Skill.GetSkill(sData.id).Element != skillElem && skillElem != -1)
                {
                    continue;
                }

                GameObject newCard = Instantiate(scPrefab) as GameObject;
                InitialCard(newCard);

                StuffsCard sc = newCard.GetComponent<StuffsCard>();
                sc.Setup(sData.id, StuffCardType.OnlyIcon, true);
            }

            SortSkill();
            
            // After sorting, the first grid child is selected so RightPage shows a skill at once.
            Transform firstCard = TheGrid.GetChild(0);
            if(firstCard != null)
            {
                SelectCard(firstCard.gameObject);
            }            
        }
        else if(ucPrefab != null)
        {
            UnitDataObject[] uData = ClientData.GetUnitDataList();
            List<UnitLibraryObj> uLib = ClientData.instance.UserData.unitsLibrary;
            // A gender of 0 counts as female for the main-unit split below.
            bool isFemale = ClientData.instance.AvatarData.gender == 0;

            List<int> IDList = new List<int>();
            for (int i = 0; i < uData.Length; i++)
            {
                if(!ClientData.IsRecruitableUnitID(uData[i].id))
                {
                    continue;
                }

                if(UnitDataObject.IsMyMainUnit(uData[i].id))
                {
                    // Main units are split by id at 1000 according to avatar gender; only the
                    // matching half's first unit (0 or 1000) is listed.
                    if(isFemale && uData[i].id >= 1000)
                    {
                        continue;
                    }

                    if(!isFemale && uData[i].id < 1000)
                    {
                        continue;
                    }

                    if(uData[i].id > 0 && uData[i].id < 1000 || uData[i].id > 1000)
                    {
                        continue;
                    }
                }

                IDList.Add(uData[i].id);
            }

            // LoadCards is stepped by hand so its yields pass through this coroutine and the cards
            // exist before AddCard looks them up in unitCards.
            IEnumerator loadCards = BaseLobbyMode.instance.LoadCards(SelectListPage.CheckNeedCreate(IDList));
            while (loadCards.MoveNext())
            {
                yield return loadCards.Current;
            }

            for(int i = 0; i < IDList.Count; i++)
            {
                UnitsCard uc = AddCard(IDList[i]);
                uc.parent = this;
                // The fourth argument is true when unitsLibrary has no entry with this id.
                uc.Setup(
                    IDList[i], 
                    UnitCardType.onlyhead, 
                    true,
                    !uLib.Exists(delegate(UnitLibraryObj ulobj) { return ulobj.id == IDList[i]; }),
                    string.Empty,
                    null);
                uc.isMultiChose = false;
                uc.btnController = cardBehavior;
                uc.OpenLimit(false);

                // Progress runs from 1/Count up to 1; for example, the 10th of 40 cards sets 0.25.
                BaseLobbyMode.instance.SetWindowProgress((float)(i + 1) / IDList.Count);

                // Yields one frame at i = 4, 24, 44 and so on, so a long list is built over
                // several frames.
                if(i % 20 == 4)
                {
                    yield return null;
                }
            }

            // Makes the bar end at 1 even when IDList is empty and the loop never runs.
            BaseLobbyMode.instance.SetWindowProgress(1f);
            SortUnit();
        }

        TheGrid.repositionNow = true;
        if (TheScroll != null)
        {
            TheScroll.ResetPosition();
        }

        yield return new WaitForSeconds(0.1f);

        if(scPrefab != null)
        {
            BaseLobbyMode.instance.CloseConnectingPage();
        }
        else if(ucPrefab != null)
        {
            // The first-open window is closed and its flag cleared here, so later openings use
            // only the connecting page.
            if(BaseLobbyMode.instance.isFirstTimeOpenLibrary)
            {
                BaseLobbyMode.instance.CloseWindowPage();
                BaseLobbyMode.instance.isFirstTimeOpenLibrary = false;
            }

            BaseLobbyMode.instance.CloseConnectingPage();
        }
        // CommitEvent is also stepped by hand so its yields run inside this coroutine.
        IEnumerator commitEvent = BaseLobbyMode.instance.CommitEvent("newLib");
        while (commitEvent.MoveNext())
        {
            yield return commitEvent.Current;
        }

        yield return null;
    }

    /// <summary>
    /// Takes the existing card object for this id from unitCards instead of creating one. It
    /// returns null with a warning if no card matches.
    /// </summary>
    private UnitsCard AddCard(int id)
    {
        UnitsCard card = BaseLobbyMode.instance.unitCards.Find(delegate(UnitsCard uc) { return uc.unitID == id; });
        GameObject newCard = card == null ? null : card.gameObject;

        if(newCard == null)
        {
            Debug.LogWarning("Card id " + id.ToString() + " not found");
            return null;
        }

        SelectListPage.InitialCardSet(ucPrefab, newCard);

        TheGrid.AddChild(card.transform, false);
        card.transform.ResetLocalTransformation();
        newCard.SetActive(true);

        ButtonController b = newCard.GetComponent<ButtonController>();

        if (b != null)
        {
            // Button presses on the card report RootTabPage as their location.
            b.location = RootTabPage;
        }

        return card;
    }

    /// <summary>
    /// Returns the number the card is named after. With "ID", "Seniority" or "Level" the unit ID
    /// itself is used: ID 25 becomes 26, then 999973, and 999999 minus that gives 26, so the result
    /// is the ID plus one. "UnitElem" likewise returns the property plus one. Any other key is
    /// inverted: a property of 120 gives 999999 - 121 = 999878, so higher values get lower indices.
    /// </summary>
    private int GetSortIndex(int unitID)
    {
        int idx = -1;
        // The remove card ends up with 999999 - 999999 = 0, the lowest possible index.
        if(unitID == UnitCard.REMOVE_CARD_ID)
        {
            idx = 999999;
        }
        else
        {
            bool isIDOrEquipType = sortingKey.Equals("ID") || sortingKey.Equals("Seniority") || sortingKey.Equals("Level");

            if(isIDOrEquipType)
            {
                idx = unitID;
            }
            else
            {
                UnitDataObject tmpData = ClientData.GetUnitData(unitID);
                if (tmpData == null) 
				{
					Debug.LogWarning(unitID+" !!!!!!!");
					// Units without data get 999999, the highest index.
					return 999999;
				}
                idx = tmpData.GetPropertyByStr(sortingKey);
            }

            ++idx;

            if(sortingKey == "UnitElem" || isIDOrEquipType)
            {
                idx = 999999 - idx;
            }
        }

        return 999999 - idx;
    }

    
    public void clearList()
    {
        // Unit cards are only hidden, not destroyed, because they are shared objects taken from
        // unitCards; skill cards are made for each list and are destroyed.
        foreach (Transform t in TheGrid.transform)
        {
            t.gameObject.SetActive(false);
            if(scPrefab != null)
            {
                Destroy(t.gameObject);
            }
        }
        isAddingCard = false;
    }

    public GameObject InitialCard(GameObject go)
    {
        TheGrid.AddChild(go.transform);
        go.transform.ResetLocalTransformation();
        go.SetActive(true);
        return go;
    }

    public void OpenUnitDetailPage(int id)
    {
        UIFramePage basePage = UIFrameManager.GetPageFromURL("/unitdetailpage/");
        UnitDetailPage udPage = basePage.GetComponent<UnitDetailPage>();
        if (udPage != null)
        {
            udPage.Setup(id, UnitCardType.fulldetail, true);
        }
    }

    public void SortUnit()
    {
        if (TheScroll != null)
        {
            TheScroll.ResetPosition();
        }
        
        // Unlike SortSkill, an empty key is not given a default here; the sort is skipped instead.
        if(sortingKey == string.Empty)
        {
            Debug.LogWarning("!!!!!!!!!!!!!");
            return;
        }
        
        foreach (Transform t in TheGrid.transform)
        {
            UnitsCard uc = t.GetComponent<UnitsCard>();
            int tmpID = GetSortIndex(uc.unitID);
            // The index is zero-padded to six digits, so 26 becomes "000026" and comparing names
            // as text matches comparing the numbers.
            uc.gameObject.name = string.Format("{0:000000}", tmpID);
            uc.gameObject.SetActive(true);

        }
        TheGrid.Reposition();

        List<Transform> li = TheGrid.GetChildList();
        // The shared list is rebuilt from the grid's child order after Reposition, skipping cards
        // marked IsNoShow.
        sortedUnitIDLib.Clear();
        for (int i = 0; i < li.Count; i++)
        {
            UnitsCard uc = li[i].GetComponent<UnitsCard>();

            if(uc == null)
            {
                continue;
            }

            // Turning the card off and on again makes Unity run its OnDisable and OnEnable
            // handlers.
            uc.gameObject.SetActive(false);
            uc.gameObject.SetActive(true);

            if(uc.IsNoShow || !uc.gameObject.activeSelf)
            {
                continue;
            }

            sortedUnitIDLib.Add(uc.unitID);
        }

        if(sortKeyLabel != null)
        {
            sortKeyLabel.text = sortCap;
        }

        // Culling runs only when the grid is set to cull unseen content.
        if(TheGrid.cullUnseen)
        {
            TheGrid.CullContent();
        }

        if(TheScroll != null)
        {
            TheScroll.ResetPosition();
        }
    }

    /// <summary>
    /// Skill version of CycleSortingKey; the sorting page calls SortSkill back.
    /// </summary>
    public void SortingSkill()
    {
        if(sortBtn == null || !sortBtn.goURL.Contains(BaseLobbyMode.sortingPageURL))
        {
            return;
        }

        BaseLobbyMode.instance.OpenSortingPage(this, sortingKey, new SendBack(SortSkill));

        sortBtn.OnIconClick();
    }

    private void SortSkill()
    {
        if (TheScroll != null)
        {
            TheScroll.ResetPosition();
        }

        // An empty key falls back to "ID" through InitialSortKey before any indices are built.
        if(string.IsNullOrEmpty(sortingKey))
        {
            InitialSortKey();
        }

        foreach (Transform t in TheGrid.transform)
        {
            StuffsCard sc = t.GetComponent<StuffsCard>();
            // BackpackPage supplies the skill's index for the key, which is named with the same
            // six-digit padding as unit cards.
            int tmpID = BackpackPage.GetSkillSortIdx(sc.skillID, sortingKey);
            sc.gameObject.name = string.Format("{0:000000}", tmpID);
        }

        if(sortKeyLabel != null)
        {
            sortKeyLabel.text = sortCap;
        }

        if(TheGrid.cullUnseen)
        {
            TheGrid.CullContent();
        }

        TheGrid.Reposition();

        if(TheScroll != null)
        {
            TheScroll.ResetPosition();
        }
    }
}

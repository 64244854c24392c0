/*
 * Runs the team editing screen. OnOpen opens the right-hand team panel and shows the current team.
 * It then starts preloadOwnUnits, which builds the cards for owned units that still need them
 * behind a progress or connecting page. SelectTeammate passes the tapped unit and its team slot to
 * the unit list so the list can swap it. OnClose closes the right-hand panel.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using LitJson;


public class EditTeamPage : UIFramePage
{
	public ShareTeamListPage Teammates;		// init by prefab
	public SecondTabSwitcher TeamSwitcher;	// init by prefab
	public SelectListPage UnitListPage;		// init by prefab
	public SwitchContentPage RightPage;		// init by prefab
	public DraggingUnitCard draggingUnitCard;	// init by prefab

	/// <summary>
	/// Set only by SelectTeammate. OnOpen uses a local variable with the same name, so it does not
	/// change this field.
	/// </summary>
	public int teamIdx;
	public int selectUnitID;

	void Start()
	{
	}

	void Update()
	{
	}

	public override void OnOpen(string[] param)
	{
		if (RightPage != null)
		{
			// Opens the right-hand panel at its team sub-URL.
			UIFrameManager.GoURL(RightPage.URL + "team/");
		}

		Teammates.SetTeammateUsgae(true);

		int teamIdx = ClientData.instance.UserData.teamCurrent;
		TeamSwitcher.refreshFirst = true;
		TeamSwitcher.SetTeamIdx(teamIdx);

		SwitchContentPage.SetupPortraitGossip(RightPage, ListType.Teammate);

		//--------------------------
		// Preload own units
		StopCoroutine("preloadOwnUnits");
		StartCoroutine(preloadOwnUnits());
		//--------------------------

		base.OnOpen(param);
	}

	public override void OnClose()
	{
		if (RightPage != null)
		{
			UIFrameManager.CloseURL(RightPage.URL);
		}

		base.OnClose();
	}

	public void SelectTeammate(UnitsCard target)
	{
		// Logs and ignores the tap when there is no card or no list page.
		if (target == null || UnitListPage == null)
		{
			Debug.LogError("WTF?!!! target : " + target + ", SelectUnit : " + UnitListPage);
			return;
		}

		selectUnitID = target.unitID;
		teamIdx = Teammates.GetTeammateIdx(target);

		UnitListPage.SetSwitchTarget(selectUnitID, teamIdx);
	}

	#region LoadNextImage

	/// <summary>
	/// On the first team open, shows a progress window; otherwise shows the connecting page. It
	/// loads cards only for the IDs that CheckNeedCreate returns, marks progress complete, and
	/// waits one frame. The window closes without waiting when nothing was loaded. Clearing
	/// isFirstTimeOpenTeam makes later opens use the connecting page.
	/// </summary>
	private IEnumerator preloadOwnUnits()
	{
		if (BaseLobbyMode.instance.isFirstTimeOpenTeam)
		{
			BaseLobbyMode.instance.OpenWindowPage(Caption.Get("CreateCard_Title"), Caption.Get("CreateCard_Msg"));
		}
		else
		{
			BaseLobbyMode.instance.OpenConnectingPage();
		}

		List<int> unitIDs = new List<int>();
		foreach (UnitObject uo in ClientData.instance.UserData.units)
		{
			unitIDs.Add(uo.id);
		}
		unitIDs = SelectListPage.CheckNeedCreate(unitIDs);

		IEnumerator loadCards = BaseLobbyMode.instance.LoadCards(unitIDs);
		while (loadCards.MoveNext())
		{
			yield return loadCards.Current;
		}

		BaseLobbyMode.instance.SetWindowProgress(1f);
		yield return null;  // Wait so people can see it.

		if (BaseLobbyMode.instance.isFirstTimeOpenTeam)
		{
			if (unitIDs.Count > 0)
			{
				BaseLobbyMode.instance.CloseWindowPage();
			}
			else
			{
				BaseLobbyMode.instance.CloseWindowNoWait();  // If we haven't loaded anything, don't wait.
			}
			BaseLobbyMode.instance.isFirstTimeOpenTeam = false;  // No more window.
		}
		else
		{
			BaseLobbyMode.instance.CloseConnectingPage();
		}
	}

	#endregion
}

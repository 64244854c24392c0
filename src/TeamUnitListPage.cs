/*
 * Team unit list page that opens its embedded list page and portrait panel together, refreshes the
 * unit cap label every frame, and commits team changes in the background on close when
 * BaseLobbyMode reports that they are needed.
 */
using UnityEngine;
using LitJson;

public class TeamUnitListPage : UIFramePage {

	public SelectListPage listPage;
	public UILabel UnitCapLabel;
	public SwitchContentPage RightPage;

	public int maxUnit;
	
	void Start()
	{
	}
	
	void Update()
	{
		maxUnit = BaseLobbyMode.UpdateUnitCap(UnitCapLabel, maxUnit);
	}

	public override void OnOpen (string[] param)
	{
		UIFrameManager.GoURL(listPage.URL);
		SwitchContentPage.SetupPortraitGossip(RightPage, ListType.Units);
		
		base.OnOpen (param);
	}
	
	public override void OnClose()
	{
		UIFrameManager.CloseURL(listPage.URL);
		
		// The commit runs on CoroutineHub so that it continues after this page closes.
		if (BaseLobbyMode.needToCommitTeam())
		{
			CoroutineHub.GetInstance().StartCoroutine(BaseLobbyMode.instance.CommitTeamDataBackground());
			BaseLobbyMode.instance.RefreshTeammates();
		}
		
		base.OnClose();
	}

	public void OpenUnitDetailPage(int id)
	{
		UIFramePage detailPage = UIFrameManager.GetPageFromURL("/unitdetailpage/");
		UnitDetailPage dP = detailPage.GetComponent<UnitDetailPage>();
		
		if (dP != null)
			dP.Setup(id, UnitCardType.fullForTeam, false);
	}
}

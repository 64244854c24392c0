/*
 * Fills one unit row in the team list with name, class, face, level, HP and an experience bar. Its
 * label switches between deploy and cancel depending on whether the unit is in team list -1.
 * Clicking the row asks for confirmation and then has the item panel's ItemInfo use item itemID on
 * this unit; ChanegeTeam hands the unit to the team panel.
 */
using UnityEngine;
using Holoville.HOTween;

public class UnitInfo : MonoBehaviour 
{
	public int UnitID;
	
	public int itemID;
	
	public UILabel Name;
	public UILabel Class;
	public UILabel Change;
	
	public MyUnitSprite Face;
	public UILabel HP;
	public UILabel Lv;
	
	public TeamPanel TeamPanel;
	
	public UIButton ChangeButton;
	
	public UISlider expBar;
	
	#region Setup
	// Use this for initialization
	void Start () 
	{
		UnitDataObject UnitData = ClientData.GetUnitData(UnitID);
		
		string UnitClass = UnitData._class.ToString();
		
		Class.text = LanguageLoader.GetInstance().GetCaption("class_" + UnitClass);
		
		// The player's main unit shows the avatar's name and face instead of a unit caption and
		// portrait.
		if (UnitDataObject.IsMyMainUnit(UnitID))
		{
			Name.text = ClientData.instance.AvatarData.name;
			AvatarObject ao = ClientData.instance.AvatarData;
			Face.Setup(ao.gender, ao.faceID, ao.hairID, ao.eyesColorID, ao.hairColorID, ao.skinColorID);
		}
		else
		{
			Name.text = LanguageLoader.GetInstance().GetCaption("unit_" + UnitID.ToString());
			Face.Setup(UnitID, false);
		}
		
		UnitObject UserUnit = ClientData.instance.UserData.units.Find (delegate(UnitObject UO){
				return UO.id == UnitID;
			});
		Lv.text = "Lv: " + UserUnit.lv ;
		
		HP.text = UnitNumericalData.getNewHp(UnitData.maxHP, (UnitNumericalData.TalentType)UnitData.curveHP, UserUnit.lv).ToString();
		expBar.value = UserUnit.GetExpAsRatio();
		Refresh();
		
		// The deploy button is hidden whenever the item panel is open at the moment Start runs.
		if(LobbyMode.instance.itemPanel.gameObject.activeSelf){
			ChangeButton.gameObject.SetActive(false);
		}
	}
	
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	#endregion
	#region Logic
	
	void OnClick()
	{
		// The confirmation text takes the unit's display name and the item's name as its two
		// format arguments.
		string Msg = string.Format(
			Caption.Get("ConfirmItemUseToUnitMsg"),
			UnitDataObject.IsMyMainUnit(UnitID) ? ClientData.instance.AvatarData.name : Caption.GetUnitName(UnitID),
			Caption.GetItemCaption(ShopItemType.Item, itemID, CaptionType.Name)
		);
		
		SystemSFX.GetInstance().Play("SFX/System/ok");
		LobbyMode.instance.MessageBox.Show(
			Caption.Get("ConfirmItemUseTitle"),
			Msg,
			new MessageBox.Callback(delegate(GameObject gameobject) 
			{
				ItemInfo ii = LobbyMode.instance.itemPanel.GetComponentInChildren<ItemInfo>();
				if (ii == null)
				{
					Debug.LogError(" didn't find item info");
				}
				ii.UseEXPBook(UnitID,itemID);
				return;
			}), 
			null
		);
	}
	
	public void ChanegeTeam()
	{
		// needRefresh is set before ChangeTeam, and the label is then updated from the team list.
		TeamPanel.needRefresh = true;
		TeamPanel.ChangeTeam(UnitID);
		
		Refresh();
	}
	
	public void Refresh()
	{
		// With no team list, the label is left as it was.
		if (ClientData.instance.UserData.GetTeamList(-1) == null)
		{
			return;
		}
		
		if (ClientData.instance.UserData.GetTeamList(-1).Contains(UnitID))
		{
			Change.text = Caption.Get("CancelDeployment");
		}
		else
		{
			Change.text = Caption.Get("DeployUnit");
		}
	}
	#endregion
}

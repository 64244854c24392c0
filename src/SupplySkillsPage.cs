/*
 * Shows a supply-skills prompt: SetupSS fills the message, numbers and icon cards from a list,
 * wires the three callbacks inherited from MessagePage, and navigates to the page's URL. An empty
 * list switches to the "none" text. The checkbox tick is kept between calls and read through
 * GetTickCheck.
 */
using UnityEngine;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class SupplySkillsPage : MessagePage
{
	public UIGrid theGrid;
	public List<StuffsCard> skillList;
	public UILabel SupplyNumLabel;
	public UILabel CostLabel;
	public GameObject AskOpenCheckBox;
	public UISprite CheckTicksSprite;

	private bool isTickCheck = false;
	public UILabel NoLabel;
	public UILabel NoneLabel;

	void Start ()
	{
	
	}
	
	void Update ()
	{
	
	}

	public void SetupSS( int minCheck, int minSupply, List<int> list, int cost, bool openCheckBox, string NoMsg , Callback yes, Callback no, Callback cancel )
	{
		AskOpenCheckBox.SetActive(openCheckBox);
		CheckTicksSprite.gameObject.SetActive(isTickCheck);
		Message.text = string.Format( Caption.Get("SupplySkill_Msg"), minCheck);
		SupplyNumLabel.text = minSupply.ToString();
		CostLabel.text = cost.ToString();
		Yes = yes;	No = no;	Ok = cancel;
		// The OK button appears only when a No callback exists; without one the No button's label
		// falls back to a cancel caption.
		if( OKButton != null ) OKButton.gameObject.SetActive( No != null );
		NoLabel.text = No != null ? NoMsg : Caption.Get ("ActionCancel");
		
		int i = 0;
		// Cards beyond the list length are hidden; list entries beyond the card count are not
		// shown.
		foreach (StuffsCard sc in skillList)
		{
			bool setActive = i < list.Count;
			sc.gameObject.SetActive( setActive );
			if( !setActive) continue;
			sc.Setup( list[i], StuffCardType.OnlyIcon, true);
			i++;
		}
		theGrid.repositionNow = true;
		SetNoneLabel (list.Count > 0, minCheck);
		UIFrameManager.GoURL( URL);
	}
	
	/// <summary>
	/// Flips the tick and its sprite; the value is not reset by SetupSS.
	/// </summary>
	public void CheckTheTicks()
	{
		isTickCheck = !isTickCheck;
		CheckTicksSprite.gameObject.SetActive(isTickCheck);
	}
	
	public bool GetTickCheck()
	{
		return isTickCheck;
	}

	private void SetNoneLabel(  bool hasList, int minCheck )
	{
		if( NoneLabel != null )
		{
			NoneLabel.text = string.Format( Caption.Get("SupplySkill_None"), minCheck);
			NoneLabel.gameObject.SetActive(!hasList);
		}
		Message.gameObject.SetActive(hasList);
		SupplyNumLabel.gameObject.SetActive(hasList);
		CostLabel.gameObject.SetActive(hasList);
	}

}

/*
 * Shows one unit as a selectable card. Setup fills name, class, level, rarity stars, thumbnail and
 * element, and a negative id gives a blank card. Units come from the user's unit list, or from the
 * status-view library when the static lvOneStatus flag is set. SetShowProperty reads the unitID
 * stored by Setup and fills the skill rows and one property line chosen by key. Press, drag and
 * release events share pressedOn and nullifyHold with a coroutine. Together they tell a short tap,
 * which calls node.Select, from a hold past one second, which calls node.Hold.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class UnitCard : BaseCard
{
	#region Constant
	/// <summary>
	/// Seconds of real time that separate a tap from a hold; OnPress and OnHoldCoroutine both
	/// compare against it.
	/// </summary>
	private const float holdThreshold = 1.0f;
	#endregion
	#region public information
	/// <summary>
	/// Passing this id to Setup gives a blank card whose name reads the UnitCardRemove caption; any
	/// other negative id leaves the name empty.
	/// </summary>
	public static int REMOVE_CARD_ID = -2;
	/// <summary>
	/// Shared by every card: when true, Setup and SetShowProperty look units up in the status-view
	/// library instead of the player's own units.
	/// </summary>
	public static bool lvOneStatus = false;
	#endregion
	#region UI
	[SerializeField]
	UILabel unitName;
	[SerializeField]
	UILabel unitClass;
	[SerializeField]
	UILabel unitProperty;
	[SerializeField]
	UILabel unitLv;
	[SerializeField]
	MyUnitSprite unitThumb;
	[SerializeField]
	UISprite unitElement;
	[SerializeField]
	UISprite unitElement_Decl; //切換念有白底，若沒上紙要關掉，會做在元素框右邊
	[SerializeField]
	UIStarCount stars;
	[SerializeField]
	UISelectorNode node;
	
	public UILabel Skill1 = null;
	public UILabel Skill2 = null;
	public UILabel Skill3 = null;
	
	
	//紀錄ID方便，切換不用改變內容
	public int unitID;
	#endregion
	#region Inner information
	private bool nullifyHold = false;
	/// <summary>
	/// float.MaxValue means no press is being timed: elapsed time measured against it is negative,
	/// so neither a tap nor a hold can fire.
	/// </summary>
	private float pressedOn = float.MaxValue;

	private static Color skillEquipColor = new Color(1,1,1,1f);
	/// <summary>
	/// Used when an equipped skill equals the unit's default skill for that slot and that default
	/// is not -1.
	/// </summary>
	private static Color skillFixColor = new Color(0.997f,0.997f,0.5f,1f);
	private static Color skillBadColor = new Color(0.7f,0.7f,0.7f,0.7f);
	
	#endregion
	#region public Method
	public override void Setup (ObjectType type, int id) 
	{
		if (type != ObjectType.Unit) 
		{
			Debug.LogWarning("Misused");
			return;
		}
		
		unitID = id;
		
		// Nothing?
		if (id < 0)
		{
			this.unitName.text = string.Empty;
			this.unitClass.text = string.Empty;
			this.unitLv.text = "-";
			this.unitProperty.text = string.Empty;
			stars.star = 0;
			stars.Modify();
			unitThumb.Clear();
			unitElement_Decl.gameObject.SetActive(false);
			if(Skill1 != null)
			{
				Skill1.text = Caption.Get("Skill_None");
				Skill1.color = skillBadColor;
			}
			if(Skill2 != null)
			{
				Skill2.text = Caption.Get("Skill_None");
				Skill2.color = skillBadColor;
			}
			if(Skill3 != null)
			{
				Skill3.text = Caption.Get("Skill_None");
				Skill3.color = skillBadColor;
			}
			
			if(id == REMOVE_CARD_ID)
			{
				this.unitName.text = Caption.Get("UnitCardRemove");
			}
			return;
		}
		
		UnitObject target;
		
		if(lvOneStatus)
		{
			target = UIStatusView.GetUnitObjectFromLirary(unitID);
		}
		else
		{
			target = ClientData.instance.UserData.GetUnitObjByID(unitID);
		}
		
		unitElement_Decl.gameObject.SetActive(true);
		unitName.text = target.GetLocalName();
		unitClass.text = Caption.Get("class_"+target.GetClass().ToString());
		unitLv.text = target.GetLv().ToString() + " / " + target.GetMaxLv().ToString();
		
		// Rarity comes from static unit data looked up by id, not from the unit object fetched
		// above.
		stars.star = ClientData.GetUnitData(unitID).rare;
		stars.Modify();
		
		// The player's own main unit builds its thumbnail from the avatar settings rather than
		// from the unit id.
		if (UnitDataObject.IsMyMainUnit(unitID))
		{
			unitThumb.Setup(ClientData.instance.AvatarData);
		}
		else
		{
			unitThumb.Setup(unitID, false);
		}
		unitElement.spriteName = UIStatusView.GetElementSpriteName(target.GetElement());
	}
	
	public void CheckReloadThumb()
	{
		// Rebuilds the thumbnail only for a real unit whose texture is gone, and leaves cards that
		// still have a texture untouched.
		if(unitID >= 0)
		{
			if(unitThumb.texture.mainTexture == null)
			{
				if (UnitDataObject.IsMyMainUnit(unitID))
				{
					unitThumb.Setup(ClientData.instance.AvatarData);
				}
				else
				{
					unitThumb.Setup(unitID, false);
				}
			}
		}
	}
	
	/// <summary>
	/// lv -> skill 1 -> skill 2 -> skill 3
	/// </summary>
	public void SetShowProperty(string keystr)
	{
		UnitObject target;
		
		if(lvOneStatus)
		{
			target = UIStatusView.GetUnitObjectFromLirary(unitID);
		}
		else
		{
			target = ClientData.instance.UserData.GetUnitObjByID(unitID);
		}
		
		if(target == null)
		{
			return;
		}
		unitLv.text = target.GetLv().ToString() + " / " + target.GetMaxLv().ToString();
		// Without a Skill1 label the card is the compact kind: the level line becomes e.g. Lv12
		// and no skill rows are set. With it, Skill2 and Skill3 must be assigned too, since only
		// Skill1 is checked.
		if(Skill1 == null)
		{
			unitLv.text = "Lv"+target.GetLv().ToString();
		}
		else
		{
			if(target.skill1 >= 0)
			{
				Skill1.color = skillEquipColor;
				if(target.skill1 == target.GetDefaultSkill(0) && target.GetDefaultSkill(0) != -1)
					Skill1.color = skillFixColor;
				Skill1.text = Caption.Get("Skill_"+target.skill1.ToString());
			}
			else
			{
				Skill1.text = Caption.Get("Skill_None");
				Skill1.color = skillBadColor;
			}
			
			if(target.skill2 >= 0)
			{
				Skill2.color = skillEquipColor;
				if(target.skill2 == target.GetDefaultSkill(1) && target.GetDefaultSkill(1) != -1)
					Skill2.color = skillFixColor;
				Skill2.text = Caption.Get("Skill_"+target.skill2.ToString());
			}
			else
			{
				Skill2.text = Caption.Get("Skill_None");
				Skill2.color = skillBadColor;
			}
			
			if(target.skill3 >= 0)
			{
				Skill3.color = skillEquipColor;
				if(target.skill3 == target.GetDefaultSkill(2) && target.GetDefaultSkill(2) != -1)
					Skill3.color = skillFixColor;
				Skill3.text = Caption.Get("Skill_"+target.skill3.ToString());
			}
			else
			{
				Skill3.text = Caption.Get("Skill_None");
				Skill3.color = skillBadColor;
			}
		}
		
		// A negative value clears the line. Otherwise the key picks a caption prefix, so MoveType
		// with 2 shows the MovingType_2 caption, while HP and unknown keys show the number after a
		// label.
		int typeID = target.GetPropertyByStr(keystr);
		
		if(typeID < 0)
		{
			unitProperty.text = string.Empty;
		}
		else
		{
			if(keystr == "UnitElem")
				unitProperty.text = Caption.Get("Element_"+typeID.ToString());
			else if(keystr  == "MoveType")
				unitProperty.text = Caption.Get("MovingType_"+typeID.ToString());
			else if(keystr  == "UnitClass")
				unitProperty.text = Caption.Get("class_"+typeID.ToString());
			else if(keystr  == "HP")
				unitProperty.text = "HP " + typeID.ToString();
			else
				unitProperty.text = Caption.Get(keystr)+typeID.ToString();
		}
	}
	#endregion
	#region System event
	void Awake()
	{
		// A missing required label or sprite disables and hides the card; the skill labels and
		// node are not checked here.
		if (unitName == null ||
		    unitClass == null ||
		    unitProperty == null ||
		    unitLv == null ||
		    unitThumb == null ||
		    unitElement == null ||
		    stars == null)
		{
			Debug.LogError("UnitCard busted!!!!");
			enabled = false;
			gameObject.SetActive(false);
		}
		
		if(unitElement_Decl == null)
		{
			// Falls back to the sprite on the element icon's parent object.
			unitElement_Decl = unitElement.transform.parent.GetComponent<UISprite>();
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	void OnDrag()
	{
		// A drag cancels both outcomes: the hold timer stops, and the release that follows fails
		// the tap test.
		StopCoroutine("OnHoldCoroutine");
		nullifyHold = true;
		pressedOn = float.MaxValue;
	}
	
	void OnPress(bool pressedDown)
	{
		StopCoroutine("OnHoldCoroutine");
		
		if (pressedDown)
		{
			pressedOn = Time.realtimeSinceStartup;
			nullifyHold = false;
			
			StartCoroutine("OnHoldCoroutine");
		}
		else
		{
			// Example: pressed at 10.0 and released at 10.4 gives 0.4 and a Select. Once a hold
			// has fired, pressedOn is float.MaxValue, the duration is negative and no Select
			// follows.
			float heldOnDuration = Time.realtimeSinceStartup - pressedOn;
			if (heldOnDuration <= holdThreshold && heldOnDuration > 0 && !nullifyHold)
			{
				node.Select();
			}
			
			nullifyHold = true;
			pressedOn = float.MaxValue;
		}
	}
	
	private IEnumerator OnHoldCoroutine()
	{
		// Polls once per frame until more than holdThreshold seconds have passed since the press.
		while (Time.realtimeSinceStartup - pressedOn <= holdThreshold)
		{
			yield return null;
		}
		
		// A drag during the wait still suppresses the hold.
		if (nullifyHold)
		{
			yield break;
		}
		
		node.Hold();
		// Marks the press as used up so its release is not also read as a tap.
		pressedOn = float.MaxValue;
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	#endregion
}

/*
 * Drives the pop-up detail panel for one unit. SetUnitID fills every label from static unit data
 * plus the player's unit entry, finds the neighbouring ids in the team panel's card list, and sets
 * panel depths for the current team. Open and OnEnable grow and fade the panel in, while Close and
 * Closing reverse this and then deactivate it; Open can stop a close that is still running. A
 * skill slot click unequips, equips the skill picked in the item panel, or opens the shared skill
 * selector, and then sends all three slots to the server. Dismissing a unit takes two
 * confirmations, then a server call, a user data reload and the closing animation.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;


public class UnitDetailInfo : MonoBehaviour 
{
	/// <summary>
	/// Passive skill id of the shown unit, set by SetUnitID; 0 means none, and then PSkillInfo does
	/// nothing.
	/// </summary>
	int	PSkillID;
	
	public UISprite Face;
	public UILabel Name;
	public UILabel Title;
	public UILabel Class;
	public UILabel Element;
	public UILabel Lv;
	public UILabel Atk;
	public UILabel Def;
	public UILabel Mag;
	public UILabel Dod;
	public UILabel Hit;
	public UILabel Cri;
	public UILabel HP;
	public UILabel Exp;
	
	int ID;
	
	public UILabel Skill1;
	public UILabel Skill2;
	public UILabel Skill3;
	public UILabel PSkill;
	
	public UILabel SkillCount1;
	public UILabel SkillCount2;
	public UILabel SkillCount3;
	
	
	public UILabel Limit;
	public UILabel Mov;
	public UILabel MoveType;
	
	public MyUnitSprite MyUnitSprite;
	
	public GameObject StoryGroup;
	public GameObject InfoGroup;
	public GameObject dismissButton;
	
	public UIPanel unitInfoRootPanel;
	public UIPanel myUnitSpritePanel;
	public UIPanel buttonPanel;
	public UIPanel storyScrollPanel;
	public UIButton ddButton;
	
	/// <summary>
	/// Unit ids the next and previous buttons move to; -1 until getLastNextDetail finds the shown
	/// unit in the team card list.
	/// </summary>
	private int nextUnitID = -1;
	private int lastUnitID = -1;
	
	/// <summary>
	/// When set, a slot click equips the skill currently targeted in the team panel instead of
	/// unequipping or opening the selector.
	/// </summary>
	public bool isOpenByItemPanelSkill;
	
	public void OnSkillClick1()
	{
		ChangeSkill(ID,1,null);
	}
	
	public void OnSkillClick2()
	{
		ChangeSkill(ID,2,null);
	}
	
	public void OnSkillClick3()
	{
		ChangeSkill(ID,3,null);
	}
	
	public void ChangeSkill(int unitID, int skillSlot, MessageBox.Callback cb)
	{
		// The selector's filter is reset and seeded with 0 before any early return, so each click
		// starts from the same filter.
		LobbyMode.instance.SkillSelector.ClearFilterID();
		UnitDataObject unitData = ClientData.GetUnitData(unitID);
		UnitObject uo = ClientData.instance.GetUnit(unitID);
		LobbyMode.instance.SkillSelector.AddFilterID(0);
		LobbyMode.instance.SkillSelector.Setup(unitID,skillSlot);
		
		// Slots covered by the unit's fixed skills cannot change: with one fixed skill, slot 1
		// shows the message while slots 2 and 3 go on.
		if(unitData.fixedSkill.Count >= skillSlot)
		{
			LobbyMode.instance.MessageBox.Show(
				LanguageLoader.GetInstance().GetCaption("ChangeSkillCaption"),
				LanguageLoader.GetInstance().GetCaption("IsFixedSkill"),
				null,
				false
				);
			return;
		}
		
		if(this.isOpenByItemPanelSkill)
		{
			// The targeted skill is refused when it already sits in one of the other two slots, so
			// this path never puts the same skill into two slots.
			if( skillSlot == 1 && TeamPanel.instance.targetSkill.id != uo.skill2 && TeamPanel.instance.targetSkill.id != uo.skill3) uo.skill1 = TeamPanel.instance.targetSkill.id;
			else if( skillSlot == 2 && TeamPanel.instance.targetSkill.id != uo.skill1 && TeamPanel.instance.targetSkill.id != uo.skill3) uo.skill2 = TeamPanel.instance.targetSkill.id;
			else if( skillSlot == 3 && TeamPanel.instance.targetSkill.id != uo.skill1 && TeamPanel.instance.targetSkill.id != uo.skill2) uo.skill3 = TeamPanel.instance.targetSkill.id;
			else{
				LobbyMode.instance.MessageBox.Show(
					Caption.Get("ChangeSkillCaption"),
					Caption.Get("HasExsistedSkill"),
					null,
					false
				);
				return;
			}
			// The panel is redrawn right away, before the server call has finished.
			TeamPanel.instance.UnitDetailInfo.SetUnitID(unitID);
			// Running the commit on LobbyMode keeps it going if this panel is deactivated, since a
			// Unity coroutine stops with the object that started it.
			LobbyMode.instance.StartCoroutine(CommitSkill(uo));
			return;
		}
		
		// A filled slot is emptied and committed at once; an empty slot, or a slot number outside
		// 1 to 3, opens the selector instead.
		bool onlyOpenSkillPanel = true;
		if(skillSlot == 1)
		{
			if( uo.skill1 >= 0)
			{
				uo.skill1 = -1;
			}
			else
			{
				onlyOpenSkillPanel = false;
			}
		}
		else if (skillSlot == 2)
		{
			if( uo.skill2 >= 0)
			{
				uo.skill2 = -1;
			}
			else
			{
				onlyOpenSkillPanel = false;
			}
		}
		else if(skillSlot == 3)
		{
			if(uo.skill3 >= 0)
			{
				uo.skill3 = -1;
			}
			else
			{
				onlyOpenSkillPanel = false;
			}
		}
		else
		{
			onlyOpenSkillPanel = false;
		}
		
		
		if(onlyOpenSkillPanel == false)
		{
			// Only the unit's class skills, skipping negative entries, are added to the selector's
			// filter.
			foreach(var skill in ClientData.instance.StaticClassData[unitData._class].skill)
			{
				if(skill >= 0)
				{
					LobbyMode.instance.SkillSelector.AddFilterID(skill);
				}
			}
			
			LobbyMode.instance.SkillSelector.Show(null);
		}
		else
		{
			TeamPanel.instance.UnitDetailInfo.SetUnitID(unitID);
			LobbyMode.instance.StartCoroutine(CommitSkill(uo));
		}
		
	}
	
	private IEnumerator CommitSkill(UnitObject unit)
	{
		Dictionary<string,object> param = new Dictionary<string, object>();
		param.Add("skill1",unit.skill1);
		param.Add("skill2",unit.skill2);
		param.Add("skill3",unit.skill3);
		param.Add("UnitID",unit.id);
		
		ServerResponseObject SRO = new ServerResponseObject();
		// Stepping the inner enumerator by hand runs the REST call inside this coroutine, so it
		// finishes before the code after the loop.
		IEnumerator e =  ServerUtil.RESTCall("CommitSkill", param,SRO);
		while (e.MoveNext())
		{
			yield return e.Current;
		}
		if (SRO.IsFailed) 
		{
		}
	}
	
	public void PSkillInfo()
	{
		if(PSkillID > 0)
		{
			LobbyMode.instance.MessageBox.Show(
					LanguageLoader.GetInstance().GetCaption("P_Skill_" + PSkillID.ToString()),
					LanguageLoader.GetInstance().GetCaption("P_Skill_Info_" + PSkillID.ToString()),
					null,
					false
					);
		}
		return;
	}
	
	#region Method
	public void SetUnitID(int UnitID)
	{
		TurnOffCharacterStory();
		
		ID = UnitID;
		
		UnitDataObject UnitData = ClientData.GetUnitData(UnitID);
		
		// Ids below 2000 are treated as the player's own unit: name and face come from the avatar
		// data and the dismiss button is hidden.
		if(UnitID < 2000)
		{
			Name.text = ClientData.instance.AvatarData.name;
			Title.text = Name.text + LanguageLoader.GetInstance().GetCaption("title_my_unit");
			
			Class.text = LanguageLoader.GetInstance().GetCaption("class_" + UnitData._class.ToString());
			
			AvatarObject ao = ClientData.instance.AvatarData;
			
			MyUnitSprite.Setup(ao.gender, ao.faceID, ao.hairID, ao.eyesColorID, ao.hairColorID, ao.skinColorID);
			dismissButton.SetActive(false);
		}
		else
		{
			Name.text = LanguageLoader.GetInstance().GetCaption("unit_" + UnitID.ToString());
			Title.text = LanguageLoader.GetInstance().GetCaption("title_" + UnitID.ToString());
			
			Class.text = LanguageLoader.GetInstance().GetCaption("class_" + UnitData._class.ToString());
			
			MyUnitSprite.Setup(UnitID, false);
			dismissButton.SetActive(true);
		}
		
		
		// The player's entry supplies level, experience and limit; each stat below is computed for
		// that level from its static maximum and curve type.
		UnitObject UserUnit = ClientData.instance.UserData.units.Find (delegate(UnitObject UO){
				return UO.id == UnitID;
			});
		
		// Each limit step adds 5 levels: a cap of 50 with limit 2 shows 60.
		int lvCap = UnitData.levelCap + UserUnit.limit * 5;
		
		Lv.text = "Lv: " + UserUnit.lv + "/ " + lvCap;
		
		// Shows progress within the current level: with level thresholds 100 and 250 and 160 total
		// experience the label reads 60/150.
		Exp.text = (UserUnit.exp - UserUnit.GetLevelExp(UserUnit.lv)) + "/" + (UserUnit.GetLevelExp(UserUnit.lv+1) - UserUnit.GetLevelExp(UserUnit.lv));

		Mov.text = UnitData.move.ToString();

		Limit.text = UserUnit.limit.ToString();
		
		// parsing HP, ATK, DEF, MAG, DOD, HIT, CRI
		HP.text = UnitNumericalData.getNewHp(UnitData.maxHP, (UnitNumericalData.TalentType)UnitData.curveHP, UserUnit.lv).ToString();
		
		Atk.text = UnitNumericalData.getNewAtk(UnitData.maxAtk, (UnitNumericalData.TalentType)UnitData.curveAtk, UserUnit.lv).ToString();
		
		Def.text = UnitNumericalData.getNewDef(UnitData.maxDef, (UnitNumericalData.TalentType)UnitData.curveDef, UserUnit.lv).ToString();
		
		Mag.text = UnitNumericalData.getNewMp(UnitData.maxMag, (UnitNumericalData.TalentType)UnitData.curveMag, UserUnit.lv).ToString();
		
		Dod.text = UnitNumericalData.getNewDod(UnitData.maxDod, (UnitNumericalData.TalentType)UnitData.curveDod, UserUnit.lv).ToString();
		
		Hit.text = UnitNumericalData.getNewHit(UnitData.maxHit, (UnitNumericalData.TalentType)UnitData.curveHit, UserUnit.lv).ToString();
		
		Cri.text = UnitNumericalData.getNewCrt(UnitData.maxCri, (UnitNumericalData.TalentType)UnitData.curveCri, UserUnit.lv).ToString();
		
		
		if(UnitData.passiveSkill > 0)
		{
			PSkillID = UnitData.passiveSkill;
			PSkill.text = LanguageLoader.GetInstance().GetCaption("P_Skill_" + UnitData.passiveSkill.ToString());
		}
		else
		{
			PSkillID = 0;
			PSkill.text = LanguageLoader.GetInstance().GetCaption("None");
		}
		
		
		// A fixed skill fills the slot in yellow with no count; otherwise the equipped skill and
		// how many of it the player owns are shown.
		if(UnitData.fixedSkill.Count > 0)
		{
			Skill1.text = LanguageLoader.GetInstance().GetCaption("Skill_" + UnitData.fixedSkill[0].ToString());
			Skill1.color = new Color(1f,0.99f,0.52f);
			SkillCount1.text = "";
		}
		else
		{
			if (UserUnit.skill1 >= 0)
			{
				Skill1.text = LanguageLoader.GetInstance().GetCaption("Skill_" + UserUnit.skill1.ToString());
				SkillCount1.text = ClientData.instance.GetSkillNum(UserUnit.skill1).ToString();
			}
			else
			{
				Skill1.text = Caption.Get("ChangeNewSkill");
				SkillCount1.text = "";
				Skill1.color = new Color(1,1,1);
				SkillCount1.color = new Color(1,1,1);
			}
			// This check runs after the branch above and decides the final colour: white when the
			// player owns at least one of the slot's skill, dark grey otherwise, including an
			// empty slot unless the count for -1 is positive.
			if (ClientData.instance.GetSkillNum(UserUnit.skill1) > 0)
			{
				Skill1.color = new Color(1,1,1);
				SkillCount1.color = new Color(1,1,1);
			}
			else
			{
				Skill1.color = new Color(0.3f,0.3f,0.3f);
				SkillCount1.color = new Color(0.3f,0.3f,0.3f);
			}
		}
		if(UnitData.fixedSkill.Count > 1)
		{
			Skill2.text = LanguageLoader.GetInstance().GetCaption("Skill_" + UnitData.fixedSkill[1].ToString());
			Skill2.color = new Color(1f,0.99f,0.52f);
			SkillCount2.text = "";
		}
		else
		{
			if (UserUnit.skill2 >= 0)
			{
				Skill2.text = LanguageLoader.GetInstance().GetCaption("Skill_" + UserUnit.skill2.ToString());
				SkillCount2.text = ClientData.instance.GetSkillNum(UserUnit.skill2).ToString();
			}
			else
			{
				Skill2.text = Caption.Get("ChangeNewSkill");
				SkillCount2.text = "";
				Skill2.color = new Color(1,1,1);
				SkillCount2.color = new Color(1,1,1);
			}
			if (ClientData.instance.GetSkillNum(UserUnit.skill2) > 0)
			{
				Skill2.color = new Color(1,1,1);
				SkillCount2.color = new Color(1,1,1);
			}
			else
			{
				Skill2.color = new Color(0.3f,0.3f,0.3f);
				SkillCount2.color = new Color(0.3f,0.3f,0.3f);
			}
		}
		if(UnitData.fixedSkill.Count > 2)
		{
			Skill3.text = LanguageLoader.GetInstance().GetCaption("Skill_" + UnitData.fixedSkill[2].ToString());
			Skill3.color = new Color(1f,0.99f,0.52f);
			SkillCount3.text = "";
		}
		else
		{
			if (UserUnit.skill3 >= 0)
			{
				Skill3.text = LanguageLoader.GetInstance().GetCaption("Skill_" + UserUnit.skill3.ToString());
				SkillCount3.text = ClientData.instance.GetSkillNum(UserUnit.skill3).ToString();
			}
			else
			{
				Skill3.text = Caption.Get("ChangeNewSkill");
				SkillCount3.text = "";
				Skill3.color = new Color(1,1,1);
				SkillCount3.color = new Color(1,1,1);
			}
			if (ClientData.instance.GetSkillNum(UserUnit.skill3) > 0)
			{
				Skill3.color = new Color(1,1,1);
				SkillCount3.color = new Color(1,1,1);
			}
			else
			{
				Skill3.color = new Color(0.3f,0.3f,0.3f);
				SkillCount3.color = new Color(0.3f,0.3f,0.3f);
			}
		}
		
		ClassObject CO = ClientData.instance.StaticClassData[UnitData._class];
		
		MoveType.text = LanguageLoader.GetInstance().GetCaption("MovingType_" + CO.type.ToString());
		
		Element.text = LanguageLoader.GetInstance().GetCaption("Element_" + UnitData.element.ToString());
		// For team 3 the panels sit at depths 24 to 26 and ddButton is hidden; other teams use
		// depths 19 to 25 and show it.
		if (TeamPanel.instance.getCurrentTeam() == 3)//獵人公會的部隊表
		{
			unitInfoRootPanel.depth = 24;
			myUnitSpritePanel.depth = 25;
			buttonPanel.depth = 26;
			storyScrollPanel.depth = 25;
			
			ddButton.gameObject.SetActive(false);
		}
		else//預設
		{
			unitInfoRootPanel.depth = 19;
			myUnitSpritePanel.depth = 20;
			buttonPanel.depth = 25;
			storyScrollPanel.depth = 20;
			
			ddButton.gameObject.SetActive(true);
		}
		
		// Runs last so the neighbour ids match the unit just shown.
		getLastNextDetail();
	}
	
	void OnEnable()
	{
		// Each activation starts at half size and fully transparent, then grows and fades in over
		// 0.35 seconds.
		transform.localScale = new Vector3(0.5f,0.5f,0.5f);
		TweenParms _parm = new TweenParms();
		_parm.Prop("localScale",new Vector3(1,1,1));
		_parm.Ease(EaseType.EaseOutExpo);
		HOTween.To(transform,0.35f,_parm);

		UIPanel p = GetComponentInChildren<UIPanel>();
		p.alpha = 0;
		_parm = new TweenParms();
		_parm.Prop("alpha",1f).Ease(EaseType.Linear);
		HOTween.To(p,0.35f,_parm);
	}
	
	public void Open()
	{
		// The flying icon layer is hidden while the panel is open.
		if (FlyingIconObject.ParentLayer != null)
		{
			FlyingIconObject.ParentLayer.SetActive(false);
		}
		
		// Stopping by name works because Close starts Closing by name.
		StopCoroutine("Closing");
		if (gameObject.activeSelf)
		{
			// A close under way is cut short: its shrink and fade are undone.
			UIPanel p = GetComponentInChildren<UIPanel>();
			HOTween.Kill(transform);
			HOTween.Kill(p);
			transform.localScale = new Vector3(1,1,1);
			p.alpha = 1;
		}
		gameObject.SetActive(true);
		
		if (LobbyMode.instance != null)
		{
			// Freezes the lobby scene behind the panel; Dismissing unfreezes it after its close.
			LobbyMode.instance.MainCamera.FreezeScene(true);
		}
	}
	
	public void Close()
	{
		// Started by name so a later Open can stop it. The team panel is reactivated at once, not
		// after the tween ends.
		StartCoroutine("Closing");
		
		SystemSFX.GetInstance().Play("SFX/System/cancel");
		
		if(TeamPanel.instance != null)
		{
			TeamPanel.instance.gameObject.SetActive(true);
		}
	}
	
	public void Dismiss()
	{
		LobbyMode.instance.MessageBox.Show(
			LanguageLoader.GetInstance().GetCaption("TeamDismissTitle"),
			LanguageLoader.GetInstance().GetCaption("TeamDismissCaption") + "\n" + Caption.Get("TeamDismissReward", "1", "KP"),
			new MessageBox.Callback(this.AcceptDismiss),
			new MessageBox.Callback(this.CancelDismiss)
			);	
	}
	
	void CancelDismiss(GameObject go)
	{
		
	}
	
	void AcceptDismiss(GameObject go)
	{
		StartCoroutine(AcceptingDismiss());
	}
	
	IEnumerator AcceptingDismiss()
	{
		// The second confirmation box appears 0.3 seconds after the first one is accepted.
		yield return new WaitForSeconds(0.3f);
		
		LobbyMode.instance.MessageBox.Show(
			LanguageLoader.GetInstance().GetCaption("TeamDismissTitle"),
			LanguageLoader.GetInstance().GetCaption("TeamDismissDoubleCaption") + "\n" + Caption.Get("TeamDismissReward", "1", "KP"),
			new MessageBox.Callback(this.DoubleAcceptDismiss),
			new MessageBox.Callback(this.CancelDismiss)
			);
	}
	
	void DoubleAcceptDismiss(GameObject go)
	{
		StartCoroutine(Dismissing());
	}
	
	public void TriggerCharacterStory()
	{
		SystemSFX.GetInstance().Play("SFX/System/ok");
		// value is whether the info view was showing. The two groups swap, and the story text is
		// loaded only when switching to the story view.
		bool value = InfoGroup.activeSelf;
		InfoGroup.SetActive(!value);
		StoryGroup.SetActive(value);
		if(value)
		{
			UILabel StoryText = StoryGroup.GetComponentInChildren<UILabel>();
			UIScrollView StoryScrollView = GetComponentInChildren<UIScrollView>();
			UIGrid StoryGrid = StoryGroup.GetComponentInChildren<UIGrid>();
			StoryText.text = string.Empty;
			string story = Story.Instance.getUnitStory(ID);
			StoryText.text = story;
			StoryScrollView.ResetPosition();
		}
	}
	
	public void TurnOffCharacterStory()
	{
		InfoGroup.SetActive(true);
		StoryGroup.SetActive(false);
	}
	
	IEnumerator Dismissing()
	{
		// After the Dismiss call, user data is reloaded before the panel closes, and the loading
		// panel stays up throughout.
		LobbyMode.instance.LoadingPanel.Show();
		Dictionary<string,object> param = new Dictionary<string, object>();
		ServerResponseObject response = new ServerResponseObject();
		param.Add("unitId",ID);
		
		IEnumerator cor = ServerUtil.RESTCall("Dismiss",param,response);
		while(cor.MoveNext()) yield return cor.Current;
		
		cor = LobbyMode.instance.UpdateUserData();
		while(cor.MoveNext()) yield return cor.Current;
		
		// The team panel is off during the close animation and turned back on after the scene
		// unfreezes.
		if (TeamPanel.instance != null)
		{
			TeamPanel.instance.gameObject.SetActive(false);
		}
		
		// Closing runs inline here rather than being started by name, so Open's StopCoroutine does
		// not reach it.
		cor = Closing();
		while(cor.MoveNext()) yield return cor.Current;
		
		if(LobbyMode.instance != null)
		{
			LobbyMode.instance.MainCamera.FreezeScene(false);
		}
		if (TeamPanel.instance != null)
		{
			TeamPanel.instance.gameObject.SetActive(true);
		}
		LobbyMode.instance.LoadingPanel.Close();
	}
	
	IEnumerator Closing()
	{
		TweenParms _parm = new TweenParms();
		_parm.Prop("localScale",new Vector3(0.5f,0.5f,0.5f));
		_parm.Ease(EaseType.EaseOutExpo);
		HOTween.To(transform,0.45f,_parm);
		
		UIPanel p = GetComponentInChildren<UIPanel>();
		_parm = new TweenParms();
		_parm.Prop("alpha",0f).Ease(EaseType.EaseOutExpo);
		HOTween.To(p,0.45f,_parm);
		
		// After the 0.45-second shrink and fade the object is deactivated, then scale and alpha
		// are put back to full.
		yield return new WaitForSeconds (0.45f);
		gameObject.SetActive(false);
		transform.localScale = new Vector3(1,1,1);
		p.alpha = 1;
	}
	
	public void getLastNextDetail()
	{
		//获取ID为ID的单位，以及查看ID的下一位和上一位ID
		int nextID = 0;
		int lastID = 0;
		List<int> TeamCradList = TeamPanel.instance.gotUnitCradIDList();
		int unitCradCount = TeamCradList.Count;
		// Neighbours wrap around: in a list of three with the unit at index 2, next is index 0 and
		// previous is index 1; at index 0, previous is the last entry. If ID is absent, the
		// earlier neighbour ids stay.
		for(int i=0;i<unitCradCount;++i)
		{
			if(TeamCradList[i] == ID)
			{
				if(i+1 >= unitCradCount)
				{
					nextID = 0;
				}
				else
				{
					nextID = i+1;
				}
				if(i-1 < 0)
				{
					lastID = unitCradCount-1;
				}
				else
				{
					lastID = i-1;
				}
				nextUnitID = TeamCradList[nextID];
				lastUnitID = TeamCradList[lastID];
				break;
			}
		}
	}
	
	public void NextDetailInfo()
	{
		if(nextUnitID > -1)
		{
			SetUnitID(nextUnitID);
		}
	}
	
	public void LastDetailInfo()
	{
		if(lastUnitID > -1)
		{
			SetUnitID(lastUnitID);
		}
	}
	#endregion
	#region System Event
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
	#endregion 
}

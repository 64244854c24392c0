/*
 * Lists the player's skills as selectable cards under a grid, limited to the skill types
 * registered with AddFilterID, and closes with a shrink-and-fade animation. Show stores a close
 * callback, activates the object and builds the list. CloseProcess calls that callback first, then
 * animates out. Setup records the unit and slot, and clearList destroys the previous cards
 * whenever the list is built or closed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;

public class SkillSelector : MonoBehaviour {
	
	public delegate void Callback(GameObject go);
	
	private static SkillSelector instance;
	public bool closing = false;
	
	public GameObject ItemPrefab;
	public UIGrid ItemGrid;
	
	public SpringPanel sp;
	
	private Callback Close;

	/// <summary>
	/// Skill type ids allowed in the list; when it is empty, openSkillList creates no cards.
	/// </summary>
	public List<int> FilterIDs = new List<int>();

	private List<ItemInfo> ItemCards = new List<ItemInfo>();

	public int UnitID = -1;
	public int SkillSlot = -1;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnEnable()
	{
		if (instance == null)
		{
			instance = this;
		}	
	}
	
	public void Setup(int unit, int slot)
	{
		SkillSlot = slot;
		UnitID = unit;
	}
	
	public void AddFilterID(int SkillTypeID)
	{
		if (!FilterIDs.Contains(SkillTypeID))
		{
			FilterIDs.Add(SkillTypeID);
		}
	}
	
	public void ClearFilterID()
	{
		FilterIDs.Clear();
	}
	
	/// <summary>
	/// Filters must be set before Show, because the list is built at once.
	/// </summary>
	public void Show(Callback closeCallBack)
	{
		Close = closeCallBack;
		
		gameObject.SetActive(true);
		openSkillList();
	}
	
	public void CloseProcess()
	{
		SystemSFX.GetInstance().Play("SFX/System/cancel");
		
		if (Close != null)
		{
			Close(gameObject);
		}
		
		StopCoroutine("Closing");
		StartCoroutine(Closing());
	}
	
	/// <summary>
	/// Shrinks to half scale and fades to zero alpha over 0.45 s, then hides the object and
	/// restores scale and alpha, so the next Show opens at full size and full opacity.
	/// </summary>
	private IEnumerator Closing()
	{
		closing = true;
		clearList();
		Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
		parms.Prop("localScale", new Vector3(0.5f, 0.5f, 0.5f));
		parms.Ease(Holoville.HOTween.EaseType.EaseOutExpo);
		Holoville.HOTween.HOTween.To (transform, 0.45f, parms);

		UIPanel p = GetComponent<UIPanel>();
		parms = new Holoville.HOTween.TweenParms();
		parms.Prop("alpha", 0f);
		parms.Ease(Holoville.HOTween.EaseType.EaseOutExpo);
		Holoville.HOTween.HOTween.To (p, 0.45f, parms);
		
		yield return new WaitForSeconds(0.45f);
		
		gameObject.SetActive(false);
		transform.localScale = new Vector3(1f, 1f, 1f);
		p.alpha = 1f;
		yield return new WaitForSeconds(0.45f);
		closing = false;
		gameObject.SetActive(false);
	}
	
	private void clearList()
	{
		foreach(ItemInfo s in ItemCards)
		{
			Destroy(s.gameObject);
		}
		
		ItemCards.Clear();
	}
	
	private void openSkillList()
	{
		clearList();
		
		int i = 0;
		
		List<ObjectContainer> skills = ClientData.instance.UserData.skills;
		// Skills that are not found, that the player owns none of, or whose type matches no filter
		// are skipped.
		foreach(ObjectContainer oc in skills)
		{
			Skill s = Skill.GetSkill(oc.id);
			if (s != null)
			{
				if (ClientData.instance.GetSkillNum(oc.id) <= 0)
					continue;
				
				bool matched = false;
				foreach(int filterID in FilterIDs)
				{
					if (filterID == (int)(s.skillType))
					{
						matched = true;
					}
				}
				if (!matched)
					continue;
				
				GameObject ins = Instantiate(ItemPrefab) as GameObject;
				ins.transform.parent = ItemGrid.transform;
				ins.transform.localScale = new Vector3(1f, 1f, 1f);
				ItemInfo ii = ins.GetComponent<ItemInfo>();

				ii.itemId = oc.id;
				ii.IsSkillSelector = true;
				
				ii.itemName.text = LanguageLoader.GetInstance().GetCaption("Skill_" + oc.id);
				
				int icons = s.Rare;
				
				// For rare 3 this gives the type caption in brackets, the rare caption and a
				// colon, then three stars.
				ii.star.text = "[" + LanguageLoader.GetInstance().GetCaption("Skill_Type_" + (int)(s.skillType)) +"] " + LanguageLoader.GetInstance().GetCaption("Rare") +":";
				for (int j=0; j<icons; j++)
				{
					ii.star.text += "★";
				}
				
				ii.itemAmount.text = "x" + ClientData.instance.GetSkillNum(oc.id);
				
				ii.info.text = LanguageLoader.GetInstance().GetCaption("Skill_Info_" + oc.id);
				ItemCards.Add(ii);
				
				i++;
			}
			
		}
		
		ItemGrid.repositionNow = true;
	}
}

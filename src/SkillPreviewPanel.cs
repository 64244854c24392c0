/*
 * Previews skills as a scrolling grid of cards. Awake builds one inactive MP_SkillCard per entry
 * in PreviewMode.StaticSkillDataObj. Start turns the filter off and runs open, which adds each
 * card to the grid and activates it unless the filter rejects it. The filter toggle hides skills
 * that have no hit, target or song effect names, and re-runs open. OpenSkillList slides SkillUI
 * between two local positions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using System.Collections;
using Random = UnityEngine.Random;

public class SkillPreviewPanel : MonoBehaviour {

	public UIScrollView scrollView;
	public UIGrid grid;
	public UIButton OpenSkillPanel;
	public GameObject SkillUI;
	public GameObject skillCardPrefab;
	public GameObject FilterSkill;
	public UISprite FilterChecked;
	public bool isSkillOpen = false;
	public List<MP_SkillCard> skillList;
	List<string> fxNameList;
	public bool isFilterSkill = false;
	public MP_SkillCard.CardPredicate filter;
	bool isAddingCard = false;

	Vector3 closePosition = new Vector3(0,0,0);
	Vector3 openPosition = new Vector3(0,200,0);
	public void InitialList(){
		// Makes sure the static skill data exists before it is counted below.
		PreviewMode.InitialStaticSkillDataObj();

		// Destroys any earlier cards, so skillList is empty and the cards are rebuilt.
		clearList ();
		
		if (skillList == null) {
			skillList = new List<MP_SkillCard>();
		}
		if (fxNameList == null) {
			fxNameList = new List<string>();
		}
		
		scrollView.ResetPosition();
		if (skillList.Count == 0) {
			for(int i = 0; i < PreviewMode.StaticSkillDataObj.Count; i++){
				GameObject cardObj = Instantiate(skillCardPrefab) as GameObject;
				MP_SkillCard card = cardObj.GetComponent<MP_SkillCard>();
				card.SetSkill(Skill.GetSkill(PreviewMode.StaticSkillDataObj[i].id));
				MiscUtilities.ResetLocalTransformation(card.transform);
				grid.AddChild(cardObj.transform, false);
				this.skillList.Add (card);
				
				// Cards start inactive; open decides which ones become visible.
				cardObj.SetActive (false);
			}
			grid.repositionNow = true;
		}
		scrollView.ResetPosition();
	}
	
	public void clearList () {
		
		if (skillList == null) {
			skillList = new List<MP_SkillCard>();
		}
		if (fxNameList == null) {
			fxNameList = new List<string>();
		}
		foreach (MP_SkillCard card in skillList) {
			Destroy (card.gameObject);
		}
		skillList.Clear ();
		fxNameList.Clear ();
	}

	public IEnumerator open(){
		scrollView.ResetPosition();
		
		for (int i = 0; i < skillList.Count; i++) {
			if(isAddingCard){
				yield break;
			}
			isAddingCard = true;
			// Names the cards in list order with six zero-padded digits; for example, 7 becomes
			// "000007".
			string customName = string.Format("{0:000000}",i);
			AddCard(skillList[i],customName);
			isAddingCard = false;
		}
		
		grid.repositionNow = true;
		scrollView.ResetPosition();
	}

	public void AddCard (MP_SkillCard card,string customName = null){
		// A filter that returns true hides the card and leaves it out of the grid.
		if(filter != null && filter(card.skillObj)){
			card.gameObject.SetActive(false);
			return;
		}
		
		if(!string.IsNullOrEmpty(customName)){
			card.gameObject.name = customName;
		}
		grid.AddChild(card.transform);
		
		MiscUtilities.ResetLocalTransformation(card.transform);
		card.gameObject.SetActive (true);	
	}

	public  bool FilterCondition(Skill sk){
		// True only when all three effect names are null or empty, so the filter hides skills that
		// have no visual effect.
		if(string.IsNullOrEmpty(sk.HitFXName) && string.IsNullOrEmpty(sk.TargetFXName) && string.IsNullOrEmpty(sk.SongFXName)){
			return true;
		}
		return false;
	}

	public void OpenSkillList(){
		TweenParms parms = new TweenParms ();
		// Each call flips between (0,0,0) and (0,200,0) with a 0.47 s ease-out-quad tween of
		// localPosition.
		if (isSkillOpen) {
			parms.Prop ("localPosition", closePosition);
			isSkillOpen = false;
		} else {
			parms.Prop ("localPosition", openPosition);
			isSkillOpen = true;
		}
		
		parms.Ease (EaseType.EaseOutQuad);
		HOTween.To (SkillUI.transform, 0.47f, parms);
	}

	public void FilterSkillList(){
		if (isFilterSkill) {
			setFilter(false);
		} else {
			setFilter(true);
		}
		// Re-running open applies the new filter to every card.
		StartCoroutine(open());
	}

	public void setFilter(bool needFilter){
		this.isFilterSkill = needFilter;
		FilterChecked.gameObject.SetActive(needFilter);
		if(needFilter){
			this.filter = FilterCondition;
		}else{
			this.filter = null;
		}
	}


	void Awake () {
		InitialList ();
	}

	// Use this for initialization
	void Start () {
		setFilter(false);
		StartCoroutine(open());
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

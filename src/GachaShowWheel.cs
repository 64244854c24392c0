/*
 * Cycles through a list of featured units, showing each one's model, sprite, captions, stars,
 * skills and stats with tweened entrances. Initialize turns unit IDs into data objects. _loop,
 * started by QwQ, advances to the next unit, fades it in, shows the status block then the skill
 * block for 2.5 seconds each, and restarts itself. Close stops the loop by name, tweens the view
 * out and destroys the loaded model. Each HOTween tween sets its start value first, so a repeated
 * call replays from the same place.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GachaShowWheel : MonoBehaviour {

	public UIWidget	ModelViewerRect;

	public ModelViewer ModelFrame;
	public Camera camera;

	public UIPanel NamePanel;
	public UIPanel InfoPanel;

	public MyUnitSprite	UnitSprite;
	
	public Camera	UCamera;

	public GameObject StatusGO;
	public GameObject SkillGO;

	public GameObject GO;

	public UILabel NameLabel;
	public UILabel TitleLabel;
	public UILabel ClassLabel;

	public UISprite ElemSprite;
	public UIStarCount Rare;

	public UILabel Skill1Label;
	public UILabel Skill2Label;
	public UILabel Skill3Label;
	
	public UILabel AtkLabel;
	public UILabel HPLabel;
	public UILabel MagLabel;
	
	

	/// <summary>
	/// Units to cycle, in the order given to Initialize; IDs with no unit data are left out.
	/// </summary>
	private List<UnitDataObject> pickUpsUDO = new List<UnitDataObject>();

	/// <summary>
	/// Index of the unit shown last. The value -1 means none yet, so the first advance gives 0.
	/// </summary>
	private int loopIdx = -1;

	private void Start()
	{
		// Start hides the view and its camera until _loop turns them on.
		GO.SetActive (false);
		UCamera.gameObject.SetActive (false);
	}

	[ContextMenu("QwQ")]
	public void QwQ()
	{
		// Started by name so that StopCoroutine with the same name in Close can end it.
		StartCoroutine("_loop");
	}

	public IEnumerator _loop()
	{
		SetupUI();
		
		UCamera.gameObject.SetActive (true);
		GO.SetActive (true);
		FadeIn ();
		
		StatusGO.SetActive (true);
		SkillGO.SetActive (false);
		yield return new WaitForSeconds (2.5f);
		StatusGO.SetActive (false);
		SkillGO.SetActive (true);

		yield return new WaitForSeconds (2.5f);

		// Each pass starts a fresh _loop by name before ending, and that new pass shows the next
		// unit.
		StartCoroutine("_loop");
	}

	[ContextMenu("FadeOut")]
	public void FadeOut()
	{

		// The camera starts at x 0.22 and slides to 1.5 in 0.63 seconds. Meanwhile the unit sprite
		// panel moves from x 1316.39 back to 1006.39 and fades from 1 to 0 in 0.93 seconds, the
		// reverse of FadeIn.
		Vector3 pos = UCamera.transform.localPosition;
		pos.x = 0.22f;
		UCamera.transform.localPosition = pos;

		pos.x = 1.5f;
		Holoville.HOTween.TweenParms param = new Holoville.HOTween.TweenParms();
		param.Ease(Holoville.HOTween.EaseType.Linear);
		param.Prop("localPosition", pos);
		Holoville.HOTween.HOTween.To(UCamera.transform ,0.63f, param);

		UIPanel unitsprite = UnitSprite.GetComponent<UIPanel> ();
		pos = unitsprite.transform.localPosition;
		pos.x = 1316.39f;
		unitsprite.transform.localPosition = pos;
		pos.x = 1006.39f;
		param = new Holoville.HOTween.TweenParms();
		param.Ease(Holoville.HOTween.EaseType.Linear);
		param.Prop("localPosition", pos);
		Holoville.HOTween.HOTween.To(unitsprite.transform ,0.93f, param);

		unitsprite.alpha = 1f;
		param = new Holoville.HOTween.TweenParms();
		param.Ease(Holoville.HOTween.EaseType.Linear);
		param.Prop("alpha", 0);
		Holoville.HOTween.HOTween.To(unitsprite ,0.93f, param);
	}


	[ContextMenu("FadeIn")]
	public void FadeIn()
	{
		// The name and info panels fade in over 0.63 seconds. The name panel slides right from x
		// -170 to -74, and the info panel slides left from 1700 to 1540.
		NamePanel.alpha = 0f;
		Holoville.HOTween.TweenParms param = new Holoville.HOTween.TweenParms();
		param.Ease(Holoville.HOTween.EaseType.Linear);
		param.Prop("alpha", 1);
		Holoville.HOTween.HOTween.To(NamePanel, 0.63f, param);
		

		Vector3 pos = NamePanel.transform.localPosition;
		pos.x = -170f;
		NamePanel.transform.localPosition = pos;
		pos.x = -74f;
		param = new Holoville.HOTween.TweenParms();
		param.Ease(Holoville.HOTween.EaseType.Linear);
		param.Prop("localPosition", pos);
		Holoville.HOTween.HOTween.To(NamePanel.transform ,0.63f, param);


		InfoPanel.alpha = 0f;
		param = new Holoville.HOTween.TweenParms();
		param.Ease(Holoville.HOTween.EaseType.Linear);
		param.Prop("alpha", 1);
		Holoville.HOTween.HOTween.To(InfoPanel, 0.63f, param);
		
		pos = InfoPanel.transform.localPosition;
		pos.x = 1700f;
		InfoPanel.transform.localPosition = pos;
		pos.x = 1540f;
		param = new Holoville.HOTween.TweenParms();
		param.Ease(Holoville.HOTween.EaseType.Linear);
		param.Prop("localPosition", pos);
		Holoville.HOTween.HOTween.To(InfoPanel.transform ,0.63f, param);


		// The camera and sprite start later, after delays of 0.45 and 0.35 seconds, and ease out
		// exponentially, so they settle after the panels. The camera goes from x 1.52 to 0.22 in
		// 0.73 seconds.
		pos = UCamera.transform.localPosition;
		pos.x = 1.52f;
		UCamera.transform.localPosition = pos;
		
		pos.x = 0.22f;
		param = new Holoville.HOTween.TweenParms();
		param.Ease(Holoville.HOTween.EaseType.EaseOutExpo);
		param.Prop("localPosition", pos);
		param.Delay(0.45f);
		Holoville.HOTween.HOTween.To(UCamera.transform ,0.73f, param);
		
		UIPanel unitsprite = UnitSprite.GetComponent<UIPanel> ();
		pos = unitsprite.transform.localPosition;
		pos.x = 1006.39f;
		unitsprite.transform.localPosition = pos;
		pos.x = 1316.39f;
		param = new Holoville.HOTween.TweenParms();
		param.Ease(Holoville.HOTween.EaseType.EaseOutExpo);
		param.Prop("localPosition", pos);
		param.Delay(0.35f);
		Holoville.HOTween.HOTween.To(unitsprite.transform ,1.23f, param);
		
		unitsprite.alpha = 0f;
		param = new Holoville.HOTween.TweenParms();
		param.Ease(Holoville.HOTween.EaseType.EaseOutExpo);
		param.Delay(0.35f);
		param.Prop("alpha", 1);
		Holoville.HOTween.HOTween.To(unitsprite ,1.263f, param);


	}
	

	private void Update()
	{
	}

	public void Close()
	{
		// Stopping the loop first keeps a waiting pass from bringing the next unit in after the
		// fade-out starts.
		StopCoroutine ("_loop");

		FadeOut ();

		if(ModelFrame.charModel != null)
		{
			Destroy(ModelFrame.charModel);
		}
		
		if(ModelFrame.Maker.transform.childCount != 0)
		{
			// Destroy takes effect at the end of the frame, so removing children while looping
			// over the transform is allowed. Deactivating each child hides it at once.
			foreach (Transform child in ModelFrame.Maker.transform)
			{
				child.gameObject.SetActive(false);
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}
	}

	public void Initialize(List<int> pickUps)
	{
		// A null or empty list leaves the previous units and index as they were.
		if(pickUps == null || pickUps.Count < 1){
			return;
		}
		pickUpsUDO.Clear ();
		loopIdx = -1;
		foreach(int id in pickUps){
			UnitDataObject obj = ClientData.GetUnitData (id);
			if(obj == null){
				continue;
			}
			pickUpsUDO.Add(obj);
		}
	}

	private void SetupUI()
	{
		// With nothing to show, the view keeps whatever unit it showed before.
		if(pickUpsUDO == null || pickUpsUDO.Count < 1){
			return;
		}

		// loopIdx is advanced by one and passed through MiscUtilities.WrapInt with the list count,
		// so the first pass after Initialize asks for index 0.
		loopIdx = MiscUtilities.WrapInt (loopIdx + 1, pickUpsUDO.Count);

		UnitDataObject udo = pickUpsUDO[loopIdx];

		ModelFrame.gameObject.SetActive (true);
		ModelFrame.SetupCamera (camera, ModelViewerRect);
		ModelFrame.Setup (udo.id);
		UnitSprite.Setup (udo.id);
		NameLabel.text		= Caption.Get ("unit_"+udo.id);
		TitleLabel.text		= Caption.Get ("title_"+udo.id);
		ClassLabel.text		= Caption.Get ("class_"+udo.GetClass());
		
		ElemSprite.spriteName	= UnitsCard.GetElementSpriteName(udo.GetElement());
		
		Rare.star					= udo.rare;
		Rare.Modify();

		// There are up to three skill labels, each shown only when fixedSkill has that many
		// entries; a unit with two skills hides the third label.
		Skill1Label.gameObject.SetActive ( (udo.fixedSkill.Count > 0) );
		if(udo.fixedSkill.Count > 0){
			Skill1Label.text = Caption.Get ("Skill_"+udo.fixedSkill[0]);
		}
		Skill2Label.gameObject.SetActive ( (udo.fixedSkill.Count > 1) );
		if(udo.fixedSkill.Count > 1){
			Skill2Label.text = Caption.Get ("Skill_"+udo.fixedSkill[1]);
		}
		Skill3Label.gameObject.SetActive ( (udo.fixedSkill.Count > 2) );
		if(udo.fixedSkill.Count > 2){
			Skill3Label.text = Caption.Get ("Skill_"+udo.fixedSkill[2]);
		}

		AtkLabel.text = udo.maxAtk.ToString();
		HPLabel.text = udo.maxHP.ToString();
		MagLabel.text = udo.maxMag.ToString();
	}

	public void CloseModel()
	{
		ModelFrame.SetVisibility (false);
	}
	
	public void OpenModel()
	{
		ModelFrame.SetVisibility (true);
	}

}

/*
 * Popup for an activated passive skill. Show fills the unit and skill captions, opens the popup
 * and yields until Close is called, so a caller can wait on it. Close hides the object after 0.2 s
 * unless Open runs again in the meantime.
 */
using UnityEngine;
using System.Collections;

public class UIPassiveSkillActive : MonoBehaviour {

	public UILabel Title;
	public UILabel Name;
	public UILabel SkillName;
	public UILabel Info;
	public MyUnitSprite unitSprite;


	// Use this for initialization
	void Start () {
	
	}

	bool closed = true;

	public IEnumerator Show(int unitID, int pSkillID)
	{
		string t = Caption.Get("title_"+unitID);
		string n = Caption.Get("unit_"+unitID);
		string p = Caption.Get("P_Skill_"+pSkillID);
		string pi = Caption.Get("P_Skill_Info_"+pSkillID);

		unitSprite.Setup(unitID, false);
		Open(t,n,p,pi);

		while (!closed)
		{
			yield return null;
		}
		
		yield break;
	}


	[ContextMenu("Open")]
	public void Open(string title, string name, string skillname, string info)
	{
		closed = false;
		Title.text = title;
		Name.text = name;
		SkillName.text = skillname;
		Info.text = info;
		gameObject.SetActive(true);
	}

	public void Sound()
	{
		SystemSFX.GetInstance().Play("SFX/fx_skill_active2");
	}

	public void Close()
	{
		closed = true;
		// Runs on SceneController because deactivating this object would stop any coroutine
		// running on it.
		SceneController.GetInstance().StartCoroutine(_closeSelf());
	}
	IEnumerator _closeSelf()
	{
		yield return new WaitForSeconds(0.2f);
		// Re-checked so that a popup reopened within the 0.2 s stays visible.
		if (closed)
			gameObject.SetActive(false);
	}
	

	// Update is called once per frame
	void Update () {
	
	}
}

/*
 * Stacks passive-skill activation hints under Root. Show instantiates at most one live hint per
 * skill id, each one 125 units below the last. Reset closes them all and restarts the stack.
 * instance refers to the most recently awakened panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPSkillPanel : MonoBehaviour {

	public GameObject Root;

	public static UIPSkillPanel instance;
	private List<TipsHintBox> listObjs;

	void Awake(){
		instance = this;
		listObjs = new List<TipsHintBox>();
	}

	void Update(){

	}

	private int count;

	public void Show(int skill_id, int caster_id)
	{
		if (listObjs == null)
		{
			return;
		}

		// Destroyed boxes fail the null check, so a skill can show again once its box is gone.
		if (listObjs.Exists(box => box != null && box.pSkillID == skill_id))
		{
			return;
		}

		GameObject rather = Instantiate(Resources.Load("UI/prefab/ui2/PSkillActiveHit")) as GameObject;
		rather.transform.parent = Root.transform;
		rather.transform.localScale = Vector3.one;
		Vector3 p = new Vector3(0, 0, 0);
		// Example: the first box goes to y 0 with seq_id 1, and the third to y -250 with seq_id 3.
		p.y = count * -125;
		count++;

		rather.transform.localPosition = p;

		TipsHintBox thb = rather.GetComponent<TipsHintBox>();
		thb.Setup(TipsHintBox.DisplayType.PSkill, skill_id, false);

		thb.seq_id = count;

		rather.SetActive(true);
		listObjs.Add(thb);
	}

	[ContextMenu("Reset")]
	public void Reset()
	{
		foreach(var obj in listObjs)
		{
			if (obj != null && obj.gameObject != null)
			{
				obj.Close();
			}

		}
		listObjs.Clear();
		count = 0;

	}
}

/*
 * Scrollable log list. Add clones an inactive template row under a grid and fills its name and
 * text, and Clear destroys every row. Enabling the panel re-lays the grid and then sets the scroll
 * position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UILogPanel : MonoBehaviour {

	List<UILogObject> UILogObjects;
	public UILogObject UILogObjectTemplate;
	public UIGrid Grid;
	public UIScrollBar Scroll;

	/// <summary>
	/// Also creates the list, which is why Add calls Clear when the list is still null.
	/// </summary>
	public void Clear()
	{
		if (UILogObjects != null)
		{
			foreach (UILogObject ulo in UILogObjects)
			{
				Destroy(ulo.gameObject);
			}
			UILogObjects.Clear();
		}

		UILogObjects = new List<UILogObject>();

	}

	public void Add(string name, string log)
	{
		if (UILogObjects == null)
		{
			Clear();
		}

		GameObject obj = Instantiate(UILogObjectTemplate.gameObject) as GameObject;
		obj.SetActive(true);
		UILogObject ulo = obj.GetComponent<UILogObject>();
		ulo.transform.parent = Grid.transform;
		// Setting transform.parent keeps world scale, so the template's local scale is reapplied.
		ulo.transform.localScale = UILogObjectTemplate.transform.localScale;

		ulo.NameLabel.text = name;
		ulo.Label.text = log;
		UILogObjects.Add(ulo);

		Grid.Reposition();

	}

	public void Close()
	{
		gameObject.SetActive(false);
	}

	// Use this for initialization
	void Start () {
	
	}
	
	void OnEnable()
	{
		Grid.repositionNow = true;
		Grid.Reposition();
		StartCoroutine(Roll());
	}

	/// <summary>
	/// Rows are kept near-invisible for 0.1 s while the grid settles. The scrollbar is then set to
	/// 1 and the rows shown.
	/// </summary>
	IEnumerator Roll()
	{
		if (UILogObjects != null)
		{
			foreach (UILogObject log in UILogObjects)
			{
				log.NameLabel.alpha = 0.01f;
				log.Label.alpha = 0.01f;
			}
		}

		yield return new WaitForSeconds(0.1f);

		Scroll.value = 1;

		if (UILogObjects != null)
		{
			foreach (UILogObject log in UILogObjects)
			{
				log.NameLabel.alpha = 1.0f;
				log.Label.alpha = 1.0f;
			}
		}
	}

	// Update is called once per frame
	void Update () {
	
	}
}

using UnityEngine;

public class QuestTitleInfo : MonoBehaviour
{

	public int AreaID;
	
	public QuestPanel		theParent;
	
	public UILabel			NameLabel;
	public UILabel			ContentLabel;
	
	/// <summary>
	/// Returns from the quest list to the area list of whichever tab was last selected.
	/// </summary>
	public void BackArea()
	{
		theParent.backToCurrentTab();
	}
	
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	
}

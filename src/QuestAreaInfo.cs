using UnityEngine;

// Card for one quest area in QuestPanel's area list; clicking it lists that area's quests.
public class QuestAreaInfo : MonoBehaviour
{
	public int AreaID;
	
	public QuestPanel		theParent;
	
	public UILabel			NameLabel;
	
	void Start ()
	{
		NameLabel.text = LanguageLoader.GetInstance().GetCaption(QuestGroupObject.GetQuestArea(AreaID).name);
	}
	
	void OnClick ()
	{
		SystemSFX.GetInstance().Play("SFX/System/ok");
		theParent.openQuestList(AreaID);
	}
}

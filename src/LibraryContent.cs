using UnityEngine;

// Right-hand content of the library page: the chosen skill's card.
public class LibraryContent : MonoBehaviour {

	public StuffsCard SkillCard;

	public void SetupSkillContent(int skillID)
	{
		SkillCard.Setup(skillID, StuffCardType.ShortData, false);
		SkillCard.gameObject.SetActive(true);
	}
}

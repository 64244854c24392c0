/*
 * Fills a card's labels, star count and element sprite from a skill's data and the number of that
 * skill the player owns. Awake hides the card when its serialized references are missing.
 */
using UnityEngine;

public class SkillCard : BaseCard
{
	[SerializeField]
	private UILabel skillName;
	[SerializeField]
	private UILabel skillCount;
	[SerializeField]
	private UILabel skillDesc;
	[SerializeField]
	private UILabel skillType;
	[SerializeField]
	private UISprite skillElement;
	[SerializeField]
	private UIStarCount stars;
	
	public int skillID = 0;
	
	public override void Setup(ObjectType type, int id)
    {
		// Any other object type only logs a warning and leaves the card unchanged.
		if (type != ObjectType.Skill)
		{
			Debug.LogWarning("Misused");
			return;
		}
		
		skillID = id;
		
		Skill s = Skill.GetSkill(skillID);
		
		skillName.text = s.Name;
		// Shows the owned count, for example "x3".
		skillCount.text = "x" + ClientData.instance.GetSkillNum(skillID);
		skillDesc.text = Caption.GetItemCaption(ShopItemType.Skill, skillID, CaptionType.Info);
		
		stars.star = s.Rare;
		stars.Modify();
		string stype = Caption.Get("Skill_Type_" + (int)(s.skillType));
		skillType.text = stype;
		// Captions of exactly four characters get a fixed width of 62; other lengths keep the
		// width set on the prefab.
		if (stype.Length == 4)
			skillType.width = 62;
		
		skillElement.spriteName = UIStatusView.GetElementSpriteName(s.Element);
    }
	
	void Awake()
	{
		if (skillName == null || skillCount == null || skillDesc == null || skillElement == null || stars == null)
		{
			Debug.LogError("SkillCard busted!!!!");
		    enabled = false;
        	gameObject.SetActive(false);
		}
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

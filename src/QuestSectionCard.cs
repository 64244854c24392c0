/*
 * Sets up a quest section button once, in Start, from the quest group looked up by SectionID. When
 * the group exists, the card links its button to the parent and a QuestStagePage, fills the name
 * and map art, and then runs in one of two modes. Chapter mode shows an order title and completion
 * percentage. Unit mode shows a unit head, element, borders and a remaining-quest marker.
 * EnterSection passes the group id saved in Start to the target page. If no group was found,
 * sectionID stays 1 and TargetPage may be unset.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestSectionCard : MonoBehaviour {
    public QuestStagePage TargetPage = null;
    public UIFramePage theParent;
    public ButtonController myButton;
	public UILabel OrderLabel = null;
	public UILabel NameLabel = null;
	public UITexture MapTexture = null;
    public UISprite MapBorderSprite = null;
	public UILabel ProgressLabel = null;
	public UILabel QuestCountLabel = null;
    public UISprite QuestSprite = null;

	[HideInInspector]
	public Texture2D mapTextureSource;

    public MyUnitSprite head = null;
    public UISprite ElementSprite = null;
    public UISprite BorderSprite = null;
    public UISprite ElemBorderSprite = null;

    public int SectionID = 1;
    private int sectionID = 1;
    public bool isUnitCard = false;

	void Start () {
		QuestGroupObject qgo = QuestGroupObject.GetQuestArea(SectionID);
		if (qgo != null) {
			if (myButton != null) {
				// Values set in the inspector are kept; only an empty location is filled with
				// theParent.
				if (myButton.location == null)
					myButton.location = theParent;
				if (TargetPage == null) {
					// When no page is assigned, the target is found from the button's goURL.
					UIFramePage go = UIFrameManager.GetPageFromURL(myButton.goURL);
		   			TargetPage = go.GetComponent<QuestStagePage>();
		   		}
			}

	   		if (NameLabel != null) {
	   			NameLabel.text = LanguageLoader.GetInstance().GetCaption(qgo.name);
	   		}
            sectionID = qgo.groupId;

			if (MapTexture!=null && mapTextureSource!=null)
				MapTexture.mainTexture = mapTextureSource;

			// The plain border is shown only when there is no map texture to draw.
			if (MapBorderSprite!=null)
				MapBorderSprite.gameObject.SetActive(mapTextureSource==null);

            if (!isUnitCard) {
                // SectionID 2000 and above uses the side-quest title; otherwise groupId 7 shows as
                // "CHAPTER 007".
                OrderLabel.text = SectionID>=2000? Caption.Get("SideQuestTitle"): string.Format("CHAPTER {0:000}", qgo.groupId);

                ProgressLabel.text = string.Empty;

                int qc = 0;
                if (ClientData.instance.UserData.questComplete!=null && ClientData.instance.UserData.questComplete.ContainsKey(SectionID.ToString())) {
                    // Uses integer math on the first stored value: 15 gives 50%, 7 gives 23%, and
                    // 30 gives 100%. Nothing caps the result at 100.
                    qc = ClientData.instance.UserData.questComplete[SectionID.ToString()][0]*100/30;
                }

                ProgressLabel.text = qc + "%";
            } else {
                head.Setup(SectionID, false);
                 UnitDataObject udo= ClientData.GetUnitData(SectionID);
                if (udo != null) {
                    string elem = UnitsCard.GetElementSpriteName(udo.GetElement());
                    if (!string.IsNullOrEmpty(elem)) {
                        ElementSprite.spriteName = elem;
                    }
                    // The element icon is hidden when no sprite name comes back for the unit's
                    // element.
                    ElementSprite.gameObject.SetActive(!string.IsNullOrEmpty(elem));
                    BorderSprite.spriteName = UnitsCard.GetUnitBorderName(udo.rare);
                    ElemBorderSprite.spriteName = UnitsCard.GetElemBorderName(udo.rare);
                }
               
                QuestObject[] qos = QuestObject.GetQuestObjects(SectionID);
                int totalQs = qos==null? 0: qos.Length;

                Dictionary<string, int> questProg = ClientData.instance.UserData.questProgress;
                int currQ = 0;
                if (questProg != null && questProg.ContainsKey(SectionID.ToString())) {
                    currQ = questProg[SectionID.ToString()];
                }
                // The marker appears only while quests remain: 5 quests with progress 3 leaves 2,
                // so it is shown. The count label stays hidden in this mode.
                int restQuests = totalQs - currQ;
                QuestCountLabel.gameObject.SetActive(false);
                QuestSprite.gameObject.SetActive(restQuests>0);
            }
		}
	}
	
	void Update () {
	}

    public void ShowTips() {

    }

	public void EnterSection() {
        TargetPage.SetSectionID(sectionID);
	}
}

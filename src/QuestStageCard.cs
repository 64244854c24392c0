/*
 * Sets up one quest stage button in Start from the QuestObject for its stage and section. The AP
 * cost is scaled by a "stageApMul" activity. The card formats the stage name, shows a "new" badge
 * until the stage is complete, and draws first-reward icons from firstReward and the diffFinish
 * bitmask. SelectStage hands the card to the parent page. The static helpers map a reward's rarity
 * onto three chest tiers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class QuestStageCard : MonoBehaviour {
	public QuestStagePage parent = null;
	public UISprite BGSprite = null;
	public UILabel NameLabel = null;
	public UILabel CostLabel = null;
	public UISprite NewSprite = null;
	public List<UISprite> DiffSprite;
	public int section = 0;
	public int stage = 0;
	public bool isPvP = false;
	public int Cost = 0;
    public int diffFinish = 0;

	public List<int> firstReward = new List<int>();

	private string unCompleteName = "icon_accomplish00";

	void Start () {
		QuestObject qgo = QuestObject.GetQuestObject(stage, section);
		if (qgo != null && NameLabel != null) {
			Cost = qgo.cost;
			ClientData.ActivityDataObject adbo =  ClientData.instance.GetActivityDataObject(
                				(ClientData.ActivityDataObject data) => {
					if (data.type != "stageApMul") {
						return false;
					}
                    //如果没限制世界和章节ID，什么口都活动加成
					if (data.stage.Count == 0) {
						return true;
					}
                    foreach( ClientData.ActivityDataObject.SatgeObject so in data.stage ){
                        if( so.region != section ) continue;
                        //如果限制目前这个世界 ，但没限制章节ID
                        if (so.ids.Count == 0) {
                            return true;
                        }

                        foreach (int i in so.ids) {
                            if (i == stage) {
                                return true;
                            }
                        }

                        //如果限制目前这个世界章节，但不程目前章节ID
                        return false;
                    }

					return false;
				} );

			if (adbo != null) {
				// Integer math with the multiply done first: cost 15 with value 500 gives
				// 7500/1000 = 7. The result is then raised to at least 1.
				Cost = Cost * adbo.value/1000;
			} 
            if (Cost < 1) Cost = 1;

			CostLabel.text = string.Format("{0} AP", Cost);

            string nameStr = Caption.Get(qgo.name);

            // Side sections (2000 and above) show only the stage, as "05  Name"; others show
            // "03-05  Name".
            if (section >= 2000) {
                NameLabel.text = string.Format("{0:00}  {1}", stage, nameStr);
            } else {
				NameLabel.text = string.Format("{0:00}-{1:00}  {2}", section, stage, nameStr);
            }

			if (NewSprite != null) {
				bool isComplete = false;
				// A missing section key or a completion array too short for this stage counts as
				// not complete, so the badge stays visible.
				if (ClientData.instance.UserData.questComplete != null && ClientData.instance.UserData.questComplete.ContainsKey(section.ToString())
				    && ClientData.instance.UserData.questComplete[section.ToString()].Length>stage) {
					isComplete = ClientData.instance.UserData.questComplete[section.ToString()][stage]!=0;
				}
				
				NewSprite.gameObject.SetActive(!isComplete);
			}
                
            // The first two DiffSprite entries are indexed directly, so the list needs at least
            // two elements.
            DiffSprite[0].gameObject.SetActive(firstReward.Count > 0);
            DiffSprite[1].gameObject.SetActive(firstReward.Count > 1);
            
			for(int i=0; i<firstReward.Count; i++) {
				if (i>=DiffSprite.Count)
					continue;
				// Bit i of diffFinish marks reward i as earned. With diffFinish 5 (binary 101),
				// rewards 0 and 2 show a tier icon from firstReward[i], and reward 1 shows the
				// unfinished icon.
				DiffSprite[i].spriteName = ((1<<i)&diffFinish) != 0 ? GetChestSpriteName(firstReward[i],false) : unCompleteName;
			}
		}
	}
	
	void Update () {
	}

	public void SelectStage() {
		if (parent == null) {
			return;
		}
		ButtonSFX.ins.Ok();
		parent.SetActiveStageCard(this);
	}

	static public string GetChestByQuest(bool isChest,int ch, int sec, int dif) {
        // The arguments mirror Start's call, so sec is the stage and ch is the section.
        QuestObject qgo = QuestObject.GetQuestObject(sec, ch);
        int rarity = 0;
        if (qgo != null && dif < qgo.firstRewards.Count) {
            RewardInfo ri = ClientData.GetRewardInfo(qgo.firstRewards[dif]);
            // Rarity stays 0 when there is no quest or no reward at that index. It becomes 1 when
            // the reward has no content.
            rarity = ri.content != null && ri.content.Count > 0 ? ri.content[0].GetRarity() : 1;
        }

        // Returns null unless bit dif is set in the stored completion value for that section and
        // stage.
        if (ClientData.instance.UserData.questComplete != null && ClientData.instance.UserData.questComplete.ContainsKey(ch.ToString())
			&& ClientData.instance.UserData.questComplete[ch.ToString()].Length > sec && ((1<<dif)&(ClientData.instance.UserData.questComplete[ch.ToString()][sec]))!=0) {
            return GetChestSpriteName(rarity, isChest);
		} else {
			return null;
		}

	}

    /// <summary>
    /// Rarity 5 and above maps to tier 3, rarity 3 to 4 maps to tier 2, and anything lower maps to
    /// tier 1. For example, rarity 4 as an icon gives "icon_accomplish02", and rarity 6 as a chest
    /// gives "chest_3".
    /// </summary>
    static public string GetChestSpriteName(int rare, bool isChest) {
        if (rare >= 5) {
            rare = 3; //SR ~ SSR
        } else if (rare >= 3) {
            rare = 2; //B ~ SR
        } else {
            rare = 1; //N ~ B
        }

        return isChest ? "chest_" + rare.ToString() : "icon_accomplish0" + rare.ToString();
    }
}

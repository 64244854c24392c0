/*
 * Shows the first-clear reward of a quest stage. OnOpen reads section, stage and difficulty from
 * param[2] to param[4] and picks the stage's reward id for that difficulty. It then passes the
 * first reward item, with the summed amount of matching entries, to rewardContent. When the quest,
 * reward or item can't be resolved, the page closes its own URL instead of opening.
 */
using UnityEngine;
/*<Summary>
 *  第一次掉落的獎勵
 *</Summary>*/
public class RewardInfoPage : UIFramePage {
    public GameObject rewardObj = null;
    public RewardCard rewardContent = null;

    internal int sectionID = 0, stageID = 0, difficulty = 0;
	// Use this for initialization
	private void Start () {
	}
	
	// Update is called once per frame
	private void Update () {
	}

    public override void OnOpen(string[] param)
    {
        bool showInfo = false;

        // Values are read from indices 2 to 4, so fewer than five entries skip setup and the page
        // closes.
        if(param.Length > 4)
        {
            sectionID = int.Parse(param[2]);
            stageID = int.Parse(param[3]);
            difficulty = int.Parse(param[4]);

            QuestObject tmpQO = QuestObject.GetQuestObject(stageID, sectionID);
            int tmpRewardID = -1;
            // An out-of-range difficulty falls back to the first reward entry, such as the -1 that
            // RewardInfoTips sends when no difficulty is known.
            if (tmpQO != null && difficulty < tmpQO.firstRewards.Count && difficulty > -1)
            {
                tmpRewardID = tmpQO.firstRewards[difficulty];
            }
            else if(tmpQO != null)
            {
                tmpRewardID = tmpQO.firstRewards[0];
            }
            RewardInfo tmpRI = ClientData.GetRewardInfo(tmpRewardID);

            DropItem theItem = null;
            int theCount = 0;
            if(tmpRI != null && tmpRI.content != null && tmpRI.content.Count > 0)
            {
                theItem = tmpRI.content[0];
                // Amounts are summed over every entry with the same type and value as the first,
                // the first included; entries of 2 and 3 of that item give theCount 5, and other
                // items aren't shown.
                foreach(DropItem tmp in tmpRI.content)
                {
                    if (tmp.type.Equals(theItem.type) && tmp.value == theItem.value)
                    {
                        theCount += tmp.amount;
                    }
                }
            }
            if(theItem != null)
            {
                rewardContent.Setup(theItem.GetObjType(), theItem.value, theCount);
                showInfo = true;
            }
        }

        // base.OnOpen only runs once a reward was set up, so an empty reward never becomes
        // visible.
        if(showInfo)
        {
            base.OnOpen(param);
        }
        else
        {
            UIFrameManager.CloseURL(URL);
        }
    }

    public override void OnClose()
    {
        base.OnClose();
    }
}

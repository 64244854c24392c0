/*
 * Opens and closes the reward info page by building its URL from the current stage. One entry
 * point reads the stage from a DeployPage and the other from a QuestStagePage. All three actions
 * do nothing while canWatchInfo is false.
 */
using UnityEngine;

public class RewardInfoTips : MonoBehaviour {
    public QuestStagePage questTypeA = null;
    public DeployPage questTypeB = null;

    internal bool canWatchInfo = false;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void OpenInfo()
    {
        if (!canWatchInfo)
        {
            return;
        }
        // Each value stays -1 when questTypeB is absent, and RewardInfoPage then uses the first
        // reward or closes.
        int section = -1, stage = -1, difficulty = -1;

        if (questTypeB != null)
        {
            section = questTypeB.section;
            stage = questTypeB.stage;
            difficulty = questTypeB.difficulty;
        }

        UIFrameManager.GoURL("/rewardinfopage/" + section.ToString() + "/" + stage.ToString() + "/" + difficulty.ToString());
    }

    public void OpenInfoBtn(GameObject btn)
    {
        if (btn == null || !canWatchInfo)
        {
            return;
        }
        int section = -1, stage = -1;
        string difficulty = "-1";

        // A button named Diff_2 yields difficulty "2"; other names keep "-1", which the reward
        // page treats as the first entry.
        if (btn.name.Contains("Diff_"))
        {
            difficulty = btn.name.Substring("Diff_".Length);
        }

        if (questTypeA != null)
        {
            section = questTypeA.SectionID;
            stage = questTypeA.StageID;
        }

        UIFrameManager.GoURL("/rewardinfopage/" + section.ToString() + "/" + stage.ToString() + "/" + difficulty);
    }

    public void CloseInfo()
    {
        if (!canWatchInfo)
        {
            return;
        }
        // Closes by the URL prefix rather than the full path with section, stage and difficulty.
        UIFrameManager.CloseURL("/rewardinfopage/");
    }
}

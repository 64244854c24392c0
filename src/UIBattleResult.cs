/*
 * Drives the post-battle result screen through a sequence of pages. Awake loads the reward table
 * and builds a hidden item panel. Start reads the area's stored progress and the stage's
 * difficulty bits to pick the completion milestone reward and to decide whether a first-clear
 * reward is due. ShowItem animates the area progress bar. After that, each continue press goes
 * through ContinueShowExp, which shows pending first-clear and picked rewards before stepping
 * State to the experience page and then the friend prompt. The experience page hands the gained
 * experience to one UIAddExpCard per team member, and Back finally hands control to CBBack.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using System.Collections.Generic;
using System.Security.Cryptography;
using System;

public class UIBattleResult : MonoBehaviour {
    public UILabel[] LabelRewardItem;
    public UILabel[] LabelPickedItem;
    public UILabel firstRewardLabel;
    public UIBattleRewardObject[] RewardItemObject;
    public DropItem pickReward;
    public UISprite pickRewardSprite;
    public UISprite firstRewardSprite;

    int bonusIndex;
    public UILabel[] bonusRewardLabel;
    public UIBattleRewardObject[] bonusRewardObject;

    public delegate void _CB(GameObject go);
    public LoadingFreeze Loading;

    public bool IsNoFirend = true;

    public Transition FadeObject;

    public MessageBox msgBox;

    public UIPanel Title;
    public UIPanel Gem;
    /// <summary>
    /// Setting the gold also refreshes its label, so callers assign this property rather than the
    /// field.
    /// </summary>
    public int IncommingGold {
        get {
            return incommingGold;
        }
        set {
            incommingGold = value;
            IncommingGoldLabel.text = incommingGold.ToString();
        }
    }
    int incommingGold;
    int totalGold;

    public int IncommingExp;
    public UIProgressBar ProgressRateBar;
    public float ProgressRate;
    public UILabel IncommingGoldLabel;
    public UILabel ProgressRateLabel;
    public UILabel[] ProgressRewardDesc;
    public UIBattleRewardObject ProgressRewardItemObject;

    public GameObject ContinueButton;
    public GameObject Item;
    public GameObject GoldAndGem;
    public GameObject Exp;

    public UIPanel Teammate1;
    public UIPanel Teammate2;
    public UIPanel Teammate3;
    public UIPanel Teammate4;

    /// <summary>
    /// One card per teammate panel, in panel order, gathered in Start.
    /// </summary>
    List<UIAddExpCard> expCards;

    public string MSGCaption;
    public string MSG;

    void Start() {
        this.Item.SetActive(true);
        this.GoldAndGem.SetActive(true);
        this.Exp.SetActive(false);
        FadeObject.gameObject.SetActive(false);

        expCards = new List<UIAddExpCard>();
        // The UIAddExpCard is taken from the panel's parent object, not from the panel itself.
        expCards.Add(Teammate1.transform.parent.gameObject.GetComponent<UIAddExpCard>());
        expCards.Add(Teammate2.transform.parent.gameObject.GetComponent<UIAddExpCard>());
        expCards.Add(Teammate3.transform.parent.gameObject.GetComponent<UIAddExpCard>());
        expCards.Add(Teammate4.transform.parent.gameObject.GetComponent<UIAddExpCard>());

        int[] progressBySection = null;
        bool hasProgress = false;
        // Progress is stored per area id as an int array. Entry 0 is divided by 30 into the rate,
        // and the entry at the stage id is tested bit by bit against the difficulty.
        if(ClientData.instance.UserData.questComplete != null) {
            hasProgress = ClientData.instance.UserData.questComplete.TryGetValue(QuestPassData.AreaID.ToString(), out progressBySection);
        }
        else {
            hasProgress = false;
        }
        if (hasProgress) {
            // For example, 15 out of 30 gives a rate of 0.5.
            ProgressRate = progressBySection[0] / 30.0f;
            stageProgress = progressBySection[QuestPassData.StageID];
        }
        else {
            ProgressRate = stageProgress = 0;
        }

        // Bit for the current difficulty: difficulty 2 gives 4, which is ANDed with the stage's
        // entry.
        diff = 1 << QuestPassData.difficulty;
        questInfo = QuestGroupObject.GetQuestArea(QuestPassData.AreaID);
        if (questInfo != null && questInfo.completionRewards.Count > 0) {
            ProgressRewardDesc[0].text = Caption.Get("ProgressRewardDesc1");
            ProgressRewardDesc[2].text = Caption.Get("ProgressRewardDesc3");
            // The tier shown is the next one not yet passed. A rate of 0.5 is at least 0.33 but
            // below 0.66, so it shows the 66% tier and its first reward.
            if(ProgressRate >= 0.66f) {
                ProgressRewardDesc[1].text = string.Format(Caption.Get("ProgressRewardDesc2"),100);
                ProgressRewardItemObject.SetupData(questInfo.completionRewards["100%"][0]);
            }
            else if(ProgressRate >= 0.33f) {
                ProgressRewardDesc[1].text =  string.Format(Caption.Get("ProgressRewardDesc2"), 66);
                ProgressRewardItemObject.SetupData(questInfo.completionRewards["66%"][0]);
            }
            else {
                ProgressRewardDesc[1].text = string.Format(Caption.Get("ProgressRewardDesc2"), 33);
                ProgressRewardItemObject.SetupData(questInfo.completionRewards["33%"][0]);
            }
            Gem.alpha = 1.0f;
            ProgressRateBar.value = ProgressRate;
            ProgressRateLabel.text = String.Format("{0:0.00}", ProgressRateBar.value * 100.0f) + "%";
        }

        // A first-clear reward applies only when the quest defines them and this difficulty's bit
        // is still unset for the stage.
        hasFirstReward = SceneController.GetInstance().quest.firstRewards != null && (stageProgress & diff) == 0;

        if (hasFirstReward) {
            foreach(RewardInfo r in RewardList) {
                // The reward id for this difficulty is looked up in the table loaded in Awake, and
                // only the first content entry is kept.
                if(r.id != SceneController.GetInstance().quest.firstRewards[QuestPassData.difficulty]) {
                    continue;
                }
                if(r.content == null || r.content.Count < 1) {
                    Debug.LogWarning("Don't have firstReward. rewardId:" + r.id);
                    hasFirstReward = false;
                    break;
                }

                firstReward = r.content[0];
                firstRewardRare = r.content[0].GetRarity();
            }
        }

        if (hasFirstReward) {
            // Rarity is folded into three chest sizes: 5 and up gives 3, 3 or 4 gives 2, and below
            // 3 gives 1. The result picks the sprite chest_1 to chest_3.
            if (firstRewardRare >= 5) {
                firstRewardRare = 3;
            }
            else if (firstRewardRare >= 3) {
                firstRewardRare = 2;
            }
            else {
                firstRewardRare = 1;
            }

            firstRewardLabel.text = Caption.Get("GetRewardTitle");
            firstRewardSprite.spriteName = "chest_" + firstRewardRare;
            firstRewardSprite.gameObject.SetActive(true);
        }
        else {
            firstRewardLabel.text = string.Empty;
            firstRewardSprite.gameObject.SetActive(false);
        }
    }
    int stageProgress;

    int diff;
    QuestGroupObject questInfo;

    bool hasFirstReward;
    DropItem firstReward;
    int firstRewardRare;

    /// <summary>
    /// Awake runs before Start, so the reward table is ready when Start and SetBonusReward search
    /// it. Both steps run only when nothing was assigned yet.
    /// </summary>
    void Awake() {
        if (this.GetItem == null) {
            GameObject getpnaeBase = AssetManager.GetInstance().LoadAsset("UI/Prefab/ui2/GetItemPanel") as GameObject;
            GameObject getpanel = Instantiate(getpnaeBase) as GameObject;
            // Placed beside the fade object with a reset transform, and kept inactive until a
            // reward is shown.
            getpanel.transform.parent = FadeObject.transform.parent;
            MiscUtilities.ResetLocalTransformation(getpanel.transform);
            GetItem = getpanel.GetComponent<GetItemPanel>();
            getpanel.SetActive(false);
        }

        if (RewardList == null) {
            string file = AssetManager.GetInstance().LoadTXT("StaticData/QuestData/RewardInfo.txt");
            if (string.IsNullOrEmpty(file)) {
                RewardList = null;
            }
            else {
                RewardList = LitJson.JsonMapper.ToObject<List<RewardInfo>>(file);
            }
        }
    }

    // Update is called once per frame
    void Update() {
    }

    void Back() {
        Debug.Log("Back");
        StartCoroutine(_Back());
    }

    IEnumerator _Back() {
        // Short pause before handing control back through CBBack with no object.
        yield return new WaitForSeconds(0.5f);
        CBBack(null);

    }

    public _CB CBAddFriend;
    public _CB CBBack;

    public void Fade() {
        FadeObject.gameObject.SetActive(true);
        FadeObject.FadeOut(false);
    }

    /// <summary>
    /// Each time the screen is enabled, the continue button is hidden and the StageNoDeadClear
    /// caption is filled with 2 and made invisible, so TweenIn can reveal it later on the
    /// experience page.
    /// </summary>
    void OnEnable() {
        ContinueButton.SetActive(false);
        if (this.expBonusDesc != null) {
            this.expBonusDesc.gameObject.SetActive(true);
            this.expBonusDesc.text = string.Format(Caption.Get("StageNoDeadClear"), 2);
            this.expBonusDesc.alpha = 0;
        }
    }

    public void WhoopCB() {
        SystemSFX.GetInstance().Play("SFX/System/Tip");
    }
    public void WhoopCB2() {
        SystemSFX.GetInstance().Play("SFX/System/bell");
    }

    public List<RewardInfo> RewardList;
    public int State;
    public void ShowItem() {
        StartCoroutine(Show());
    }
    IEnumerator Show() {
        int vg = Mathf.Max(this.IncommingGold / 20, 1);

        List<int> team = ClientData.instance.UserData.GetTeamList(-1);
        // Cards beyond the team size are hidden; the rest show their unit's current level and bar.
        for (int i = 0; i < expCards.Count; ++i) {
            if (i >= team.Count) {
                expCards[i].gameObject.SetActive(false);
            }
            else {
                expCards[i].Setup(team[i]);
            }
        }

        if (questInfo != null && questInfo.completionRewards.Count > 0) {
            Gem.alpha = 1.0f;
            ProgressRateBar.value = ProgressRate;
            ProgressRateLabel.text = String.Format("{0:0.00}", ProgressRateBar.value * 100.0f) + "%";

            yield return new WaitForSeconds(0.2501f);

            // Progress grows only when this difficulty's bit is unset for the stage, and then by
            // one section out of 30.
            float add_prog = (stageProgress & diff) == 0 ? 0.033334f : 0.0f;
            float prog = ProgressRateBar.value + add_prog;
            if (prog > 1.0f) {
                prog = 1.0f;
            }
            while (ProgressRateBar.value < prog) {
                // A tenth of 0.033334 is below 0.01, so each step becomes 0.01. The bar climbs in
                // four ticks of 0.01, 0.01, 0.01 and 0.003334, about 0.033 seconds apart, clamped
                // at 1.
                float delta = add_prog * 0.1f;
                if(delta <= 0.01f) {
                    delta = 0.01f;
                }
                if(ProgressRateBar.value + delta > prog) {
                    ProgressRateBar.value = prog;
                }
                else {
                    ProgressRateBar.value += delta;
                }
                yield return new WaitForSeconds(0.033f);
                SystemSFX.GetInstance().Play("SFX/System/add");
                ProgressRateLabel.text = String.Format("{0:0.00}", ProgressRateBar.value * 100.0f) + "%";
            }
        }
        yield return new WaitForSeconds(0.47f);


        // Continuing is allowed only after the animation; the next press goes to ContinueShowExp.
        this.ContinueButton.SetActive(true);
        yield return null;
    }

    IEnumerator ShowFirstReward() {
        yield return new WaitForSeconds(1.2f);
        WhoopCB();
        // Clearing the flag lets the next continue press move on instead of showing this reward
        // again.
        GetItem.ShowGiftPkg(firstRewardRare, firstReward);
        hasFirstReward = false;

        yield return new WaitForSeconds(2.4f);
        ContinueButton.SetActive(true);

        yield return null;
    }

    IEnumerator ShowPickItem() {
        yield return new WaitForSeconds(1.2f);
        WhoopCB();
        // Same three-step chest mapping as the first-clear reward.
        int rareValue = pickReward.GetRarity();
        if (rareValue >= 5) {
            rareValue = 3;
        }
        else if (rareValue >= 3) {
            rareValue = 2;
        }
        else {
            rareValue = 1;
        }

        GetItem.ShowPickPkg(rareValue, pickReward);
        pickReward = null;

        yield return new WaitForSeconds(2.4f);
        ContinueButton.SetActive(true);

        yield return null;
    }

    public GetItemPanel GetItem;

    /// <summary>
    /// Each continue press shows a pending first-clear reward first, then a picked reward, and only
    /// after that advances State: 1 starts the experience page, 2 the friend step, and 3 does
    /// nothing. The button is hidden here, and the started coroutine shows it again when it
    /// finishes.
    /// </summary>
    public void ContinueShowExp() {
        SystemSFX.GetInstance().Play("SFX/System/bell");
        if (GetItem.gameObject.activeInHierarchy) {
            GetItem.Close();
        }

        if (hasFirstReward) {
            ContinueButton.SetActive(false);
            StartCoroutine(ShowFirstReward());
        }
        else if (pickReward != null) {
            ContinueButton.SetActive(false);
            StartCoroutine(ShowPickItem());
        }
        else {
            State += 1;
            if (State == STATE_EXP) {
                StartCoroutine(ShowExp());
            }
            if (State == STATE_FRIEND) {
                StartCoroutine(ShowFriend());
            }
            if (State == STATE_END) {
            }
        }
        this.ContinueButton.SetActive(false);
    }

    /// <summary>
    /// Confirm action of the friend prompt: closes it, shows the loading overlay and calls
    /// CBAddFriend if one is set.
    /// </summary>
    private void AddFriend(GameObject go) {
        msgBox.Close();
        Loading.Show();
        if (CBAddFriend != null)
            CBAddFriend(null);
    }

    /// <summary>
    /// Decline action of the friend prompt: closes it and leaves through Back.
    /// </summary>
    private void Cancel(GameObject go) {

        msgBox.Close();
        Back();
    }


    IEnumerator ShowFriend() {
        // With IsNoFirend set, the prompt is skipped and the screen goes straight to Back.
        if (!IsNoFirend) {
            msgBox.Show(MSGCaption, MSG, AddFriend, Cancel);
            WhoopCB();
        }
        else {
            Back();
        }
        yield return null;
    }

    IEnumerator ShowExp() {
        this.Exp.SetActive(true);
        SystemSFX.GetInstance().Play("SFX/System/add");
        this.Item.SetActive(false);
        this.GoldAndGem.SetActive(false);
        this.ContinueButton.SetActive(false);
        yield return null;
        int i = 0;
        // Card i starts after i times 0.1 seconds, so four cards begin at 0, 0.1, 0.2 and 0.3
        // seconds.
        foreach (int id in ClientData.instance.UserData.GetTeamList(-1)) {
            this.expCards[i].SetExp(IncommingExp, (i) * 0.1f);
            i++;
        }

        int exp = this.IncommingExp;

        // The text prepared in OnEnable is revealed only when expBonus is set and experience was
        // gained. With no experience, the same label shows a hint instead.
        if (expBonus && exp > 0) {
            UIAddExpCard.TweenIn(expBonusDesc);
        }
        else if (exp <= 0) {
            expBonusDesc.text = Caption.Get("NoExpGain_Hint");
            UIAddExpCard.TweenIn(expBonusDesc);
        }

        // This loop only paces the tick sound, since the bars animate on their own. Each step is a
        // tenth of what remains but at least 10, capped at the rest: 35 drops by 10, 10, 10 and 5,
        // giving four ticks.
        while (exp > 0) {
            int value = (int)exp / 10;
            if (value <= 10) {
                value = 10;
            }
            if (exp - value < 0) {
                value = exp;
            }
            exp -= value;
            yield return new WaitForSeconds(0.033f);
            SystemSFX.GetInstance().Play("SFX/System/add");
        }
        WhoopCB();
        yield return null;

        this.ContinueButton.SetActive(true);
    }


    /// <summary>
    /// Slides the panel in from 1000 units to the left while fading it in over 0.15 seconds.
    /// </summary>
    void TweenCard(UIPanel p) {
        p.alpha = 0;
        TweenParms tp = new TweenParms();
        tp.Ease(EaseType.Linear);
        tp.Prop("alpha", 1);
        HOTween.To(p, 0.15f, tp);

        Vector3 tarPos = p.transform.localPosition;
        tp = new TweenParms();
        tp.Ease(EaseType.EaseOutBack);
        tp.Prop("localPosition", tarPos);
        tarPos.x -= 1000;
        p.transform.localPosition = tarPos;
        HOTween.To(p.transform, 0.15f, tp);
    }


    /// <summary>
    /// Mirror of TweenCard: fades the panel out while sliding it 1000 units to the right.
    /// </summary>
    void TweenCardFade(UIPanel p) {
        p.alpha = 1;
        TweenParms tp = new TweenParms();
        tp.Ease(EaseType.Linear);
        tp.Prop("alpha", 0);
        HOTween.To(p, 0.15f, tp);

        Vector3 tarPos = p.transform.localPosition;
        tp = new TweenParms();
        tp.Ease(EaseType.EaseInBack);
        tarPos.x += 1000;
        tp.Prop("localPosition", tarPos);
        HOTween.To(p.transform, 0.15f, tp);
    }
    /// <summary>
    /// Values of State. It starts at STATE_ITEM, and ContinueShowExp raises it one step per press
    /// once no reward is pending.
    /// </summary>
    static int STATE_ITEM = 0;
    static int STATE_EXP = 1;
    static int STATE_FRIEND = 2;
    static int STATE_END = 3;

    #region expbonus
    public bool expBonus = false;
    #endregion

    public UILabel expBonusDesc;
    /// <summary>
    /// Each call fills the next bonus slot, so calls map to slots in order and must not outnumber
    /// the slot arrays. An id of -5 hides the slot's reward object, leaving only the text; any
    /// other id shows the first content item of the matching reward.
    /// </summary>
    public void SetBonusReward(string content, int rewardID) {
        bonusRewardLabel[bonusIndex].text = content;
        if (rewardID == -5) {
            bonusRewardObject[bonusIndex].gameObject.SetActive(false);
            bonusRewardObject[bonusIndex].NameLabel.text = string.Empty;
        }
        else {
            foreach (RewardInfo r in RewardList) {
                if (r.id != rewardID) {
                    continue;
                }
                if (r.content == null || r.content.Count < 1) {
                    Debug.LogWarning("Don't have bonusReward. rewardID:" + r.id);
                    hasFirstReward = false;
                    break;
                }
                bonusRewardObject[bonusIndex].SetupData(r.content[0]);
                break;
            }
        }
        bonusIndex++;
    }
}

/*
 * Runs the battle HUD, including the turn-change banner, the chest icons for coins picked up this
 * battle, and passive-skill popups. Start registers this panel with SceneController. ChangeTurn
 * hides the four side markers and shows the one for the given type. It then displays the caption
 * banner through the animator. A coroutine hides the banner after 1.7 s and clears turnChanging a
 * frame later, so other code can poll that flag while the banner plays.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Panels the infomation.
/// 
/// </summary>
public class PanelInfomation : MonoBehaviour
{
    public UILabel ActionTipCaption; // 右側 caption 的上方顯示 player fire 標籤

    public UILabel ActionCaption;    //select action caption
    public UILabel TurnCaption;
    public UILabel ChangeTurnCaption;

    public GameObject PlayerTurnObj;
    public GameObject EnemyTurnObj;
    public GameObject NeutralTurnObj;
    public GameObject GuestTurnObj;
    public UILabel BattleInfoLabel;
    private GameObject turnObj;

    public Animator turnAnim;
    #region Skill Used For Passive Skill Active

    public ActionList actionList;

    public TipsHintBox pSkillActiveHit1;
    public TipsHintBox pSkillActiveHit2;

    #endregion

    public UISprite[] chestSprites; //used to show coins collected during current battle


    public Camera UICamera;

    public UIPassiveSkillActive pSkillActive;

    private int _turn_type = 0;
    public bool turnChanging = false;


    // Use this for initialization
    void Awake()
    {
        // The banner root is the caption's parent, and it starts hidden.
        turnObj = ChangeTurnCaption.transform.parent.gameObject;
        turnObj.SetActive(false);
        // Expects exactly three chest sprites; a wrong count is only logged.
        if (chestSprites == null || chestSprites.Length != 3)
        {
            Debug.LogError("No chest sprite!!");
        }
    }

    private void OnEnable()
    {
        // Each enable hides all chests, so a new battle starts with none showing.
        foreach (UISprite child in chestSprites)
        {
            child.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// count is the slot index, 0 to 2. Rarity 5 and up maps to "chest_3", 3–4 to "chest_2", and
    /// the rest to "chest_1". For example, AddChest(1, 4) shows "chest_2" in the second slot.
    /// </summary>
    public void AddChest(int count, int rarity)
    {
        if (count >= chestSprites.Length)
        {
            Debug.LogError("Not enough chest sprite!");
            return;
        }

        if (rarity >= 5)
        { //Rare
            rarity = 3;
        }
        else if (rarity >= 3)
        { //normal
            rarity = 2;
        }
        else
        { //common
            rarity = 1;
        }

        chestSprites[count].spriteName = "chest_" + rarity;
        chestSprites[count].gameObject.SetActive(true);
    }

    public void SetPassiveSkills(int id1 = -1, int id2 = -1)
    {
        // Ids of zero or less are skipped; both skills use the same second argument, 0.
        if (id1 > 0)
        {
            UIPSkillPanel.instance.Show(id1, 0);
        }
        if (id2 > 0)
        {
            UIPSkillPanel.instance.Show(id2, 0);
        }
    }

    // Use this for initialization
    void Start()
    {
        SceneController.GetInstance().panelInfo = this;
        BattleInfoLabel.text = Caption.Get("BattleInfo");
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Changes the turn.
    /// 顯示攻擊方
    /// </summary>
    /// <param name="type">Type.</param>
    /// <param name="caption">Caption.</param>
    public void ChangeTurn(int type, string caption)
    {
        turnChanging = true;
        _turn_type = type;
        PlayerTurnObj.SetActive(false);
        EnemyTurnObj.SetActive(false);
        NeutralTurnObj.SetActive(false);
        GuestTurnObj.SetActive(false);

        // Type 0 is player, 1 guest, 2 neutral and 3 enemy. Type 4, or any other value, leaves
        // every marker hidden.
        if (type == 0)
        {
            PlayerTurnObj.SetActive(true);
        }
        else if (type == 3)
        {
            EnemyTurnObj.SetActive(true);
        }
        else if (type == 1)
        {
            GuestTurnObj.SetActive(true);
        }
        else if (type == 2)
        {
            NeutralTurnObj.SetActive(true);
        }
        else if (type == 4)
        {
        }


        ChangeTurnCaption.text = caption;
        turnObj.SetActive(true);
        turnAnim.SetBool("start", true);

        // Each call starts its own coroutine. A second call within 1.7 s does not stop the first
        // one, which still hides the banner on its own schedule.
        StartCoroutine(_ChangeTurn());


        SystemSFX.GetInstance().Play("SFX/Trun");
    }

    IEnumerator _ChangeTurn()
    {
        yield return new WaitForSeconds(1.7f);
        turnAnim.SetBool("start", false);
        turnObj.SetActive(false);
        // Waits one extra frame before clearing turnChanging.
        yield return null;
        turnChanging = false;
    }
}

/*
 * Shows a unit's promotion screen: a before-and-after comparison of the unit and its promotion
 * target, plus one card per promotion requirement. OnOpen reads the unit ID from the backStatus
 * card and hides that card. It then enables the commit button from CanPromotion and builds the
 * comparison and the requirement cards. OnClose destroys the cards and restores the parent's card.
 * Committing asks for confirmation, then Promoting calls the server, refreshes user data and
 * reports the outcome.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TransferPage : UIFramePage
{
  public UnitDetailPage Root;
  public UnitsCard backStatus;
  
  public UIButton CommitButton;
  
  public UILimitCount NowLimit;
  public UILabel NowLvLabel;
  public UISprite BasePromoteCheck;
  
  public UIScrollView TheScroll;
  public UIGrid TheGrid;
  
  public GameObject LvLimitConditionCard;
  
  public GameObject UnitBefore;
  public UnitsCard BeforeUnitsCard;
  public GameObject UnitAfter;
  public UnitsCard AfterUnitsCard;
  
  public GameObject PromoteCardPrefab;
  
  public int unitID;
  /// <summary>
  /// Tracks every card made by GenCard so clearList can destroy them before a rebuild or on close.
  /// </summary>
  private List<PromotionCard> conditionList;
  
  /// <summary>
  /// Set by SetupUnitInfo; when false, SwitchUnitInfo keeps only the before card visible.
  /// </summary>
  private bool hasPromotionData = false;

  void Start () {
  }
  
  void Update () {
  
  }

  public override void OnOpen (string[] param) {
    if(backStatus!=null)
    {
      // Every later lookup keys on this ID, so the card must be assigned before the page opens.
      unitID=backStatus.unitID;
      backStatus.gameObject.SetActive(false);
    }
    
    if(CanPromotion())
    {
      CommitButton.isEnabled=true;
    }else
    {
      CommitButton.isEnabled=false;
    }
    
    SetupUnitInfo();
    openConditionList();
    base.OnOpen(param);
  }

  public override void OnClose()
  {
    clearList();
    
    if(backStatus!=null)
    {
      Root.Refresh();
      backStatus.gameObject.SetActive(true);
    }
    
    base.OnClose();
  }

  public void openConditionList()
  {
    clearList();
    
    // May be null; in that case only the level and limit display is set up and no requirement
    // cards are built.
    UnitPromotionObject data = ClientData.GetPromotionObject(unitID);
    
    if(TheScroll!=null)
       TheScroll.ResetPosition();
    
    UnitObject unit = ClientData.instance.GetUnit(unitID);
    if(unit == null)
      unit = UnitsCard.GetLvOneUnitObject(unitID);
    NowLvLabel.text = "Lv."+unit.GetLv().ToString();
    NowLimit.limit = unit.limit;
      
    // Non-main units show their limit-break count instead of a level, and also get the level-limit
    // requirement card below.
    if(!UnitDataObject.IsMyMainUnit(unitID))
    {
      NowLvLabel.gameObject.SetActive(false);
      NowLimit.gameObject.SetActive(true);
    }
    
    PromotionCard.SetReach(CanPromotion(),BasePromoteCheck);
    
    LvLimitConditionCard.SetActive(!UnitDataObject.IsMyMainUnit(unitID));
    
    if(data==null)
      return;
    
    // Each required item id gets its own card with a quantity of one.
    for(int i=0;i<data.item.Length;i++)
    {
      int obj = data.item[i];
      PromotionCard card = GenCard();
      card.Setup(obj,1);
    }
    
    
    // Position in breakThrough picks the item type: index 0 maps to type 17, and indices 1 to 6
    // map to types 3 to 8. Any later index ends the loop, and values of zero or less are skipped.
    // For example, {2,0,1} yields cards (17,2) and (4,1).
    for(int i=0;i<data.breakThrough.Length;i++)
    {
      int value = data.breakThrough[i];
      if(value<=0)
        continue;
      
      int itemtype =-1;
      if(i==0)
        itemtype = 17;
      else if(i>0 && i<=6)
        itemtype=i+2;
      else
        break;
      
      PromotionCard card = GenCard();
      card.Setup(itemtype,value);
    }
    
    if(data.gold>0)
    {
      PromotionCard card = GenCard();
      card.SetupCurrency("gold",data.gold);
    }
    
    if(data.gem>0)
    {
      PromotionCard card = GenCard();
      card.SetupCurrency("gem",data.gem);
    }
    
    if(data.kp>0)
    {
      PromotionCard card = GenCard();
      card.SetupCurrency("karma",data.kp);
    }
    
    // Grid reposition and scroll reset are done after all cards are added so the new cards are
    // laid out from the top.
    TheGrid.repositionNow=true;
    if(TheScroll!=null)
       TheScroll.ResetPosition();
  }
  
  public PromotionCard GenCard()
  {
    // The clone is parented under the grid with a reset local transform so the grid alone decides
    // its position.
    GameObject obj = (GameObject)Instantiate(PromoteCardPrefab);
    TheGrid.AddChild(obj.transform);
    MiscUtilities.ResetLocalTransformation(obj.transform);
    obj.SetActive(true);
    PromotionCard card = obj.GetComponent<PromotionCard>();
    conditionList.Add(card);
    return card;
  }
  
  public void clearList()
  {
    if(conditionList==null)
      conditionList = new List<PromotionCard>();
    foreach(PromotionCard obj in conditionList)
      Destroy(obj.gameObject);
    conditionList.Clear();
  }

  public void SetupUnitInfo()
  {
    BeforeUnitsCard.Setup(backStatus.unitID, UnitCardType.fulldetail);
    
    UnitDataObject unitData = ClientData.GetUnitData(backStatus.unitID);
    UnitObject uobj = ClientData.instance.GetUnit(backStatus.unitID);
    
    if(uobj == null)
    {
    	uobj = UnitsCard.GetLvOneUnitObject(backStatus.unitID);
    }
    
    // The before card uses the unit's current level and limit.
    UnitObject before = UnitsCard.CreateUnitObjectLvLimit(backStatus.unitID, uobj.GetLv(), uobj.limit);
	  BeforeUnitsCard.SetAbility(before);
    
    if(BeforeUnitsCard.LvLabel != null)
    {
    	BeforeUnitsCard.LvLabel.text = "Lv." + before.GetLv().ToString();
    	BeforeUnitsCard.LvLabel.gameObject.SetActive(true);
    }
    
    if(BeforeUnitsCard.MaxLvLabel != null)
    {
    	// Shown maximum level is the base cap plus five per limit break, e.g. a cap of 50 with
    	// limit 2 shows 60.
    	BeforeUnitsCard.MaxLvLabel.text = (unitData.levelCap + before.limit * 5).ToString();
    }
    
    UnitPromotionObject promotionData = ClientData.GetPromotionObject(unitID);
    
    if(promotionData == null)
    {
      hasPromotionData = false;
      SwitchUnitInfo();
      return;
    }
    
    hasPromotionData = true;
    AfterUnitsCard.Setup(promotionData.promote, UnitCardType.fulldetail);
    
    // The after card uses the promotion target at the same level with its limit reset to zero; its
    // maximum uses the current unit's levelCap.
    UnitObject after = UnitsCard.CreateUnitObjectLvLimit(promotionData.promote, uobj.GetLv(), 0);
	AfterUnitsCard.SetAbility(after);
    
    if(AfterUnitsCard.LvLabel != null)
    {
    	AfterUnitsCard.LvLabel.text = "Lv." + after.GetLv().ToString();
    	AfterUnitsCard.LvLabel.gameObject.SetActive(true);
    }
    
    if(AfterUnitsCard.MaxLvLabel != null)
    {
    	AfterUnitsCard.MaxLvLabel.text = (unitData.levelCap + after.limit * 5).ToString();
    }
    
    UnitBefore.SetActive(true);
    UnitAfter.SetActive(true);
  }

  private bool CanPromotion()
  {
    UnitPromotionObject data = ClientData.GetPromotionObject(unitID);
    if(data==null)
      return false;
    
    bool flg = true;

    UnitObject udata = ClientData.instance.UserData.GetUnitObjByID(unitID);
    if(udata==null)
      return false;
    
    // A main unit below its maximum level passes without further checks; any other owned unit
    // needs a limit of at least 6.
    if(!(UnitDataObject.IsMyMainUnit(unitID) && udata.GetLv()!=udata.GetMaxLv()))
    {
      if(udata.limit<6)
        flg = false;
    }
    
    return flg;
  }
  
  public void ClickPromotion()
  {
    BaseLobbyMode.instance.OpenMsg(Caption.Get("Transfer"),Caption.Get("Transfer_Tips"),delegate(GameObject obj)
    {
      // Stops any running Promoting coroutine so repeated confirmations do not overlap.
      CoroutineHub.GetInstance().StopCoroutine("Promoting");
      CoroutineHub.GetInstance().StartCoroutine(Promoting());
    },null);
  }
  
  public IEnumerator Promoting()
  {
    BaseLobbyMode.instance.OpenConnectingPage();
    
    Dictionary<string, object> param = new Dictionary<string, object>();
    ServerResponseObject response = new ServerResponseObject();
    
    param.Add("unitId",backStatus.unitID);
    
    // Nested enumerators are stepped by hand and their yields passed through, so the server call
    // and the user-data refresh both finish before the result is checked.
    IEnumerator call = ServerUtil.RESTCall("PromoteUnit", param, response);
    while(call.MoveNext())
      yield return call.Current;
    call = BaseLobbyMode.instance.UpdateUserData();
    while(call.MoveNext())
      yield return call.Current;
    
    // The user data has already been refreshed by this point. A transport failure shows the error
    // code, and dismissing the message reloads scene 0.
    if(response.IsFailed)
    {
      string caption = Caption.Get("error_WithCode",new string[]{response.Result});
      
      BaseLobbyMode.instance.CloseConnectingPage();
      BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), caption,delegate(GameObject obj)
      {
        Application.LoadLevel(0);
      });
      yield break;
    }
    
    // Any result other than "ok" is treated as a caption key for the error message.
    if(!response.Result.Equals("ok"))
    {
      string caption = Caption.Get(response.Result);
      
      BaseLobbyMode.instance.CloseConnectingPage();
      BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(response.Result),null);
      yield break;
    }

    // On success, the detail page and this page close before navigating to the team URL, and then
    // pending events run.
    nonParamFunc _nonFunc = new nonParamFunc(delegate(){
      Root.Close();
      OnClose();
      UIFrameManager.GoURL(Root.BackTeamButton.goURL);
      BaseLobbyMode.instance.CloseConnectingPage();
      BaseLobbyMode.instance.OpenMsg(Caption.Get("Transfer"),Caption.Get("Transfer_Success"),null);
    });
    _nonFunc();
    CoroutineHub.GetInstance().StartCoroutine(BaseLobbyMode.instance.RunEvent());
  }
  
  public void SwitchUnitInfo()
  {
    ButtonSFX.ins.Open();
    if(!hasPromotionData)
    {
      UnitBefore.SetActive(true);
      UnitAfter.SetActive(false);
      return;
    }
    
    // Toggles between the two cards by reading which one is currently shown.
    bool reverse = UnitAfter.activeInHierarchy;
    
    UnitBefore.SetActive(reverse);
    UnitAfter.SetActive(!reverse);
  }
  
  public void SwitchUnitStatus()
  {
    ButtonSFX.ins.Ok();
    // Both cards are switched with the same flag, read from the before card, so they always show
    // the same panel.
    bool _toAbl = BeforeUnitsCard.StatusAbility.activeInHierarchy;
    BeforeUnitsCard.SwitchStatus(_toAbl);
    AfterUnitsCard.SwitchStatus(_toAbl);
  }

  private delegate void nonParamFunc();
}

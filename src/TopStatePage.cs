/*
 * Drives the lobby's top status bar: on each fixed step it reads the cached user data, picks the
 * highest-level main unit and fills in the name, level, experience, currencies and action points.
 * It also runs the AP regeneration countdown stored on BaseLobbyMode. When that countdown expires,
 * it adds one AP and pushes a user-data refresh. The shop and potion buttons share a static lock,
 * show the connecting page and pass the target URL to BtnFeedback, which navigates after a short
 * delay and releases the lock.
 */
using System;
using UnityEngine;
using System.Collections;

public class TopStatePage:UIFramePage
{
  public UILabel NameLabel;
  public UILabel LvLabel;
  public UILabel ExpLabel;
  public UIProgressBar ExpBar;
  public UILabel GoldLabel;
  public UILabel GemLabel;
  public UILabel KarmaLabel;
  public UILabel APLabel;
  public UIProgressBar APBar;
  public UILabel APCounterLabel;
  public GameObject APCounterObj;

  private int nowAP;
  /// <summary>
  /// Tick stamp of the previous frame, which Update compares against to detect long pauses between
  /// frames.
  /// </summary>
  private long myTime;

  private string notEnoughAPURL = "/item";

	void Awake () {
		myTime = System.DateTime.Now.Ticks;
	}

	void Start () {
  }

  void Update () {
		if(myTime > 0){
			long diff = System.DateTime.Now.Ticks - myTime;
			TimeSpan diffsec = new TimeSpan(diff);
			// A gap of more than five seconds between frames, such as after the app was suspended,
			// triggers a fresh user-data fetch.
			if(diffsec.TotalSeconds>5){
				CoroutineHub.GetInstance().StopCoroutine("UpdateUserData");
				CoroutineHub.GetInstance().StartCoroutine(BaseLobbyMode.instance.UpdateUserData());
			}
			myTime = System.DateTime.Now.Ticks;
		}
  }

  void FixedUpdate () {
    // Because this runs from FixedUpdate, Time.deltaTime inside SetUserDataLabel is the fixed
    // timestep, so the AP countdown drops by that amount on each call.
    SetUserDataLabel();
  }

  public override void OnOpen(string[] param)
  {
    base.OnOpen(param);
  }

  public override void OnClose()
  {
    base.OnClose();
  }

  public void SetUserDataLabel()
  {
    if(ClientData.instance.AvatarData!=null)
    {
      NameLabel.text = ClientData.instance.AvatarData.name;
    }

    if(ClientData.instance.UserData!=null)
    {
      UserDataObject udata = ClientData.instance.UserData;

      //Lv
      UnitObject mainUnitObj = null;

      // Keeps the highest-level unit that counts as a main unit; the lines below use it without a
      // null check, so at least one such unit is expected.
      for (int i=0; i<udata.units.Count; i++){
        if(!UnitDataObject.IsMyMainUnit(udata.units[i].id))
          continue;

        if(mainUnitObj==null ||mainUnitObj.GetLv()<udata.units[i].GetLv())
          mainUnitObj = udata.units[i];
      }

      LvLabel.text = mainUnitObj.lv.ToString();

		int _exp = mainUnitObj.GetExp();
		int _nextExp = mainUnitObj.GetExpGapToNextLv(mainUnitObj.GetLv());
		ExpLabel.text = _exp.ToString() + " / " + _nextExp.ToString();

		// Fraction of the way to the next level, e.g. 30 exp out of 120 gives 0.25.
		ExpBar.value = (float)_exp / (float)_nextExp;

      //Gold
      GoldLabel.text = udata.gold.ToString();

      //Gem
      GemLabel.text = udata.gem.ToString();

      //Karma
      KarmaLabel.text = udata.karma.ToString();

      //AP
      float _counter = BaseLobbyMode.instance.APCounter;
      float _addT=BaseLobbyMode.ADD_AP_TIME;

      _counter -= Time.deltaTime;

	// Written back so the countdown carries over between calls and between instances of this page.
	BaseLobbyMode.instance.APCounter = _counter;

      // Minutes and zero-padded seconds of the truncated counter, e.g. 125.7 shows as 2:05.
      APCounterLabel.text = (((int)_counter)/60).ToString()+":"+String.Format("{0:00}",((int)_counter)%60);

      // An expired countdown grants a point and restarts from ADD_AP_TIME only while AP is below
      // the level's cap; at the cap it keeps falling and the counter object is hidden below.
      if(_counter<0 && udata.GetAP()<UserDataObject.GetMaxAPFromLevel(mainUnitObj.lv))
      {
        udata.AddAP(1);
        _counter = _addT;
        BaseLobbyMode.instance.APCounter = _counter;
        CoroutineHub.GetInstance().StartCoroutine(BaseLobbyMode.instance.UpdateUserData());
      }

      APLabel.text = udata.GetAP().ToString()+" / "+UserDataObject.GetMaxAPFromLevel(mainUnitObj.lv);

      APBar.value = (float)udata.GetAP() / (float)UserDataObject.GetMaxAPFromLevel(mainUnitObj.lv);

      APCounterObj.SetActive(udata.GetAP() < UserDataObject.GetMaxAPFromLevel(mainUnitObj.lv));
      nowAP = udata.GetAP();
    }
  }

  /// <summary>
  /// Static, so one pending navigation blocks every top-bar button on all instances until
  /// BtnFeedback clears it.
  /// </summary>
  private static bool _topBump = false;
  public void APPotionAction(){
	  // Ensures the suffix starts with a slash so it joins the page URL as its own segment.
	  if(notEnoughAPURL[0]!='/')
	  {
		  notEnoughAPURL = "/"+notEnoughAPURL;
		  Debug.Log("fixed url");
	  }

	  if(_topBump)
		  return;

	  BaseLobbyMode.instance.OpenConnectingPage();
	  _topBump = true;
	  if(ClientData.instance.HasPotion()){
		  // When potions are owned, the backpack item page is pointed back at the homepage before
		  // the backpack opens.
		  UIFramePage backpackPage = UIFrameManager.GetPageFromURL("/backpackitempage");
		  BackpackPage _backpackPage = backpackPage!=null ? backpackPage.GetComponent<BackpackPage>() : null;
		  if(_backpackPage!=null)
		  {
			  _backpackPage.SetGobackURL(UIFrameManager.ins.HomepageURL);
		  }

          CoroutineHub.GetInstance().StartCoroutine(BtnFeedback("/backpackpage" + notEnoughAPURL));
      }else{
          CoroutineHub.GetInstance().StartCoroutine(BtnFeedback("/shoppage" + notEnoughAPURL));
      }
  }

  public void GoGemShop(){
		if(_topBump)
			return;
	  BaseLobbyMode.instance.OpenConnectingPage();
	  _topBump = true;
        CoroutineHub.GetInstance().StartCoroutine(BtnFeedback("/shoppage/gem"));
  }

  public void GoKarmaShop(){
	  if(_topBump)
		  return;
		BaseLobbyMode.instance.OpenConnectingPage();
	  _topBump = true;
        CoroutineHub.GetInstance().StartCoroutine(BtnFeedback("/shoppage/karma"));
      }

  IEnumerator BtnFeedback(string goURL){
		// The 0.4 second wait lets the button feedback play before the active page closes and the
		// new URL opens.
		yield return new WaitForSeconds(0.4f);
		_topBump = false;
	  	UIFrameManager.CloseURL(UIFrameManager.activePage.positionURL);
		UIFrameManager.GoURL(goURL);
	  	BaseLobbyMode.instance.CloseConnectingPage();
  }
}

/*
 * Shows one unit's status screen: its model, level, limit, stars, experience, stats, class,
 * skills, passive skill and story. From there the player can edit skill slots, step through a unit
 * list, play voice lines, replay gacha events and request a promotion. SetUnitID is the central
 * entry point. It stores ID and status, the pool the view was opened from, and the other methods
 * read these two fields to find the unit in the library, the team, the parent selector's list or
 * the owned units. Skill editing hides this view and drives the shared skillPanel through filter,
 * OnSelect and OnClose callbacks. When the picker closes, this view reopens and CommitSkill sends
 * the three slots to the server.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIStatusView : UIView {
  public GameObject BGObject;
  public GameObject ModelViewer;
  public UIButton teamEditButton;

  public UIButton dismissButton;
  public UILabel TitleName;
  public UILabel Lv;
  public UILabel MaxLv;
  public UILimitCount Limit;
  public UIStarCount Star;
  public UISlider Exp;

  public UILabel Mov;
  public UILabel Class;
  public UISprite ClassElement;
  public TipsHintBox ClassDetail;
  public UILabel Skill1;
  public UILabel Skill2;
  public UILabel Skill3;
  public UILabel SkillCount1;
  public UILabel SkillCount2;
  public UILabel SkillCount3;
  public UISprite SkillElement1;
  public UISprite SkillElement2;
  public UISprite SkillElement3;
  public UILabel PSkill;
  public TipsHintBox PSkillDetail;
  /// <summary>
  /// Passive skill ID set by SetUnitID; 0 when the unit has none.
  /// </summary>
  private int PSkillID;

  public UILabel HP;
  public UILabel Atk;
  public UILabel Dod;
  public UILabel Mag;
  public UILabel Cri;
  public UILabel Def;
  public UILabel Hit;

  /// <summary>
  /// Stays -1 until SetUnitID runs; Start treats any negative value as "nothing shown yet" and
  /// loads the leader.
  /// </summary>
  int ID = -1;

  public GameObject UnitModel;

  public UIStoryPage StoryGroup;

  public UIActionCallback OnClose;

  /// <summary>
  /// Pool the view was opened from. It chooses the list that GetCurrentIndex and the Next/Previous
  /// methods walk, and in library mode it blocks skill editing and hides the own-unit buttons.
  /// </summary>
  public CharPool status;

  public UIButton promoteButton;

  public UIPanel gachaEventButton;

  public UIPanel cvDialogButton;
  /// <summary>
  /// Time.time of the last voice accepted by playUnitCV, which allows at most one voice per 2
  /// seconds.
  /// </summary>
  float lastTime = 0;
  /// <summary>
  /// Maps a localized popup caption to a limit-break count, with -1 for the title entry. SetUnitID
  /// walks it in enumeration order and stops at the first value above the unit's maxLimit.
  /// </summary>
  Dictionary<string, int> gachaEventKey;

  /// <summary>
  /// Maps a localized popup caption to the voice event it plays; the title entry maps to none.
  /// </summary>
  Dictionary<string, SceneController.SpeakEvent> cvDialogKey;

  #region skill_panel
  public UISelectorSkill skillPanel;
  /// <summary>
  /// Slot index 0..2, set by the SelectSkillSlot methods before OnClickSkillSlot runs and also read
  /// by UnequipSkill; -1 means no slot chosen.
  /// </summary>
  public int selectedSkilSlot = -1;
  /// <summary>
  /// When not -1, OnClickSkillSlot writes this skill ID straight into the slot and skips the
  /// picker; Close resets it to -1.
  /// </summary>
  public int directlyEquipSkill = -1;
  /// <summary>
  /// True only during the Close call made by OnClickSkillSlot, so that this one Close keeps the
  /// unit's asset bundle loaded while the picker is shown.
  /// </summary>
  bool pickingSkill = false;

  bool dismissing = false;
  /// <summary>
  /// The current unit's KP value as text, refreshed by SetUnitID.
  /// </summary>
  string saleKPPrice = "1";
  #endregion

  #region skill_panel_edit

  /// <summary>
  /// Clears the chosen slot to -1 on the owned unit object, then redraws the skill rows and closes
  /// the picker. Slots that hold fixed skills and indices outside 0..2 are left unchanged.
  /// </summary>
  public void UnequipSkill() {
    if (selectedSkilSlot < 0 || selectedSkilSlot > 2)  {
      Debug.LogWarning("Bad slot !!!!!!!!!!!!!!");
      return;
    }
    UnitObject editUnit =  ClientData.instance.UserData.units.Find(obj=>{
      return obj.id == ID;
    });
    var data = ClientData.GetUnitData(ID);
    // Fixed skills take the leading slots. With fixedSkill.Count 1, Count-1 is 0, so slot 0 is
    // refused; with Count 0 the bound is -1 and every slot can be edited.
    if (selectedSkilSlot <= data.fixedSkill.Count - 1)  {
      Debug.LogWarning("Fixed skill !!!!!!!!!!!!!!");
      return;
    }

    // Unequip
    if (selectedSkilSlot == 0) {
      editUnit.skill1 = -1;
    } else if (selectedSkilSlot == 1) {
      editUnit.skill2 = -1;
    } else if (selectedSkilSlot == 2) {
      editUnit.skill3 = -1;
    }
    RefreshSkills(null, null);
    skillPanel.Close();
  }

  public void SelectSkillSlot1() {
    selectedSkilSlot = 0;
    OnClickSkillSlot();
  }

  public void SelectSkillSlot2() {
    selectedSkilSlot = 1;
    OnClickSkillSlot();
  }

  public void SelectSkillSlot3() {
    selectedSkilSlot = 2;
    OnClickSkillSlot();
  }

  /// <summary>
  /// Starts an edit of the chosen slot. A fixed slot or a library view does nothing. If
  /// directlyEquipSkill is set, it is written in at once; otherwise the view hides itself and opens
  /// the shared picker with callbacks bound to this unit.
  /// </summary>
  public void OnClickSkillSlot() {
    var uo =  ClientData.instance.UserData.units.Find(obj=>{
      return obj.id == ID;
    });
    var data = ClientData.GetUnitData(ID);

    ClassObject classObject = ClientData.instance.StaticClassData[data._class];

    // Uses the same fixed-slot rule as UnequipSkill, so a slot index below fixedSkill.Count is
    // never edited.
    if (selectedSkilSlot <= data.fixedSkill.Count - 1)  {
      // dont allow to edit fixed skill
      return;
    }

    // Library units are built as temporary level-1 objects and are not in the owned list, so they
    // are not edited.
    if (status == CharPool.Char_Library) {
      return;
    }
    // Directly equip skill (from library)

    if (directlyEquipSkill != -1) {
      Skill loadedSkill = Skill.GetSkill(directlyEquipSkill);
      if (!data.CanEquipSkill(directlyEquipSkill)) {
        return;
      }

      if (selectedSkilSlot == 0) {
        uo.skill1 = directlyEquipSkill;
      } else if (selectedSkilSlot == 1) {
        uo.skill2 = directlyEquipSkill;
      } else if (selectedSkilSlot == 2) {
        uo.skill3 = directlyEquipSkill;
      }
      RefreshSkills(null, null);
      OnClose(gameObject);
      return;
    }

    // regular equip skill (from own)
    skillPanel.filter = (skillID) => {
      if (data.fixedSkill.Contains(skillID)) {
        return false;
      }
      Skill loadedSkill = Skill.GetSkill(skillID);
      if (!data.CanEquipSkill(skillID)) {
        return false;
      }

      if (uo.skill1 == skillID || uo.skill2 == skillID  || uo.skill3 == skillID) {
        return false;
      }

      return true;
    };

    // Writes the picked card's skill into the selected slot. A null node, or a node without a
    // SkillCard, changes nothing.
    skillPanel.OnSelect = (UISelectorNode node) => {
      if (node == null) {
        return;
      }
      SkillCard card = node.GetCard<SkillCard>();
      if (card == null) {
        return;
      }
      if (selectedSkilSlot == 0) {
        uo.skill1 = card.skillID;
      } else if (selectedSkilSlot == 1) {
        uo.skill2 = card.skillID;
      } else if (selectedSkilSlot == 2) {
        uo.skill3 = card.skillID;
      }
      RefreshSkills(null, null);
      skillPanel.Close();
    };

    // Clear all three handlers when the picker closes so a later open of the shared picker cannot
    // write into this unit's slots. Then reopen this view and send its slots to the server.
    skillPanel.OnClose = (GameObject go) => {
      skillPanel.filter = null;
      skillPanel.OnSelect = null;
      skillPanel.OnClose = null;
      Open();
      StartCoroutine(CommitSkill(uo));
    };

    // Must be set before Close, or Close would release this unit's asset bundle while the view is
    // only hidden for the picker.
    pickingSkill = true;
    Close();
    skillPanel.Open();
  }
  #endregion

  /// <summary>
  /// Logs an error when no picker is assigned. If SetUnitID hasn't run yet, shows the leader as an
  /// owned unit.
  /// </summary>
  void Start() {
    if (skillPanel == null) {
      Debug.LogError("No skill panel!!");
    }

    if (ID < 0 ) {
      // start with self
      SetUnitID(ClientData.instance.UserData.GetLeader().id, CharPool.Char_Own);
    }
  }
  void Update () {

  }
  public UISelectorChar parent;

  public UISelectTeam teamPanel;
  /// <summary>
  /// Builds the caption dictionaries before any popup callback can look them up.
  /// </summary>
  void Awake() {
    InitialPopupList();
  }

  [ContextMenu("Open")]
  public override void Open() {
    gameObject.SetActive(true);
    BGObject.SetActive(true);
    ModelViewer.SetActive(true);
  }
  [ContextMenu("Close")]
  public override void Close() {
    directlyEquipSkill = -1;
    PSkillDetail.OnClick();
    gameObject.SetActive(false);
    BGObject.SetActive(false);
    ModelViewer.SetActive(false);
    if (!pickingSkill) {
      int idx = GetCurrentIndex();
      if (idx >= 0) {
        AssetManager.GetInstance().ReleaseLoadedUnitAssetBundle(ID);
      }
    }
    pickingSkill = false;
  }

  /// <summary>
  /// Redraws the three skill rows. Null arguments are loaded from ID. Each row shows either its
  /// fixed skill in yellow with no count, the equipped skill with "x" and the player's owned count,
  /// or the "ChangeNewSkill" caption with orb_0 when the slot is empty.
  /// </summary>
  public void RefreshSkills(UnitDataObject dataObj, UnitObject unitObj)  {
    if (dataObj == null) {
      dataObj = ClientData.GetUnitData(ID);
    }
    if (unitObj == null) {
      unitObj = ClientData.instance.UserData.units.Find(_uo=>{
        return _uo.id == ID;
      });
    }
    /////////////////////////
    // skill refresh
    /////////////////////////
    if (dataObj.fixedSkill.Count > 0) {
      // fixedSkill[0] always belongs to slot 0, matching the fixed-slot rule used by the edit
      // methods.
      Skill1.text = LanguageLoader.GetInstance().GetCaption("Skill_" + dataObj.fixedSkill[0].ToString());
      Skill1.color = new Color(1.0f, 0.99f, 0.52f);
      SkillCount1.text = string.Empty;
      SkillElement1.spriteName = UIStatusView.GetElementSpriteName(Skill.GetSkill(dataObj.fixedSkill[0]).Element);
    } else {
      if (unitObj.skill1 >= 0) {
        Skill1.text = LanguageLoader.GetInstance().GetCaption("Skill_" + unitObj.skill1.ToString());
        SkillCount1.text = "x" + ClientData.instance.GetSkillNum(unitObj.skill1).ToString();
        SkillElement1.spriteName = UIStatusView.GetElementSpriteName(Skill.GetSkill(unitObj.skill1).Element);
      } else {
        Skill1.text = Caption.Get("ChangeNewSkill");
        SkillCount1.text = string.Empty;
        Skill1.color = new Color(1.0f, 1.0f, 1.0f);
        SkillCount1.color = new Color(1.0f, 1.0f, 1.0f);
        SkillElement1.spriteName = "orb_0";
      }

      // This owned-count check runs after both branches, so its color wins. Example: skill1 = 12
      // with 0 owned shows "x0" in 0.3 gray.
      if (ClientData.instance.GetSkillNum(unitObj.skill1) > 0) {
        Skill1.color = new Color(1.0f, 1.0f, 1.0f);
        SkillCount1.color = new Color(1.0f, 1.0f, 1.0f);
      } else {
        Skill1.color = new Color(0.3f, 0.3f, 0.3f);
        SkillCount1.color = new Color(0.3f, 0.3f, 0.3f);
      }
    }

    if (dataObj.fixedSkill.Count > 1) {
      Skill2.text = LanguageLoader.GetInstance().GetCaption("Skill_" + dataObj.fixedSkill[1].ToString());
      Skill2.color = new Color(1.0f, 0.99f, 0.52f);
      SkillCount2.text = string.Empty;
      SkillElement2.spriteName = UIStatusView.GetElementSpriteName(Skill.GetSkill(dataObj.fixedSkill[1]).Element);
    } else {
      if (unitObj.skill2 >= 0) {
        Skill2.text = LanguageLoader.GetInstance().GetCaption("Skill_" + unitObj.skill2.ToString());
        SkillCount2.text = "x" + ClientData.instance.GetSkillNum(unitObj.skill2).ToString();
        SkillElement2.spriteName = UIStatusView.GetElementSpriteName(Skill.GetSkill(unitObj.skill2).Element);
      } else {
        Skill2.text = Caption.Get("ChangeNewSkill");
        Skill2.color = new Color(1.0f, 1.0f, 1.0f);
        SkillCount2.color = new Color(1.0f, 1.0f, 1.0f);
        SkillCount2.text = string.Empty;
        SkillElement2.spriteName = "orb_0";
      }

      if (ClientData.instance.GetSkillNum(unitObj.skill2) > 0) {
        Skill2.color = new Color(1.0f, 1.0f, 1.0f);
        SkillCount2.color = new Color(1.0f, 1.0f, 1.0f);
      } else {
        Skill2.color = new Color(0.3f, 0.3f, 0.3f);
        SkillCount2.color = new Color(0.3f, 0.3f, 0.3f);
      }
    }

    if (dataObj.fixedSkill.Count > 2) {
      Skill3.text = LanguageLoader.GetInstance().GetCaption("Skill_" + dataObj.fixedSkill[2].ToString());
      Skill3.color = new Color(1.0f, 0.99f, 0.52f);
      SkillCount3.text = string.Empty;
      SkillElement3.spriteName = UIStatusView.GetElementSpriteName(Skill.GetSkill(dataObj.fixedSkill[2]).Element);
    } else {
      if (unitObj.skill3 >= 0) {
        Skill3.text = LanguageLoader.GetInstance().GetCaption("Skill_" + unitObj.skill3.ToString());
        SkillCount3.text = "x" + ClientData.instance.GetSkillNum(unitObj.skill3).ToString();
        SkillElement3.spriteName = UIStatusView.GetElementSpriteName(Skill.GetSkill(unitObj.skill3).Element);
      } else {
        Skill3.text = Caption.Get("ChangeNewSkill");
        SkillCount3.text = string.Empty;
        Skill3.color = new Color(1.0f, 1.0f, 1.0f);
        SkillCount3.color = new Color(1.0f, 1.0f, 1.0f);
        SkillElement3.spriteName = "orb_0";
      }

      if (ClientData.instance.GetSkillNum(unitObj.skill3) > 0) {
        Skill3.color = new Color(1.0f, 1.0f, 1.0f);
        SkillCount3.color = new Color(1.0f, 1.0f, 1.0f);
      } else {
        Skill3.color = new Color(0.3f, 0.3f, 0.3f);
        SkillCount3.color = new Color(0.3f, 0.3f, 0.3f);
      }
    }
  }

  /// <summary>
  /// Title entries map to -1 and none, so choosing the header line does nothing. Dictionary.Add
  /// throws on a duplicate key, so two identical localized captions would make this method fail.
  /// </summary>
  public void InitialPopupList() {
    gachaEventKey = new Dictionary<string, int>();
    gachaEventKey.Add(Caption.Get("GachaEvent_Title"), -1);

    for (int i = 0; i <= 6; ++i) {
      gachaEventKey.Add(Caption.Get("GachaEvent_" + i.ToString()), i);
    }

    cvDialogKey = new Dictionary<string, SceneController.SpeakEvent>();
    cvDialogKey.Add(Caption.Get("CVDialog_Title"), SceneController.SpeakEvent.none);
    cvDialogKey.Add(Caption.Get("CVDialog_" + SceneController.SpeakEvent.beforeAttack.ToString()), SceneController.SpeakEvent.beforeAttack);
    cvDialogKey.Add(Caption.Get("CVDialog_" + SceneController.SpeakEvent.CVAttack.ToString()), SceneController.SpeakEvent.CVAttack);
    cvDialogKey.Add(Caption.Get("CVDialog_" + SceneController.SpeakEvent.beenAttacked.ToString()), SceneController.SpeakEvent.beenAttacked);
    cvDialogKey.Add(Caption.Get("CVDialog_" + SceneController.SpeakEvent.receiveBuff.ToString()), SceneController.SpeakEvent.receiveBuff);
  }

  /// <summary>
  /// Returns the position of ID in the list that matches status: library entries, team IDs, the
  /// parent selector's _tempUnitID, or otherwise the owned units. Returns -1 when the ID is absent.
  /// </summary>
  public int GetCurrentIndex() {
    if (status == CharPool.Char_Library) {
      for (int i = 0; i < ClientData.instance.UserData.unitsLibrary.Count; ++i) {
        if (ClientData.instance.UserData.unitsLibrary[i].id == ID) {
          return i;
        }
      }
    } else if (status == CharPool.Team) {
      var buddies = ClientData.instance.UserData.GetTeamList();
      for (int i = 0; i < buddies.Count; ++i) {
        if (buddies[i] == ID) {
          return i;
        }
      }
    } else if (status == CharPool.Skill) {
      for (int i = 0; i < parent._tempUnitID.Count; ++i) {
        if (parent._tempUnitID[i] == ID) {
          return i;
        }
      }
    } else {
      for (int i = 0; i < ClientData.instance.UserData.units.Count; ++i) {
        if (ClientData.instance.UserData.units[i].id == ID) {
          return i;
        }
      }
    }
    return -1;
  }

  /// <summary>
  /// Moves to the next unit in the current pool, passing idx+1 and the list count to
  /// MiscUtilities.WrapInt. The old unit's bundle is released before SetUnitID, because after
  /// SetUnitID changes ID, GetCurrentIndex would find the new unit instead.
  /// </summary>
  public void GoToNext() {
    int idx = GetCurrentIndex();
    if (status == CharPool.Char_Library) {
      idx = MiscUtilities.WrapInt(idx+1, ClientData.instance.UserData.unitsLibrary.Count, 0);
      // Releases only when the index actually changes, so stepping in a one-unit list keeps the
      // shown unit's bundle loaded.
      if (idx != GetCurrentIndex()) {
        AssetManager.GetInstance().ReleaseLoadedUnitAssetBundle(ClientData.instance.UserData.unitsLibrary[GetCurrentIndex()].id);
      }
      SetUnitID(ClientData.instance.UserData.unitsLibrary[idx].id, status);
    } else if (status == CharPool.Team) {
      idx = MiscUtilities.WrapInt(idx+1, ClientData.instance.UserData.GetTeamList().Count, 0);
      var buddies = ClientData.instance.UserData.GetTeamList();
      if (idx != GetCurrentIndex()) {
        AssetManager.GetInstance().ReleaseLoadedUnitAssetBundle(buddies[GetCurrentIndex()]);
      }
      SetUnitID(buddies[idx], status);
    } else if (status == CharPool.Skill) {
      idx = MiscUtilities.WrapInt(idx+1, parent._tempUnitID.Count, 0);
      if (idx != GetCurrentIndex()) {
        AssetManager.GetInstance().ReleaseLoadedUnitAssetBundle(parent._tempUnitID[GetCurrentIndex()]);
      }
      SetUnitID(parent._tempUnitID[idx], status);
    } else {
      idx = MiscUtilities.WrapInt(idx+1, ClientData.instance.UserData.units.Count, 0);
      if (idx != GetCurrentIndex()) {
        AssetManager.GetInstance().ReleaseLoadedUnitAssetBundle(ClientData.instance.UserData.units[GetCurrentIndex()].id);
      }
      SetUnitID(ClientData.instance.UserData.units[idx].id, status);
    }
  }

  /// <summary>
  /// Mirror of GoToNext using idx-1, with the same release-before-switch order and the same
  /// per-pool lists.
  /// </summary>
  public void GoToPrevious() {
    int idx = GetCurrentIndex();
    if (status == CharPool.Char_Library) {
      idx = MiscUtilities.WrapInt(idx-1, ClientData.instance.UserData.unitsLibrary.Count, 0);
      if (idx != GetCurrentIndex()) {
        AssetManager.GetInstance().ReleaseLoadedUnitAssetBundle(ClientData.instance.UserData.unitsLibrary[GetCurrentIndex()].id);
      }
      SetUnitID(ClientData.instance.UserData.unitsLibrary[idx].id, status);
    } else if (status == CharPool.Team) {
      var buddies = ClientData.instance.UserData.GetTeamList();
      idx = MiscUtilities.WrapInt(idx-1, buddies.Count, 0);
      if (idx != GetCurrentIndex()) {
        AssetManager.GetInstance().ReleaseLoadedUnitAssetBundle(buddies[GetCurrentIndex()]);
      }
      SetUnitID (buddies[idx], status);
    } else if (status == CharPool.Skill) {
      idx = MiscUtilities.WrapInt(idx-1, parent._tempUnitID.Count, 0);
      if (idx != GetCurrentIndex()) {
        AssetManager.GetInstance().ReleaseLoadedUnitAssetBundle(parent._tempUnitID[GetCurrentIndex()]);
      }
      SetUnitID(parent._tempUnitID[idx], status);
    } else {
      idx = MiscUtilities.WrapInt(idx-1, ClientData.instance.UserData.units.Count, 0);
      if (idx != GetCurrentIndex()) {
        AssetManager.GetInstance().ReleaseLoadedUnitAssetBundle(ClientData.instance.UserData.units[GetCurrentIndex()].id);
      }
      SetUnitID(ClientData.instance.UserData.units[idx].id, status);
    }
  }

  /// <summary>
  /// Promotion is offered only when a promotion entry exists for ID and the owned unit's limit is
  /// at least 6.
  /// </summary>
  private bool CanPromotion(){
    UnitPromotionObject upo = ClientData.GetPromotionObject(ID);

    // Can't find promotion obj
    if (upo == null) {
      return false;
    }

    UnitObject uo = ClientData.instance.UserData.GetUnitObjByID(ID);

    // Didn't reach max limit break count
    if (uo.limit < 6) {
      return false;
    }

    return true;
  }

  /// <summary>
  /// Shows the given unit. It records ID and status first, resolves the unit object, sets button
  /// visibility, rebuilds the model and fills every label and row. The other methods depend on the
  /// ID and status stored here.
  /// </summary>
  public void SetUnitID(int UnitID, CharPool openFrom) {
    ID = UnitID;
    UnitDataObject data = ClientData.GetUnitData(ID);
    status = openFrom;

    UnitObject uo;
    // Library views get a new level-1 object rather than owned progress, so level, limit and stats
    // show their base values.
    if (status == CharPool.Char_Library) {
      uo = GetUnitObjectFromLirary(ID);
    } else {
      uo = ClientData.instance.UserData.units.Find(_uo=>{
        return _uo.id == ID;
      });
    }
    // On a miss, ID and status are already updated but the labels and model still show the
    // previous unit.
    if (uo == null) {
      Debug.LogWarning("UnitObj " + ID + " not found!!");
      return;
    }
    saleKPPrice = uo.GetKP().ToString();

    // Team editing is hidden in the library; dismissal is also hidden for the player's own main
    // unit.
    teamEditButton.gameObject.SetActive((status != CharPool.Char_Library));

    // any Buddy can be dismissed, forever must not be dismissed
    dismissButton.gameObject.SetActive(status != CharPool.Char_Library && !UnitDataObject.IsMyMainUnit(ID));

    gachaEventButton.gameObject.SetActive(status == CharPool.Char_Library);

    cvDialogButton.gameObject.SetActive(status == CharPool.Char_Library);

    if (status == CharPool.Char_Library) {
      promoteButton.gameObject.SetActive(false);
    } else {
      promoteButton.gameObject.SetActive(CanPromotion());
    }

    // init gacha dropdown list
    if (gachaEventButton.gameObject.activeSelf) {
      UIPopupList list = gachaEventButton.GetComponentInChildren<UIPopupList>();
      UnitLibraryObj ulo = ClientData.instance.UserData.GetUnitLibraryObjByID(ID);
      if (list != null) {
        if (ulo != null) {
          int curLimit = ulo.maxLimit;
          list.items.Clear();
          foreach(var item in gachaEventKey) {
            if (item.Value > curLimit) {
              break;
            }
            list.items.Add(item.Key);
          }
        }
      }
    }

    /////////////////////////
    // status base set
    /////////////////////////
    TeamMode.instance.ShowStatusBase(ID);

    Vector3 pos;
    // The main unit's title is built from the avatar name around the "title_my_unit" caption, and
    // its model comes from the avatar's appearance.
    if (UnitDataObject.IsMyMainUnit(ID)) {
      // self
      string myName = ClientData.instance.AvatarData.name;
      string myUnitMark = LanguageLoader.GetInstance().GetCaption("title_my_unit");
      TitleName.text = myName + myUnitMark + " " + myName;
      pos = SetStatusBaseMyUnitModel();
    } else {
      // team member
      TitleName.text = Caption.Get("title_" + ID.ToString())+ " " + Caption.Get("unit_" + ID.ToString());
      pos = SetStatusBaseTeamModel(ID);
    }
    // The new model has the idle clip added and played by hand; playAutomatically is switched off
    // after the Play call.
    var animationClip = Resources.Load("Unit/Animation/DemoIdle") as AnimationClip;
    Animation animation = UnitModel.GetComponent<Animation>();
    animation.AddClip(animationClip, @"Idle");
    animation.Play(@"Idle");
    animation.playAutomatically = false;

    // The model is parented to ModelViewer first, then moved to the position returned by the
    // builder, which is the old model's spot or the default spot.
    UnitModel.transform.parent = ModelViewer.transform;
    UnitModel.transform.position = pos;

    // The rotation speed is sent only when the component was added and the model is active in the
    // hierarchy, since SendMessage reaches an inactive object's scripts poorly.
    Component s = UnitModel.gameObject.AddComponent("SM_rotateThis");
    if (s != null && UnitModel.gameObject.activeInHierarchy) {
      s.SendMessage("setRotationSpeed", new Vector3(0, 12.7f, 0));
    }

    Lv.text = uo.GetLv().ToString();

    Limit.limit = uo.limit;
    // Each limit break raises the cap by 5. Example: levelCap 50 and limit 3 give 50 + 15 = 65.
    int maxLv = data.levelCap + uo.limit * 5;
    MaxLv.text = maxLv.ToString();
    Star.star = data.rare;
    Star.Modify();

    int exp = uo.GetExp();
    int span = uo.GetExpGapToNextLv(uo.lv);
    // Fill ratio of the bar: experience held divided by the gap to the next level at the unit's
    // current lv.
    Exp.value = (float)exp / (float)span;

    ///// detail status
    Mov.text = data.move.ToString();
    Class.text = LanguageLoader.GetInstance().GetCaption("class_" + data._class.ToString());
    ClassElement.spriteName = UIStatusView.GetElementSpriteName(data.element);
    ClassDetail.Setup(TipsHintBox.DisplayType.Class, data._class);

    RefreshSkills(data, uo);

    if (data.passiveSkill > 0) {
      PSkillID = data.passiveSkill;
      PSkill.text = LanguageLoader.GetInstance().GetCaption("P_Skill_" + data.passiveSkill.ToString());
      PSkillDetail.Setup(TipsHintBox.DisplayType.PSkill, data.passiveSkill);
    } else {
      PSkillID = 0;
      PSkill.text = LanguageLoader.GetInstance().GetCaption("None");
      PSkillDetail.Setup(TipsHintBox.DisplayType.None, -1);
    }

    // Each stat is computed from the unit's cap, its growth curve type and its current level.
    HP.text = UnitNumericalData.getNewHp(data.maxHP, (UnitNumericalData.TalentType)data.curveHP, uo.lv).ToString();
    Atk.text = UnitNumericalData.getNewAtk(data.maxAtk, (UnitNumericalData.TalentType)data.curveAtk, uo.lv).ToString();
    Dod.text = UnitNumericalData.getNewDod(data.maxDod, (UnitNumericalData.TalentType)data.curveDod, uo.lv).ToString();
    Mag.text = UnitNumericalData.getNewMp(data.maxMag, (UnitNumericalData.TalentType)data.curveMag, uo.lv).ToString();
    Cri.text = UnitNumericalData.getNewCrt(data.maxCri, (UnitNumericalData.TalentType)data.curveCri, uo.lv).ToString();
    Def.text = UnitNumericalData.getNewDef(data.maxDef, (UnitNumericalData.TalentType)data.curveDef, uo.lv).ToString();
    Hit.text = UnitNumericalData.getNewHit(data.maxHit, (UnitNumericalData.TalentType)data.curveHit, uo.lv).ToString();
    if (UnitDataObject.IsMyMainUnit(ID)) {
      StoryGroup.Title.text = ClientData.instance.AvatarData.name;
    } else {
      StoryGroup.Title.text = LanguageLoader.GetInstance().GetCaption("unit_" + ID.ToString());
    }
    StoryGroup.Detail.text = Story.Instance.getUnitStory(ID);
    StoryGroup.myScrollView.ResetPosition();
    StoryGroup.ReAdjustBoxCollider();

    // Keeps the team panel pointed at the unit now shown.
    teamPanel.unitID = ID;
  }

  /// <summary>
  /// Builds the model for a non-main unit from its "Unit/&lt;model&gt;.prefab" path. The 3003
  /// prefab is used when the model name is empty or the load returns null. The old model is
  /// destroyed and its position is returned for the caller to reuse; without an old model, a fixed
  /// default is returned.
  /// </summary>
  Vector3 SetStatusBaseTeamModel(int targetID) {
    Vector3 pos;

    var unit = ClientData.GetUnitData(targetID);

    UnityEngine.Object avatar;

    string path;
    if (string.IsNullOrEmpty(unit.model)) {
      path = "Unit/" + 3003 + ".prefab";
    } else {
      path = "Unit/" + unit.model + ".prefab";
    }

    avatar = AssetManager.GetInstance().LoadAsset(path);
    if (avatar == null) {
      Debug.Log("null avatar " + unit.model);
      path = "Unit/" + 3003 + ".prefab";
      avatar = AssetManager.GetInstance().LoadAsset(path);
    }

    if (UnitModel != null) {
      pos = UnitModel.transform.position;
      GameObject.Destroy(UnitModel);
    } else {
      pos = new Vector3(17.9f, 0.128f, -0.02f);
    }

    // Instantiated at the origin; SetUnitID moves it to the returned position after parenting.
    UnitModel = GameObject.Instantiate(avatar, Vector3.zero, Quaternion.identity) as GameObject;
    UnitModel.AddComponent<MyUnitNoAnim>();
    AvatarConfig avatarConfig = UnitModel.GetComponent<AvatarConfig>();
    if (avatarConfig != null) {
      avatarConfig.Refresh();
      avatarConfig.SetGlobalLighting(1.0f);
    }
    return pos;
  }

  /// <summary>
  /// Builds the player's main-unit model, then applies the avatar's hair, face and color choices
  /// through CharactorGen.MyUnitRefresh. It falls back to 3003 only when the unit data or model
  /// name is missing, not when the load fails. The old model's position is reused the same way as
  /// in SetStatusBaseTeamModel.
  /// </summary>
  Vector3 SetStatusBaseMyUnitModel() {
    Vector3 pos;
    CharactorGen charactorGen = new CharactorGen();
    charactorGen.HairID = ClientData.instance.AvatarData.hairID;
    charactorGen.FaceID = ClientData.instance.AvatarData.faceID;
    charactorGen.HairColorID = ClientData.instance.AvatarData.hairColorID;
    charactorGen.EyesColorID = ClientData.instance.AvatarData.eyesColorID;
    charactorGen.SkinColorID = ClientData.instance.AvatarData.skinColorID;

    UnityEngine.Object myUnit;

    UnitDataObject uo = ClientData.GetUnitData(ID);
    string path;
    if (uo == null || string.IsNullOrEmpty(uo.model)) {
      path = "Unit/" + 3003 + ".prefab";
    } else {
      path = "Unit/" + uo.model + ".prefab";
    }
    myUnit = AssetManager.GetInstance().LoadAsset(path);

    if (UnitModel != null) {
      pos = UnitModel.transform.position;
      GameObject.Destroy(UnitModel);
    } else {
      pos = new Vector3(17.9f, 0.128f, -0.02f);
    }

    UnitModel = GameObject.Instantiate(myUnit, Vector3.zero, Quaternion.identity) as GameObject;
    UnitModel.AddComponent<MyUnitNoAnim>();
    CharactorGen.MyUnitRefresh(UnitModel, charactorGen);

    return pos;
  }

  /// <summary>
  /// Maps element IDs 1..6 to orb sprite names; any other value, including -1, gives orb_0.
  /// Example: element 3 returns "orb_1".
  /// </summary>
  public static string GetElementSpriteName(int origin) {
    if (origin == 1) {
      return "orb_5";
    }
    if (origin == 2) {
      return "orb_6";
    }
    if (origin == 3) {
      return "orb_1";
    }
    if (origin == 4) {
      return "orb_2";
    }
    if (origin == 5) {
      return "orb_3";
    }
    if (origin == 6) {
      return "orb_4";
    }
    return "orb_0";
  }

  /// <summary>
  /// Returns a new level-1 object when the ID is in the library, never the library entry itself,
  /// and null when the ID is absent.
  /// </summary>
  public static UnitObject GetUnitObjectFromLirary(int unitID) {
    for (int i = 0; i < ClientData.instance.UserData.unitsLibrary.Count; ++i) {
      if (ClientData.instance.UserData.unitsLibrary[i].id == unitID) {
        return CreateLvOneUnitObject(unitID);
      }
    }
    return null;
  }

  /// <summary>
  /// Create a level 1 unitObject
  /// Basicly use in library status
  /// </summary>
  /// <returns>The lv one unit object.</returns>
  /// <param name="unitID">Unit I.</param>
  public static UnitObject CreateLvOneUnitObject(int unitID) {
    // get static data
    UnitObject uo = new UnitObject();
    UnitDataObject udo = ClientData.GetUnitData(unitID);
    uo.id = udo.id;
    uo.lv = 1;
    uo.name = udo.name;
    // Fixed skills fill the slots in order and the rest stay -1, so the copy follows the same
    // fixed-slot rule as owned units.
    if (udo.fixedSkill.Count > 0) {
      uo.skill1 = udo.fixedSkill[0];
    } else {
      uo.skill1 = -1;
    }

    if (udo.fixedSkill.Count > 1) {
      uo.skill2 = udo.fixedSkill[1];
    } else {
      uo.skill2 = -1;
    }

    if (udo.fixedSkill.Count > 2) {
      uo.skill3 = udo.fixedSkill[2];
    } else {
      uo.skill3 = -1;
    }
    uo.userID = string.Empty;
    uo.limit = 0;
    uo.exp = 0;

    return uo;
  }

  /// <summary>
  /// Sends the three slot values and the unit ID to the "CommitSkill" call. The inner enumerator is
  /// stepped by hand so the request runs inside this coroutine. The response object is not read
  /// afterwards.
  /// </summary>
  IEnumerator CommitSkill(UnitObject unit) {
    Dictionary<string, System.Object> param = new Dictionary<string, System.Object>();
    param.Add("skill1", unit.skill1);
    param.Add("skill2", unit.skill2);
    param.Add("skill3", unit.skill3);
    param.Add("UnitID", unit.id);

    ServerResponseObject SRO = new ServerResponseObject();
    IEnumerator call = ServerUtil.RESTCall("CommitSkill", param, SRO);
    while (call.MoveNext()) {
      yield return call.Current;
    }
  }

  #region dismiss
  public void Dismiss() {
  }
  void CancelDismiss(GameObject go) {
  }
  void AcceptDismiss(GameObject go) {
    StartCoroutine(AcceptingDismiss());
  }
  IEnumerator AcceptingDismiss() {
    yield return new WaitForSeconds(0.3f);
  }
  void DoubleAcceptDismiss(GameObject go) {
  }
  IEnumerator Dismissing() {
    yield break;
  }
  #endregion
  /// <summary>
  /// Replays the gacha event picked in the popup. The title entry gives -1 and is rejected, as is
  /// any count above 7.
  /// </summary>
  public void watchUnitGachaEvent() {
    int limitBreakCount = GetGachaEvent(UIPopupList.current.value);
    if (limitBreakCount < 0 || limitBreakCount > 7) {
      return;
    }
    StartCoroutine(GachaEvent(limitBreakCount));
  }

  /// <summary>
  /// The 2-second window is claimed before the event is looked up, so even picking the title line
  /// blocks the next voice for 2 seconds. beforeAttack picks voice 0, 1 or 2 with Random.Range;
  /// every other event uses voice 0.
  /// </summary>
  public void playUnitCV() {
    if (Time.time - lastTime > 2) {
      lastTime = Time.time;
    } else {
      return;
    }
    // A key word NONE is init value
    SceneController.SpeakEvent evenType = GetSepcifyEvent(UIPopupList.current.value);
    if (evenType == SceneController.SpeakEvent.none) {
      return;
    }
    int index = 0;
    if (evenType == SceneController.SpeakEvent.beforeAttack) {
      index = Random.Range(0, 3);
    }
    CVManager.GetInstance().PlayVoice(ID, evenType, index);
  }

  /// <summary>
  /// Builds the dictionaries on demand if Awake hasn't run yet. TryGetValue writes the type's
  /// default over the initial -1 on a miss, so an unknown caption returns 0.
  /// </summary>
  int GetGachaEvent(string key) {
    if (gachaEventKey == null) {
      InitialPopupList();
    }
    int value = -1;
    gachaEventKey.TryGetValue(key, out value);
    return value;
  }

  /// <summary>
  /// Same on-demand build as GetGachaEvent. On a miss, the result is the enum's default value
  /// rather than the preset none.
  /// </summary>
  SceneController.SpeakEvent GetSepcifyEvent(string key) {
    if (cvDialogKey == null) {
      InitialPopupList();
    }
    SceneController.SpeakEvent value = SceneController.SpeakEvent.none;
    cvDialogKey.TryGetValue(key, out value);
    return value;
  }

  /// <summary>
  /// Does nothing when no event file exists for this unit and count. Otherwise it opens an
  /// EventMode under the UI camera and waits until that component compares equal to null, which is
  /// how Unity reports a destroyed object. After one more frame it shows the status base for ID
  /// again.
  /// </summary>
  IEnumerator GachaEvent(int limitBreakCount) {
    string filePath = LobbyMode.CheckGachaEventFile(ID, limitBreakCount);
    if (string.IsNullOrEmpty(filePath)) {
      yield break;
    }
    GameObject go = Instantiate(Resources.Load("UI/Prefab/EventMode")) as GameObject;
    go.transform.parent = TeamMode.instance.uiCamera.transform;
    MiscUtilities.ResetLocalTransformation(go.transform);
    EventMode em = go.GetComponent<EventMode>();
    em.gameObject.SetActive(true);
    em.Load(filePath);

    while (em != null) {
      yield return null;
    }
    yield return null;
    TeamMode.instance.ShowStatusBase(ID);
  }

  /// <summary>
  /// The promotion runs on CoroutineHub, not on this component, so it keeps going even if this
  /// view's object is deactivated.
  /// </summary>
  public void ClickPromotion() {
      CoroutineHub.GetInstance().StopCoroutine("Promoting");
      CoroutineHub.GetInstance().StartCoroutine(Promoting());
  }

  /// <summary>
  /// Sends ID to "PromoteUnit", then reloads user data before checking the result, so local data is
  /// refreshed whether or not the promotion worked. It then exits when the call failed or the
  /// result is anything other than "ok".
  /// </summary>
  public IEnumerator Promoting () {
    Dictionary<string, object> param = new Dictionary<string, object>();
    ServerResponseObject response = new ServerResponseObject();

    param.Add("unitId", ID);

    IEnumerator call = ServerUtil.RESTCall("PromoteUnit", param, response);
    while (call.MoveNext()) {
      yield return call.Current;
    }

    call = LobbyMode.instance.UpdateUserData();
    while (call.MoveNext()) {
      yield return call.Current;
    }

    if (response.IsFailed) {
      string caption = Caption.Get("error_WithCode", new string[]{ response.Result});
      yield break;
    }

    if (!response.Result.Equals("ok")) {
      string caption = Caption.Get(response.Result);
      yield break;
    }

    nonParamFunc clearFunc = () =>{
    };
    clearFunc();
    yield break;
  }

  delegate void nonParamFunc();
}

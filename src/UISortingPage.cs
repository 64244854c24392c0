/*
 * Sort-key picker opened over a list page. Setup supplies the parent page, the current key and a
 * close callback. OnOpen uses the third URL parameter to choose the unit or skill button set,
 * greys out and disables keys that canUseCondition rejects, and moves the highlight to the current
 * key. Picking a button writes the key to the parent, refreshes it and closes this page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISortingPage : UIFramePage
{
  public UIFramePage Parent;
  public UIGrid UnitGrid;
  public UIGrid SkillGrid;
  public List<UIButton> UnitBtnList;
  public List<UIButton> SkillBtnList;
  public UISprite SelectSprite;
  public GameObject ForUnits, ForSkills;

  static Color32 defaultColor = new Color32(255,236,199,255);
  static Color32 disableColor = new Color32(148,123,73,255);

  private string selectKey = "";
  private bool isUnits = false;
  private bool isSkills = false;

  private List<UIButton> sortObj = new List<UIButton>();

  private string normalSName = "button_01";
  private string activeSName = "button_02";
  private string disableSName = "button_09";

  void Start ()
  {
  }

  void Update ()
  {
  }

  public override void OnOpen (string[] param)
  {
    // The third parameter names the list being sorted; with fewer than three parameters neither
    // set is shown and the button loop is skipped.
    isUnits = param.Length>2 && (param[2].Equals("units") || param[2].Equals("friends") || param[2].Equals("library"));
    isSkills = param.Length > 2 && (param[2].Equals("skills") || param[2].Equals("skillslib"));
    ForUnits.SetActive(isUnits);
    ForSkills.SetActive(isSkills);

    // On the first call this also fills sortObj from the chosen button list, so the loop below has
    // buttons to process.
    SetActiveTarget(null, selectKey);

    foreach (UIButton obj in sortObj)
    {
      if (param.Length < 3) continue;
      if (obj.name.Equals("ID"))
      {
        obj.gameObject.SetActive(!param[2].Equals("friends"));
      }

      bool flg = canUseCondition(obj.name,param[2]);

      if(flg)
        obj.defaultColor = defaultColor;
      else
        obj.defaultColor = disableColor;

      obj.enabled = flg;
      UILabel l = obj.GetComponentInChildren<UILabel>();
      // The ID button is hidden for friends, but its label still reads the UserID caption there.
      if (l != null && obj.name.Equals("ID"))
      {
        if (param[2].Equals("friends"))
        {
          l.text = Caption.Get("UserID");
        }
        else
        {
          l.text = obj.name;
        }
      }
		UISprite s = obj.GetComponentInChildren<UISprite>();
		if (s != null)
      {
        if (flg)
        {
          s.spriteName = normalSName;
        }
        else
        {
          s.spriteName = disableSName;
        }
      }
    }

    UnitGrid.repositionNow = true;
    SkillGrid.repositionNow = true;

    base.OnOpen(param);
  }

  public override void OnClose()
  {
    if(Back!=null)
      Back();
		// Clearing sortObj lets the next open pick the unit or skill list again.
		sortObj.Clear();
    base.OnClose();
  }

  public void Setup(UIFramePage parent, string defaultKey, UIFramePage.SendBack back = null)
  {
    Parent = parent;
    selectKey = defaultKey;
    Back = back;
  }

  public bool canUseCondition(string btnName, string oriented)
  {
    if (string.IsNullOrEmpty(oriented))
      return true;

    if (oriented.Equals("friends"))
    {
      if (btnName.Equals("LimitBreak"))
        return false;
      if(btnName.Equals("Seniority"))
        return false;
    }
    else if (oriented.Equals("library"))
    {
      if (btnName.Equals("Seniority") || btnName.Equals("Level") || btnName.Equals("LimitBreak"))
        return false;
    }
    else if (oriented.Equals("skillslib"))
    {
      if (btnName.Equals("Seniority"))
        return false;
    }

    return true;

  }

  public void SelectSortKey(UIButton target)
  {
    ButtonSFX.ins.Close();
    if (target != null)
    {
      selectKey = target.name;
      // The button's GameObject name is the sort key passed to the parent.
      Parent.sortingKey = target.name;
      Parent.RefreshSortCap();
      SetActiveTarget(target);
    }

    UIFrameManager.CloseURL(URL);
  }

  public void SetActiveTarget(UIButton target, string keyName = "")
  {

    // sortObj is filled only while empty, so the first list chosen is kept until OnClose clears
    // it.
    if (sortObj.Count == 0 && isUnits)
    {
      sortObj = new List<UIButton>(UnitBtnList);
    }
    else if (sortObj.Count == 0 && isSkills)
    {
      sortObj = new List<UIButton>(SkillBtnList);
    }

    if (target == null && !string.IsNullOrEmpty(keyName))
    {
      target = sortObj.Find(delegate (UIButton x) {
        return x.name.Equals(keyName);
      });
    }
    // With no target and no matching name, the highlight stays where it is.
    if (target == null)
    {
      return;
    }

    // Parenting the highlight sprite to the button and zeroing its local transform places it
    // exactly over that button.
    SelectSprite.transform.parent = target.transform;
    MiscUtilities.ResetLocalTransformation(SelectSprite.transform);
  }
}

/*
 * Shows the details of whichever unit is in the static CurrentUnit. Each frame, Update compares
 * CurrentUnit with LastCurrentUnit. On a change it either fills the labels, face and buff icons
 * and fades the panels in, or fades them out and slides the face away. Buff stacks are tallied
 * into totalBuffList, which also counts the buffs of an active song skill that reaches this unit,
 * and CreateBuffIcon turns that dictionary into a row of cloned status icons. The HP bar blinks
 * whenever it is at or under 20%, whether or not the unit changed.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class BattlePanel : MonoBehaviour {
    /// <summary>
    /// Static, so every panel shares it; Update copies CurrentUnit into it at the end of each
    /// frame, and a difference between the two is what triggers a refresh.
    /// </summary>
    public static Unit LastCurrentUnit;

    public MyUnitSprite Face;
    public UILabel Name;
    public UISprite Element;
    public UILabel Class;
    public UILabel Lv;
    public UILabel HP;
    public UILabel MHP;
    public UISprite HPBar;
    public UIStarCount Rare;

    public UIPanel Panel;
    public UIPanel Panel2;
    public GameObject StatusIcon;
    public UILabel PSkillUI;
    public UIButton PSkillButton;
    /// <summary>
    /// True from the moment a unit is shown until the slide-out tween completes, which lets Update
    /// keep entering the hide branch while CurrentUnit is null.
    /// </summary>
    bool showing;
    /// <summary>
    /// Resting local position of the face, captured in Start; both face tweens measure their
    /// 500-unit offscreen position from it.
    /// </summary>
    Vector3 FacePos;

    /// <summary>
    /// Buff id to stack count for the shown unit; cleared and rebuilt on every refresh, and read by
    /// BuffViewPanel.OpenUnitBuffView.
    /// </summary>
    public Dictionary<int, int> totalBuffList = new Dictionary<int, int>();
    public List<GameObject> statusList = new List<GameObject>();

    public static Unit CurrentUnit = null;


    // Use this for initialization
    void Start()
    {
        FacePos = Face.transform.localPosition;
    }

    // Update is called once per frame
    void Update()
    {

        if (SceneController.GetInstance() == null)
        {
            // Returning here also skips the LastCurrentUnit update, so a unit chosen before a
            // scene controller exists is still picked up once one does.
            return;
        }

        // Because showing is cleared only when the face tween completes, this condition stays true
        // on every frame while CurrentUnit is null until then, and the hide tweens are started
        // again each time.
        if (CurrentUnit != LastCurrentUnit || (CurrentUnit == null &&showing))
        {
            if (CurrentUnit != null)
            {
                showing = true;
                SystemSFX.GetInstance().Play("SFX/System/tip");
                AvatarObject ao = null;
                if (!CurrentUnit.isProp)
                {
                    // my avatar
                    if (UnitDataObject.IsMyMainUnit(CurrentUnit.UnitID))
                    {
                        ao = SceneController.GetInstance().GetAvatarObject(CurrentUnit);
                        Face.Setup(ao.gender, ao.faceID, ao.hairID, ao.eyesColorID, ao.hairColorID, ao.skinColorID);

                    }   // others
                    else
                    {
                        Face.Setup(CurrentUnit.UnitID, false);
                    }
                }
                else
                {
                    Face.Setup(-1);
                }

                totalBuffList.Clear();
                // Counts duplicates first; for example, buffs with ids 3, 3, 7 give {3:2, 7:1}
                // before being merged into totalBuffList.
                var tempDic = new Dictionary<int, int>();
                for (int b = 0; b < CurrentUnit.buffs.Count; b++)
                {
                    var tarBuff = CurrentUnit.buffs[b];

                    if (!tempDic.ContainsKey(tarBuff.id))
                    {
                        tempDic.Add(tarBuff.id, 1);
                    }
                    else
                    {
                        tempDic[tarBuff.id] += 1;
                    }

                }
                foreach (var tarBuff in tempDic)
                {
                    addStatusIcon(tarBuff.Key, tarBuff.Value);
                }
                // While a song skill is being sung, its buffs are shown on every unit it reaches,
                // even though they are not in that unit's own buff list.
                if (SceneController.GetInstance().AliveTactics.isSinging)//歌唱技buff显示
                {
                    bool matchUsage = false;
                    var tactics2 = SceneController.GetInstance().AliveTactics;
                    // A usage covering both sides matches any unit; otherwise, ally usage needs
                    // the unit to be friendly to the singer and enemy usage needs it not to be.
                    if (Skill.UsageAlly(tactics2.SongSKill.usage) && Skill.UsageEnemy(tactics2.SongSKill.usage))
                    {
                        matchUsage = true;
                    }
                    else if (Skill.UsageAlly(tactics2.SongSKill.usage) && CurrentUnit.IsFriendly(tactics2.UseUnit))
                    {
                        matchUsage = true;
                    }
                    else if (Skill.UsageEnemy(tactics2.SongSKill.usage) && !CurrentUnit.IsFriendly(tactics2.UseUnit))
                    {
                        matchUsage = true;
                    }

                    // Overrides any match above: with IsReduceSelf set, the singer itself never
                    // shows the song buffs.
                    if (tactics2.SongSKill.IsReduceSelf && CurrentUnit == tactics2.UseUnit)  //檢查奏者本身
                    {
                        matchUsage = false;
                    }

                    if (matchUsage)
                    {
                        foreach (var tarBuff in tactics2.SongSKill.buffIDs)
                        {
                            addStatusIcon(tarBuff, 1);
                        }
                    }

                }

                var mytween = new TweenParms();
                mytween.Ease(EaseType.EaseOutCubic);
                mytween.Prop("alpha", 1);
                HOTween.To(Panel, 0.75f, mytween);
                HOTween.To(Panel2, 0.75f, mytween);

                // The face is moved 500 units left and tweened back to FacePos over 0.75 s, so it
                // slides in while the panels fade in.
                var pos = FacePos;
                pos.x -= 500f;
                mytween = new TweenParms();
                mytween.Ease(EaseType.EaseOutCubic);
                mytween.Prop("localPosition", FacePos);
                HOTween.To(Face.transform, 0.75f, mytween);
                Face.transform.localPosition = (pos);

                HP.text = CurrentUnit.HP.ToString();
                // Fill ratio; for example, HP 30 of MaxHP 200 gives 0.15, which is also under the
                // 0.2 blink threshold below.
                float value = (float)(int)CurrentUnit.HP / (float)(int)CurrentUnit.MaxHP;

                HPBar.fillAmount = value;


                if (!CurrentUnit.isProp)
                {
                    if (!UnitDataObject.IsMyMainUnit(CurrentUnit.UnitID))
                    {
                        Name.text = LanguageLoader.GetInstance().GetCaption("unit_" + CurrentUnit.UnitID.ToString());
                    }
                    else
                    {
                        Name.text = ao != null ? ao.name : "名稱未設定";
                    }
                }
                else
                {
                    Name.text = "就只是個木箱";
                }
                
                var unitData = ClientData.GetUnitData(CurrentUnit.UnitID);

                // Without unit data, the class caption key becomes class_Default, the star count
                // is 0, and Element keeps its previous sprite.
                var _class = (unitData != null) ? unitData._class.ToString() : "Default";

                Rare.star = (unitData != null) ? unitData.rare : 0;
                Rare.Modify();
                if (CurrentUnit.isProp)
                {
                    Class.text = "木箱";
                    Lv.text = string.Empty;
                }
                else
                {
                    Class.text = LanguageLoader.GetInstance().GetCaption("class_" + _class);
                    Lv.text =
    CurrentUnit.Lv.ToString();
                }
                if (unitData != null)
                    Element.spriteName = UnitsCard.GetElementSpriteName(unitData.element);
                var p = CurrentUnit.passiveSkills;
                // A passive skill is listed only when one is present with an id of 1 or more.
                if (p != null && p.id >= 1)
                {
                    PSkillButton.gameObject.SetActive(true);
                    PSkillUI.text = CurrentUnit.passiveSkills.name;
                }
                else
                {
                    PSkillButton.gameObject.SetActive(false);
                }

                // Runs after totalBuffList is complete, since the icons are built from it.
                CreateBuffIcon();

            }
            else
            {
                var mytween = new TweenParms();
                mytween.Ease(EaseType.EaseOutCubic);
                mytween.Prop("alpha", 0);
                HOTween.To(Panel, 0.5f, mytween);
                HOTween.To(Panel2, 0.5f, mytween);



                // Mirror of the show tween: the face slides back to 500 units left of its rest
                // position over 0.5 s, and showing is cleared only when that finishes.
                var pos = FacePos;
                pos.x -= 500f;
                mytween = new TweenParms();
                mytween.Ease(EaseType.EaseOutCubic);
                mytween.Prop("localPosition", pos);
                mytween.OnComplete(() =>
                {
                    showing = false;
                });
                HOTween.To(Face.transform, 0.5f, mytween);

                DestroyBuffIcon();
            }
        }

        if (HPBar != null)
        {
            if (HPBar.fillAmount <= 0.2f)
            {
                // Blinks by driving alpha with |sin(5t)|, which repeats about every 0.63 s.
                HPBar.alpha = Mathf.Abs(Mathf.Sin(Time.time * 5f));
            }
            else
            {
                HPBar.alpha = 1f;
            }
        }

        LastCurrentUnit = CurrentUnit;

    }

    /// <summary>
    /// Adds number stacks for buff index to totalBuffList, summing with an existing entry rather
    /// than replacing it.
    /// </summary>
    private void addStatusIcon(int index, int number)
    {

        if (!totalBuffList.ContainsKey(index))
        {
            totalBuffList.Add(index, number);
        }
        else
        {
            totalBuffList[index] += number;
        }

    }

    private void CreateBuffIcon()
    {
        // Old icons are removed first so that a refresh never leaves icons from the previous unit.
        if (statusList.Count > 0)
        {
            DestroyBuffIcon();
        }

        foreach (var pair in totalBuffList)
        {

            // StatusIcon acts as a template: each clone takes its parent, scale and position, and
            // is then shifted right.
            GameObject icon = (GameObject)Instantiate(StatusIcon);
            icon.SetActive(true);

            UISprite sp = icon.GetComponent<UISprite>();
            sp.transform.parent = StatusIcon.transform.parent;
            sp.transform.localScale = StatusIcon.transform.localScale;
            sp.transform.localPosition = StatusIcon.transform.localPosition;

            int count = statusList.Count;
            if (count > 0)
            {
                // The offset is the icon width times the number of icons already placed; for
                // example, with 40-wide icons the third one lands 80 to the right.
                Vector3 sizeStep = new Vector3(sp.localSize.x * count, 0f, 0f);
                sp.transform.localPosition += sizeStep;
            }

            // The sprite name is the buff's icon id, or the buff id itself when GetIconID returns
            // -1; the child label shows the stack count.
            int id = Buff.GetIconID(pair.Key);
            if (id == -1)
            {
                id = pair.Key;
            }
            sp.spriteName = id.ToString();
            sp.GetComponentInChildren<UILabel>().text = pair.Value.ToString();

            statusList.Add(sp.gameObject);

        }

    }
    private void DestroyBuffIcon()
    {
        statusList.ForEach(t =>
        {
            // DestroyImmediate removes the icons at once, so CreateBuffIcon can build new ones in
            // the same frame.
            DestroyImmediate(t);
        });

        statusList.Clear();
    }
}

/*
 * Animates one team member's experience gain on the battle result screen. Setup loads the unit's
 * name, level, bar ratio and level cap. SetExp or AddExp then turns the gained experience into a
 * fraction of a bar and queues each bar's fill target in preExpList. After a per-card delay a
 * coroutine sets IsStart, and from then on Update drains the remaining fraction frame by frame,
 * wrapping the bar and calling LevelUp at each full bar. The static tween helpers give other
 * screens the same pop-in and pop-out motion that LevelUp uses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class UIAddExpCard : MonoBehaviour {

    public UILabel ShowAddExpLabel;

    public int Level = 1;
    public UILabel LV;

    public UILabel Name;

    public int unitID;

    /// <summary>
    /// Remaining fraction of a full bar still to animate; AddExp sets it and Update counts it down
    /// to zero or below.
    /// </summary>
    public float ExpAddValue = 0.25f;
    public int ExpGetValue = 100;

    public float Exp;
    public UIPanel LevelUP;
    public UIProgressBar ExpBar;
    public UISprite preExpBar;
    public UnitsCard unitThumb;
    public UIStarCount Stars;

    /// <summary>
    /// Fill target for each bar the animation passes through: 1 for every bar that fills
    /// completely, then the final partial value. Update removes the head each time the bar wraps.
    /// </summary>
    List<float> preExpList = new List<float>();

    private bool IsStart;
    private float Delay;
    /// <summary>
    /// Highest level the card may reach, computed in Setup; AddExp and LevelUp stop the animation
    /// once the unit is there.
    /// </summary>
    int lvCap;
    // Use this for initialization
    void Start() {
        ShowAddExpLabel.text = ExpGetValue.ToString();
        LV.text = Level.ToString();
        LevelUP.gameObject.SetActive(false);
    }

    /// <summary>
    /// Must run before SetExp or AddExp, since both read the unit id and lvCap stored here.
    /// </summary>
    public void Setup(int id) {
        this.unitID = id;
        UnitObject uob = ClientData.instance.UserData.GetUnitObjByID(unitID);
        unitThumb.Setup(unitID, UnitCardType.onlyhead, false);
        this.Name.text = uob.GetLocalName();
        this.Level = uob.GetLv();
        LV.text = Level.ToString();
        ExpBar.value = uob.GetExpAsRatio();
        UnitDataObject udo = ClientData.GetUnitData(unitID);
        // For example, a limit of 2 and a levelCap of 30 give a cap of 40.
        lvCap = uob.limit * 5 + udo.levelCap;
    }

    public void SetExp(int e, float delay) {
        this.ExpGetValue = e;
        this.ShowAddExpLabel.text = e.ToString();
        this.AddExp(e, delay);
    }

    public void AddExp(int e, float delay) {
        Delay = delay;
        UnitObject uob = ClientData.instance.UserData.GetUnitObjByID(unitID);
        ExpAddValue = uob.GetLvDiffRatio(e);
        if (uob.GetLv() >= lvCap) {
            ExpAddValue = 0.0f;
            e = 0;
        }

        // Example: a bar at 0.7 plus 0.8 gives 1.5, so the list becomes [1, 0.5]. A sum of exactly
        // 1 stays a single entry of 1.
        float next = ExpBar.value + ExpAddValue;
        while (next > 1) {
            preExpList.Add(1);
            next -= 1;
        }
        preExpList.Add(next);

        // The preview bar shows the first target so the player sees where the current bar will
        // end.
        preExpBar.fillAmount = preExpList[0];
        StartCoroutine(_AddExp());
    }

    IEnumerator _AddExp() {


        // Update stays idle until this delay passes, which lets the result screen stagger several
        // cards.
        yield return new WaitForSeconds(Delay);
        IsStart = true;
        ShowAddExpLabel.gameObject.SetActive(true);

        yield return null;
    }

    void Update() {
        if (!IsStart) {
            return;
        }
        if (ExpAddValue > 0) {
            // Drains at 1.01 bars per second, whatever amount was gained.
            float delta_lvExpRate = Time.deltaTime * 1.01f;
            ExpAddValue -= delta_lvExpRate;
            if (ExpAddValue < 0) {
                // On the last frame the leftover is negative, so adding it trims the step to
                // exactly what remained. ExpAddValue then stays at or below zero, which ends the
                // animation.
                delta_lvExpRate += ExpAddValue;
            }
            // The threshold just under 1 keeps float rounding from leaving the bar stuck short of
            // full. The overflow past 1 carries into the next bar.
            if (ExpBar.value + delta_lvExpRate >= 0.999999f) {
                ExpBar.value = ExpBar.value + delta_lvExpRate - 1;
                preExpList.RemoveAt(0);
                if (preExpList.Count > 0) {
                    preExpBar.fillAmount = preExpList[0];
                } else {
                    preExpBar.fillAmount = 0;
                }

                LevelUp();
            }
            else {
                ExpBar.value += delta_lvExpRate;
                // The panel is hidden only once no tween runs on it, so the level-up pop is not
                // cut short.
                if (!HOTween.IsTweening(LevelUP)) {
                    LevelUP.gameObject.SetActive(false);
                }
            }
        }
    }

    void LevelUp() {
        // The new level is compared, so reaching the cap zeroes what is left and the bar stops
        // there.
        if (++Level >= lvCap) {
            ExpAddValue = 0.0f;
        }
        SystemSFX.GetInstance().Play("SFX/System/ok");
        LevelUP.gameObject.SetActive(true);
        LV.text = Level.ToString();

        {
            UIPanel tarPanel = LevelUP;
            tarPanel.alpha = 0;
            TweenParms tp = new TweenParms();
            tp.Ease(EaseType.Linear);
            tp.Prop("alpha", 1);
            HOTween.To(tarPanel, 0.15f, tp);

            // Entrance: the panel is moved 100 units down and tweened back to where it stood with
            // an overshooting ease, while alpha goes from 0 to 1 over 0.15 seconds.
            Vector3 tarPos = tarPanel.transform.localPosition;
            tp = new TweenParms();
            tp.Ease(EaseType.EaseOutBack);
            tp.Prop("localPosition", tarPos);
            tarPos.y -= 100;
            tarPanel.transform.localPosition = tarPos;
            HOTween.To(tarPanel.transform, 0.15f, tp);

            tp = new TweenParms();
            tp.Ease(EaseType.Linear);
            tp.Prop("alpha", 0);
            tp.Delay(0.3f);
            HOTween.To(tarPanel, 0.15f, tp);

            // The position read here is the lowered one set above, so adding 100 targets the
            // resting position. The 0.3 second delay lets the entrance finish and hold before the
            // fade.
            tarPos = tarPanel.transform.localPosition;
            tp = new TweenParms();
            tp.Ease(EaseType.EaseInBack);
            tarPos.y += 100;
            tp.Delay(0.3f);
            tp.Prop("localPosition", tarPos);
            HOTween.To(tarPanel.transform, 0.15f, tp);
        }
    }

    /// <summary>
    /// Same entrance as the level-up panel plus a bell sound; the UIWidget overload below does the
    /// same for any widget.
    /// </summary>
    public static void TweenIn(UILabel p) {
        SystemSFX.GetInstance().Play("SFX/System/bell");
        p.alpha = 0;
        TweenParms tp = new TweenParms();
        tp.Ease(EaseType.Linear);
        tp.Prop("alpha", 1);
        HOTween.To(p, 0.15f, tp);

        Vector3 tarPos = p.transform.localPosition;
        tp = new TweenParms();
        tp.Ease(EaseType.EaseOutBack);
        tp.Prop("localPosition", tarPos);
        tarPos.y -= 100;
        p.transform.localPosition = tarPos;
        HOTween.To(p.transform, 0.15f, tp);
    }

    public static void TweenIn(UIWidget p) {
        SystemSFX.GetInstance().Play("SFX/System/bell");
        p.alpha = 0;
        TweenParms tp = new TweenParms();
        tp.Ease(EaseType.Linear);
        tp.Prop("alpha", 1);
        HOTween.To(p, 0.15f, tp);

        Vector3 tarPos = p.transform.localPosition;
        tp = new TweenParms();
        tp.Ease(EaseType.EaseOutBack);
        tp.Prop("localPosition", tarPos);
        tarPos.y -= 100;
        p.transform.localPosition = tarPos;
        HOTween.To(p.transform, 0.15f, tp);
    }

    /// <summary>
    /// Exit to match TweenIn, without a sound: fades to zero and rises 100 units with an ease that
    /// pulls back before leaving.
    /// </summary>
    public static void TweenFade(UILabel p) {
          TweenParms tp = new TweenParms();
          tp.Ease(EaseType.Linear);
          tp.Prop("alpha", 0);
          HOTween.To(p, 0.15f, tp);

          Vector3 tarPos = p.transform.localPosition;
          tp = new TweenParms();
          tp.Ease(EaseType.EaseInBack);
          tarPos.y += 100;
          tp.Prop("localPosition", tarPos);
          HOTween.To(p.transform, 0.15f, tp);
      }


  }

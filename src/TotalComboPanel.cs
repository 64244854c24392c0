/*
 * Shows a running combo of hits and damage. Each UpdateCount adds the damage, counts the hit, pops
 * the count label's scale and starts a 0.3 s shake and a 1.8 s display timer. Update shakes the
 * panel while the shake time lasts and, once the timer runs out, hides the panel and resets the
 * totals. The last Awake sets the static instance.
 */
using Holoville.HOTween;
using UnityEngine;

public class TotalComboPanel : MonoBehaviour
{
    public UIPanel Panel;
    public UILabel CobmoLabel;
    public UILabel CobmoCount;
    public UILabel CaptionLabel;

    /// <summary>
    /// Added to the shown total and reset with the other totals; nothing here sets it to another
    /// value.
    /// </summary>
    private int NormDamage = 0;

    public Vector3 PanelPos;
    public Vector3 CobmoLabelPos;
    public Vector3 CobmoCountPos;
    public Vector3 CaptionLabelPos;

    private float shkTime;
    /// <summary>
    /// Seconds left before the panel hides and the totals reset; each hit sets it back to 1.8.
    /// </summary>
    private float CD = 0;

    private int damage = 0;
    private int comboCount = 0;

    private static TotalComboPanel ins;

    private void Awake()
    {
        ins = this;

        // Rest positions are captured once, so every shake offset is measured from them.
        PanelPos = Panel.transform.localPosition;
        CobmoLabelPos = CobmoLabel.transform.localPosition;
        CobmoCountPos = CobmoCount.transform.localPosition;
        CaptionLabelPos = CaptionLabel.transform.localPosition;
    }


    public static TotalComboPanel GetInstance()
    {
        return ins;
    }

    public void UpdateCount(int dag)
    {
        Transform t = CobmoCount.gameObject.transform;
        // The count label jumps to scale 46.98 and tweens down to 8.98 over 0.1 s.
        Vector3 scale = new Vector3(8.98f, 8.98f, 8.98f);
        t.localScale = new Vector3(46.98f, 46.98f, 46.98f);

        TweenParms param = new TweenParms();
        param.Ease(Holoville.HOTween.EaseType.EaseOutSine);
        param.Prop("localScale", scale);
        HOTween.To(t, .1f, param);

        shkTime = .3f;

        Panel.enabled = true;
        CD = 1.8f;

        damage += dag;
        comboCount += 1;

        // Damage adds up over the combo: hits of 120 and 80 show 200 with a count of 2.
        CobmoLabel.text = (damage + NormDamage).ToString();
        CobmoCount.text = comboCount.ToString();
    }

    private void Update()
    {
        // While idle the panel just stays hidden and the totals stay as they are.
        if (CD <= 0)
        {
            Panel.enabled = false;
            return;
        }

        CD -= Time.deltaTime;

        shkTime -= Time.deltaTime;
        if (shkTime > 0)
        {
            // Integer Range excludes the upper bound, so offsets run from -20 to 19 (the damage
            // label from -30 to 29). The count label is left out because its scale tween is
            // running.
            Panel.transform.localPosition = PanelPos + new Vector3(Random.Range(-20, 20), Random.Range(-20, 20), 0);
            CobmoLabel.transform.localPosition = CobmoLabelPos + new Vector3(Random.Range(-30, 30), Random.Range(-30, 30), 0);
            CaptionLabel.transform.localPosition = CaptionLabelPos + new Vector3(Random.Range(-20, 20), Random.Range(-20, 20), 0);
        }
        else
        {
            Panel.transform.localPosition = PanelPos;
            CobmoLabel.transform.localPosition = CobmoLabelPos;
            CaptionLabel.transform.localPosition = CaptionLabelPos;
        }

        // The timer reaching zero in this frame ends the combo and clears the totals, so the next
        // hit starts from zero.
        if (CD <= 0)
        {
            Panel.enabled = false;
            CD = 0;
            damage = 0;
            comboCount = 0;
            NormDamage = 0;
        }
    }
}

/*
 * Tip box that slides into view when enabled and slides out when closed. If go is assigned,
 * enabling shifts the box by one of two offsets, chosen by blockCtrl, and tweens it back toward
 * its start with the slide axis zeroed. When blockCtrl is set, the table is frozen while the box
 * shows and unfrozen on disable. Boxes with a positive seq_id close themselves after 4 s, and
 * their destruction is delayed longer for higher seq_id. Setup fills the labels from captions, and
 * for passive skills in stage mode it also applies player or enemy colours and widens the
 * background.
 */
#region

using System.Collections;

using Holoville.HOTween;

using UnityEngine;

#endregion

public class TipsHintBox : MonoBehaviour
{
    /// <summary>
    /// Class is 1, PSkill 2, and None takes the next value, 3.
    /// </summary>
    public enum DisplayType
    {
        Class = 1,
        PSkill = 2,
        None
    } ;

    public GameObject go;
    public UILabel NameLabel;
    public UILabel InfoLabel;
    public UILabel DetailLabel;
    public bool blockCtrl = false;
    /// <summary>
    /// A positive value turns on the 4-second auto-close and adds 0.14 s per step to the destroy
    /// delay.
    /// </summary>
    public int seq_id = 0;
    public int pSkillID = 0;
    public UISprite BackgroundSprite;

    public Color PlayerNameColor;
    public Color PlayerInfoColor;
    public UISprite PlayerSprite;
    public Color EnemyNameColor;
    public Color EnemyInfoColor;
    public UISprite EnemySprite;

    /// <summary>
    /// When true, clicking the box hides it.
    /// </summary>
    public bool SelfDispear = true;

    private float lifeTime = 0;

    private Vector3 originScale = Vector3.one;

    /// <summary>
    /// Horizontal offset, used for normal boxes and as the close target, and vertical offset, used
    /// for blocking boxes.
    /// </summary>
    private Vector3 PSTriggerOriPos = new Vector3(-620, 0, 0);
    private Vector3 BtnTriggerOriPos = new Vector3(0, -270, 0);
    // Use this for initialization
    private void Start() { }

    // Update is called once per frame
    private void Update()
    {
        if (seq_id > 0)
        {
            lifeTime += Time.deltaTime;
            // After closing, lifeTime is pushed far negative, so Close is not called again for
            // roughly another 100000 s.
            if (lifeTime > 4f)
            {
                Close();
                lifeTime = -99999;
            }
        }
    }

    private void OnEnable()
    {
        if (go != null)
        {
            // The start position is captured before the offset and becomes the tween target.
            Vector3 originPosition = this.gameObject.transform.localPosition;
            if (!blockCtrl)
            {
                this.gameObject.transform.localPosition += PSTriggerOriPos;
            }
            else
            {
                this.gameObject.transform.localPosition += BtnTriggerOriPos;
            }
            this.gameObject.SetActive(true);

            if (blockCtrl)
                TableCreator.Freeze(true);

            SystemSFX.GetInstance().Play("SFX/System/tip");

            TweenParms param = new TweenParms();
            param.Ease(EaseType.EaseInOutExpo);
            if (!blockCtrl)
            {
                // Only the slide axis is zeroed in the target. For example, a normal box at
                // (50,10,0) is moved to (-570,10,0) and tweens to (0,10,0).
                originPosition.x = 0;
            }
            else
            {
                originPosition.y = 0;
            }

            param.Prop("localPosition", originPosition);
            HOTween.To(this.gameObject.transform, .15f, param);
        }
    }

    /// <summary>
    /// With a skill panel present, the close is animated and the object destroyed; otherwise the
    /// box is only deactivated.
    /// </summary>
    public void Close()
    {
        if (UIPSkillPanel.instance != null)
            UIPSkillPanel.instance.StartCoroutine(_close());
        else
            this.gameObject.SetActive(false);
    }

    IEnumerator _close()
    {
        TweenParms param = new TweenParms();
        param.Ease(EaseType.EaseInOutExpo);
        // The close tween goes to the offset vector as an absolute local position, not relative to
        // the current one.
        param.Prop("localPosition", PSTriggerOriPos);
        HOTween.To(this.gameObject.transform, .15f, param);

        // Destroy delay is 0.3 + 0.14 * seq_id seconds; for seq_id 2 that is 0.58 s.
        StartCoroutine(MiscUtilities.DelayedLambda0Arg(0.3f + (seq_id *.14f), () =>
        {
            if (this.gameObject != null)
            {
                this.gameObject.SetActive(false);
                Destroy(this.gameObject);
            }
        }));

        yield return null;
    }

    public void OnClick()
    {
        if (SelfDispear)
        {
            SystemSFX.GetInstance().Play("SFX/System/cancel");
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stops pending closes, hides the panel by setting alpha to 0, and releases the table freeze a
    /// blocking box set.
    /// </summary>
    private void OnDisable()
    {
        StopAllCoroutines();
        GetComponent<UIPanel>().alpha = 0;

        if (blockCtrl)
            TableCreator.Freeze(false);
    }

    /// <summary>
    /// Activates the linked object with a sound; does nothing when go is not assigned.
    /// </summary>
    public void TrigerOn()
    {
        if (go)
        {
            SystemSFX.GetInstance().Play("SFX/System/add");
            go.SetActive(true);
        }
    }

    /// <summary>
    /// Passive-skill captions are keyed by ID, and only stage mode switches the colours and sprite
    /// between enemy and player.
    /// </summary>
    public void Setup(DisplayType title, int ID, bool isEnemy = false)
    {
        switch (title)
        {
            case DisplayType.Class:
                NameLabel.text = Caption.Get("class_" + ID);
                InfoLabel.text = Caption.Get("class_info_" + ID);
                break;
            case DisplayType.PSkill:
                NameLabel.text = Caption.Get("P_Skill_" + ID);
                InfoLabel.text = Caption.Get("P_Skill_Info_" + ID);
                pSkillID = ID;
                if (GlobalStates.CurrentMode == GlobalStates.Mode.StageMode)
                {
                    PlayerSprite.gameObject.SetActive(false);
                    EnemySprite.gameObject.SetActive(false);
                    if (isEnemy)
                    {
                        NameLabel.gradientTop = EnemyNameColor;
                        InfoLabel.color = EnemyInfoColor;
                        EnemySprite.gameObject.SetActive(true);
                    }
                    else
                    {
                        NameLabel.gradientTop = PlayerNameColor;
                        InfoLabel.color = PlayerInfoColor;
                        PlayerSprite.gameObject.SetActive(true);
                    }
                    // Background width grows with the info text, e.g. fontSize 20 and 12
                    // characters gives 210 + 240 = 450.
                    BackgroundSprite.width = 210 + InfoLabel.fontSize * InfoLabel.text.Length;
                }
                break;
            default:
                NameLabel.text = Caption.Get("None");
                InfoLabel.text = Caption.Get("None");
                break;
        }
    }
}

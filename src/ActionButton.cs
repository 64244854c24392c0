/*
 * Drives one button in the stage's action menu, which shows either a skill (icon, caption,
 * description, banned tint) or a plain command such as OK, Stay, End, KeepSinging or Cancel. Setup
 * fills the widgets for one action. OnMouseUp passes the click to StageInputHandler unless the
 * stage message box is open or the skill is banned. SwitchCancelSkill shows or hides the glow, the
 * cancel label and the skill description that mark a selected button, and IsSelected reads that
 * state back. GetPrefabRef loads the shared prefab once and records the description's original
 * position, which Setup uses to place each button's description.
 */
using UnityEngine;

public class ActionButton : MonoBehaviour
{
    /// <summary>
    /// Set back to false in Start and in every Update of every button.
    /// </summary>
    public static bool actionButtonClicked = false;
    /// <summary>
    /// IsClicked returns this flag, not actionButtonClicked.
    /// </summary>
    public static bool blockUnitSelection = false;

    public UISprite Icon;
    public UILabel cap;
    public UILabel Num;
    public UILabel skillDescLabel;
    public GameObject descObj;
    public UILabel Cancel;

    public UISprite Frame;
    public GameObject GlowFrame;

    /// <summary>
    /// Chooses which branch Setup takes, and whether OnMouseUp can block a click as banned.
    /// </summary>
    public GameState.Actions Actions;
    public int ActionID;

    public Unit.EquipSkill equippedSkill;
    
    // True for skill that is fixed and cannot be unequipped
    public bool IsFixedSkill;

    /// <summary>
    /// Only Setup's skill branch sets this.
    /// </summary>
    public bool skillBanned;

    public static Vector3 offset = new Vector3(270,0,0), scale = Vector3.one;
    public static float delay = .01f, delayDelta = .05f;
    public static Vector3 tweenStartOffset = new Vector3(0,-500,0);
    /// <summary>
    /// Stays at Vector3.zero until GetPrefabRef has loaded the prefab, so Setup run before then
    /// places the description from the origin.
    /// </summary>
    static Vector3 DesOrigPos = Vector3.zero;

    public static Color bannedFixedC = new Color(0.5f, 0.5f, 0.3f),
                        fixedC = new Color(1, 1, 0.5f),
                        bannedC = new Color(0.46f, 0.46f, 0.46f),
                        normalC = new Color(1, 1, 1);

    public static GameObject prefab = null;
    /// <summary>
    /// Loads the prefab only while the cached reference is null. If the prefab has no ActionButton,
    /// DesOrigPos keeps its previous value.
    /// </summary>
    public static GameObject GetPrefabRef()
    {
        if (prefab == null)
        {
            prefab = Resources.Load("UI/ActionButton") as GameObject;
            ActionButton ab = prefab.GetComponent<ActionButton>();
            if (ab != null)
            {
                DesOrigPos = ab.descObj.transform.localPosition;
            }
        }
        return prefab;
    }

    public static bool IsClicked() { return blockUnitSelection; }

    void Start()
    {
        actionButtonClicked = false;
    }

    void Update()
    {
        actionButtonClicked = false;
    }
    
    public void OnMouseUp()
    {
        // Clicks are ignored while the stage message box is showing.
        if (StageMode.instance.MsgBox.showing == true)
            return;

        // A banned skill gets its own click handling and no sound, and it never reaches
        // ButtonClicked.
        if (Actions == GameState.Actions.Skill && skillBanned)
        {
            StageInputHandler.GetInstance().ExButtonClickFlag();
            return;
        }

        SystemSFX.GetInstance().Play("SFX/System/add");

        StageInputHandler.GetInstance().ButtonClicked(this);
    }

    public void Setup(GameState.Actions ac, int skillID = -1, bool banned = false)
    {
        Actions = ac;

        // A Skill action with the default skillID of -1 takes the else branch. None of the caption
        // cases there match Skill, so Cancel.text keeps its old text.
        if (ac == GameState.Actions.Skill && skillID >= 0)
        {
            skillBanned = banned;
            Cancel.text = Caption.Get("ActionCancel");
            
            Frame.spriteName = "box_01_1";

            cap.text = Caption.Get("Skill_" + skillID);

            //Update icon
            Icon.spriteName = string.Format("skill_{0:000}", skillID);
            StuffsCard.CheckSkillIcon(Icon, skillID);

            skillDescLabel.text = Caption.Get("Skill_Info_" + skillID);

            descObj.SetActive(false);
            GlowFrame.SetActive(false);
            Icon.gameObject.SetActive(true);
            cap.gameObject.SetActive(true);
            Cancel.gameObject.SetActive(false);

            // The same banned tint is applied to the frame, icon, caption and number, so the whole
            // button greys out together.
            Frame.color = banned ? bannedC : normalC;
            Icon.color = banned ? bannedC : normalC;
            cap.color = banned ? bannedC : normalC;
            Num.color = banned ? bannedC : normalC;

            // Offsets the prefab's description x by this button's own local x. With a prefab x of
            // 100 and a button at x 270, the description is placed at -170.
            Vector3 desPos = DesOrigPos;
            desPos.x = DesOrigPos.x - transform.localPosition.x;
            descObj.transform.localPosition = desPos;
        }
        else
        {
            // Command buttons hide the icon and caption and show their text on the Cancel label.
            // OK uses frame box_01_3 and every other command uses box_01_0.
            if (ac == GameState.Actions.OK)
            {
                Frame.spriteName = "box_01_3";
                Cancel.text = Caption.Get("ActionYes");
            }
            else
            {
                Frame.spriteName = "box_01_0";
                if (ac == GameState.Actions.Stay)
                {
                    Cancel.text = Caption.Get("ActionStay");
                }
                else if (ac == GameState.Actions.End)
                {
                    Cancel.text = Caption.Get("ActionSongStop");
                }
                else if (ac == GameState.Actions.KeepSinging)
                {
                    Cancel.text = Caption.Get("ActionSongContinue");
                }
                else if (ac == GameState.Actions.Cancel)
                {
                    Cancel.text = Caption.Get("ActionCancel");
                }
            }
            
            descObj.SetActive(false);
            GlowFrame.SetActive(false);
            Icon.gameObject.SetActive(false);
            cap.gameObject.SetActive(false);
            Cancel.gameObject.SetActive(true);
        }
    }
    

    public void SwitchCancelSkill(bool showCancel)
    {
        GlowFrame.SetActive(showCancel);
        Cancel.gameObject.SetActive(showCancel);

        // Only skill buttons show a description when selected.
        descObj.SetActive(showCancel && Actions == GameState.Actions.Skill);
    }

    /// <summary>
    /// Setup leaves the Cancel label active on command buttons, so they report as selected until
    /// SwitchCancelSkill(false) is called.
    /// </summary>
    public bool IsSelected()
    {
        return Cancel.gameObject.activeSelf;
    }
}

/*
 * Shows a banner with a skill name that slides in, through static Show and Close acting on the
 * instance kept in Awake. Awake parks the board to the left and makes it transparent. Show slides
 * it to centre and fades it in with HOTween over 0.3 s, and Close reverses both.
 */
using UnityEngine;

public class SkillBoard : MonoBehaviour {
	public UILabel SkillName;
	
	private static Vector3 closePos = new Vector3(-370f, 377f, 0f);
	private static Vector3 showPos = new Vector3(0f, 377f, 0f);
	
	private static SkillBoard instance = null;

	private static UIPanel panel = null;
	
	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		instance.transform.localPosition = closePos;
		panel = GetComponent<UIPanel>();
		panel.alpha = 0f;
	}
	
	void OnEnable()
	{
	}
	
	/// <summary>
	/// A panel alpha below 0.2 counts as hidden, so a Show while already visible only swaps the
	/// name without replaying the tween. A skillID of -1 takes the id of the skill currently in the
	/// game state.
	/// </summary>
	public static void Show(int skillID = -1)
	{
		if (panel.alpha < 0.2f)
		{
			SystemSFX.GetInstance().Play("SFX/System/tip");
			
			instance.transform.localPosition = closePos;
			Holoville.HOTween.TweenParms answerParms = new Holoville.HOTween.TweenParms();
			answerParms.Prop("localPosition", showPos);
			answerParms.Ease(Holoville.HOTween.EaseType.EaseOutExpo);
			Holoville.HOTween.HOTween.To (instance.transform, 0.30f, answerParms);
			
			panel.alpha = 0f;
			answerParms = new Holoville.HOTween.TweenParms();
	        answerParms.Prop("alpha", 1f);
	        answerParms.Ease(Holoville.HOTween.EaseType.EaseOutExpo);
	        Holoville.HOTween.HOTween.To (panel, 0.30f, answerParms);
		}
		
		GameState gs = SceneController.GetInstance().gameState;
		if (skillID == -1)
		{
			skillID = gs.CurrentSkill.skill.id;
		}
		instance.SkillName.text = Skill.GetSkill(skillID).Name;
    }
	
	/// <summary>
	/// Returns early when the board is already nearly hidden, so repeated Close calls start no
	/// extra tweens.
	/// </summary>
	public static void Close()
	{
		if (panel.alpha < 0.2f) return;
		Holoville.HOTween.TweenParms answerParms = new Holoville.HOTween.TweenParms();
		answerParms.Prop("alpha", 0f);
        Holoville.HOTween.HOTween.To (panel, 0.30f, answerParms);
		answerParms = new Holoville.HOTween.TweenParms();
		answerParms.Prop("localPosition", closePos);
		answerParms.Ease(Holoville.HOTween.EaseType.EaseOutExpo);
		Holoville.HOTween.HOTween.To (instance.transform, 0.30f, answerParms);
	}
	
	// Update is called once per frame
	void Update () {
	}
}

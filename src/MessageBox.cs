/*
 * Modal message box with two layouts: a single OK button, or Yes and No buttons, each with its own
 * callback. Both Show overloads fade the panel in, pop the box from 0.75 to full scale, and
 * activate it and its parent. In stage mode they also set the scene's event-mode flag, which Close
 * clears. A button handler clears showing, runs its callback and closes only if the callback did
 * not show a new box. Close plays a 0.25-second shrink and fade, then deactivates the object and
 * restores alpha and scale.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class MessageBox : MonoBehaviour {
    /// <summary>
    /// The first enabled box becomes the shared instance; later ones do not replace it.
    /// </summary>
    public static MessageBox instance;
    public delegate void Callback(GameObject go);
    
    public UIButton OKButton;
    public UIButton YesButton;
    public UIButton NoButton;
    public UIPanel Panel;
    public UILabel Message;
    public UILabel Title;
    public Localizer OKLocalizer;
    public bool showing = false;
    
    private Callback Yes;
    private Callback No;
    private Callback Ok;
    
    void OnEnable(){
        if(instance == null){
            instance = this;
        }
        if(OKLocalizer == null){
            OKLocalizer = OKButton.GetComponentInChildren<Localizer>();
        }
    }
    
    /// <summary>
    /// isCancel relabels the single button from Confirm to Cancel.
    /// </summary>
    public void Show(string title, string msg, Callback ok = null, bool isCancel = false){
        showing = true;
		UIPanel p = Panel;
		
        p.alpha = 0.0f;
        TweenParms p1 = new TweenParms();
        p1.Prop("alpha", 1.0f);
        p1.Ease(EaseType.Linear);
        HOTween.To(p,0.35f,p1);
        if(GlobalStates.CurrentMode == GlobalStates.Mode.StageMode){
            // Keeps the stage in event mode while the box is open; Close sets it back.
            SceneController.GetInstance().inEventMode = true;
        }
		OKButton.gameObject.SetActive(true);
		YesButton.gameObject.SetActive(false);
		NoButton.gameObject.SetActive(false);
        Ok = ok;
		Message.text = msg;
        Title.text = title;
        gameObject.SetActive(true);
        // The box lives under a parent that may be inactive, so both are activated.
        gameObject.transform.parent.gameObject.SetActive(true);
        PopAnimation();
        if(OKLocalizer == null){
            OKLocalizer = OKButton.GetComponentInChildren<Localizer>();
        }
        if(OKLocalizer != null){
            var tmpstr = Caption.Get("Confirm");
            // Localizer reads its key in OnEnable, so the new key is applied the next time that
            // component is enabled.
            OKLocalizer.content.key = isCancel ? "Cancel" : "Confirm";
            // If no Confirm caption exists, the localizer is turned off and fixed fallback text is
            // written into the label directly.
            if(string.IsNullOrEmpty(tmpstr)){
                OKLocalizer.enabled = false;
                var localLabel = OKLocalizer.gameObject.GetComponent<UILabel>();
                if(localLabel != null){
                    localLabel.text = isCancel ? "取消" : "確定";
                }
            }
        }
	}
	
	/// <summary>
	/// Takes two callbacks, as LotteryCard does for its purchase prompt; a null callback just
	/// closes the box.
	/// </summary>
	public void Show(string title, string msg, Callback yes, Callback no){
        showing = true;
		UIPanel p = Panel;
		
        p.alpha = 0.0f;
        TweenParms p1 = new TweenParms();
        p1.Prop("alpha", 1.0f);
        p1.Ease(EaseType.Linear);
        HOTween.To(p,0.35f,p1);
		if(GlobalStates.CurrentMode == GlobalStates.Mode.StageMode){
            SceneController.GetInstance().inEventMode = true;
		}
		OKButton.gameObject.SetActive(false);
		YesButton.gameObject.SetActive(true);
		NoButton.gameObject.SetActive(true);
		Message.text = msg;
        Title.text = title;
		Yes = yes;
        No = no;
        gameObject.SetActive(true);
        gameObject.transform.parent.gameObject.SetActive(true);
        PopAnimation();
    }
    
    /// <summary>
    /// Null or empty arguments leave the current text unchanged, so one part can be updated on its
    /// own.
    /// </summary>
    public void ChangeTexts(string title = null, string msg = null){
        if(!string.IsNullOrEmpty(title)){
            Title.text = title;
        }
        if(!string.IsNullOrEmpty(msg)){
            Message.text = msg;
        }
    }
  
    public void OnOkCallback()
    {
		SystemSFX.GetInstance().Play("SFX/System/add");
        showing = false;
        if (Ok != null)
        {
            // The callback runs before Close; if it calls Show again, the new box stays open
            // and Close is skipped.
            Ok(gameObject);
        }
        if (!showing) Close();
    }

    public void OnNoCallback()
    {
		SystemSFX.GetInstance().Play("SFX/System/cancel");
        // Same order as OnOkCallback: the flag is cleared first so a Show from the callback can
        // set it again.
        showing = false;
        if (No != null)
        {
            No(gameObject);
        }
        if (!showing) Close();
    }

    public void OnYesCallback()
    {
		SystemSFX.GetInstance().Play("SFX/System/click");
        showing = false;
        if (Yes != null)
        {
            Yes(gameObject);
        }
        if (!showing) Close();
    }
    
	// Use this for initialization
	void Start () {}
	
	// Update is called once per frame
	void Update () {}
    
    void PopAnimation(){
		// Stops a running fade-out so a box shown again within 0.25 seconds is not deactivated.
		StopCoroutine("Closing");
        transform.localScale = new Vector3(0.75f,0.75f,0.75f);
        TweenParms parms = new TweenParms();
        parms.Prop("localScale", new Vector3(1.0f,1.0f,1.0f));
        parms.Ease(EaseType.EaseOutExpo);
        HOTween.To(transform, 0.35f, parms);
    }
    
    public void Close()
    {
		// A coroutine cannot start on an inactive object, so a box that is already hidden just has
		// its flags reset.
		if (gameObject.activeSelf)
        {
            StartCoroutine("Closing");
        }
        showing = false;
        if(GlobalStates.CurrentMode == GlobalStates.Mode.StageMode){
            SceneController.GetInstance().inEventMode = false;
        }
    }
    
    IEnumerator Closing(){
        
        TweenParms parms = new TweenParms();
        parms.Prop("localScale", new Vector3(0.75f,0.75f,0.75f));
        parms.Ease(EaseType.EaseOutExpo);
        HOTween.To(transform, 0.25f, parms);
        
        UIPanel p = (UIPanel)GetComponentInChildren(typeof(UIPanel));
        parms = new TweenParms();
        parms.Prop("alpha", 0.0f);
        parms.Ease(EaseType.Linear);
        HOTween.To(p, 0.25f, parms);
        
        yield return new WaitForSeconds(0.25f);
        gameObject.SetActive(false);
        p.alpha = 1.0f;
        transform.localScale = new Vector3(1.0f,1.0f,1.0f);
    }
    
    
}

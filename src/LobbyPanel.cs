/*
 * Base behaviour for lobby pop-up panels. Each enable freezes the lobby camera and plays a pop-in,
 * from scale 0.5 to 1 and alpha 0 to 1 over 0.35 seconds. Close hands control back to the lobby
 * and runs a 0.45-second shrink and fade before deactivating. The closing flag stays set for that
 * whole fade and is cleared only at its end.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class LobbyPanel : MonoBehaviour {
    
    public static LobbyPanel instance;
    
    public bool closing = false;
    
	// Use this for initialization
    void OnEnable () {
        Init();
	}
    
    /// <summary>
    /// Virtual so derived panels can extend what happens on each enable.
    /// </summary>
    virtual protected void Init() {
		if(instance == null){
			instance = this;
		}
		LobbyMode.instance.MainCamera.FreezeScene(true);
        PopAnimation();
    }
    
    void Start(){
	}
	
	// Update is called once per frame
	void Update () {
	}
    
    void PopAnimation(){
		// Stops a pending fade-out so a panel reopened mid-close is not deactivated by it.
		StopCoroutine("Closing");
        transform.localScale = new Vector3(0.5f,0.5f,0.5f);
        TweenParms parms = new TweenParms();
        parms.Prop("localScale", new Vector3(1.0f,1.0f,1.0f));
        parms.Ease(EaseType.EaseOutExpo);
        HOTween.To(transform, 0.35f, parms);
        
        UIPanel p = (UIPanel)GetComponentInChildren(typeof(UIPanel));
        p.alpha = 0.0f;
        parms = new TweenParms();
        parms.Prop("alpha", 1.0f);
        parms.Ease(EaseType.Linear);
        HOTween.To(p, 0.35f, parms);
		SystemSFX.GetInstance().Play("SFX/System/tip");
    }
    
    public virtual void Close(){
        // Ignores repeat calls during the fade, so the sound and the lobby restore run once per
        // close.
        if(closing){
            return;
        }
        closing = true;
		SystemSFX.GetInstance().Play("SFX/System/cancel");
		StartCoroutine("Closing");
        LobbyMode.instance.gameObject.SetActive(true);
        LobbyMode.instance.MainCamera.FreezeScene(false);
        LobbyMode.instance.ControlGoUIButton(true);
		FlyingIconObject.ParentLayer.SetActive(true);
    }
    
    IEnumerator Closing(){
		
        TweenParms parms = new TweenParms();
        parms.Prop("localScale", new Vector3(0.5f,0.5f,0.5f));
        parms.Ease(EaseType.EaseOutExpo);
        HOTween.To(transform, 0.45f, parms);
        
        UIPanel p = (UIPanel)GetComponentInChildren(typeof(UIPanel));
        parms = new TweenParms();
        parms.Prop("alpha", 0.0f);
        parms.Ease(EaseType.EaseOutExpo);
        HOTween.To(p, 0.45f, parms);
        
        yield return new WaitForSeconds(0.45f);
        gameObject.SetActive(false);
        // Scale and alpha are restored after deactivation so the next enable starts from normal
        // values before its own pop-in changes them.
        transform.localScale = new Vector3(1.0f,1.0f,1.0f);
        p.alpha = 1.0f;
        closing = false;
    }
}

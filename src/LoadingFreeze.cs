/*
 * Loading overlay with a spinning icon that freezes the lobby scene when enabled. Show cancels any
 * fade-out in progress and restores full opacity. Close fades the panel out over 0.25 seconds,
 * then deactivates the object and restores alpha and scale for the next Show.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class LoadingFreeze : MonoBehaviour {
    
    public GameObject RotIcon;
    
	// Use this for initialization
	void Start () {
	}
    
    void OnEnable(){
        if(LobbyMode.instance != null){
            LobbyMode.instance.MainCamera.FreezeScene(true);
        }
    }
    
    public void Show(){
        StopCoroutine("Closing");
        gameObject.SetActive(true);
        UIPanel p = (UIPanel)GetComponentInChildren(typeof(UIPanel));
        HOTween.Kill(p);
        p.alpha = 1.0f;
    }
    
    public void Close(){
        // Unity cannot start a coroutine on an inactive object, so an overlay that is already
        // hidden is left alone.
        if(!gameObject.activeSelf){
            return;
        }
        StopCoroutine("Closing");
        StartCoroutine("Closing");
    }
    
    IEnumerator Closing(){
        
        TweenParms parms = new TweenParms();
        UIPanel p = (UIPanel)GetComponentInChildren(typeof(UIPanel));
        parms.Prop("alpha", 0.0f);
        parms.Ease(EaseType.EaseOutExpo);
        HOTween.To(p, 0.25f, parms);
        
        yield return new WaitForSeconds(0.25f);
        gameObject.SetActive(false);
        p.alpha = 1.0f;
        transform.localScale = new Vector3(1.0f,1.0f,1.0f);
    }
	
	// Update is called once per frame
	void Update () {
        // Spins the icon at 500 degrees per second around z.
        RotIcon.transform.Rotate(new Vector3(0,0,Time.deltaTime*500));
	}
}

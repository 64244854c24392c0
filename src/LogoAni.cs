/*
 * Starts the Facebook SDK, waits four seconds, fades bg to full alpha over 0.9 seconds, then loads
 * scene 1.
 */
using UnityEngine;
using System.Collections;
public class LogoAni:MonoBehaviour
{
	public UITexture bg;
	void Start(){		
		StartCoroutine(_Start());
		if(FB.IsInitialized)
		{
			FB.ActivateApp();
		}
		else
		{
			FB.Init(()=>{
				FB.ActivateApp();
			},null);
		}
	}
	IEnumerator _Start(){
		yield return new WaitForSeconds(4);
		
		Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
		parms.Ease(Holoville.HOTween.EaseType.EaseOutCubic);
		parms.Prop("alpha",1);
		Holoville.HOTween.HOTween.To(bg,0.9f,parms);
		// Waiting one second lets the 0.9-second fade finish before the scene changes.
		yield return new WaitForSeconds(1);
		
		Application.LoadLevel(1);
	}
	
	
	void Update () {		
	}
}

/*
 * Toggles between a story panel and a stats panel, fading the shown panel's alpha from 0 to 1 over
 * one second with an exponential ease-out. Showing the story also resets its scroll and enlarges
 * the detail label's collider.
 */
using UnityEngine;
using Holoville.HOTween;

public class UIStoryPage : MonoBehaviour {
    public GameObject StoryPage;
    public GameObject StatPage;
    public UILabel Title;
    public UILabel Detail;
    public UIScrollView myScrollView;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void Switch()
	{
		if(!StoryPage.activeSelf)
		{
			StoryPage.SetActive(true);
			StatPage.SetActive(false);
			
			UIPanel p = StoryPage.GetComponent<UIPanel>();
			if(p!=null){
				p.alpha = 0;
				TweenParms parms = new TweenParms();
				parms.Prop("alpha",1f);
				parms.Ease(EaseType.EaseOutExpo);
				HOTween.To(p,1f,parms);	
				
				myScrollView.ResetPosition();
				ReAdjustBoxCollider();
				
			}
		}
		else
		{
			StatPage.SetActive(true);
			StoryPage.SetActive(false);
			
			UIPanel p = StatPage.GetComponent<UIPanel>();
			if(p!=null){
				p.alpha = 0;
				TweenParms parms = new TweenParms();
				parms.Prop("alpha",1f);
				parms.Ease(EaseType.EaseOutExpo);
				HOTween.To(p,1f,parms);	
				
			}
		}
	}
	
	public void ReAdjustBoxCollider()
	{
		BoxCollider bc = Detail.GetComponent<BoxCollider>();
		// The collider only grows. Its height is set to the label's height and its center to minus
		// half of it; for example, height 600 puts the center at -300.
		if(Detail.localSize.y > bc.size.y)
		{
			bc.center = new Vector3(bc.center.x, -(Detail.localSize.y / 2), bc.center.z);
			bc.size = new Vector3(bc.size.x, Detail.localSize.y, bc.size.z);	
		}
	}
}

/*
 * Displays one activity entry on the home page and routes taps on it. Setup shows the entry's text
 * and reads its URL. A URL starting with '/' is treated as an in-app page address and opened
 * through the frame manager, which also closes the home page. Any other non-empty URL is opened in
 * the parent's web view.
 */
using UnityEngine;

public class ActivityCard : MonoBehaviour
{
    [HideInInspector] public HomePage    mParent;
    [HideInInspector] public int     cardIdx;
    public UILabel          contentLabel;
    public UITexture 		banner;
	public ActivityInfo		bannerData;
	public GameObject		MoreGO;

    private bool            useMore;
    private bool            useBanner;
    private string          infoURL;
	
	void Start ()
	{

	}

	void Update ()
	{

	}
	
	public void Setup(ActivityInfo info)
	{
		bannerData		= info;
		
		if(info==null) return;
		
		useMore         = false;
        useBanner       = false;

        if (!string.IsNullOrEmpty(info.URL))
        {
            infoURL = info.URL;
            
            // A URL such as "/shop/" selects in-app navigation through GoDirectly; any other first
            // character selects the web view in OpenWebViewForMore.
            if (info.URL[0] == '/')
            {
                useBanner = true;
            }
            else
            {
                useMore = true;
            }
        }
		
		contentLabel.text = info.content;
	}
	
	static int fakeCount = -1;
	
	public void OpenWebViewForMore()
	{
		if(mParent != null && useMore && bannerData != null)
        {
			ButtonSFX.ins.Open();
           
			string url	=	bannerData.URL;
			// The UID is concatenated directly onto the URL, so the stored URL must already end
			// where the UID belongs.
			if (bannerData.AppendUID)
			    url     =   url + ClientData.instance.UserData.UID;
	            mParent.webView.OpenActivityDetail(url, null);
        }
        else if (useBanner)
        {
			GoDirectly();
        }
	}
	
	public void GoDirectly()
	{
        if (!string.IsNullOrEmpty(infoURL) && useBanner)
        {
			
			ButtonSFX.ins.Open();
			
            UIFrameManager.GoURL(infoURL);
            BaseLobbyMode.instance.CloseHomePage();
        }
	}
	
    
}

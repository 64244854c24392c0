/*
 * Shows a URL in an embedded web view and stores an optional callback. Closing hides the view and
 * then invokes that callback if one was given.
 */
using UnityEngine;

public class WebViewPage : MonoBehaviour {
    public delegate void WCallback();

    public WebViewFrame webView;	

	WCallback close;

	// Use this for initialization
	void Start () {        
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    public void OpenActivityDetail(string URL, WCallback cCB = null)
    {
        Debug.LogWarning(URL);
        webView.ShowURL(URL);
		// This replaces any earlier callback, so only the most recent one runs on close.
		close = cCB;
    }

    public void CloseActivityDetail()
    {
        webView.SetVisibility(false, true);
		if (close != null)
		{
			close();
		}
    }
}

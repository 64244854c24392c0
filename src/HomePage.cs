using UnityEngine;

// The lobby home page; its activity cards open their details in webView.
public class HomePage : UIFramePage
{
	public WebViewPage webView;
}

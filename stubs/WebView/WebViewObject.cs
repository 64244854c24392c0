// Stand-in for the unity-webview plug-in: there is no browser here; it keeps what is set on it.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	public Action<string> callback, onError, onLoaded;
	public bool transparent, visibility;
	public string userAgent, url;
	public int left, top, right, bottom;

	public void Init(Action<string> cb = null, bool transparent = false, string ua = "", Action<string> err = null, Action<string> ld = null, bool enableWKWebView = false)
	{
		callback = cb;
		this.transparent = transparent;
		userAgent = ua;
		onError = err;
		onLoaded = ld;
	}

	public void LoadURL(string url) { this.url = url; }

	public void SetMargins(int left, int top, int right, int bottom)
	{
		this.left = left;
		this.top = top;
		this.right = right;
		this.bottom = bottom;
	}

	public void SetVisibility(bool v) { visibility = v; }
}

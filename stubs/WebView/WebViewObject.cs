// Stand-in for the unity-webview plug-in: there is no browser here; it keeps the address and visibility set on it.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	public string url;
	public bool visibility;

	public void Init(Action<string> cb = null, bool transparent = false, string ua = "", Action<string> err = null, Action<string> ld = null, bool enableWKWebView = false)
	{
	}

	public void LoadURL(string url) { this.url = url; }

	public void SetMargins(int left, int top, int right, int bottom)
	{
	}

	public void SetVisibility(bool v) { visibility = v; }
}

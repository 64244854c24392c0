/*
 * Places a native web view over an NGUI widget's screen rectangle. Start creates the view once,
 * turns the widget's corners into screen margins, registers a message handler, and loads the
 * stored address. ShowURL stores the address and either runs Start or loads it into the existing
 * view; SetVisibility hides or shows the view and this object, optionally loading a blanking page
 * first.
 */
using UnityEngine;

public class WebViewFrame : MonoBehaviour {


	// 顯示內容的URL，必須夾帶參數，請直接使用本方法
	private string url = string.Empty;

	// 這個WebView所表現出來的區塊位置
	private WebViewObject webViewObject;

	// 參考這個攝影機來決定小視窗的大小位置 : 通常會與 UI 的相機指向同一個
	public Camera targetCamera;

	// 要表示的 UI 區域
	public UIWidget frame;

	private float x, y, width_percent, height_percent;

	public UILabel label;
	
	void Start () {
		if(webViewObject != null)
			return;

		// Created once; later Start calls return at the guard above.
		webViewObject = new GameObject("WebViewObject").AddComponent<WebViewObject>();

		Vector3[] p = frame.worldCorners;

		// Corner 0 is the widget's bottom-left and corner 2 its top-right, projected to pixels.
		Vector3 	right_top	= targetCamera.WorldToScreenPoint (p[2]);
		Vector3 	left_bottom = targetCamera.WorldToScreenPoint (p[0]);

		// Margins are left, top, right, bottom from the camera edges: e.g. a 1280x720 camera and a
		// frame from (100,50) to (1180,670) give 100, 50, 100, 50. Width and Height are only
		// logged.
		int Max_X = Mathf.RoundToInt (left_bottom.x);
		int Sub_X = Mathf.Abs ((int)targetCamera.pixelWidth - Mathf.RoundToInt (right_top.x));
		int Max_Y = Mathf.RoundToInt (left_bottom.y);
		int Sub_Y = Mathf.Abs ((int)targetCamera.pixelHeight- Mathf.RoundToInt (right_top.y));

		int Width = Mathf.RoundToInt (right_top.x) - Mathf.RoundToInt (left_bottom.x);
		int Height = Mathf.RoundToInt (right_top.y) - Mathf.RoundToInt (left_bottom.y);

		string output = 
			string.Format ("LT:({0},{1}) ({2},{3}) \ncw:{4} ch:{5}\n fw:{6} fh:{7},\n sw:{8} sh:{9}", 
			               Max_X, Sub_Y, Sub_X, Max_Y,
			               targetCamera.pixelWidth, targetCamera.pixelHeight,
			               Width, Height, Screen.width, Screen.height);
		
		Debug.Log (output);
		if (label != null) {
			label.text = output;
		}

		webViewObject.Init( (msg) => {

		// The page can send this message to make the lobby refresh user data.
		if(msg == "updateUserData")
		{
			BaseLobbyMode.instance.RefreshUserData();
		}
		});
		
		webViewObject.LoadURL(url);

		webViewObject.SetMargins(Max_X, Sub_Y, Sub_X, Max_Y);
	}
	
	public void ShowURL(string URL)
	{
		DebugUI.SendMsg ("[WebView] ShowURL: " + URL);

		gameObject.SetActive (true);	

		// Must be set before Start runs, since Start loads the stored address.
		url = URL;

		if (webViewObject == null)
		{
			this.Start();
			webViewObject.SetVisibility(true);
		} else
		{
			webViewObject.LoadURL(URL);
			webViewObject.SetVisibility(true);
		}
	}

	public void SetVisibility(bool b, bool NeedBlank = true)
	{
		if (webViewObject == null)
			return;

		if (!b && NeedBlank)
		{
			string TitleBoardURL = string.Empty;
			// If the board address is not in the table, nothing is loaded and the view is just
			// hidden.
			if ( ClientData.instance.webAnnoURLs.TryGetValue("TitleBoardURL", out TitleBoardURL ) )
			{
				Debug.Log("[Web Close] " + TitleBoardURL + "&b=1" );
				webViewObject.LoadURL(TitleBoardURL + "&b=1"); // 用HTML擋黑
			}
		}

		webViewObject.SetVisibility(b);

		gameObject.SetActive(b);	
	}
	
}

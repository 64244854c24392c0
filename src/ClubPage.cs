/*
 * Drives the club subscription page. Opening it refreshes the billing catalogue to pick the
 * non-gem product and its total service days. It also reads the info and banner URLs from client
 * data, then loads the banner through a disk cache. Every frame it recomputes the remaining days
 * from the club end date and the approximate server time, and enables the receive button when the
 * daily gift can be claimed. The receive and add buttons first show a confirmation message. Their
 * coroutines are then started by name, so a repeated confirm restarts the coroutine instead of
 * running a second copy.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;

public class ClubPage : UIFramePage {
	public UITexture clubTexture;
	public UILabel serviceDayLabel;
	public WebViewPage webView;
	public UIButton receiveBtn;
	public UILabel receiveLabel;
	public GameObject ImgLoadingHint;
	public GameObject AddServiceBtn;

	/// <summary>
	/// Static, so it is shared by every page instance, but DownloadBanner clears it before each
	/// lookup, so it holds at most one texture and the files on disk act as the lasting cache.
	/// </summary>
	private static Dictionary<string, Texture2D> clubBannerCache;

	private string webViewURL = string.Empty;
	private string clubImgURL = string.Empty;
	private string productID = string.Empty;
	private string iapServicePrice = string.Empty;

	
	private Dictionary<string, GameBillerRecord> data;
	private int iapServiceDay = 0;
	private string cacheDir = string.Empty;
	private string cacheWWW = string.Empty;
	private float resetDays = 0;
	private bool hasService = false;
	private bool isTodayReceive = false;

	private void Awake() {
		cacheDir = Application.persistentDataPath + "/clubbanner/";
		cacheWWW = "file:///" + Application.persistentDataPath + "/clubbanner/";
	}

	private void Update() {
		UpdateServiceDay();
	}

	public override void OnOpen(string[] param) {
		// Stopping by name only affects coroutines started by name, which is why Setup is started
		// with a string here.
		StopCoroutine("Setup");
		StartCoroutine("Setup");
		base.OnOpen(param);
	}

	public override void OnClose() {
		base.OnClose();
	}

	private IEnumerator Setup() {
		BaseLobbyMode.instance.OpenConnectingPage();
		BaseLobbyMode.instance.TriggerTutorialEvent("OpenClubPage", "Tut/Club", BaseLobbyMode.instance.UICamera.transform);

		// The loading hint shows only on the first open, before any banner texture has been
		// assigned.
		ImgLoadingHint.SetActive(clubTexture.mainTexture == null);

		yield return StartCoroutine(GameBiller.Refresh());
		data = GameBiller.GetData();
		// Each non-gem product overwrites productID, price and day total, so if there are several,
		// the last one enumerated wins. Example: service items of 30.7 and 7 give 30 + 7 = 37
		// days.
		foreach (KeyValuePair<string, GameBillerRecord> kvp in data) {
			if (kvp.Key.Contains("gem")) continue;
			productID = kvp.Key;
			iapServicePrice = kvp.Value.moneyStr;
			int serv = 0;
			foreach (GameBillerItem it in kvp.Value.items) {
				if (it.type != "service") continue;
				serv += Mathf.FloorToInt(it.amount);
			}
			iapServiceDay = serv;
		}

		if (ClientData.instance.webAnnoURLs.ContainsKey("ClubServiceURL")) {
			webViewURL = ClientData.instance.webAnnoURLs["ClubServiceURL"];
			// The UID is appended to the end of the string, so it only becomes the uid value when
			// "?uid=" is the last thing in the URL.
			if (webViewURL.Contains("?uid=")) {
				webViewURL = webViewURL + ClientData.instance.UserData.UID;
			}
		}
		if (ClientData.instance.webAnnoURLs.ContainsKey("ClubServiceImgURL")) {
			clubImgURL = ClientData.instance.webAnnoURLs["ClubServiceImgURL"];
		}

		// The banner loads on its own; the connecting page closes without waiting for it.
		StartCoroutine(DownloadBanner());
		BaseLobbyMode.instance.CloseConnectingPage();
		yield return null;
	}

	public void ReceiveService() {
		ButtonSFX.ins.Click();
		BaseLobbyMode.instance.OpenMsg(Caption.Get("Club_Receive_Title"), Caption.Get("Club_Receive_Msg"), delegate(GameObject go) {
			StopCoroutine("receiveService");
			StartCoroutine("receiveService");
		}, null);
	}

	private IEnumerator receiveService() {
		BaseLobbyMode.instance.OpenConnectingPage();

		Dictionary<string, object> param = new Dictionary<string, object>();
		ServerResponseObject SRO = new ServerResponseObject();

		param.Add("UID", ClientData.instance.UserData.UID);

		yield return StartCoroutine(ServerUtil.RESTCall("ReceiveClubGifts", param, SRO));
		if (SRO.IsFailed) {
			Debug.Log ("Add Service Failed!");
			// Results -1 and -2 are only logged; any other result is used as a caption key for the
			// error message.
			if (!SRO.Result.Equals("-1") && !SRO.Result.Equals("-2")) {
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result));
			}
		} else {
			// User data is refreshed before UpdateReceiveBtn so that the new clubLastGetTime
			// disables the button.
			yield return StartCoroutine(BaseLobbyMode.instance.UpdateUserData());
			UpdateReceiveBtn();
			StartCoroutine(BaseLobbyMode.instance.RunEvent());
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Success"), Caption.Get("Club_Receive_Success"));
		}

		yield return null;
		BaseLobbyMode.instance.CloseConnectingPage();
	}

	public void AddService() {
		ButtonSFX.ins.Click();
		// productID stays empty until Setup finds a non-gem product; until then a tap only plays
		// the click sound.
		if (string.IsNullOrEmpty(productID)) return;
		if (ClientData.instance.clientInfo == null) {
			Debug.LogWarning (" ClientData.instance.clientInfo is null!!!");
			return;
		}
		// The caption gets the day total and the price string as format arguments 0 and 1.
		BaseLobbyMode.instance.OpenMsg(Caption.Get("Club_AddServ_Title"), string.Format(Caption.Get("Club_AddServ_Msg"), iapServiceDay, iapServicePrice), delegate(GameObject go) {
			StopCoroutine("addService");
			StartCoroutine("addService");
		}, null);
	}

	private IEnumerator addService() {
		BaseLobbyMode.instance.OpenConnectingPage();

		Dictionary<string, object> param = new Dictionary<string, object>();
		ServerResponseObject SRO = new ServerResponseObject();

		yield return StartCoroutine(GameBiller.PurchaseForUIPage(productID));
		if (SRO.IsFailed) {
			Debug.Log ("Add Service Failed!");
		}

		yield return null;
		BaseLobbyMode.instance.CloseConnectingPage();
	}


	public void WatchInfos() {
		if (string.IsNullOrEmpty(webViewURL)) {
			ButtonSFX.ins.Cancel();
			return;
		}
		ButtonSFX.ins.Click();
		webView.OpenActivityDetail(webViewURL);
	}

	public void ClosePage() {
		ButtonSFX.ins.Close();
		UIFrameManager.CloseURL(URL);
	}


	private IEnumerator DownloadBanner() {
		if (clubBannerCache == null) {
			clubBannerCache = new Dictionary<string, Texture2D>();
		}
		clubBannerCache.Clear();
		
		if(!Directory.Exists(cacheDir)) {
			Directory.CreateDirectory(cacheDir);
		}
		
		bool needSave = true;
		Texture2D tex;
		if (!clubBannerCache.TryGetValue(clubImgURL, out tex)) {
			WWW downloader;
			if (File.Exists(cacheDir + clubImgURL.GetHashCode().ToString())) {
				downloader = new WWW(cacheWWW + clubImgURL.GetHashCode().ToString());
				needSave = false;
			}
			else {
				downloader = new WWW(clubImgURL);
			}
			yield return downloader;
			
			// On a failed download tex stays null, yet the texture is still assigned and the hint
			// hidden.
			if (downloader.error == null) {
				tex = downloader.texture;
				clubBannerCache.Add(clubImgURL, tex);
				if (needSave) {
					BinaryWriter writer = new BinaryWriter(File.OpenWrite(cacheDir + clubImgURL.GetHashCode().ToString()));
					writer.Write(downloader.bytes);
					writer.Flush();
					writer.Close();
				}
			}
			else {
				Debug.LogWarning("Download banner failed! url=" + clubImgURL);
			}
		}
		clubTexture.mainTexture = tex;
		ImgLoadingHint.SetActive(false);
		yield return null;
	}

	private void UpdateServiceDay() {
		serviceDayLabel.text = Caption.Get("Club_ServDay");
		resetDays = 0;
		if (!string.IsNullOrEmpty(ClientData.instance.UserData.clubEndDate)) {
			DateTime endDay = Convert.ToDateTime(ClientData.instance.UserData.clubEndDate);
			long nt = ClientData.GetApproxServerTime().Ticks;
			long et = endDay.Ticks;
			// Example: an end date 2.5 days away gives resetDays 2.5 and a label suffix of "2";
			// 0.3 days shows the Club_OneDay caption; a past date gives 0.
			long dt = et - nt;
			resetDays = (float)new System.TimeSpan(dt).TotalDays;
			if (dt <= 0) resetDays = 0;
			hasService = resetDays > 0;
		}

		if (resetDays >= 1) {
			serviceDayLabel.text = serviceDayLabel.text + Mathf.FloorToInt(resetDays);
		}
		else if (resetDays > 0) {
			serviceDayLabel.text = serviceDayLabel.text + Caption.Get("Club_OneDay");
		}
		else {
			serviceDayLabel.text = serviceDayLabel.text + "0";
		}

		// Because Update calls this every frame, the button state follows the clock without any
		// event.
		UpdateReceiveBtn();
	}

	private void UpdateReceiveBtn() {
		bool canReceive = CanReceiveClub(hasService);
		receiveBtn.enabled = canReceive;
		if (!canReceive) {
			receiveBtn.SetState(UIButtonColor.State.Disabled, true);
			// A grey-brown label colour marks the disabled state.
			receiveLabel.color = new Color(0.46f, 0.39f, 0.33f);
		}
		else {
			receiveBtn.SetState(UIButtonColor.State.Normal, true);
			receiveLabel.color = Color.white;
		}
	}
	
	/// <summary>
	/// Static so other code can test eligibility. With an active service, the gift can be claimed
	/// if it was never claimed, if 24 or more whole hours have passed, or if the day of month
	/// differs. Example: claimed at 23:00, now 01:00 the next day, so only 2 hours have passed but
	/// the day changed, giving true.
	/// </summary>
	public static bool CanReceiveClub(bool hasService) {
		bool get = false;
		if (hasService) {
			if (string.IsNullOrEmpty(ClientData.instance.UserData.clubLastGetTime)) {
				get = true;
			}
			else {
				DateTime lastGetDay = Convert.ToDateTime(ClientData.instance.UserData.clubLastGetTime);
				DateTime now = ClientData.GetApproxServerTime();
				long nt = now.Ticks;
				long et = lastGetDay.Ticks;
				long dt = nt - et;
				// The int cast truncates, so 23.9 hours counts as 23.
				int hour = (int)new System.TimeSpan(dt).TotalHours;
				if (hour >= 24) {
					get = true;
				}
				else if (now.Day != lastGetDay.Day) {
					get = true;
				}
			}
		}
		return get;
	}
}

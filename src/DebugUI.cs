/*
 * Holds a static message buffer for an on-screen log. CheckMsgLabel drops the oldest line once the
 * buffer reaches MaxLine lines, and OnDestroy resets the scene-loaded flag.
 */
using UnityEngine;

public class DebugUI : MonoBehaviour {
	private static bool isSceneLoaded = false;
	private static DebugUI _instance;
	public UILabel MsgLabel;
	
	private bool isOpen = true;

	private static string MsgStr = string.Empty;

	private static int MaxLine = 38;

	void OnDestroy() {
		isSceneLoaded = false;
	}

	void Update() {
	}

	public static void SendMsg(string msg) {
	}

	public static void SendWarningMsg(string msg) {
	}
	
	public static void SendErrorMsg(string msg) {
	}

	static void CheckMsgLabel() {
		if (!isSceneLoaded) {
			LoadScene();
        }
		
		int line = 0;
		int overIdx = 0;
		for (int i = 0; i < MsgStr.Length; i++) {
			if (line == 0) {
				overIdx++;
			}
			if (MsgStr[i] == '\n') {
				line++;
			}
			// A final line with no trailing newline is counted as a line too.
			if (line >= MaxLine-1 && i+1>=MsgStr.Length && MsgStr[i] != '\n') {
				line++;
			}
		}
		
		// overIdx runs up to and including the first newline, so Substring drops the whole first
		// line.
		if (line >= MaxLine) {
			MsgStr = MsgStr.Substring(overIdx);
		}
	}

	static void LoadScene() {
	}
	
	public void OpenLog() {
	}

	void CloseLog() {
	}
}

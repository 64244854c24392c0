// Stand-in for the Facebook SDK (sign-in and analytics): Init only marks it ready; nothing leaves the machine.
using System.Collections.Generic;
using UnityEngine;

public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);

public static class FB
{
	public static bool IsInitialized { get; private set; }

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		IsInitialized = true;
		if (onInitComplete != null) onInitComplete();
	}

	public static void ActivateApp() { Debug.Log("FB.ActivateApp (kept local)"); }

	public static class AppEvents
	{
		public static void LogEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			Debug.Log("FB.AppEvents.LogEvent (kept local): " + logEvent);
		}
	}
}

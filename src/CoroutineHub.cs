/*
 * Creates one hidden coroutine host object on first request and keeps it across scene loads.
 * OnDestroy clears the static field, so the next request builds a new one.
 */
using UnityEngine;

public class CoroutineHub : MonoBehaviour {

	private static CoroutineHub instance = null;
	
	public static CoroutineHub GetInstance () {
		
		if ( instance == null ) {
			GameObject coroutineHubObj = new GameObject ("CoroutineHub");
			instance = coroutineHubObj.AddComponent<CoroutineHub> ();
			DontDestroyOnLoad (instance);
		}
		
		return instance;
		
	}
	
	public bool IsRunning () {
		// True only while the host's GameObject exists and the component is enabled.
		return gameObject != null && enabled;
	}
	
	void OnDisable () {
	}

	void OnDestroy () {
		instance = null;
	}
}

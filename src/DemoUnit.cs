using UnityEngine;

// A figure on the title screen; it leaves once isStop is set (when the avatar is being made).
public class DemoUnit : MonoBehaviour {

	public static bool isStop = false;

	void Awake()
	{
		isStop = false;
	}

	void Update()
	{
		if (isStop)
			gameObject.SetActive(false);
	}
}

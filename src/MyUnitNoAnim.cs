using UnityEngine;

// The avatar shown in the status view: it stands still, its animation stopped.
public class MyUnitNoAnim : MonoBehaviour {

	void Start()
	{
		GetComponent<Animation>().Stop();
	}
}

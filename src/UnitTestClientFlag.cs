/*
 * On start, stores 566 under test in ClientFlag and logs it beside the unset test2.
 */
using UnityEngine;

public class UnitTestClientFlag : MonoBehaviour {

	void Start () {
        ClientFlag.Set("test", 566);
        Debug.Log("test : " + ClientFlag.Get("test").ToString());
        Debug.Log("test2 : " + ClientFlag.Get("test2").ToString());
	}
	
	void Update () {
	
	}
}

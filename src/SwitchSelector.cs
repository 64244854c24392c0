/*
 * Open shows this selector, turns off GOListDisable and turns on GOListEnable. Close reverses both
 * lists and hides itself. CloseSelf hides only GOListEnable and itself, so GOListDisable stays
 * off.
 */
using UnityEngine;

public class SwitchSelector : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}


	public void Open() {   // Open 함수
		this.gameObject.SetActive(true);

		foreach(GameObject obj in GOListDisable) {
			obj.SetActive(false);
		}
		foreach(GameObject obj in GOListEnable) {
			obj.SetActive(true);
		}
	}

	public void Close() {	// Close 함수
		foreach(GameObject obj in GOListDisable) {
			obj.SetActive(true);
		}
		foreach(GameObject obj in GOListEnable) {
			obj.SetActive(false);
		}
		this.gameObject.SetActive(false);
	}

	public void CloseSelf() {
		foreach(GameObject obj in GOListEnable) {
			obj.SetActive(false);
		}
		this.gameObject.SetActive(false);
	}

	public GameObject[] GOListDisable;
	public GameObject[] GOListEnable;
	
}

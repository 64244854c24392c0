using UnityEngine;

public class WeaponSlot : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Sets the _GA float on this renderer's material, which needs a renderer on the same object.
	/// </summary>
	public void SetGA(float f)
	{
		this.renderer.material.SetFloat("_GA", f);
	}
}

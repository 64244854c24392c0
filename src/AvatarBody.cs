using UnityEngine;

public class AvatarBody : MonoBehaviour {

	// Sets the _GA float on this renderer's material.
	public void SetGA(float f)
	{
		this.renderer.material.SetFloat("_GA", f);
	}
}

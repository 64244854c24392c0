using UnityEngine;

// The avatar's looks. Refresh shows the parts named "Hair_<HairID>" and "Head_<HeadID>" (hiding
// the other hair and head parts) and gives every renderer the hair, skin and eye colours.
public class AvatarConfig : MonoBehaviour {

	public int HairID;
	public int HeadID;
	public Color HairColor = Color.white;
	public Color SkinColor = Color.white;
	public Color EyeColor = Color.white;

	public void Refresh()
	{
		foreach (Transform part in GetComponentsInChildren<Transform>(true))
		{
			if (part.name.StartsWith("Hair_"))
				part.gameObject.SetActive(part.name == "Hair_" + HairID);
			else if (part.name.StartsWith("Head_"))
				part.gameObject.SetActive(part.name == "Head_" + HeadID);
		}
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
		{
			r.material.SetColor("_HairColor", HairColor);
			r.material.SetColor("_SkinColor", SkinColor);
			r.material.SetColor("_EyeColor", EyeColor);
		}
	}

	// Passes the lighting level to the body parts and the head.
	public void SetGlobalLighting(float ga)
	{
		foreach (AvatarBody body in GetComponentsInChildren<AvatarBody>())
			body.SetGA(ga);
		foreach (HeadSlot head in GetComponentsInChildren<HeadSlot>())
			head.SetGA(ga);
	}
}

using UnityEngine;

// Rarity stars: each child object is one star; the first `star` children are shown and the rest hidden.
public class UIStarCount : MonoBehaviour {

	public int star;

	public void Modify()
	{
		int i = 0;
		foreach (Transform child in transform)
			child.gameObject.SetActive(i++ < star);
	}

	void Update () {
		// Redrawn every frame, so callers that only set star are shown too.
		Modify();
	}
}

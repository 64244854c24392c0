using UnityEngine;

// Rarity stars: the first star sprites are shown and the rest hidden.
public class UIStarCount : MonoBehaviour {

	public int star;
	public UISprite[] stars;

	public void Modify()
	{
		for (int i = 0; i < stars.Length; i++)
			stars[i].gameObject.SetActive(i < star);
	}

	// Update is called once per frame
	void Update () {
		// Redrawn every frame, so callers that only set star are shown too.
		Modify();
	}
}

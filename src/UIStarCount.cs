using UnityEngine;

// Rarity stars (up to five): the first star sprites are shown and the rest hidden.
public class UIStarCount : MonoBehaviour {

	public int star;
	public UISprite s1;
	public UISprite s2;
	public UISprite s3;
	public UISprite s4;
	public UISprite s5;

	public void Modify()
	{
		UISprite[] stars = { s1, s2, s3, s4, s5 };
		for (int i = 0; i < stars.Length; i++)
			stars[i].gameObject.SetActive(i < star);
	}

	// Update is called once per frame
	void Update () {
		// Redrawn every frame, so callers that only set star are shown too.
		Modify();
	}
}

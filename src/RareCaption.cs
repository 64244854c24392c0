using UnityEngine;

public class RareCaption : MonoBehaviour
{

	public UITexture Tex;

	private int Star = 1;

	/// <summary>
	/// Only 3 to 5 stars have a caption; any other value returns false and changes nothing. Star 4
	/// loads "UI/rare/4".
	/// </summary>
	public bool Show(int star)
	{
		if (star < 3 || star > 5)
		{
			return false;
		}
		Object i = Resources.Load<Object>("UI/rare/" + star);
		Tex.mainTexture = i as Texture;
		Star = star;
		base.gameObject.SetActive(true);

        return true;
    }

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}

// Stand-in for NGUI's widgets (UIWidget, UILabel, UISprite, UITexture, UIAtlas, UIPanel): they keep what is set on them; nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	Color mColor = Color.white;
	public int depth { get; set; }
	public int width { get; set; } = 100;
	public int height { get; set; } = 100;
	public Texture mainTexture { get; set; }

	public Color color { get { return mColor; } set { mColor = value; } }
	public float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public Vector2 localSize { get { return new Vector2(width, height); } }
	public float aspectRatio { get { return (float)width / height; } }

	// Corners around the centre pivot: bottom-left, top-left, top-right, bottom-right.
	public Vector3[] worldCorners
	{
		get
		{
			float x = width * 0.5f, y = height * 0.5f;
			return new Vector3[] {
				transform.TransformPoint(new Vector3(-x, -y, 0f)), transform.TransformPoint(new Vector3(-x, y, 0f)),
				transform.TransformPoint(new Vector3(x, y, 0f)), transform.TransformPoint(new Vector3(x, -y, 0f)) };
		}
	}

	public void ResizeCollider()
	{
		BoxCollider bc = GetComponent<BoxCollider>();
		if (bc != null)
		{
			bc.center = Vector3.zero;
			bc.size = new Vector3(width, height, bc.size.z);
		}
	}
}

public class UILabel : UIWidget
{
	public string text { get; set; } = "";
	public int fontSize { get; set; } = 16;
	public Color gradientTop { get; set; } = Color.white;
}

public class UIBasicSprite : UIWidget
{
	float mFill = 1f;
	public float fillAmount { get { return mFill; } set { mFill = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
	public UIAtlas atlas { get; set; }
	public string spriteName { get; set; }
	/// <summary>
	/// Only checks that a name is set; NGUI's isValid also needs the atlas to hold a sprite by that
	/// name.
	/// </summary>
	public bool isValid { get { return !string.IsNullOrEmpty(spriteName); } }
}

public class UITexture : UIBasicSprite
{
	public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

	public void MakePixelPerfect()
	{
		if (mainTexture != null)
		{
			width = mainTexture.width;
			height = mainTexture.height;
		}
	}
}

/// <summary>
/// Holds no sprites or material, unlike NGUI's atlas.
/// </summary>
public class UIAtlas : MonoBehaviour
{
}

public class UIPanel : MonoBehaviour
{
	float mAlpha = 1f;
	public int depth { get; set; }
	public Vector2 clipOffset { get; set; }
	public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
}

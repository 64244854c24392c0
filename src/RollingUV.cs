/*
 * Scrolls a UI texture's UV offset diagonally at Speed per second, wrapping each axis to zero past
 * 2, and optionally tints it with the ambient light.
 */
using UnityEngine;

public class RollingUV : MonoBehaviour {
	public UITexture tex;
	public float Speed = 0.05f;
	public bool LinkColor = true;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		Rect rect = this.tex.uvRect;
		rect.x += Time.deltaTime * this.Speed;
		if (rect.x > 2.0f) {
			rect.x = 0.0f;
		}
		rect.y += Time.deltaTime * this.Speed;
		if (rect.y > 2.0f) {
			rect.y = 0.0f;
		}

		this.tex.uvRect = rect;
		
		if(this.LinkColor)
		{
			this.tex.color = RenderSettings.ambientLight;
		}
	}
}

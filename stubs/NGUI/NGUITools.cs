// Stand-in for NGUI's UICamera (event statics) and NGUITools helpers.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ControlScheme { Mouse, Controller }

	public class MouseOrTouch
	{
		public Vector2 totalDelta;
	}

	public static Camera currentCamera;
	public static ControlScheme currentScheme = ControlScheme.Mouse;
	public static MouseOrTouch currentTouch;
	public static GameObject hoveredObject;

	public static bool IsHighlighted(GameObject go) { return hoveredObject == go; }

	// the camera that handles this frame's touches
	void Update() { currentCamera = GetComponent<Camera>(); }
}

public static class NGUITools
{
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = prefab != null ? Object.Instantiate(prefab) : new GameObject();
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		return go;
	}

	public static void SetActive(GameObject go, bool state) { go.SetActive(state); }

	// the first camera that draws the layer
	public static Camera FindCameraForLayer(int layer)
	{
		return System.Array.Find(Camera.allCameras, c => (c.cullingMask & (1 << layer)) != 0);
	}
}

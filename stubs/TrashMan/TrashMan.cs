// Stand-in for Prime31 TrashMan (recycle bin): spawn instantiates, despawn destroys.
using UnityEngine;

public class TrashMan : MonoBehaviour
{
	public static TrashMan instance;

	void Awake() { instance = this; }

	void OnDestroy() { if (instance == this) instance = null; }

	public static GameObject spawn(GameObject go, Vector3? position = null, Quaternion? rotation = null)
	{
		// A fresh copy each call; TrashMan reuses recycled ones.
		GameObject o = Instantiate(go);
		if (position.HasValue) o.transform.position = position.Value;
		if (rotation.HasValue) o.transform.rotation = rotation.Value;
		return o;
	}

	public static void despawn(GameObject go) { Destroy(go); }
}

// Stand-in for the model-turning script that the unit status view adds by name: it turns its object.
using UnityEngine;

public class SM_rotateThis : MonoBehaviour
{
	Vector3 speed;

	public void setRotationSpeed(Vector3 s) { speed = s; }

	void Update() { transform.Rotate(speed * Time.deltaTime); }
}

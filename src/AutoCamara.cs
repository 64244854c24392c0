using UnityEngine;

// The battle/lobby camera: glides to what it is told to look at, zooms its field of view on
// the game clock, shakes, and turns around the point it looks at.
public class AutoCamara : MonoBehaviour {

	public static AutoCamara instance;

	public float Distance = 12f;
	public float MoveSpeed = 5f;
	public float ZoomSpeed = 5f;
	public float MinFoV = 15f;
	public float MaxFoV = 60f;
	public float ShakeTime = 0.3f;
	public float ShakeAmount = 0.15f;

	public float OriginalFoV { get; set; }

	Camera cam;
	Vector3 pivot;
	Vector3 targetPos;
	bool moving;
	float targetFoV;
	float shakeLeft;
	Vector3 shakeOffset;

	void Awake()
	{
		instance = this;
		cam = GetComponent<Camera>();
		OriginalFoV = cam.fieldOfView;
		targetFoV = OriginalFoV;
		pivot = transform.position + transform.forward * Distance;
	}

	// Keeps the view direction and distance, and puts p in the middle of the view.
	public void LookAt(Vector3 p, bool smooth = true)
	{
		pivot = p;
		targetPos = p - transform.forward * Distance;
		moving = smooth;
		if (!smooth)
			transform.position = targetPos + shakeOffset;
	}

	public void MoveTo(Vector3 delta)
	{
		pivot += delta;
		targetPos += delta;
		transform.position += delta;
	}

	// Pans on the ground plane, keeping the looked-at point over the map.
	public void ConfinedPanning(Vector2 delta)
	{
		Vector3 right = transform.right;
		Vector3 up = transform.forward;
		right.y = 0;
		up.y = 0;
		right.Normalize();
		up.Normalize();
		Vector3 p = pivot + right * delta.x + up * delta.y;
		QuestObject quest = SceneController.GetInstance().quest;
		p.x = Mathf.Clamp(p.x, 0, quest.width - 1);
		p.z = Mathf.Clamp(p.z, 0, quest.height - 1);
		MoveTo(p - pivot);
	}

	// A field of view of 0 or less goes back to the original one.
	public void Zoom(float fov)
	{
		targetFoV = fov > 0 ? fov : OriginalFoV;
	}

	public void Zooming(float delta, bool confined)
	{
		targetFoV -= delta;
		if (confined)
			targetFoV = Mathf.Clamp(targetFoV, MinFoV, MaxFoV);
	}

	public void Shake()
	{
		shakeLeft = ShakeTime;
	}

	// Turns the camera around the looked-at point about the vertical axis.
	public void Tumble(float degree)
	{
		Quaternion r = Quaternion.Euler(0, degree, 0);
		transform.position = pivot + r * (transform.position - shakeOffset - pivot) + shakeOffset;
		transform.rotation = r * transform.rotation;
		targetPos = pivot + r * (targetPos - pivot);
	}

	// A frozen camera stands still and keeps the lobby's figures from speaking.
	public void FreezeScene(bool freeze)
	{
		enabled = !freeze;
	}

	void Update()
	{
		Vector3 pos = transform.position - shakeOffset;
		if (moving)
		{
			pos = Vector3.Lerp(pos, targetPos, Time.deltaTime * MoveSpeed);
			if ((pos - targetPos).sqrMagnitude < 0.0001f)
			{
				pos = targetPos;
				moving = false;
			}
		}
		shakeOffset = Vector3.zero;
		if (shakeLeft > 0)
		{
			shakeLeft -= Time.deltaTime;
			float a = ShakeAmount * Mathf.Max(shakeLeft, 0) / ShakeTime;
			shakeOffset = new Vector3(Random.Range(-a, a), Random.Range(-a, a), Random.Range(-a, a));
		}
		transform.position = pos + shakeOffset;
		cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, targetFoV, Time.deltaTime * ZoomSpeed);
	}
}

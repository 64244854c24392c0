using UnityEngine;

// A skill's cutscene: placed on its actor, it runs for Duration seconds, then is finished and removed.
public class CutsceneAction : MonoBehaviour {

	public float Duration = 1.5f;

	public bool IsFinished { get; private set; }

	float elapsed;

	public void SetActor(GameObject go)
	{
		transform.position = go.transform.position;
		transform.rotation = go.transform.rotation;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		if (!IsFinished && elapsed >= Duration)
		{
			IsFinished = true;
			Destroy(gameObject);
		}
	}
}

using UnityEngine;

// On a skill's effect: at HitTime the effect strikes (IsHit), which the waiting battle code
// reads to apply the hit; the effect removes itself at LifeTime. With casterPos and targetPos
// set, it flies from the caster to the target until it strikes.
public class FXCallback : MonoBehaviour {

	public float HitTime = 0.5f;
	public float LifeTime = 1.5f;

	public Unit Caster { get; set; }
	public Unit Target { get; set; }
	public Grid TargetGrid { get; set; }
	public bool IsHit { get; set; }

	public Transform casterPos;
	public Transform targetPos;

	float elapsed;

	void Update()
	{
		elapsed += Time.deltaTime;
		if (!IsHit && casterPos != null && targetPos != null)
			transform.position = Vector3.Lerp(casterPos.position, targetPos.position, elapsed / HitTime);
		if (!IsHit && elapsed >= HitTime)
			HitCallback();
		if (elapsed >= LifeTime)
			Destroy(gameObject);
	}

	// The effect's strike; also called by its animation event.
	public void HitCallback()
	{
		IsHit = true;
	}
}

using UnityEngine;
using System.Collections;

// The avatar on the title screen: Show walks it in from behind its spot, Back walks it away and
// hides it. done is false while either runs.
public class MyUnit : MonoBehaviour {

	public bool done = true;
	public float WalkTime = 1f;
	public Vector3 OffSpot = new Vector3(0, 0, -3f);

	Animation anim;

	public void SetupAnim()
	{
		anim = GetComponent<Animation>();
		anim.AddClip(Resources.Load("Unit/Animation/DemoWalk") as AnimationClip, "Walk");
		anim.AddClip(Resources.Load("Unit/Animation/DemoIdle") as AnimationClip, "Idle");
		anim.Play("Idle");
	}

	public IEnumerator Show()
	{
		done = false;
		transform.localScale = Vector3.one;
		transform.localRotation = Quaternion.identity;
		IEnumerator e = Walk(OffSpot, Vector3.zero);
		while (e.MoveNext())
			yield return e.Current;
		done = true;
	}

	public IEnumerator Back()
	{
		done = false;
		transform.localRotation = Quaternion.Euler(0, 180, 0);
		IEnumerator e = Walk(Vector3.zero, OffSpot);
		while (e.MoveNext())
			yield return e.Current;
		transform.localScale = Vector3.zero;
		done = true;
	}

	IEnumerator Walk(Vector3 from, Vector3 to)
	{
		anim.CrossFade("Walk", 0.2f);
		for (float t = 0; t < WalkTime; t += Time.deltaTime)
		{
			transform.localPosition = Vector3.Lerp(from, to, t / WalkTime);
			yield return null;
		}
		transform.localPosition = to;
		anim.CrossFade("Idle", 0.2f);
	}
}

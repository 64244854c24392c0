using UnityEngine;

public class HintChecker : MonoBehaviour 
{
	public string				Key;
	public GameObject			target;

	private float				d;
	private float				delay = 5f;

	// Use this for initialization
	void Start () 
	{
		Check();
	}
	
	void OnEnable ()
	{
		if(target == null)
		{
			target = gameObject;
		}
		// This starts above delay so the first Update re-checks at once; after that it checks
		// every 5 s.
		d = 10f;
	}

	// Update is called once per frame
	void Update () 
	{
		d += Time.deltaTime;
		if(delay < d)
		{
			d = 0;
			Check();
		}
	}

	private void Check ()
	{
		// The marker shows only while the flag is 0.
		bool check = (ClientFlag.Get(Key) == 0);
		target.SetActive(check);
	}
}

using UnityEngine;

public class AnimationSoundTrigger : MonoBehaviour {

    public AudioClip Sound;

	// Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Has no callers here; it plays through SystemSFX when invoked by name.
    /// </summary>
    void PlaySound()
    {
        SystemSFX.GetInstance().Play(Sound);
    }
}

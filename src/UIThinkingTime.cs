using UnityEngine;
using Holoville.HOTween;
public class UIThinkingTime : MonoBehaviour {
    public UILabel label;
    public UILabel TimeLabelSec;
    public UILabel TimeLabelMs;
    /// <summary>
    /// Awake sets this to true, so the countdown runs from the first frame and StageMode's Close in
    /// its Start always takes the board away, whichever Start runs first.
    /// </summary>
    public bool isCounting;
    public float count = 30.0f;
    /// <summary>
    /// NGUI colour markup; {0} is replaced by the player name.
    /// </summary>
    string waitingString = "[FFFFAA]{0}[-]\n思考中";
    public string currentUID = "";

    public void Show(string name, float countDown,string uid="")
    {
        // Ignored while already counting, so a second Show does not reset the timer.
        if (isCounting == true) { return; }
        isCounting = true;
        if (!string.IsNullOrEmpty(uid))
        {
            currentUID = uid;
        }
        count = countDown;
        SetName(name);
        _Show();
    }
    [ContextMenu("Close")]
    public void Close()
    {
        if (isCounting == false)return;
        isCounting = false;
        // Slides up from -135 to -40, the reverse of _Show.
        TweenParms parms = new TweenParms();
        //Reset 到螢幕外
        transform.localPosition = new Vector3(484.2f, -135.0f, 0.0f);
        parms = new TweenParms();
        parms.Prop("localPosition", new Vector3(484.2f, -40f, 0.0f));
        parms.Ease(EaseType.EaseInExpo);
        HOTween.To(transform, .3f, parms);

    }
    public void Pause()
    {
        // Toggles rather than pauses, so calling it twice resumes the countdown.
        isCounting = !isCounting;
    }
    [ContextMenu("Show")]
    public void _Show()
    {
        TweenParms parms = new TweenParms();
        //Reset 到螢幕外
        transform.localPosition = new Vector3(484.2f, -40.0f, 0.0f);
        parms = new TweenParms();
        parms.Prop("localPosition", new Vector3(484.2f, -135.0f, 0.0f));
        parms.Ease(EaseType.EaseInExpo);
        HOTween.To(transform, .3f, parms);
        
    }
    public void SetName(string name)
    {
        label.text = string.Format(waitingString, name);
    }
	// Use this for initialization
	void Awake () {
        isCounting = true;
    }
	
	// Update is called once per frame
    void Update()
    {
        if (isCounting == true)
        {
            count -= Time.deltaTime;
        }
        // Clamped at 0, so the label stops at 00:00 and never shows a negative value.
        if (count < 0)
        {
            count = 0;
        }
        TimeLabelSec.text = string.Format("{0:00}",(int)count);
        // Shows hundredths: 12.345 gives "12" and "34".
        TimeLabelMs.text = string.Format("{0:00}", ((int)(count * 100)%100));
    }
}

/*
 * Message window page that takes its title and message from URL parameters, and shows a progress
 * bar that RefreshProgress sets.
 */
using UnityEngine;

public class WindowPage : UIFramePage
{
    public UILabel MessageLabel;
    public UILabel titleLabel;
    public UIProgressBar ProgressBar;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public override void OnOpen(string[] param)
    {
        // The title is the third parameter and the message is the fourth. Either one is left
        // unchanged when absent.
        if (param.Length > 2)
        {
            titleLabel.text = param[2];
        }

        if(param.Length > 3)
        {
            MessageLabel.text = param[3];
        }

        ProgressBar.value = 0.01f;
        ProgressBar.value = 0.0f;
        base.OnOpen(param);
    }

    public override void OnClose()
    {
        base.OnClose();
    }

    public void RefreshProgress(float percent)
    {
        // A value that IsInvalidFloat reports counts as full progress, and the result is clamped
        // to the range 0 to 1, so 1.3 shows as 1.
        if(MiscUtilities.IsInvalidFloat(percent))
        {
            percent = 1;
        }

        percent = Mathf.Clamp01(percent);

        ProgressBar.value = percent;
    }

    public void RefreshMsg(string msg)
    {
        MessageLabel.text = msg;
    }
}

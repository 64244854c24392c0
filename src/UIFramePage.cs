/*
 * Controls a single page's fades and lifecycle. On enable, its UIPanel alpha tweens from 0 to 1
 * over 0.2 s. For the "/connecting" page, OnClose turns the object back on and fades it out over
 * 0.3 s on CoroutineHub before hiding it. A reopen during that fade cancels the hiding.
 * RefreshSortCap turns sortingKey into the caption text stored in sortCap.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
public class UIFramePage : MonoBehaviour
{
    public delegate void SendBack();

   

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void show()
    {
        var panel = this.GetComponent<UIPanel>();
        panel.alpha = 0.0f;
        var parms = new TweenParms();
        parms.Ease(EaseType.EaseOutCubic);
        parms.Prop("alpha", 1);
        HOTween.To(panel, 0.2f, parms);
    }

    void OnEnable()
    {
        this.show();
    }

    /// <summary>
    /// target URL:for example "/option/desc"
    /// </summary>
    public virtual void OnOpen(string[] param)
    {
        // isOK marks the page as open. OnClose uses it so a connecting page that is not open is
        // not faded again.
        isOK = true;
        // Reopening mid-fade kills the fade-out and starts the fade-in again. Clearing
        // closingPending makes the waiting coroutine skip deactivation.
        if (closingPending)
        {
            closingPending = false;
            HOTween.Kill(this.GetComponent<UIPanel>());
            this.show();
        }
    }
    public virtual void OnClose()
    {
        //wait animate delay
        if (URL == "/connecting" || URL == "/connecting/")
        {
            if(!isOK)
            {
                return;
            }
            // Reactivating this object fires OnEnable, so show() runs before the fade-out tween
            // starts.
            this.gameObject.SetActive(true);
            CoroutineHub.GetInstance().StartCoroutine(closing());
        }
        isOK = false;
    }

    IEnumerator closing()
    {
        // Each close bumps the ticket. If the page is closed twice within 0.3 s (tickets 1 and 2),
        // the first coroutine wakes with 1 ≠ 2 and quits, so only the latest close hides the page.
        int ticket = ++closeTicket;
        closingPending = true;
        UIPanel panel = this.GetComponent<UIPanel>();
        panel.alpha = 1.0f;
        var parms = new TweenParms();
        parms.Ease(EaseType.EaseOutCubic);
        parms.Prop("alpha", 0);
        HOTween.To(panel, 0.3f, parms);

        yield return new WaitForSeconds(0.3f);
        if (ticket != closeTicket || !closingPending)
        {
            yield break;
        }
        closingPending = false;
        this.gameObject.SetActive(false);
    }

    public void RefreshSortCap()
    {
        if (string.IsNullOrEmpty(sortingKey))
        {
            return;
        }
        // An "ID" key gets the "UserID" caption only on friend or selectally pages. Elsewhere the
        // raw key text is shown.
        if (sortingKey.Equals("ID"))
        {
            if (URL.Contains("friend") || URL.Contains("selectally"))
                sortCap = Caption.Get("UserID");
            else
                sortCap = sortingKey;
        }
        else if (sortingKey.Equals("HP"))
        {
            sortCap = Caption.Get(@"UnitProp_0");
        }
        else
        {
            sortCap = Caption.Get(sortingKey);
        }
    }

    /// <summary>
    /// "/urlpath/"
    /// </summary>
    public string URL;

    /// <summary>
    /// "/position/url"  when jump to a url, set position to this UIFrame
    /// </summary>
    public string positionURL;


    internal string sortingKey;
    internal string sortCap;

    public SendBack Back;

    // Control loading.
    private bool isOK;

    private bool closingPending;
    private int closeTicket;
}

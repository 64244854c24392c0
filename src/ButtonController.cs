/*
 * Navigates to a configured page URL when its button is pressed, with a debounce shared by every
 * instance. OnIconClick shows the connecting page, sets the static flag and starts a coroutine on
 * a hub object. After 0.4 seconds that coroutine clears the flag, closes the owning page if the
 * target page resolves, and opens the target.
 */
using UnityEngine;
using System.Collections;

public class ButtonController : MonoBehaviour {

    public  string goURL;
    public  UIFramePage location;
    private string[] URLStruct;

	void Start () {
        if (string.IsNullOrEmpty(goURL))
        {
            goURL = "/homepage";   // default homepage url
        }
	}


	void Update () {
    
	}

    private static bool _bump = false;

    public void OnEnable()
    {
		var masterData = ClientData.GetMasterData();
		if(masterData==null || masterData.homeButtonSwitch==null) return;
		bool status = false;
		// Master data can hide or show the button by its GameObject name; names absent from the
		// switch table leave it unchanged.
		if(!masterData.homeButtonSwitch.TryGetValue(gameObject.name, out status)){
			return;
		}
		gameObject.SetActive(status);
    }

    IEnumerator _OnIconClick()
    {
        yield return new WaitForSeconds(0.4f);
        _bump = false;

        GoQuest();

        // For URLs naming selectally, gachapage or librarypage, the connecting page is not closed
        // here.
        if (goURL.Contains("selectally") || goURL.Contains("gachapage") || goURL.Contains("librarypage"))
        {
            yield break;
        }

        BaseLobbyMode.instance.CloseConnectingPage();
    }

    public void OnIconClick()
    {
        if (_bump)
        {
            return;
        }

        BaseLobbyMode.instance.OpenConnectingPage();
        _bump = true;

        CoroutineHub.GetInstance().StartCoroutine(_OnIconClick());
    }

    private void GoQuest()
    {
        if (UIFrameManager.GetPageFromURL(goURL) != null && location != null)
        {
            UIFrameManager.CloseURL(location.URL);
        }
		
		ButtonSFX.ins.Open();
		
        UIFrameManager.GoURL(goURL);
    }

    public static string[] GetURLStruct(string fullUrl)
    {
        // disggregate a url to a struct seperated with /

        string[]    URLStruct = null;

        if (!string.IsNullOrEmpty(fullUrl))
        {
            URLStruct = fullUrl.Split('/');
        }

        return URLStruct;
    }

    public void SetGoURL(string gogo) {
       goURL = gogo;
    }

    public void CloseSelf()
    {
        if (location != null)
        {
            UIFrameManager.CloseURL(location.URL);
        }
    }
}

/*
 * Shows one friend ally in the selection list, with a cooldown counter. StartUpdateCD restarts
 * DoTime, which shows the remaining sec as HH:MM:SS once per second and clears the label when it
 * reaches zero. onClick passes this card's index to the parent panel only when no cooldown
 * remains.
 */
using UnityEngine;
using System.Collections;

public class AllyCard : MonoBehaviour
{
    public int indexInList;

    public UILabel NameLabel;
    public UILabel LevelLabel;
    public UILabel ClassLabel;
    public UILabel TimeLabel;
    public UILabel HPLabel;
    public MyUnitSprite Face;

    public AllySelectPanel parent;

    public int sec;

	// Use this for initialization
	void Start () {
        TimeLabel.text = "";
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void StartUpdateCD()
    {
        // StopCoroutine by name only stops coroutines started by name, which is why DoTime is also
        // started by its string name.
        StopCoroutine("DoTime");
        StartCoroutine("DoTime");
    }

    IEnumerator DoTime()
    {
        while(sec > 0)
        {
            // With sec 3725: hour 1, min 2, secs 5, shown as "01:02:05". Hours wrap at 24.
            string min = (((sec / 60) % 60)).ToString();
            string hour = (((sec / 3600) % 24)).ToString();
            string secs = ((sec % 60)).ToString();

            if(min.Length < 2)
            {
                min = "0" + min;
            }

            if (hour.Length < 2)
            {
                hour = "0" + hour;
            }

            if (secs.Length < 2)
            {
                secs = "0" + secs;
            }

            TimeLabel.text = hour+":"+min+":"+secs;
            
            yield return new WaitForSeconds(1);
            // Counted down after each wait, so clicks are accepted once the counter reaches 0.
            sec--;
        }
        TimeLabel.text = "";
    }

    public void onClick()
    {
        if(sec <= 0)
        {
            parent.SetAlly(indexInList);
        }
    }
}

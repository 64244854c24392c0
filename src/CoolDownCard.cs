/*
 * Shows a clock sprite with a countdown label. SetCoolDown arms it with a number of seconds, and
 * each frame the remaining time is reduced and written as zero-padded hours:minutes; when not
 * cooling, the sprite is hidden through alpha.
 */
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class CoolDownCard : MonoBehaviour {

	public bool isCool = false;
	private float time = 0f;
	public UILabel timeLabel;
	private UISprite sprite;

	void Awake () {
		sprite = GetComponent<UISprite>();
		if (sprite == null) {
			sprite = gameObject.AddComponent<UISprite>();
			sprite.spriteName = "icon_time";
		}
	}
	
	void Start () {
	
	}
	void Update () {
		SetView();
	}

	public void SetCoolDown(bool needCool, float sec) {
		isCool = needCool;
		time = sec;
	}

	private void SetView() {
		if (isCool) {
			sprite.alpha = 1f;
			time -= Time.deltaTime;
			float second = time;  
			string min = Mathf.Floor(second / 60f % 60f).ToString(); 
			// Example: 3725 seconds gives hour "01" and min "02", shown as "01:02".
			string hour = Mathf.Floor(second / 60f / 60f % 24f).ToString();  
			string sec  = Mathf.Floor(second % 60f).ToString();
			if (min.Length < 2) {
				min = "0" + min;
			}
			if (hour.Length < 2) {
				hour = "0" + hour;
			}
			timeLabel.text = hour + ":" + min;
		}
		else {
			sprite.alpha = 0f;
		}
	}
}

// Stand-in for NGUI's controls (EventDelegate, UIButtonColor, UIButton, UIProgressBar, UISlider, UIScrollBar, UIInput, UIPopupList).
// Host side: UIButton.Press() plays a tap on a button: it sends "OnClick" to the MonoBehaviours on its GameObject,
// and the button's own OnClick runs its onClick list. Setting UIInput.value / UIPopupList.value plays typing / choosing.
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
	Action mCall;

	public EventDelegate(Action call) { mCall = call; }

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; ++i) list[i].mCall();
	}
}

public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Disabled }

	public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);
	protected State mState = State.Normal;
	Color mDefaultColor;
	bool mInit;

	public Color defaultColor
	{
		get { Init(); return mDefaultColor; }
		set { Init(); mDefaultColor = value; if (mState == State.Normal) Apply(); }
	}

	/// <summary>
	/// instant is ignored and the colour switches at once; NGUI tweens to the new colour unless
	/// instant is true.
	/// </summary>
	public void SetState(State state, bool instant)
	{
		Init();
		mState = state;
		Apply();
	}

	void Init()
	{
		if (mInit) return;
		mInit = true;
		UIWidget w = GetComponent<UIWidget>();
		mDefaultColor = w != null ? w.color : Color.white;
	}

	void Apply()
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.color = mState == State.Disabled ? disabledColor : mDefaultColor;
	}
}

public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	bool mIsEnabled = true;
	string mNormalSprite;

	public bool isEnabled
	{
		get { return enabled && mIsEnabled; }
		set { mIsEnabled = value; SetState(value ? State.Normal : State.Disabled, false); }
	}

	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			UISprite sp = GetComponent<UISprite>();
			if (sp != null && mState == State.Normal) sp.spriteName = value;
		}
	}

	public void Press()
	{
		if (mIsEnabled && gameObject.activeInHierarchy) SendMessage("OnClick", null);
	}

	void OnClick()
	{
		// Only enabled is checked and no UIButton.current is set; NGUI's OnClick also requires
		// isEnabled and sets current while the list runs.
		if (enabled) EventDelegate.Execute(onClick);
	}
}

public class UIProgressBar : MonoBehaviour
{
	float mValue = 1f;
	/// <summary>
	/// Only the clamped number is kept; NGUI also redraws the bar and runs its onChange list.
	/// </summary>
	public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

public class UISlider : UIProgressBar
{
}

public class UIScrollBar : UISlider
{
}

public class UIInput : MonoBehaviour
{
	public static UIInput current;
	public UILabel label;
	public int characterLimit = 0;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	string mValue = "";
	string mDefaultText = "";

	public string defaultText
	{
		get { return mDefaultText; }
		set { mDefaultText = value; UpdateLabel(); }
	}

	public string value
	{
		get { return mValue; }
		set
		{
			string v = value ?? "";
			if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
			if (v == mValue) return;
			mValue = v;
			UpdateLabel();
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}

	void UpdateLabel()
	{
		if (label != null) label.text = mValue.Length == 0 ? mDefaultText : mValue;
	}
}

public class UIPopupList : MonoBehaviour
{
	public static UIPopupList current;
	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	string mValue;

	public string value
	{
		get { return mValue; }
		set
		{
			if (mValue == value) return;
			mValue = value;
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}
}

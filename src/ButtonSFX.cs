/*
 * Plays system sound effects for button presses through one static instance. The first instance to
 * wake becomes ins, and later ones do not replace it. Open and Click play the same clip.
 */
using UnityEngine;

// 首頁的button按下可修改的音效
public class ButtonSFX : MonoBehaviour
{
	public static ButtonSFX ins = null;
	
	void Awake()
	{
		if(ins==null)
			ins	= this;
	}
	
	public void Open()
	{
		SystemSFX.GetInstance().Play ("SFX/System/add");
	}
	
	public void Close()
	{
		SystemSFX.GetInstance().Play ("SFX/System/click");
	}
	
	public void Click()
	{
		SystemSFX.GetInstance().Play ("SFX/System/add");
	}
	
	public void Ok()
	{
		SystemSFX.GetInstance().Play ("SFX/System/ok");
	}
	
	public void Cancel()
	{
		SystemSFX.GetInstance().Play ("SFX/System/cancel");
	}
	
	public void Switch()
	{
		SystemSFX.GetInstance().Play ("SFX/System/click");
	}
}

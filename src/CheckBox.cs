using UnityEngine;

public class CheckBox : MonoBehaviour
{
	public bool IsChecked;
	public GameObject CheckedImage;
	
	// Use this for initialization
	void Start ()
    {
		// Pre-inverted so the OnClick call below restores the serialized value and syncs the
		// image.
		this.IsChecked = !this.IsChecked;
		this.OnClick();
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

    void OnClick()
    {
		this.IsChecked = !this.IsChecked;

		if(this.IsChecked)
		{
			CheckedImage.SetActive(true);
		}
		else
		{
			CheckedImage.SetActive(false);
		}
	}
}

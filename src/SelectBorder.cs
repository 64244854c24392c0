/*
 * Shows or hides a highlight sprite through its alpha. SetSelect stores the flag and Update
 * applies it every frame, so a change appears on the next frame.
 */
using UnityEngine;
[RequireComponent(typeof(UISprite))]
public class SelectBorder : MonoBehaviour {

    public bool isSelect = false;

    private UISprite sprite = null;
	// Use this for initialization
	void Awake () {
        sprite = GetComponent<UISprite>();
        // When no UISprite is found, one is added with the highlight sprite name.
        if (sprite == null)
        {
            sprite = gameObject.AddComponent<UISprite>();
            sprite.spriteName = "icon_role_07"; //this is the highlight
        }
	}
	
	void Start () {
	}

    void Update()
    {
        SetView();
    }

    /*<Summary>
     *  設定要不要選取
     *</Summary>*/
    public void SetSelect(bool needSelect)
    {
        isSelect = needSelect;
    }
    /*<Summary>
     *  設定外觀的方法
     *</Summary>*/
    void SetView()
    {
        // Alpha 1 shows the highlight, and alpha 0 hides it without disabling the sprite.
        if (isSelect)
        {
            sprite.alpha = 1.0f;
        }
        else
        {
            sprite.alpha = 0f;
        }
    }
}

/*
 * SceneData holds the next scene name in a static field. Transition fades a full-screen mask:
 * FadeOut turns it opaque over 0.35 s with the collider blocking input, and FadeIn makes it clear
 * again over the given duration. The label is shown or hidden alongside unless hideLabel is true.
 */
using Holoville.HOTween;
using UnityEngine;

public class SceneData
{
    public static string NextScene;
}


public class Transition : MonoBehaviour
{
    public UISprite Mask;
    public UILabel Label;
    public Collider Collider;

    private void Start() { }

    private void Update() { }

    [ContextMenu("FadeOut")]
    public void FadeOut(bool hideLabel = false)
    {
        // The collider stays on after the fade, blocking input until FadeIn or Freeze(false) turns
        // it off.
        Collider.enabled = true;

        Mask.alpha = 0;
        TweenParms param = new TweenParms();
        param.Prop("alpha", 1f);
        param.Ease(EaseType.Linear);

        HOTween.To(Mask, .35f, param);

        if (!hideLabel)
            Label.alpha = 1;
    }

    public void Freeze(bool b)
    {
        Collider.enabled = b;
    }

    [ContextMenu("FadeIn")]
    public void FadeIn(bool hideLabel = false,float duration = .35f)
    {
        Collider.enabled = false;
        // FadeIn activates the object first, so it works while the object is inactive; the mask
        // starts fully opaque.
        gameObject.SetActive(true);

        Mask.alpha = 1;
        TweenParms param = new TweenParms();
        param.Prop("alpha", 0f);
        param.Ease(EaseType.Linear);

        HOTween.To(Mask, duration, param);

        if (!hideLabel)
            Label.alpha = 0;
    }
}

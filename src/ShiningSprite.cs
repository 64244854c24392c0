/*
 * Pulses the alpha of a UIWidget on the same object as |sin(time × speed)| while shining, then
 * sets it back to 1 once when shining stops. Update starts the pulse when the selected
 * SelectBorder asks for it, when ShiningStarted hasn't been stopped yet, or when AlwaysShining is
 * set. It stops the pulse on deselection or, for ShiningStarted, on the first selection. Shining
 * and StopShining set the same flags directly.
 */
using UnityEngine;

public class ShiningSprite : MonoBehaviour
{
    //sprite from dark=>bright=>dark...
    
    public bool shiningWhenSelect = false;
    public bool AlwaysShining = false;
    public bool ShiningStarted = false;
    public float speed = 5.0f;

    private SelectBorder Selector;
    private UIWidget shiningTarget;
    private bool ssAlreadyStop = false;
    private bool isPlaying = false;
    private bool isShining = false;

    /// <summary>
    /// Makes the reset to full alpha happen once per stop instead of every frame.
    /// </summary>
    bool closeOnce = true;
    void Start()
    {
    }

    void Update()
    {
        if (shiningTarget == null)
            return;
        
        if (isShining)
        {
            // With speed 5, |sin| repeats every π/5 ≈ 0.63 s, fading from 0 to 1 and back.
            shiningTarget.alpha = Mathf.Abs(Mathf.Sin(Time.time * speed));
            isPlaying = true;
            closeOnce = true;
        }
        else if (closeOnce)
        {
            shiningTarget.alpha = 1;
            isPlaying = false;
            closeOnce = false;
        }
         
        if (!isPlaying)
        {
            if (shiningWhenSelect && Selector != null && Selector.isSelect || (ShiningStarted && !ssAlreadyStop || AlwaysShining))
                isShining = true;
        }
        else
        {
            if (shiningWhenSelect && Selector != null && !Selector.isSelect)
                isShining = false;
            else if (ShiningStarted && Selector != null && Selector.isSelect)
            {
                isShining = false;
                // Latching ssAlreadyStop stops the ShiningStarted condition from restarting the
                // pulse.
                ssAlreadyStop = true;
            }
        }
    }

    void Awake()
    {
        if (Selector == null)
            Selector = gameObject.GetComponent<SelectBorder>();

        if (shiningTarget == null)
            shiningTarget = gameObject.GetComponent<UIWidget>();

        // Without a widget, or without a SelectBorder when shiningWhenSelect needs one, the object
        // is deactivated.
        if (shiningTarget == null
            || (shiningWhenSelect && Selector == null)
            )
        {
            gameObject.SetActive(false);
        }
    }

    public void Shining()
    {
        isShining = true;
        ssAlreadyStop = false;
    }

    public void StopShining()
    {
        isShining = false;
        ssAlreadyStop = true;
    }

    public bool isSpritePlaying()
    {
        return isPlaying;
    }
}

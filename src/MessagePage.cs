/*
 * Shows a modal dialog whose buttons, and optional input box or quantity counter, are set by one
 * of five Setup overloads. Each overload fills the title and message, stores the callbacks it
 * needs, marks the scene as in an event while in stage mode, shows or hides the OK, Yes and No
 * buttons, and opens the page through its URL. A button handler plays a sound, calls its stored
 * callback and closes the page, and OnClose clears the event flag again. For the quantity counter,
 * the press and release handlers arm a timer that Update polls to repeat AmountUp or AmountDown
 * while a button is held.
 */
using UnityEngine;

public class MessagePage : UIFramePage
{
    /// <summary>
    /// Every button callback receives this page's game object, not the pressed button.
    /// </summary>
    public delegate void Callback(GameObject go);
    public UIButton OKButton;
    public UIButton YesButton;
    public UIButton NoButton;
    public UILabel Message;
    public UILabel Title;
    
    public UIInput InputBox;
    public GameObject InputBoxTweenty;
    public GameObject InputBoxTen;
    public bool showing = false;
    
    /// <summary>
    /// Upper bound for useCount in the quantity variant; AmountUp clamps to it.
    /// </summary>
    public int maxUseCounts = 1;
    /// <summary>
    /// Callbacks persist between openings; each Setup overload overwrites only the ones it uses.
    /// </summary>
    internal Callback Yes = null;
    internal Callback No = null;
    internal Callback Ok = null;
    public UILabel CountLabel;
    public static int NumLimit = 999;
    internal int useCount = 0;
    /// <summary>
    /// Hold-to-repeat state: startPress is float.MaxValue while idle, so the elapsed time in Update
    /// stays negative; modifiedRange is +1 or -1 while a button is held and 0 otherwise;
    /// modifiedRate is the repeat interval in seconds.
    /// </summary>
    bool onHold = false;
    float modifiedRate = 0;
    float modifiedRate_One = 0.08f;
    float modifiedRate_Ten = 0.24f;
    int modifiedTimes = 0;
    int modifiedRange = 0;
    float startHoldRange = 0.5f;
    float startPress = float.MaxValue;
    // Use this for initialization
    void Start()
    {
    
    }
    // Update is called once per frame
    void Update()
    {
        // Example: a press at 5.0 s turns onHold on at 5.5 s; that 0.5 s already exceeds the 0.08
        // s rate, so the first repeat fires in the same frame and later ones every 0.08 s.
        if (!onHold && Time.realtimeSinceStartup - startPress >= startHoldRange)
            onHold = true;

        if (onHold){
            if(Time.realtimeSinceStartup - startPress >= modifiedRate){
                startPress = Time.realtimeSinceStartup;
                modifiedTimes++;
                // From the eleventh repeat on, steps come every 0.24 s but change the count by
                // ten.
                if(modifiedTimes > 10)
                    modifiedRate = modifiedRate_Ten;
                if(modifiedRange > 0) {
                    if(modifiedTimes > 10)
                        modifiedRange = 10;
                    AmountUp();
                }
                else if(modifiedRange < 0) {
                    if(modifiedTimes > 10)
                        modifiedRange = -10;
                    AmountDown();
                }
            }
        }
    }
    public override void OnOpen(string[] param)
    {
        base.OnOpen(param);
    }

    public override void OnClose() {
        // Undoes the event flag that every Setup overload sets in stage mode.
        if(GlobalStates.CurrentMode == GlobalStates.Mode.StageMode)
            SceneController.GetInstance().inEventMode = false;
        base.OnClose ();
    }

    /// <summary>
    /// OK-only variant: only Ok is stored, and each button is checked for null before it is
    /// toggled.
    /// </summary>
    public void Setup(string title, string msg, Callback ok){
        Title.text = title;
        Message.text = msg;
        Ok = ok;
        if(GlobalStates.CurrentMode == GlobalStates.Mode.StageMode)
            SceneController.GetInstance().inEventMode = true;
        if(OKButton!=null)
            OKButton.gameObject.SetActive(true);
        if(YesButton!=null)
            YesButton.gameObject.SetActive(false);
        if(NoButton!=null)
            NoButton.gameObject.SetActive(false);
        UIFrameManager.GoURL(URL);    
    }
    public void Setup(string title, string msg, Callback yes, Callback no){
        Title.text = title;
        Message.text = msg;
        Yes = yes;
        No = no;
        if(GlobalStates.CurrentMode == GlobalStates.Mode.StageMode)
            SceneController.GetInstance().inEventMode = true;
        OKButton.gameObject.SetActive(false);
        YesButton.gameObject.SetActive(true);
        NoButton.gameObject.SetActive(true);
        UIFrameManager.GoURL(URL);
    }
    /// <summary>
    /// Text entry variant: a limit above 15 selects the larger box, otherwise the smaller one, and
    /// InputBox is repointed at it so a Yes callback can read its value. Example: characterLimit 20
    /// uses InputBoxTweenty, 15 uses InputBoxTen.
    /// </summary>
    public void Setup(string title, string content, Callback yes, Callback no, string defaultInput, bool showInputTip = true, int characterLimit = 15){
        Title.text = title;
        Message.text = content;
        Yes = yes;
        No = no;


        bool isUseBigInputbox = (characterLimit > 15) ? true : false;

        InputBoxTweenty.gameObject.SetActive(isUseBigInputbox);
        InputBoxTen.gameObject.SetActive(!isUseBigInputbox);

        if(isUseBigInputbox)
            InputBox = InputBoxTweenty.GetComponent<UIInput>();
        else
            InputBox = InputBoxTen.GetComponent<UIInput>();

        InputBox.characterLimit = characterLimit;
        InputBox.defaultText = defaultInput;
        InputBox.value = defaultInput;

        if(GlobalStates.CurrentMode == GlobalStates.Mode.StageMode)
            SceneController.GetInstance().inEventMode = true;

        OKButton.gameObject.SetActive(false);
        YesButton.gameObject.SetActive(true);
        NoButton.gameObject.SetActive(true);

        InputTextNum tmpComponent = InputBox.GetComponent<InputTextNum>();
        if(tmpComponent != null) tmpComponent.SetVisiable(showInputTip);

        UIFrameManager.GoURL(URL);
    }
    
    /// <summary>
    /// Quantity variant: the OK button is hidden. The count restarts at
    /// 1 and is read back from useCount in the Yes callback.
    /// </summary>
    public void Setup(string title, string msg, Callback yes, Callback no, int maxUseCount){
        maxUseCounts = maxUseCount;
        Title.text = title;
        Message.text = msg;
        Yes = yes;
        No = no;
        if(GlobalStates.CurrentMode == GlobalStates.Mode.StageMode)
            SceneController.GetInstance().inEventMode = true;
        YesButton.gameObject.SetActive(true);
        NoButton.gameObject.SetActive(true);
        OKButton.gameObject.SetActive(false);
        useCount = 1;
        RefreshCount();
        UIFrameManager.GoURL(URL);
    }
    
    /// <summary>
    /// Gacha variant: Yes holds the single-draw callback and Ok the ten-draw one, so the OK button,
    /// shown only when isCombo is true, triggers gacha10.
    /// </summary>
    public void Setup(string title, string msg, bool isCombo, Callback gacha1, Callback gacha10, Callback no){
        Title.text = title;
        Message.text = msg;
        Yes = gacha1;
        Ok = gacha10;
        No = no;
        if(GlobalStates.CurrentMode == GlobalStates.Mode.StageMode)
            SceneController.GetInstance().inEventMode = true;
        OKButton.gameObject.SetActive(isCombo);
        YesButton.gameObject.SetActive(true);
        NoButton.gameObject.SetActive(true);
        UIFrameManager.GoURL(URL);
    }

    /// <summary>
    /// The callback runs before the page closes, so it can still read useCount or InputBox.
    /// </summary>
    public void OnOkCallback(){
        ButtonSFX.ins.Ok();
        if(Ok!=null)
            Ok(gameObject);
        UIFrameManager.CloseURL(URL);
    }
    
    public void OnNoCallback(){
        ButtonSFX.ins.Cancel();
        if(No!=null)
            No(gameObject);
        UIFrameManager.CloseURL(URL);
    }
    
    public void OnYesCallback(){
        ButtonSFX.ins.Ok();
        if(Yes!=null)
            Yes(gameObject);
        UIFrameManager.CloseURL(URL);
    }

    /// <summary>
    /// Steps by one when no hold is active (modifiedRange 0), else by modifiedRange. Hitting a
    /// bound clamps, ends any hold and plays the cancel sound. Example: useCount 95, maxUseCounts
    /// 99 and step 10 give 105, clamped to 99, and repeating stops.
    /// </summary>
    public void AmountUp() {
        useCount = modifiedRange == 0 ? useCount + 1 : useCount + modifiedRange;
        bool isMaxedOut = false;
        if(useCount > maxUseCounts) {
            useCount = maxUseCounts;
            isMaxedOut = true;
        }

        // Keeps the count at least 1 even when maxUseCounts is below 1.
        if(useCount < 1) {
            useCount = 1;
            isMaxedOut = true;
        }

        RefreshCount();

        if(isMaxedOut) {
            OnRelease();
            ButtonSFX.ins.Cancel();
        }
        else {
            ButtonSFX.ins.Ok();
        }
    }
    public void AmountDown() {
        // The absolute value lets a held minus button, whose modifiedRange is negative, subtract;
        // the result never drops below 1.
        useCount = modifiedRange == 0 ? useCount - 1 : useCount - Mathf.Abs(modifiedRange);
        bool isMinimum = false;
        if(useCount < 1) {
            useCount = 1;
            isMinimum = true;
        }
        RefreshCount();
        if(isMinimum) {
            OnRelease();
            ButtonSFX.ins.Cancel();
        }
        else {
            ButtonSFX.ins.Ok();
        }
    }
    /// <summary>
    /// Only arms the timer; the count changes once Update starts repeating or AmountUp is called
    /// directly.
    /// </summary>
    public void OnPressAmountUp() {
        startPress = Time.realtimeSinceStartup;
        modifiedTimes = 0;
        modifiedRange = 1;
        modifiedRate = modifiedRate_One;
    }
    public void OnPressAmountDown() {
        startPress = Time.realtimeSinceStartup;
        modifiedTimes = 0;
        modifiedRange = -1;
        modifiedRate = modifiedRate_One;
    }
    /// <summary>
    /// AmountUp and AmountDown also call this at a bound, so a held button stops repeating.
    /// </summary>
    public void OnRelease() {
        startPress = float.MaxValue;
        onHold = false;
        modifiedTimes = 0;
        modifiedRange = 0;
    }
    public void RefreshCount() {
        // Only the quantity layout has a count label; without one this does nothing.
        if (CountLabel == null) return;
        CountLabel.text = useCount.ToString();
    }
}

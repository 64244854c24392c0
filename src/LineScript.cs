/*
 * Shows a speaker line with a name label and an animated face, through static calls that forward
 * to the first instance created. Show reactivates the object through OnStart, fills in the texts,
 * sets up the face for the unit and plays the face animation. OnComplete later disables the
 * animator and hides the object half a second afterwards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LineScript : MonoBehaviour {
    public UILabel Line;
    public UILabel NameLabel;
    public MyUnitSprite Face;
    public GameObject faceObj;
    static LineScript instance;
    public Animator anim;
    public UIPanel Panel;
    public string str;
    
    void Awake(){
        // The first instance wins and later copies never replace it; the static Show and Close
        // work only on this one.
        if(instance == null){
            instance = this;
        }
        this.anim.enabled = false;
    }
    
    // Use this for initialization
    void Start () {
        if(anim != null){
            anim.SetBool("start",false);
        }
        NGUITools.SetActive(instance.faceObj,false);
        // Caches the name of the face's default legacy Animation clip so Show can replay it.
        str = faceObj.animation.clip.name;
    }
    
    // Update is called once per frame
    void Update () {
    }
    
    public static void Show(int unitID, string msg) {
        instance.OnStart();
      	NGUITools.SetActive(instance.faceObj, true);
      	instance.Line.text = msg;
      	instance.NameLabel.text = Caption.Get("unit_" + unitID);
      	instance.Face.Setup(unitID);
        if(instance.anim != null){
            instance.anim.SetBool("start",true);
        }
        instance.faceObj.animation.Play(instance.str);
    }
    
    public void OnComplete(){
        anim.enabled = false;
        // Running the delay on the scene controller keeps it going even if this object is
        // deactivated during the wait.
        SceneController.GetInstance().StartCoroutine(_closeScriptLine());
    }
    
    public void OnStart(){
        Panel.alpha = 1.0f;
        anim.enabled = true;
        this.gameObject.SetActive(true);
    }
    
    IEnumerator _closeScriptLine(){
        yield return new WaitForSeconds(0.5f);
        this.gameObject.SetActive(false);
    }
    
    public static void Close() {
      	NGUITools.SetActive(instance.faceObj, false);
        if(instance.anim != null){
        }
    }
}

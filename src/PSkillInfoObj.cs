/*
 * Shows a passive skill's caption and its detail lines, reusing a pool of label objects in a
 * scrolling grid. Setup hides the whole pool, fills entries by index, creates new ones only when
 * the pool is too short, and shows a single None entry when the list is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PSkillInfoObj : MonoBehaviour
{
    public Vector3 propScale = new Vector3(1.17f, 1.17f, 1.17f);
    public UILabel InfoLabel;
    public GameObject propObj;
    public UIScrollView PsScroll;
    public UIGrid PsGrid;
    private int PSkillID;
    private List<GameObject> propLists;
    // Use this for initialization
    void Start ()
    {
    }
    
    // Update is called once per frame
    void Update () {

    }
    /// <summary>
    /// Close must run first because it also creates the pool list; a null detail list leaves every
    /// entry hidden.
    /// </summary>
    public void Setup(int psID) {
        Close();
        InfoLabel.text = (Caption.Get ("P_Skill_Info_" + psID.ToString ()));
        List<string> propstrs = PassiveSkill.GetDetailedList(psID);
        if(propstrs == null) return;
        PsScroll.ResetPosition();
        for(int i = 0; i < propstrs.Count; i++){
            GameObject prop;
            // The pool only grows; entries past the current list stay hidden.
            if(i >= propLists.Count){
                prop = CreateProp();
            } else {
                prop = propLists[i];
            }
            prop.SetActive(true);
            MiscUtilities.ResetLocalTransformation(prop.transform);
            UILabel infoLabel = prop.GetComponent<UILabel>();
            if(infoLabel != null)
                infoLabel.text = propstrs[i];
        }

        if(propstrs.Count == 0) {
            GameObject prop;
            if(propLists.Count == 0){
                prop = CreateProp();
            } else {
                prop = propLists[0];
            }
            prop.SetActive(true);
            UILabel infoLabel = prop.GetComponent<UILabel>();
            infoLabel.text = Caption.Get("None");
        }
        PsGrid.repositionNow = true;
        PsScroll.ResetPosition();
    }
    
    public void Close() {
        if(propLists == null)
            propLists = new List<GameObject>();
        foreach(GameObject obj in propLists){
            obj.SetActive(false);
        }
    }

    /// <summary>
    /// New entries are parented to the grid and added to the pool, so later calls reuse them.
    /// </summary>
    private GameObject CreateProp() {
        GameObject prop = Instantiate(propObj) as GameObject;
        PsGrid.AddChild(prop.transform, false);
        propLists.Add(prop);
        return prop;
    }
    
}

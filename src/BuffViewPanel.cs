/*
 * Fills a scrolling grid of BuffViewItem rows from a shared pool. OpenUnitBuffView lists the buffs
 * in battlePanel.totalBuffList, and OpenTotalBuffView lists every entry of Buff.protoBuffs. Each
 * call grows the pool to the needed size, hides surplus rows and fills the rest in order, then
 * scrolls to the top and re-sorts the grid by name.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuffViewPanel : MonoBehaviour 
{

    public BattlePanel battlePanel;
    public UIScrollView buffScrollView;

    public GameObject buffPrefab;
    public UIGrid buffRoot;
    /// <summary>
    /// Pool of rows reused by both views; it only grows, and surplus rows are deactivated rather
    /// than destroyed.
    /// </summary>
    List<BuffViewItem> buffList = new List<BuffViewItem>();

    public void OpenUnitBuffView()
    {
        for (int i = buffList.Count; i < battlePanel.totalBuffList.Count; ++i)
        {
            var obj = (GameObject)Instantiate(buffPrefab);
            // Appends the pool index as two digits, for example 07 for index 7; the alphabetic
            // grid sort orders rows by these names.
            obj.name = obj.name + i.ToString("D2");

            //Transform
            obj.transform.parent = buffRoot.transform;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            obj.transform.localScale = Vector3.one;


            buffList.Add(obj.GetComponent<BuffViewItem>());
        }


        for (int i = battlePanel.totalBuffList.Count; i < buffList.Count; ++i)
        {
            buffList[i].gameObject.SetActive(false);
        }
        

        int count = 0;
        foreach (var buff in battlePanel.totalBuffList)
        {
            buffList[count].gameObject.SetActive(true);
            // Rows take the dictionary's enumeration order, and each row gets the buff id, not its
            // stack count.
            buffList[count].SetBuff(buff.Key);

            count++;
        }

        buffScrollView.verticalScrollBar.value = 0f;
        buffRoot.sorting = UIGrid.Sorting.Alphabetic;
        buffRoot.Reposition();
        
    }

    public void OpenTotalBuffView()
    {
        for (int i = buffList.Count; i < Buff.protoBuffs.Count; ++i)
        {
            var obj = (GameObject)Instantiate(buffPrefab);
            obj.name = obj.name + i.ToString("D2");

            //Transform
            obj.transform.parent = buffRoot.transform;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            obj.transform.localScale = Vector3.one;


            buffList.Add(obj.GetComponent<BuffViewItem>());
        }


        for (int i = Buff.protoBuffs.Count; i < buffList.Count; ++i)
        {
            buffList[i].gameObject.SetActive(false);
        }


        for (int i = 0; i < Buff.protoBuffs.Count; ++i)
        {
            buffList[i].gameObject.SetActive(true);
            // Here the loop index is passed as the buff id, so the rows cover ids 0 to Count-1.
            buffList[i].SetBuff(i);
        }

        buffScrollView.verticalScrollBar.value = 0f;
        buffRoot.sorting = UIGrid.Sorting.Alphabetic;
        buffRoot.Reposition();

    }

	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

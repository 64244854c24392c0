/*
 * Shows one map cell as a sprite raised to a given height and drawn as walkable or blocked,
 * optionally with a number label or a character icon. The argument form of Create stores the
 * values and calls the parameterless Create, which reads only the fields, so fields set elsewhere
 * take effect by calling Create() directly. Depth and z-position grow with height, each level 25
 * units further along negative z.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapCellObject : MonoBehaviour
{

    #region Value

    /// <summary>
    /// Values are used as indices into spriteNameList, so that list needs at least five names in
    /// this order.
    /// </summary>
    enum CellType
    {
        Move,
        Enemy,
        Player,
        Neutral,
        CannotMove,
    }

    public List<string> spriteNameList;
    public int height;
    public bool isBlock;
    public bool isEnemy;
    public int charaID;
    public GameObject cellPrefab;
    public UILabel charaNumLabel;
    public UISprite ElemSprite;
    public GameObject charaIcon;
    public List<UISprite> cellList = new List<UISprite>();
    /// <summary>
    /// Z spacing per depth level.
    /// </summary>
    float heightOffset = 25;

    #endregion

    #region Method

    public void Create(int _height, bool _isBlock, bool _isEnemy, int _charaID)
    {
        height = _height;
        isBlock = _isBlock;
        isEnemy = _isEnemy;
        charaID = _charaID;
        Create();
    }

    public void Create()
    {
        gameObject.SetActive(true);

        // Height 0 hides the cell, icon and label but leaves this object active.
        if (height == 0)
        {
            cellPrefab.gameObject.SetActive(false);
            charaIcon.SetActive(false);
            charaNumLabel.gameObject.SetActive(false);
            return;
        }

        UISprite cell = cellPrefab.GetComponent<UISprite>();
        // Height 3 gives depth 2 and z = -25 * 2 = -50.
        cell.depth = height - 1;
        cell.transform.localPosition = new Vector3(0, 0, -1 * heightOffset * cell.depth);
        cell.transform.localScale = Vector3.one;
        cell.transform.localRotation = Quaternion.identity;
        cell.gameObject.SetActive(true);
        cell.spriteName = spriteNameList[isBlock ? (int)CellType.CannotMove : (int)CellType.Move];
        // Blocked cells use the CannotMove sprite at 30% alpha; the sprite may be replaced below
        // when a character is present.
        cell.alpha = isBlock ? 0.3f : 1;

        charaIcon.SetActive(false);
        charaNumLabel.gameObject.SetActive(false);
        
        if (charaID < 0)
        {
            if(charaID == -5) // Guardian
            {
                charaNumLabel.text = "G";
                cell.spriteName = spriteNameList[(int)CellType.Player];
            }
            else
            {
                // Negative IDs are shown as their absolute value, e.g. -2 shows "2".
                charaNumLabel.text = (charaID * -1).ToString();
                cell.spriteName = spriteNameList[(int)CellType.Player];
            }
                
            charaNumLabel.depth = height;
            // The label sits one depth above the cell, at z = -25 * (height - 1).
            charaNumLabel.transform.localPosition = new Vector3(0, 0, -1 * heightOffset * (charaNumLabel.depth - 1));
            charaNumLabel.gameObject.SetActive(true);
            charaIcon.SetActive(false);
        }
        else if (charaID > 0)
        {
            // The icon is placed at the cell's top level and shown only for enemies; the sprite is
            // Enemy or Neutral accordingly.
            charaIcon.transform.localPosition = new Vector3(0, 0, -1 * heightOffset * (height - 1));
            charaIcon.SetActive(isEnemy);
            charaNumLabel.gameObject.SetActive(false);
            cell.spriteName = spriteNameList[(isEnemy ? (int)CellType.Enemy : (int)CellType.Neutral)];

            // set Elemtent sprite
            UnitDataObject unitData = ClientData.GetUnitData(charaID);
            // The element sprite is set even when the icon stays hidden, and left unchanged if no
            // unit data is found.
            if (unitData != null)
                ElemSprite.spriteName = UnitsCard.GetElementSpriteName(unitData.GetElement());
        }
    }

    #endregion

    #region Monobehavior

    void Start()
    {

    }

    void Update()
    {

    }

    #endregion
}

/*
 * Scene script for a model preview. On Awake it builds a list of unit IDs from the prefab files in
 * the unit resources folder and loads one model into the scene root. Static helpers lazily parse
 * skill and class tables from JSON text assets and return entries by list position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Holoville.HOTween;

using LitJson;

using UnityEngine;

public class PreviewMode : MonoBehaviour
{
    private static PreviewMode _instance;    
    public CameraMovement MainCamera;
    public GameObject SkillPositon;    
    public ModelRoot SceneRoot;
    public UICamera UICamera;
    public ChangeUnitPanel UnitPanel;
    public List<int> unitList;
    
    #region HARD CODE

    public static List<SkillDataObject> StaticSkillDataObj;
    public static List<ClassObject> StaticClassData;

    #endregion
    
    #region Main Code

    /// <summary>
    /// Looks the scene object up on first access and caches it.
    /// </summary>
    public static PreviewMode instance
    {
        get
        {
            if( _instance == null )
            {
                _instance = GameObject.FindObjectOfType<PreviewMode>();
            }
            return _instance;
        }
    }
        
    void Awake()
    {
        LoadModelList();
        SceneRoot.ChangeModel( 2000 );
    }

    void LoadModelList()
    {
        unitList = new List<int>();
        
        var path = Application.dataPath + "/Bundles/Resources/Unit/";
        if (String.IsNullOrEmpty(path) || (!Directory.Exists(path)))
        {
            Debug.LogWarning(" path [ " + path + " ] exists : " + Directory.Exists(path));
            return;
        }

        
        string[] loadModelItems = Directory.GetFiles(path, "*.prefab");
        if (loadModelItems.Length<1)
        {
            return;
        }

        // Two fixed IDs go first, then one ID per prefab whose file name is parsed as an integer:
        // "Unit/2000.prefab" gives 2000, and a non-numeric name makes Convert.ToInt32 throw.
        unitList.Add(0);
        unitList.Add(1);
        foreach (var item in loadModelItems)
        {
            var _t1 = item.Replace(path, string.Empty);
            _t1 = _t1.Replace(".prefab", string.Empty);
            unitList.Add(Convert.ToInt32(_t1));
        }
    }

    #endregion

    #region Static Function (temp?)

    public static void InitialStaticSkillDataObj()
    {
        var _string = AssetManager.GetInstance().LoadTXT("StaticData/Skill.txt");
        StaticSkillDataObj = JsonMapper.ToObject<List<SkillDataObject>>(_string);
    }

    /// <summary>
    /// The id is used as a list index, not matched against any field of the entries; the table is
    /// parsed on the first call.
    /// </summary>
    public static SkillDataObject GetSkillObj(int id)
    {
        if (StaticSkillDataObj == null)
        {
            InitialStaticSkillDataObj();
        }
        return StaticSkillDataObj[id];
    }

    public static void InitialClassData()
    {
        var _string = AssetManager.GetInstance().LoadTXT("StaticData/Class.txt");
        StaticClassData = JsonMapper.ToObject<List<ClassObject>>(_string);
    }

    public static ClassObject GetClassObj(int _class)
    {
        if (StaticClassData == null)
        {
            InitialClassData();
        }
        return StaticClassData[_class];
    }

    #endregion
}

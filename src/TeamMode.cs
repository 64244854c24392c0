/*
 * Runs the team lobby scene. On its first Update it starts Enter, which preloads lobby assets
 * while showing download progress, builds a removal card plus one selector card per library unit,
 * and fades the screen in. Each Update keeps the back button and greeting popup in step with the
 * main menu. When the menu appears, it shows a random team member's face and greeting. Other entry
 * points play a unit voice with a cooldown and launch a one-time tutorial event from a flag key.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using System.Collections.Generic;

public class TeamMode : MonoBehaviour
{
	public Transition Transition;
	public Window UpdateWindowObject;
	public GameObject backButton;
	public GameObject mainMenu;

    public static TeamMode instance;

    #region New

    public MyUnitSprite Face;
    public MyUnitSprite FaceShadow;
    public GameObject StatusBase;
    public UICamera uiCamera;
    [HideInInspector]
    public List<UnitCard> unitCards;

    public UISelectorChar charSelector;

    public UIPanel popup_Root;
    public UILabel popup_Name;
    public UILabel popup_Msg;

    public BaseDialogObject dialogData;

    /// <summary>
    /// Time of the last voice played; it starts at 0, so CV works once more than 2 s have passed
    /// since startup.
    /// </summary>
    private float lastTime;

    public void CV()
    {
        if (Time.time - lastTime > 2) // Cooldown seconds
        {
            lastTime = Time.time;
        }
        else
        {
            return;
        }
        // No voice is played while the face texture is hidden, but the cooldown still restarts.
        if (Face.texture.gameObject.activeSelf)
        {   
            CVManager.GetInstance().PlayVoice(Face.ID,SceneController.SpeakEvent.stage,0);
        }         
    }

    public void Beep()
    {   

    }
    

    #endregion

    bool isFirstUpdate;

    private IEnumerator Enter()
    {
        MusicManager.play("BGM/SystemLobby/base2");

        Transition.gameObject.SetActive(true);
        Transition.Freeze(true);

        CoroutineHub.GetInstance().StartCoroutine( AssetManager.GetInstance().PreLoadLobbyMode() );
        UpdateWindowObject.Title(Caption.Get("pre_download_data"));
        UpdateWindowObject.Open();
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString(), AssetManager.GetInstance().GetDLProgress());
            if (AssetManager.GetInstance().DoneLoading())
                break;
        }

        UpdateWindowObject.Close();

        #region New (UnitCard)

        var prefab = Resources.Load("UI/Prefab/ui2/CharCard") as GameObject;
        if (ClientData.instance.UserData != null && prefab!=null)
        {
            if (unitCards == null)
            {
                unitCards = new List<UnitCard>();
            }
            // Cards are built only when none exist: first the removal card, then one per library
            // unit. A frame is yielded after every fifth card (i = 4, 9, 14, ...), so the work
            // spans several frames.
            if (unitCards.Count == 0)
            {
                UnitCard.lvOneStatus = true;
                CreateCharCard(UnitCard.REMOVE_CARD_ID, prefab);

                for (int i = 0; i < ClientData.instance.UserData.unitsLibrary.Count; ++i)
                {
                    CreateCharCard(ClientData.instance.UserData.unitsLibrary[i].id, prefab);
                    if (i%5==4)
                    {
                        yield return null;
                    }
                }
                // CreateCharCard adds children without repositioning, so the grid is laid out once
                // here after all cards exist.
                charSelector.grid.Reposition();
            }

        }


        #endregion

        yield return new WaitForSeconds(0.1f);
        Transition.Freeze(false);
        Transition.FadeIn(false, 0.35f);
    }

    /// <summary>
    /// Loads the card prefab when none is passed. The new card's local transform is reset, it is
    /// bound to the unit id, appended to unitCards and the grid, and left inactive.
    /// </summary>
    private void CreateCharCard(int id, GameObject prefab = null )
    {
        if (prefab == null)
        {
            prefab = Resources.Load("UI/Prefab/ui2/CharCard") as GameObject;
        }
        var temp = Instantiate(prefab) as GameObject;
        var selectorNode = temp.GetComponent<UISelectorNode>();
        var unitCard = temp.GetComponent<UnitCard>();
        if (selectorNode == null)
        {
            Debug.LogWarning("!!!!!!!!!!!");
        }

        MiscUtilities.ResetLocalTransformation(unitCard.transform);
        selectorNode.Setup( ObjectType.Unit, id );
        unitCards.Add(unitCard);
        charSelector.grid.AddChild(temp.transform, false);
        temp.SetActive(false);
    }

    private void Start()
    {
        UpdateWindowObject.gameObject.SetActive(false);
    }
    
    private void FirstUpdate()
    {
        isFirstUpdate = true;
        StartCoroutine(Enter());
    }

    private void Update()
    {
        // Enter starts from the first Update rather than Start, so Start has already hidden the
        // update window that Enter reopens.
        if (!isFirstUpdate) FirstUpdate();
        // Acts only when the two objects share a state, that is, on a menu change. If the menu
        // opened while the back button still showed, the button hides and the popup shows; from
        // then on they differ, so this runs once per change.
        if (mainMenu.activeSelf == backButton.activeSelf)
        {
            backButton.SetActive(!mainMenu.activeSelf);
            popup_Root.gameObject.SetActive(mainMenu.activeSelf);

            if (mainMenu.activeSelf)// hand leading unit
            {                
                var teamList = ClientData.instance.UserData.GetTeamList();
                // For an int range Random.Range excludes the upper bound, so with 3 members i is 0
                // to 2; an empty team gives 0, which the check rejects.
                var i = UnityEngine.Random.Range(0, teamList.Count);
                if (i >= 0 && i < teamList.Count)
                {
                    ShowStatusBase(teamList[i]);
                    StatusBase.SetActive(mainMenu.activeSelf);
                }
            }
        }
        
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    private UnityEngine.Transform storyTrans;
    private int lastGossip = -1;
    private string storyFile = string.Empty;

    public void TriggerTutorialEvent(string key, string fileName, UnityEngine.Transform t)
    {
        // Only the first trigger of a key plays the event; later ones just increment the stored
        // count (1 becomes 2, and so on).
        if (ClientFlag.Get(key) != 0) 
        {             
            ClientFlag.Set(key, ClientFlag.Get(key) + 1);
            return;
        }
        ClientFlag.Set(key, 1);
        storyTrans = t;
        storyFile = fileName;
        StartCoroutine(_triggerEvent());
    }

    private IEnumerator _triggerEvent()
    {

        // With asset bundles enabled, the event's assets are preloaded behind a frozen transition
        // before the event object is created.
        if (SystemConfig.instance.global["isUseAssetBundle"] == "true")
        {
            Transition.gameObject.SetActive(true);
            Transition.Freeze(true);        
            var go = AssetManager.GetInstance().PreLoadAllInEvent("Event/"+storyFile,false);
            while (go.MoveNext())
            {
                yield return null;
            }
            Transition.Freeze(false);
            Transition.FadeIn(false, 0.35f);
        }
        
        var eventPrefab = Instantiate(Resources.Load("UI/Prefab/EventMode")) as GameObject;

        // The event object is parented under the stored transform with zero local position and
        // unit scale before its story file is loaded.
        eventPrefab.transform.parent = storyTrans;
        eventPrefab.transform.localPosition = new Vector3(0, 0, 0);
        eventPrefab.transform.localScale = new Vector3(1f,1f,1f);
        var eventMode = eventPrefab.GetComponent<EventMode>();
        eventMode.Load(storyFile);
                
        
    }

    #region New 2
    
    public void ShowStatusBase(int ID)
    {
        // Negative IDs are ignored; the player's main unit is drawn from the avatar data, any
        // other unit from its ID.
        if (ID<0) { return; }
        if (UnitDataObject.IsMyMainUnit(ID))
        {
            var avatar = ClientData.instance.AvatarData;
            Face.Setup(avatar);
            FaceShadow.Setup(avatar);

        }
        else
        {
            Face.Setup(ID,false);
            FaceShadow.Setup(ID, false);
        }
        // The shadow copy is tinted a dark, nearly opaque grey.
        FaceShadow.SetColor(new Color(0.27f, 0.273f, 0.285f,0.99f) );
        
        StopCoroutine("ShowBubble");
        StartCoroutine(ShowBubble(ID));
    }

    public IEnumerator ShowBubble(int ID)
    {
        var gSpeak = popup_Root.gameObject.GetComponent<GreetingSpeaker>();
        if (gSpeak == null)
        {
            gSpeak = popup_Root.gameObject.AddComponent<GreetingSpeaker>();
        }
        gSpeak.UnitID = ID;
        gSpeak.Init();
        var gossip = gSpeak.GetGreetingMsg();
        // An empty greeting hides the popup; otherwise the name caption key is "unit_" plus the
        // ID.
        if (string.IsNullOrEmpty(gossip))
        {
            popup_Root.gameObject.SetActive(false);
            yield break;
        }
        popup_Name.text = Caption.Get("unit_"+ID);
        popup_Msg.text = gossip;
        SystemSFX.GetInstance().Play("SFX/System/tip");
    }

    #endregion
}

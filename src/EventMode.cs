/*
 * Plays scripted story events. EventNode is one step parsed from JSON: either a line of dialogue
 * with an optional speaker, face, music, sound and background, or a command. Load or
 * ShowCustomEvent fills the queue, Show fades the panel in and calls Read, and each Next either
 * finishes the current line's typing or reads the following node. Update types the message out and
 * runs the screen shake, and Closing fades out and destroys the object when the queue runs out or
 * the event is skipped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Holoville.HOTween;

/// <summary>
/// One step of an event script. A non-empty command makes Read treat it as a command; otherwise it
/// is dialogue.
/// </summary>
public class EventNode
{
	public EventNode()
	{		
		// -1 means no face; Read only changes faces for values of 0 or above.
		faceID = -1;
	}
	public EventNode(string n,string msg,int fid)
	{
		name = n;
		message = msg;
		faceID = fid;
	}
	public string name;
	public string message;
	public int faceID = -1;
	public string command;
	public string music;
	public string sound;
	public string background;
	/// <summary>
	/// Resource path used by the "image on" command.
	/// </summary>
	public string param = string.Empty;
}

public class EventMode : MonoBehaviour
{
	public UITexture TexFrame;

    public static EventMode instance;
    public UISprite BG;
	public UITexture background;
	public UISprite BlackBG;
    public UISprite MessageBox;
    public MyUnitSprite FaceLeft;
    public MyUnitSprite FaceRight;
    public UILabel Text;
    public UILabel NameLabel;

    /// <summary>
    /// Set while closing, and it stops Update and Rewind from doing anything.
    /// </summary>
    private bool IsClose = false;

    public bool isClose
    {
        get { return IsClose; }
    }

    /// <summary>
    /// Face ID currently shown; a node that repeats it leaves the portraits as they are.
    /// </summary>
    private int CurrentFace = -1;
	
	/// <summary>
	/// Rest positions captured in Start and restored when a shake ends.
	/// </summary>
	public Vector3 LPos;
	public Vector3 RPos;
	public Vector3 BGPos;
	private float ShakeTime = 0.0f;
	
	private MyUnitSprite currentSprite;
	/// <summary>
	/// Side that took the last new face, 0 or 1. Each change of face switches sides, starting on
	/// the right.
	/// </summary>
	private int LastFacePosition = 0;
	
    private string message = string.Empty;
	/// <summary>
	/// Seconds between typed steps; each step reveals one character or one whole markup tag.
	/// </summary>
	private float TypingSpeed = 0.0051f;
	
	private EventNode[] EventQueue;
	/// <summary>
	/// Index of the next node for Read.
	/// </summary>
	private int count = 0;
	
	/// <summary>
	/// Time since the last typed step.
	/// </summary>
	private float _d = 0;
	/// <summary>
	/// Number of message characters currently revealed.
	/// </summary>
	private int strlen = 0;
	
	private Vector3 currentFaceLocalPos;

	public UILogPanel LogPanel;
	
	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		
		background.enabled = false;
		TexFrame.gameObject.SetActive(false);
	}

    private void Start()
    {
		this.LPos =  this.FaceLeft.transform.localPosition;
		this.RPos =  this.FaceRight.transform.localPosition;
		this.BGPos = this.background.transform.localPosition;
		this.Clear();
    }

    private void Update()
    {
        if (IsClose)
        {
            return;
        }

		// Each frame gets a random offset scaled by the time left, doubled for the face and halved
		// for the background, so the shake dies down over its 0.75 s.
		if(ShakeTime>0)
		{
			ShakeTime-=Time.deltaTime;

			Vector3 ShakeOffset = new Vector3(Random.Range(-50,50), Random.Range(-50,50), 0);

			if(currentSprite != null)
			{
			    currentSprite.transform.localPosition = currentFaceLocalPos + ShakeOffset*ShakeTime*2.0f;
			}

			background.transform.localPosition = this.BGPos + ShakeOffset*ShakeTime*0.5f;
			
		}
		
		// On the frame the shake runs out, both faces and the background return to their rest
		// positions.
		if(lastShakeTime > 0 && ShakeTime <= 0)
		{
			FaceLeft.transform.localPosition = LPos;
			FaceRight.transform.localPosition = RPos;
			background.transform.localPosition = BGPos;
			
		}

		lastShakeTime = ShakeTime;
		
		//Text Effect
		_d+=Time.deltaTime;
		if(_d>TypingSpeed)
		{
			if(Text.text != message)
			{
				// A "[" starts a markup tag, which is revealed whole in one step, up to 30
				// characters or a "]". Each tag toggles isBB, and while it is set "[-]" is
				// appended so the partial text stays closed. For "[ff0000]Hi[-]" the first step
				// shows "[ff0000]" plus "[-]", then H and i follow, and the closing tag clears the
				// flag.
				if(message.Length>strlen && message.Substring(strlen,1) == "[")
				{
					isBB = !isBB;
					int counter = 0;
					do
					{
						counter++;
						strlen++;
					}while(message.Length>strlen-1 && message.Substring(strlen-1,1) != "]" && counter<30);
				}
				else
				{
					strlen++;	
				}
				// Keeps the Substring below in range when a tag runs to the end of the message.
				if(message.Length<strlen)strlen = message.Length;
				
				_d=0;
				
				Text.text = message.Substring(0,strlen);
				if(isBB)
				{
					Text.text+="[-]";	
				}
			}
		}
    }

    private void Rewind()
    {
		if(IsClose)
		{
			return;
		}

		this.Clear();
		this.CurrentFace = -1;
		this.LastFacePosition = 0;
        this.count = 0;
		this.Read();
    }

    private IEnumerator Show()
    {
        this.IsClose = false;
        gameObject.SetActive(true);

		background.mainTexture = null;

        // The panel fades in over 1.45 s, but reading starts after 0.45 s.
        UIPanel p = GetComponent<UIPanel>();
        p.alpha = 0;
        Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
        parms.Prop("alpha", 1.0f);
        parms.Ease(EaseType.EaseOutExpo);

        HOTween.To(p, 1.45f, parms);
        yield return new WaitForSeconds(0.45f);
        Read();
    }

    public void Load(string name)
    {		
        Clear();
		LogPanel.Clear();

        // Event scripts are JSON arrays of EventNode. If the asset isn't found, the queue is left
        // as it was.
        TextAsset ta = AssetManager.GetInstance().LoadAsset("Event/" + name + ".txt") as TextAsset;

		lastName = name;

        if (ta != null)
        {
            EventQueue = LitJson.JsonMapper.ToObject<EventNode[]>(ta.text);
        }
        count = 0;

        StartCoroutine(Show());
    }

    private void Clear()
    {
	   FaceLeft.Clear();
	   FaceRight.Clear();
       message = string.Empty;
	   TexFrame.gameObject.SetActive(false);
	   NameLabel.transform.parent.gameObject.SetActive(false);
    }
	
	public void ShowLogPanel()
	{
		LogPanel.gameObject.SetActive(true);
	}

	public void ShowCustomEvent(EventNode[] nodes)
	{
		if(nodes == null || nodes.Length<=0)
		{
			return;
        }

		EventQueue = nodes;
        count = 0;
		
		StartCoroutine(Show());
	}
	
    private IEnumerator Closing()
    {
        this.IsClose = true;
        UIPanel p = GetComponent<UIPanel>();
        Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
        parms.Prop("alpha", 0f);
        parms.Ease(EaseType.EaseOutExpo);

        Holoville.HOTween.HOTween.To(p, 0.45f, parms);
        yield return new WaitForSeconds(0.45f);
        this.gameObject.SetActive(false);
        // Destroys the whole event object, so the next event needs a new one.
        Destroy(this.gameObject);
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Replaces the "&lt;title&gt;" and "&lt;name&gt;" placeholders using the avatar, where gender
    /// 0 picks the female title. Without avatar data the text is returned unchanged.
    /// </summary>
    private string RegText(string input)
    {
        if (ClientData.instance.AvatarData == null)
        {
            return input;
        }

        if (ClientData.instance.AvatarData.gender == 0)
        {
            input = Regex.Replace(input, "<title>", LanguageLoader.GetInstance().GetCaption("TitleFemale"));
        }
        else
        {
            input = Regex.Replace(input, "<title>", LanguageLoader.GetInstance().GetCaption("TitleMale"));
        }
        input = Regex.Replace(input, "<name>", ClientData.instance.AvatarData.name);

        return input;
    }
	
	string lastName;
    private void Read()
    {
        Text.text = string.Empty;
        strlen = 0;
    	// With no queue, or with the index past its end, the event closes.
    	if(EventQueue == null || count >= EventQueue.Length)
    	{
    		StartCoroutine(Closing());
            return;
        }
		
		if(string.IsNullOrEmpty(EventQueue[count].command))
		{
			string tempName = string.Empty;
			
			if(string.IsNullOrEmpty(EventQueue[count].name))
			{
				NameLabel.transform.parent.gameObject.SetActive(false);
			}
			else
			{
				NameLabel.transform.parent.gameObject.SetActive(true);
				NameLabel.text = RegText(EventQueue[count].name);
				tempName = NameLabel.text;
			}

            this.message = RegText(EventQueue[count].message);

			// Every dialogue line goes to the log, with an empty name when there is no speaker.
			this.LogPanel.Add(tempName, this.message);
			
			if(!string.IsNullOrEmpty(EventQueue[count].music))
			{
				MusicManager.play("BGM/"+EventQueue[count].music,1f,1f);
			}
			if(!string.IsNullOrEmpty(EventQueue[count].sound))
			{
				SystemSFX.GetInstance().Play("SFX/"+EventQueue[count].sound);
			}
			if(!string.IsNullOrEmpty(EventQueue[count].background))
			{
				Texture tex = AssetManager.GetInstance().LoadAsset("UI/BG/"+EventQueue[count].background) as Texture; 

				background.mainTexture = tex;
				background.enabled = true;
				
				Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
				parms.Ease(EaseType.EaseOutCubic);
				Vector3 pos = background.transform.localPosition;
				// The background slides up from 90 units below its current position over one
				// second.
				pos.y += -90.0f;
				
				parms.Prop("localPosition", background.transform.localPosition);
				background.transform.localPosition = pos;
				HOTween.To(background.transform, 1.0f, parms);

				if(BlackBG != null)
				{
					// The black backdrop is shown only for the background named "0".
					BlackBG.gameObject.SetActive(EventQueue[count].background.Equals("0"));
				}
			}
			if(EventQueue[count].faceID >= 0)
			{
				if(CurrentFace != EventQueue[count].faceID)
				{
	                CurrentFace = EventQueue[count].faceID;
	
					currentSprite = null;
					// The new speaker takes the other side from the last one, and the opposite
					// portrait is greyed to half brightness.
					if(LastFacePosition == 0)
					{
						LastFacePosition = 1;
						currentSprite = FaceRight;

						currentFaceLocalPos = currentSprite.transform.localPosition;

						FaceLeft.SetColor(new Color(0.5f,0.5f,0.5f));
					}
					else
					{
						LastFacePosition = 0;
						currentSprite = FaceLeft;

						currentFaceLocalPos = currentSprite.transform.localPosition;

						FaceRight.SetColor(new Color(0.5f,0.5f,0.5f));
					}
					
					// Checked before Setup, so the fade-in plays only when the sprite's previous
					// ID differs from the node's face.
					bool isSameID = (currentSprite.ID == EventQueue[count].faceID);
					// IDs below 2000 draw the player's avatar look; higher IDs draw a monster
					// portrait.
					if(CurrentFace<2000) //user unit
					{
						AvatarObject avatar = ClientData.instance.AvatarData;
                        currentSprite.Setup(avatar.gender, avatar.faceID, avatar.hairID, avatar.eyesColorID, avatar.hairColorID, avatar.skinColorID);
					}
					else //monster
                    {                        
						currentSprite.Setup(EventQueue[count].faceID, true);
						currentSprite.SetColor(new Color(1f,1f,1f));
					}

					if(!isSameID)
					{
						currentSprite.Panel.alpha = 0f;
						Holoville.HOTween.TweenParms faceParms = new Holoville.HOTween.TweenParms();
						faceParms.Prop("alpha", 1f);
						faceParms.Ease(EaseType.EaseOutSine);
						Holoville.HOTween.HOTween.To(currentSprite.Panel, 0.45f, faceParms);
					}
				}				
			}

			// Dialogue advances the index and then waits for Next.
			count++;
		}
		else
		{
			// Commands run one after another without waiting: the index is advanced and Read
			// recurses until it reaches a dialogue node or the end of the queue.
			if(EventQueue[count].command == "clear")
			{
                CurrentFace = -1;
				Clear();
			}
			if(EventQueue[count].command == "mute")
			{
				MusicManager.stop();
			}
			if(EventQueue[count].command == "impact")
			{
				// Starts a 0.75 s shake, and Next ignores input while it lasts.
				ShakeTime = 0.75f;
				SystemSFX.GetInstance().Play("SFX/fx_fistHit");
			}
			
			if(EventQueue[count].command == "clearBG")
			{
				background.mainTexture = null;
			}
			
			// The message holds a scene index. A valid index loads that scene and returns;
			// anything else is logged and reading continues.
			if(EventQueue[count].command == "changeScene")
			{
				int sceneIndex = -1;
				
				Clear();

				if(!string.IsNullOrEmpty(EventQueue[count].message))
				{
					try
					{
						sceneIndex = int.Parse(EventQueue[count].message);
					}
					catch(System.FormatException fe)
					{
						Debug.LogError(fe.Message);
						sceneIndex = -1;
					}

					if(sceneIndex >= 0 && sceneIndex < Application.levelCount)
					{
						Application.LoadLevel(sceneIndex);
						return;
					}
				}

				Debug.LogError("Invalid change scene command!!");
			}
			if(EventQueue[count].command == "image on")
			{
				TexFrame.mainTexture = Resources.Load(EventQueue[count].param) as Texture;
				TexFrame.alpha = 0f;
				TexFrame.gameObject.SetActive(true);

                Holoville.HOTween.TweenParms docuParams = new Holoville.HOTween.TweenParms();
                docuParams.Prop("alpha", 1f);
                docuParams.Ease(EaseType.EaseOutExpo);
                Holoville.HOTween.HOTween.To(TexFrame, 1.05f, docuParams);
			}
			if(EventQueue[count].command == "image off")
			{
                TexFrame.alpha = 1f;
                Holoville.HOTween.TweenParms docuParams = new Holoville.HOTween.TweenParms();
                // Fades to nearly transparent, and the frame object stays active.
                docuParams.Prop("alpha", 0.001f);
                docuParams.Ease(EaseType.EaseOutExpo);
                Holoville.HOTween.HOTween.To(TexFrame, 1.05f, docuParams);
			}
			count++;
			
			Read();
			
		}
	}
	
	private bool isBB = false;
	
	public void Cancel()
	{
	}
	
	private float lastShakeTime = 0.0f;
	
    public void Next()
    {
	    if(ShakeTime>0)
		{
			return;
		}

        // A line counts as finished when the shown text matches it or their lengths differ by at
        // most one; then the next node is read. Otherwise the full line is shown at once.
        if (Text.text == message || Mathf.Abs(Text.text.Length - message.Length) < 2)
        {
            SystemSFX.GetInstance().Play("SFX/System/click");
            Text.text = string.Empty;
            strlen = 0;
            isBB = false;
            this.Read();
        }
        else
        {
            Text.text = this.message;
        }
    }

    public void Skip()
    {
		SystemSFX.GetInstance().Play("SFX/System/cancel");
		// Closes at once, ignoring the rest of the queue.
		StartCoroutine(this.Closing());
    }
}

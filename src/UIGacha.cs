/*
 * Runs the reward reveal screen. A spinning envelope prefab opens and then shows either a unit
 * card (rarity, limit-break pips, max level) or the item panel. Show and ShowUnit set up the
 * envelope, and the button's Gacha call then runs _gacha. QuickShow skips the envelope and runs
 * _quickGacha. LotteryShow is a coroutine that can wait for the same button before it reveals.
 * Callers set CharID, prizeType, itemCount, isBreakFull, specifyLimitBreak and wasJoined before
 * any entry point. Back runs _back, which may play an after-gacha event, fades out, resets state
 * and calls CBBack.
 */
using UnityEngine;
using System.Collections;



public class UIGacha : MonoBehaviour {

	public GameObject Partical;
	public GameObject Button;

	public GameObject Letter;
	public GameObject BackButton;

	public RareCaption RarePanel;
	public Animator LetterActor;
	public Transition TransitionPanel;
	public UIPanel CharPanel;

	public string Text;
	public MyUnitSprite Face;
	public UILabel Label;

	public UIStarCount Stars;
	public UILimitCount Limits;
	public GameObject LimitBreakPanel;
	public GetItemPanel itemPanel;

	/// <summary>
	/// Set by QuickShow and LotteryShow and read by the reveal coroutines to play the limit-break
	/// sequence. limitBreakCount also selects the event file in AfterGachaEvent, and _back resets
	/// both.
	/// </summary>
	bool isLimitBreak;
	int limitBreakCount;

	public MessageBox msg;

	public delegate void CB_Back();

	public CB_Back CBBack;

	/// <summary>
	/// Master data for CharID. Every max-level label is computed as udo.GetMaxLv() + pips * 5.
	/// </summary>
	UnitDataObject udo;

	public UILabel MaxLvLabel;

	/// <summary>
	/// Gates the spin in Update. QuickShow clears it, and LotteryShow clears it once the envelope
	/// starts opening.
	/// </summary>
	public bool LetterExists = true;

// Use this for initialization
	private void Awake()
	{
		// When no message box is assigned in the inspector, one is built from the prefab under
		// TransitionPanel, so later msg.Show calls always have a target.
		if (msg == null)
		{
			GameObject msgObj = (GameObject)Instantiate(Resources.Load("UI/Prefab/MessageBox_Team"));
			msgObj.transform.parent = TransitionPanel.transform;
			MiscUtilities.ResetLocalTransformation(msgObj.transform);
			msg = msgObj.GetComponent<MessageBox>();
		}

		msg.gameObject.SetActive(false);
		// Overrides any inspector value with the first UIButton found under CharPanel.
		BackButton = CharPanel.GetComponentInChildren<UIButton>().gameObject;
	}

	/// <summary>
	/// Common setup for Show and ShowUnit. It hides the rarity and limit-break panels, raises the
	/// panel to y = 50, fades in and sets the fast spin. For unit prizes it also fills the face,
	/// caption, stars and basicMaxLv.
	/// </summary>
	void _Start () {
		RarePanel.gameObject.SetActive(false);
		LimitBreakPanel.SetActive(false);
		Vector3 P = transform.localPosition;
		P.y = 50;
		transform.localPosition = P;

		TransitionPanel.FadeIn(false, 0.35f);

		// Degrees per second about Y, used by Update. It is 50 while idle, 5 once _gacha starts
		// opening, and 0 in LotteryShow.
		rot = 50;

		if (prizeType == ObjectType.Unit)
		{
			Face.Setup(CharID, false);
			// The caption is the GetChar text, the unit title, a space, the unit name and "!".
			Text = Caption.Get("GetChar") + 
				   Caption.Get("title_"+CharID)
				 + " "+Caption.Get("unit_"+CharID)+"!";

			ClientData.instance.GetUnit(this.CharID);

			ClientData.instance.SetupMasterData();
			if (ClientData.instance != null)
			{
				udo = ClientData.GetUnitData(CharID);
				basicMaxLv = udo.GetMaxLv();
				Stars.star = udo.rare;
				Stars.Modify();
			}

			Label.text = Text;
		}


		// Only unit prizes show a max level.
		MaxLvLabel.gameObject.SetActive(prizeType == ObjectType.Unit);
		CharPanel.gameObject.SetActive(false);
	}

	float rot = 10;

	// Update is called once per frame
	void Update () {

		if (LetterExists)
		{
			// Frame-rate independent: at rot 50 and 60 fps the envelope turns about 0.83 degrees
			// per frame.
			Letter.transform.Rotate(new Vector3(0, rot, 0) * Time.deltaTime);
		}
	}

	/// <summary>
	/// LotteryShow spins on this until Gacha sets it. It starts out true when no envelope is shown,
	/// so that wait is skipped.
	/// </summary>
	bool startShowLottery = false;

	public void Gacha()
	{
		SystemSFX.GetInstance().Play("SFX/System/ok");

		// During LotteryShow, releasing startShowLottery ends its wait loop. Otherwise the button
		// starts the envelope reveal.
		if (islottery)
		{
			startShowLottery = true;
			Button.SetActive(false);
		}
		else
		{
			StartCoroutine(_gacha());
		}
	}
	private bool isClickBack = false;
	public void Back()
	{
		// A second press while _back is running is ignored until _back clears the flag at its end.
		if (isClickBack)
			return;
		isClickBack = true;
		StartCoroutine(_back());
	}

	private GameObject eventMode = null;

	private IEnumerator _back ()
	{

		// The event is skipped only when there is no limit break and wasJoined is set. Otherwise
		// AfterGachaEvent is stepped one frame per MoveNext until the event finishes.
		if (limitBreakCount == 0 && wasJoined)
			Debug.Log(" this unit was joined, skip first event dialog.");
		else
		{
			IEnumerator e = AfterGachaEvent();
			while (e.MoveNext())
			{
				yield return null;
			}
		}

		if (eventMode != null)
		{
			eventMode.SetActive(false);
			Destroy(eventMode);
		}


		TransitionPanel.FadeOut(false);

		SystemSFX.GetInstance().Play("SFX/System/cancel");
		// The 1.5 s wait covers the fade-out before the envelope and particles are hidden. A
		// further 0.49 s passes before the panels close, the lottery bundle for CharID is released
		// and CBBack runs.
		yield return new WaitForSeconds(1.5f);

		Letter.SetActive(false);
		Partical.SetActive(false);

		isLimitBreak = false;
		limitBreakCount = 0;

		LetterActor.enabled = false;
		yield return new WaitForSeconds(0.49f);

		itemPanel.gameObject.SetActive(false);
		msg.gameObject.SetActive(false);

		AssetManager.GetInstance().ReleaseLoadedLotteryAssetBundle(CharID);

		if (CBBack != null)
		{
			CBBack();
		}

		// Reopens Back for the next reveal. LotteryShow clears canGoBack again when it starts.
		canGoBack = true;
		islottery = false;
		isClickBack = false;

		// The next queued unit is handled by LobbyMode's gift panel when a LobbyMode exists,
		// otherwise by BaseLobbyMode.
		if (LobbyMode.instance != null)
		{
			LobbyMode.instance.giftPanel.CheckUnitQueue();
		}
		else
		{
			BaseLobbyMode.instance.CheckUnitQueue();
		}
		yield return null;
	}

	public bool isFirstTime;
	public int CharID;
	/// <summary>
	/// Holds 30 until _Start copies the unit's max level in.
	/// </summary>
	private int basicMaxLv = 30;

	/// <summary>
	/// The envelope reveal started by Gacha. It plays particles and sound, waits 1 s, resets the
	/// rotation and slows the spin, waits 1.5 s, enables the open animation, waits 2 s, and then
	/// shows the prize.
	/// </summary>
	private IEnumerator _gacha()
	{
		Button.SetActive(false);
		Partical.SetActive(true);

		if (eventMode != null)
		{
			eventMode.SetActive(false);
			Destroy(eventMode);
		}

		SystemSFX.GetInstance().Play("SFX/Gacha");
		yield return new WaitForSeconds(1);

		rot = 5;
		Letter.transform.localRotation = new Quaternion(0, 0, 0, 0);

		yield return new WaitForSeconds(1.5f);
		SystemSFX.GetInstance().Play("SFX/Harp");
		LetterActor.enabled = true;

		
		yield return new WaitForSeconds(2);

		// Items go to the item panel. Units show the card and then the rarity panel (waiting 1.3 s
		// when RarePanel.Show returns true), then the voice, then the limit-break sequence or the
		// gift message.
		if (prizeType != ObjectType.Unit)
		{
			ShowItem();
			CharPanel.gameObject.SetActive(false);
		}
		else
		{
			CharPanel.gameObject.SetActive(true);

			if (ClientData.instance != null)
			{
				if (udo == null)
				{
					udo = ClientData.GetUnitData(CharID);
				}
				if (RarePanel.Show(udo.rare))
				{
					yield return new WaitForSeconds(1.3f);
				}
			}

			//音声

			CVManager.GetInstance().PlayVoice(CharID, SceneController.SpeakEvent.stage, 0);
			if (isLimitBreak)
			{
				SystemSFX.GetInstance().Play("SFX/logo2");
				yield return new WaitForSeconds(1);

				LimitBreakPanel.SetActive(true);

				yield return new WaitForSeconds(1);

				SystemSFX.GetInstance().Play("SFX/System/bell");

				Limits.limit = limitBreakCount;
				// Example: with GetMaxLv() 50 and limitBreakCount 2, the pips show 2 and the label
				// reads 50 + 2 * 5 = 60.
				MaxLvLabel.text = (udo.GetMaxLv() + Limits.limit * 5).ToString();
			}
			else if (isBreakFull)
			{
				// Shown instead of the limit-break sequence when isBreakFull is set and there is
				// no break.
				msg.gameObject.SetActive(true);
				msg.Show(Caption.Get("gacha_title"), Caption.Get("gacha_inGift"), null, false);
			}


		}
	}



	/// <summary>
	/// Shorter reveal used by QuickShow, with 0.75 s between sounds and no rarity wait. udo must
	/// already be filled by QuickShow before the limit-break branch reads it.
	/// </summary>
	private IEnumerator _quickGacha()
	{
		
		Partical.SetActive(true);
		SystemSFX.GetInstance().Play("SFX/Gacha");
		yield return new WaitForSeconds(0.75f);
		SystemSFX.GetInstance().Play("SFX/Harp");
		yield return new WaitForSeconds(0.75f);

		CharPanel.gameObject.SetActive(true);

		//音声
		CVManager.GetInstance().PlayVoice(CharID, SceneController.SpeakEvent.stage, 0);

		
		if (isLimitBreak)
		{
			SystemSFX.GetInstance().Play("SFX/logo2");
			yield return new WaitForSeconds(1);
			LimitBreakPanel.SetActive(true);
			yield return new WaitForSeconds(1);
			SystemSFX.GetInstance().Play("SFX/System/bell");

			Limits.limit = limitBreakCount;

			MaxLvLabel.text = (udo.GetMaxLv() + Limits.limit * 5).ToString();
		}
		else if (isBreakFull)
		{
			msg.gameObject.SetActive(true);
			msg.Show(Caption.Get("gacha_title"), Caption.Get("gacha_inGift"), null, false);
		}


	}

	/// <summary>
	/// When Letter exists, it is destroyed and replaced by a fresh LetterPrefab instance so the
	/// open animation starts from its initial state. LetterActor is then re-pointed to the new
	/// Animator.
	/// </summary>
	public void Show ()
	{
		LetterExists = true;		
		gameObject.SetActive(true);
		
		if (Letter != null)
		{
			GameObject obj = (GameObject)Instantiate(Resources.Load("Misc/LetterPrefab"));
			obj.transform.parent = transform;
			obj.transform.localPosition = new Vector3(0, 0, 0);
			Destroy(Letter);
			Letter = obj;
			LetterActor = obj.GetComponent<Animator>();
		}

		// Deactivating and then reactivating reruns the envelope's OnDisable and OnEnable.
		Letter.SetActive(false);
		Letter.SetActive(true);
		Partical.SetActive(false);
		LimitBreakPanel.SetActive(false);
		Button.SetActive(true);
		LetterActor.enabled = false;
		
		// Music starts on first show or when nothing is playing, whereas ShowUnit always restarts
		// it.
		if (isFirstTime || MusicManager.getMusicPlayer().audio.isPlaying == false)
		{
			MusicManager.play("BGM/SystemLobby/border", 1.0f, 1);
		}
		
		_Start();

	}

	public void ShowItem()
	{
		CharPanel.gameObject.SetActive(false);
		itemPanel.Show(prizeType, CharID, itemCount);
	}

	/// <summary>
	/// Same as Show, except the lobby music is always restarted.
	/// </summary>
	public void ShowUnit ()
	{
		LetterExists = true;
		gameObject.SetActive(true);

		if (Letter != null)
		{
			GameObject obj = (GameObject)Instantiate(Resources.Load("Misc/LetterPrefab"));
			obj.transform.parent = transform;
			obj.transform.localPosition = new Vector3(0, 0, 0);
			Destroy(Letter);
			Letter = obj;
			LetterActor = obj.GetComponent<Animator>();
		}
		
		Letter.SetActive(false);
		Letter.SetActive(true);

		Partical.SetActive(false);
		LimitBreakPanel.SetActive(false);

		Button.SetActive(true);
		LetterActor.enabled = false;
		
		MusicManager.play("BGM/SystemLobby/border", 1.0f, 1);
		
	
		_Start();
	}

	public bool isBreakFull;
	/// <summary>
	/// Read only by LotteryShow, as the limit count after this reward.
	/// </summary>
	public int specifyLimitBreak = 0;

	public bool wasJoined;
	public bool canGoBack;

	/// <summary>
	/// Reveals without an envelope or a button press. A fixLimit of -1 reads the count from the
	/// owned unit, and a positive value is subtracted from the owned limit to get the pre-reveal
	/// pips. A fixLimit of 0 leaves the limit fields unchanged.
	/// </summary>
	public void QuickShow(int fixLimit = -1)
	{
		MusicManager.play("BGM/SystemLobby/border", 0.5f, 1);
		LetterExists = false;
		gameObject.SetActive(true);

		if (Letter != null)
		{
			Letter.SetActive(false);
			LetterActor.enabled = false;
		}
		
		Partical.SetActive(false);
		LimitBreakPanel.SetActive(false);
		Button.SetActive(false);
		BackButton.SetActive(false);
		Vector3 P = transform.localPosition;
		P.y = 50;
		transform.localPosition = P;
		
		if (prizeType == ObjectType.Unit)
		{
			Face.Setup(CharID, false);
			Text = Caption.Get("GetChar") + 
				   Caption.Get("title_"+CharID)
				 + " "+Caption.Get("unit_"+CharID)+"!";
		 
			ClientData.instance.SetupMasterData();
			if (ClientData.instance != null)
			{
				udo = ClientData.GetUnitData(CharID);
				Stars.star = udo.rare;
				Stars.Modify();
			}
		   
			Label.text = Text;
		}
		
		CharPanel.gameObject.SetActive(false);
		TransitionPanel.FadeIn(false, 0.35f);

		if (prizeType == ObjectType.Unit)
		{
			UnitObject ug = ClientData.instance.GetUnit(CharID);
			udo = ClientData.GetUnitData(CharID);


			RarePanel.Show(udo.rare);

			if (fixLimit == -1)
			{
				if (ug != null)
				{
					Limits.limit = ug.limit;
					MaxLvLabel.text = (udo.GetMaxLv() + Limits.limit * 5).ToString();
				}
				else
				{
					Limits.limit = 0;
				}
				// Example: an owned limit of 3 shows 2 pips and GetMaxLv() + 10. limitBreakCount
				// becomes 3, so _quickGacha raises the display to 3 pips and GetMaxLv() + 15.
				if (Limits.limit > 0)
				{
					isLimitBreak = true;
					Limits.limit--;
					limitBreakCount = ug.limit;
					MaxLvLabel.text = (udo.GetMaxLv() + Limits.limit * 5).ToString();
				}
			}
			else if (fixLimit > 0)
			{
				// Example: fixLimit 1 with an owned limit of 3 gives 2 pips and limitBreakCount 3.
				// If fixLimit exceeds the owned limit, the count goes negative, no break is
				// flagged, and the label falls back to the base max level.
				Limits.limit = ug.limit - fixLimit;
				MaxLvLabel.text = (udo.GetMaxLv() + Limits.limit * 5).ToString();
				if (Limits.limit >= 0 && fixLimit > 0)
				{
					isLimitBreak = true;
					limitBreakCount = Limits.limit + 1;
				}
				else
				{
					MaxLvLabel.text = udo.GetMaxLv().ToString();
				}
			}

			BackButton.SetActive(true);
			isClickBack = false;
			StartCoroutine(_quickGacha());
		}
		else
		{
			BackButton.SetActive(true);
			isClickBack = false;
			ShowItem();
		}
	}

		/// <summary>
		/// Asks LobbyMode for an event file for CharID at limitBreakCount. If one exists, the
		/// EventMode prefab is placed under this panel's child UICamera, loaded, and waited on. If
		/// no camera is found, the prefab is discarded and nothing plays.
		/// </summary>
		private System.Collections.IEnumerator AfterGachaEvent(){
			string filePath = LobbyMode.CheckGachaEventFile(CharID, limitBreakCount);
			
			if (!string.IsNullOrEmpty(filePath))
			{
				eventMode = (GameObject)Instantiate(Resources.Load("UI/Prefab/EventMode"));
				
				UICamera cam = GetComponentInChildren<UICamera>();
				
				if (cam == null)
				{
					if (eventMode != null)
					{
						eventMode.SetActive(false);
						Destroy(eventMode);
					}
					yield break;
				}

				eventMode.transform.parent = cam.transform;
				MiscUtilities.ResetLocalTransformation(eventMode.transform);
				
				EventMode em = eventMode.GetComponent<EventMode>();
				em.gameObject.SetActive(true);
				em.Load(filePath);


				// Unity's destroyed-object equality makes em compare equal to null once the
				// EventMode component is destroyed, which ends the wait.
				while (em != null)
				{
					yield return null;
				}
				if (eventMode != null)
				{
					eventMode.SetActive(false);
					Destroy(eventMode);
				}
			}
			
		


	}

// lottery

	bool islottery = false;

	/// <summary>
	/// Unit follows the card path. Any other type goes to itemPanel with CharID as the id and
	/// itemCount as the amount.
	/// </summary>
	public ObjectType prizeType = ObjectType.Unit;

	public int itemCount;

	/// <summary>
	/// Coroutine for lottery results. With showEnvelop it sets up a fresh spinning envelope and
	/// waits for the button; without it, the reveal starts at once. canGoBack stays false until
	/// _back completes.
	/// </summary>
	public IEnumerator LotteryShow(bool showEnvelop)
	{
		islottery = true;
		canGoBack = false;

		if (eventMode != null)
		{
			eventMode.SetActive(false);
			Destroy(eventMode);
		}
		
		MusicManager.play("BGM/SystemLobby/border", 1.0f, 1);
		
		startShowLottery = !showEnvelop;
		
		
		if (showEnvelop)
		{
			if (Letter != null)
			{
				GameObject obj = (GameObject)Instantiate(Resources.Load("Misc/LetterPrefab"));
				obj.transform.parent = transform;
				obj.transform.localPosition = new Vector3(0, 0, 0);
				Destroy(Letter);
				Letter = obj;
				LetterActor = obj.GetComponent<Animator>();
			}
			
			
			
			Letter.SetActive(false);
			Letter.SetActive(true);
			
			LetterActor.enabled = false;
			
			Button.SetActive(true);
		}
		else
		{
			if (Letter != null)
			{
				Letter.SetActive(false);
				LetterActor.enabled = false;
			}
			
			Button.SetActive(false);
		}

		LetterExists = showEnvelop;
		Partical.SetActive(false);
		BackButton.SetActive(false);
		RarePanel.gameObject.SetActive(false);
		LimitBreakPanel.SetActive(false);
		CharPanel.gameObject.SetActive(false);

		gameObject.SetActive(true);

		Vector3 P = transform.localPosition;
		P.y = 50;
		transform.localPosition = P;
		
		rot = 50;
		
		BackButton.SetActive(false);

		if (prizeType == ObjectType.Unit)
		{
			Face.Setup(CharID, false);
			Text = Caption.Get("GetChar") + 
				   Caption.Get("title_"+CharID)
				 + " "+Caption.Get("unit_"+CharID)+"!";
			
			ClientData.instance.SetupMasterData();
			udo = ClientData.GetUnitData(CharID);
			if (udo != null)
			{
				Stars.star = udo.rare;
				Stars.Modify();
			}
			
			Label.text = Text;
		}

		TransitionPanel.FadeIn(false, 0.35f);

		// Released by Gacha, which also hides the button.
		while (showEnvelop && startShowLottery == false)
		{
			yield return null;
		}

		if (prizeType == ObjectType.Unit)
		{
			// Example: specifyLimitBreak 2 with isBreakFull false starts at 1 pip and ends at 2
			// with GetMaxLv() + 10. With isBreakFull set, the pips show the value directly and
			// there is no break animation.
			if (specifyLimitBreak > 0 && isBreakFull == false)
			{
				Limits.limit = specifyLimitBreak - 1;
				isLimitBreak = true;
				limitBreakCount = specifyLimitBreak;

				
				MaxLvLabel.text = (udo.GetMaxLv() + Limits.limit * 5).ToString();
			}
			else
			{
				Limits.limit = specifyLimitBreak;
				isLimitBreak = false;
				MaxLvLabel.text = (udo.GetMaxLv() + Limits.limit * 5).ToString();
			}



			Partical.SetActive(true);
			SystemSFX.GetInstance().Play("SFX/Gacha");
			yield return new WaitForSeconds(1);

			// The spin stops and the envelope is squared up before the open animation. Clearing
			// LetterExists keeps Update from turning it afterwards.
			LetterActor.transform.localRotation = Quaternion.identity;
			rot = 0;
			yield return new WaitForSeconds(0.6f);
			LetterActor.enabled = true;
			LetterExists = false;
			SystemSFX.GetInstance().Play("SFX/Harp");
			// The extra 1.25 s lets the open animation play, and is used only when an envelope was
			// shown.
			if (showEnvelop)
			{
				yield return new WaitForSeconds(1.25f);
			}

			CharPanel.gameObject.SetActive(true);

			//音声
			CVManager.GetInstance().PlayVoice(CharID, SceneController.SpeakEvent.stage, 0);

			if (ClientData.instance != null)
			{
				if (udo == null)
				{
					udo = ClientData.GetUnitData(CharID);
				}
				if (RarePanel.Show(udo.rare))
				{
					yield return new WaitForSeconds(1.3f);
				}
			}

			// Back is enabled before the limit-break sequence, so it can be pressed while that
			// sequence plays.
			BackButton.SetActive(true);
			isClickBack = false;

					if (isLimitBreak)
					{
						SystemSFX.GetInstance().Play("SFX/logo2");
						yield return new WaitForSeconds(0.5f);
						LimitBreakPanel.SetActive(true);
						yield return new WaitForSeconds(0.5f);
						SystemSFX.GetInstance().Play("SFX/System/bell");

						Limits.limit = limitBreakCount;
						MaxLvLabel.text = (udo.GetMaxLv() + Limits.limit * 5).ToString();
					}
					else if (isBreakFull)
					{
						msg.gameObject.SetActive(true);
						msg.Show(Caption.Get("gacha_title"), Caption.Get("gacha_inGift"), null, false);
					}


		}
		else
		{
			ShowItem();
			yield return new WaitForSeconds(0.1f);
			BackButton.SetActive(true);
			isClickBack = false;
		}
	}
}

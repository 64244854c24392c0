/*
 * Toggles the lobby between the home view and the guild view, keeping LobbyMode.IsAtGuild as the
 * inverse of IsHome. Each click flips the state, swaps the caption and music, and runs a
 * transition coroutine. That coroutine fades out, waits 0.35 s, moves the camera to a random
 * preset, swaps the flying icon parents, and then fades back in.
 */
using UnityEngine;
using System.Collections;

public class SwitchGuildButton : MonoBehaviour {

	public UILabel CaptionText;
	public GameObject GuildObject;

	/// <summary>
	/// Starts true, so the lobby opens at home with the guild object hidden.
	/// </summary>
	bool IsHome = true;

	// Use this for initialization
	void Awake () {
		LobbyMode.IsAtGuild = !IsHome;
	}

	void Start () {
		LobbyMode.IsAtGuild = !IsHome;

		CaptionText.text = Caption.Get("GoGuild");
		if(GuildObject!=null) GuildObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void OnClick()
	{
		SystemSFX.GetInstance().Play ("SFX/System/ok");

		IsHome = !IsHome;
		LobbyMode.IsAtGuild = !IsHome;

		if(IsHome) {
			CaptionText.text = Caption.Get("GoGuild");
			StopCoroutine ("GoHome");
			StopCoroutine ("GoGuild");
			StartCoroutine (GoHome());
			MusicManager.play ("BGM/SystemLobby/base", 1, 1);


		} else {
			CaptionText.text = Caption.Get("GoHome");
			StopCoroutine ("GoHome");
			StopCoroutine ("GoGuild");
			StartCoroutine (GoGuild());
			MusicManager.play ("BGM/SystemLobby/adventurer_club", 1, 1);

			// tutorial
			LobbyMode.instance.TriggerTutorialEvent("EnterGuild","Tut/Guild",LobbyMode.instance.UICamera.transform);
		}
	}

	System.Collections.IEnumerator GoGuild() {
		LobbyMode.instance.Transition.Freeze(true);
		LobbyMode.instance.Transition.FadeOut(false);

		yield return new WaitForSeconds(0.35f);
		// The position and rotation arrays are read with the same random index, so each pair must
		// have the same length.
		int r = Random.Range(0,LobbyMode.instance.CameraRotationGuild.Length);
		LobbyMode.instance.MainCamera.transform.position = LobbyMode.instance.CameraPositionGuild[r];
		LobbyMode.instance.MainCamera.transform.rotation = Quaternion.Euler(LobbyMode.instance.CameraRotationGuild[r]);
		if(GuildObject != null) GuildObject.SetActive(true);
		FlyingIconObject.homeSetParent.SetActive(false);
		FlyingIconObject.guildSetParent.SetActive(true);

		// The transition stays frozen while the camera and the objects are swapped, and is
		// released before the fade-in.
		LobbyMode.instance.Transition.Freeze(false);
		LobbyMode.instance.Transition.FadeIn(false, 0.35f);
	}
	
	System.Collections.IEnumerator GoHome() {
		LobbyMode.instance.Transition.Freeze(true);
		LobbyMode.instance.Transition.FadeOut(false);
		
		yield return new WaitForSeconds(0.35f);
		int r = Random.Range(0,LobbyMode.instance.CameraPositionBase.Length);
		LobbyMode.instance.MainCamera.transform.position = LobbyMode.instance.CameraPositionBase[r];
		LobbyMode.instance.MainCamera.transform.rotation = Quaternion.Euler(LobbyMode.instance.CameraRotationBase[r]);
		if(GuildObject != null) GuildObject.SetActive(false);
		FlyingIconObject.guildSetParent.SetActive(false);
		FlyingIconObject.homeSetParent.SetActive(true);

		LobbyMode.instance.Transition.Freeze(false);
		LobbyMode.instance.Transition.FadeIn(false,0.35f);
	}
}

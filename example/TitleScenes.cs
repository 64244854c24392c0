// The start and title scenes: "Init" (InitMode) and "Op"/"Title" (TitleMode).
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static class TitleScenes
{
	// the avatar prefabs hold two components, so they get a provider of their own
	public static void Register()
	{
		Func<string, Type, Object> next = Host.PrefabProvider;
		Host.PrefabProvider = (path, type) => path.StartsWith("Unit/_builtin/AvatarUnit_") ? Avatar(path) : next(path, type);
	}

	// the avatar model: its animations and its looks
	static GameObject Avatar(string path)
	{
		GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
		go.AddComponent<Animation>();
		go.AddComponent<AvatarConfig>();
		return go;
	}

	public static void Init()
	{
		SceneBuilder b = Scenes.Builder(typeof(InitMode), typeof(ButtonSFX));
		InitMode m = b.Find<InitMode>();
		b.Done(() => m.msgBox.gameObject.SetActive(false));
	}

	public static void Title()
	{
		SceneBuilder b = Scenes.Builder(typeof(TitleMode), typeof(ButtonSFX));
		TitleMode t = b.Find<TitleMode>();
		b.Done(() => {
			// hidden until shown; the avatars are loaded by the code; the typed name shows in the name label
			t.MyUnitMale = t.MyUnitFemale = null;
			foreach (Component c in new Component[] { t.MessageBox, t.serverRes, t.LoadingPanel, t.TreatyPanel, t.invitePanel, t.TransferPanel, t.BetaCodePanel })
				c.gameObject.SetActive(false);
			t.SelectGender.SetActive(false);
			t.CharGenUI.SetActive(false);
			t.LoadingPanel.gameObject.AddComponent<UIPanel>();
			t.nameInput.label = t.NameLabel;
			Input(t.TransferPanel, t.TransferInputLabel);
			Input(t.BetaCodePanel, t.BetaCodeLabel);
			Input(t.invitePanel, t.inviteCodeLabel);
		});
	}

	// a text field on the panel that types into the label the code reads
	static void Input(Component panel, UILabel label)
	{
		GameObject go = new GameObject(label.name.Replace("Label", ""));
		go.transform.parent = panel.transform;
		go.AddComponent<UIInput>().label = label;
	}
}

// The scene table that Unity's build settings would hold: which root components each scene that the
// code loads has, by the index or name that the code passes to Application.LoadLevel. Each group of
// scenes is composed in its own file (TitleScenes, Lobby*, StageScene).
using System;
using UnityEngine;

public static class Scenes
{
	public static void Register()
	{
		Host.PrefabProvider = Prefabs.Provide;
		Prefabs.With[typeof(EventMode)] = new[] { typeof(UIPanel) };
		TitleScenes.Register();
		LobbyCore.Register();
		LobbyUnits.Register();
		LobbyShop.Register();
		LobbyQuest.Register();
		LobbyRaid.Register();
		StageScene.Register();
		Host.AddScene(0, "Logo", () => Build(typeof(LogoAni)));
		Host.AddScene(1, "Init", TitleScenes.Init);
		Host.AddScene(2, "Op", TitleScenes.Title);
		Host.AddScene(3, "Title", TitleScenes.Title);
		Host.AddScene(4, "UISystem", () => Lobby.Build(Builder(typeof(UIFrameManager), typeof(BaseLobbyMode), typeof(ButtonSFX))));
		Host.AddScene(5, "Base", LobbyCore.Base);
		Host.AddScene(6, "Stage", StageScene.Stage);
		Host.AddScene(7, "BattleResult", StageScene.BattleResult);
		Host.AddScene(8, "Gacha", LobbyShop.Gacha);
		Host.AddScene(9, "Team", LobbyUnits.Team);
		Host.AddScene(10, "State/Team", LobbyUnits.Team);
		Host.AddScene(11, "Preview", StageScene.Preview);
	}

	public static SceneBuilder Builder(params Type[] roots)
	{
		SceneBuilder b = new SceneBuilder();
		foreach (Type t in roots)
			b.Add(t);
		return b;
	}

	public static void Build(params Type[] roots)
	{
		Builder(roots).Done();
	}
}

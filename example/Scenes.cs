// The scene table that Unity's build settings would hold: which root components each scene that the
// code loads has, by the index or name that the code passes to Application.LoadLevel.
using System;
using UnityEngine;

public static class Scenes
{
	public static void Register()
	{
		Host.PrefabProvider = Prefabs.Provide;
		Host.AddScene(0, "Logo", () => Build(typeof(LogoAni)));
		Host.AddScene(1, "Init", () => Build(typeof(InitMode), typeof(ButtonSFX)));
		Host.AddScene(2, "Op", () => Build(typeof(TitleMode), typeof(ButtonSFX)));
		Host.AddScene(3, "Title", () => Build(typeof(TitleMode), typeof(ButtonSFX)));
		Host.AddScene(4, "UISystem", () => Lobby.Build(Builder(typeof(UIFrameManager), typeof(BaseLobbyMode), typeof(ButtonSFX))));
		Host.AddScene(5, "Base", () => Build(typeof(LobbyMode), typeof(ButtonSFX)));
		Host.AddScene(6, "Stage", () => Build(typeof(StageMode), typeof(SceneController), typeof(StageInputHandler), typeof(MultiplayController),
			typeof(MapContainer), typeof(TableCreator), typeof(PanelInfomation), typeof(StageClearPanel), typeof(BattlePanel), typeof(ActionList),
			typeof(SkillBoard), typeof(SkillSelector), typeof(UIPSkillPanel), typeof(QuestMenu), typeof(LineScript), typeof(ButtonSFX)));
		Host.AddScene(7, "BattleResult", () => Build(typeof(UIBattleResult)));
		Host.AddScene(8, "Gacha", () => Build(typeof(UIGacha)));
		Host.AddScene(9, "Team", () => Build(typeof(TeamMode), typeof(ButtonSFX)));
		Host.AddScene(10, "State/Team", () => Build(typeof(TeamMode), typeof(ButtonSFX)));
	}

	static SceneBuilder Builder(params Type[] roots)
	{
		SceneBuilder b = new SceneBuilder();
		foreach (Type t in roots)
			b.Add(t);
		return b;
	}

	static void Build(params Type[] roots)
	{
		Builder(roots).Done();
	}
}

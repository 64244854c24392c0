// The battle: "Stage" and the additive "BattleResult".
using System;
using UnityEngine;

public static class StageScene
{
	// prefab paths whose component is not named by their last segment
	public static void Register()
	{
	}

	public static void Stage()
	{
		Scenes.Build(typeof(StageMode), typeof(SceneController), typeof(StageInputHandler), typeof(MultiplayController),
			typeof(MapContainer), typeof(TableCreator), typeof(PanelInfomation), typeof(StageClearPanel), typeof(BattlePanel), typeof(ActionList),
			typeof(SkillBoard), typeof(SkillSelector), typeof(UIPSkillPanel), typeof(QuestMenu), typeof(LineScript), typeof(ButtonSFX));
	}

	public static void BattleResult() { Scenes.Build(typeof(UIBattleResult)); }
}

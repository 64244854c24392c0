// The battle: "Stage" and the additive "BattleResult".
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static class StageScene
{
	// prefab paths whose component is not named by their last segment
	public static void Register()
	{
		Prefabs.ByPath["FX/TeamRing"] = typeof(FXMarker);
		Prefabs.ByPath["UI/BattleResult"] = typeof(DamageDisplay);
		Prefabs.ByPath["UI/Prefab/NewUI/UnitBattleThumb"] = typeof(BattleThumbnail);
		Prefabs.ByPath["UI/prefab/ui2/PSkillActiveHit"] = typeof(TipsHintBox);
		Prefabs.ByPath["UIBattleRewardObject.UnitPrefab"] = typeof(UnitsCard);
		Prefabs.ByPath["UIBattleRewardObject.SkillPrefab"] = typeof(StuffsCard);
		Prefabs.ByPath["UIBattleRewardObject.ItemPrefab"] = typeof(ItemCard);
		Prefabs.ByPath["BuffViewPanel.buffPrefab"] = typeof(BuffViewItem);
		Func<string, Type, Object> next = Host.PrefabProvider;
		Host.PrefabProvider = (path, type) => {
			if (path.StartsWith("Cutscene/"))
				return Effect(path, typeof(CutsceneAction));
			if (path.StartsWith("FX/Skill/Song"))
				return Song(path);
			if (path.StartsWith("FX/") && !Prefabs.ByPath.ContainsKey(path))
				return Effect(path, typeof(FXCallback));
			Object o = next(path, type);
			// the ring is drawn in its team's colour; the story and a passive skill's box fade in as panels
			if (path == "FX/TeamRing")
				Need<MeshRenderer>((GameObject)o);
			if (path == "UI/Prefab/EventMode" || path == "UI/prefab/ui2/PSkillActiveHit")
				Need<UIPanel>((GameObject)o);
			// a thumbnail starts unselected, its glow hidden
			if (path == "UI/Prefab/NewUI/UnitBattleThumb")
			{
				Need<UIDragScrollView>((GameObject)o);
				((GameObject)o).GetComponent<BattleThumbnail>().glow.gameObject.SetActive(false);
			}
			return o;
		};
	}

	// skill effects and cutscenes: they strike, run their time and remove themselves
	static GameObject Effect(string path, Type component)
	{
		GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
		go.AddComponent(component);
		return go;
	}

	// a song's or buff's aura: its particles (sound wave and glow) last until it is closed
	static GameObject Song(string path)
	{
		GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
		for (int i = 0; i < 2; i++)
			new GameObject("Particle" + i).AddComponent<ParticleSystem>().transform.parent = go.transform;
		return go;
	}

	public static void Stage()
	{
		SceneBuilder b = Scenes.Builder(typeof(StageMode), typeof(SceneController), typeof(StageInputHandler), typeof(TrashMan),
			typeof(MapContainer), typeof(TableCreator), typeof(PanelInfomation), typeof(BattlePanel), typeof(ActionList),
			typeof(SkillBoard), typeof(SkillSelector), typeof(UIPSkillPanel), typeof(LineScript), typeof(TotalComboPanel), typeof(ButtonSFX));
		StageMode sm = b.Find<StageMode>();
		StageClearPanel clear = b.AddUnder<StageClearPanel>(sm, "StageClearPanel");
		QuestMenu menu = b.AddUnder<QuestMenu>(sm, "UIMenuObject");
		BuffViewPanel buffView = b.AddUnder<BuffViewPanel>(sm, "UIBuffViewObject");
		b.Done(() => {
			// the editor's layout: popups start hidden, panels that fade have a UIPanel, cameras a Camera
			sm.UIMenuObject = Hidden(Need<UIPanel>(menu).gameObject);
			sm.UIBuffViewObject = Hidden(Need<UIPanel>(buffView).gameObject);
			sm.UIBuffRelationObject = Hidden(Need<UIPanel>(sm.UIBuffRelationObject).gameObject);
			Hidden(clear.gameObject);
			Hidden(clear.stageFailWindow);
			Hidden(sm.addFriendPanel.gameObject);
			Object.DestroyImmediate(sm.addFriendPanel.Parent.gameObject);
			Hidden(Need<UIPanel>(sm.Tips).gameObject);
			Need<Camera>(b.Find<AutoCamara>());
			Need<UIPanel>(b.Find<SkillBoard>());
			LineScript line = b.Find<LineScript>();
			Need<Animation>(line.faceObj).clip = new AnimationClip();
			// the UI root holds the UI camera alone, with the 2D parts under it
			sm.UIParent.transform.parent = sm.StageUI.transform;
			Need<Camera>(sm.UIParent);
			Need<UICamera>(sm.UIParent);
			menu.challengeCondText = new[] { b.AddUnder<UILabel>(menu, "challenge1"), b.AddUnder<UILabel>(menu, "challenge2") };
			PanelInfomation info = b.Find<PanelInfomation>();
			// the turn banner: its caption sits in the object that shows it
			info.ChangeTurnCaption.transform.parent = new GameObject("TurnBanner").transform;
			info.ChangeTurnCaption.transform.parent.parent = info.transform;
			Need<UIPanel>(info.pSkillActiveHit1);
			Need<UIPanel>(info.pSkillActiveHit2);
			info.chestSprites = new[] { b.AddUnder<UISprite>(info, "chest1"), b.AddUnder<UISprite>(info, "chest2"), b.AddUnder<UISprite>(info, "chest3") };
			// a buff's icon on the unit panel: a sprite with its stack count, a hidden template that the panel copies
			BattlePanel panel = b.Find<BattlePanel>();
			b.AddUnder<UILabel>(Need<UISprite>(panel.StatusIcon), "Count");
			Hidden(panel.StatusIcon);
			// the bar of the player's unit thumbnails: a grid in a scroll view
			BattleThumbnail.parent = b.AddUnder<UIGrid>(b.AddUnder<UIScrollView>(info, "ThumbnailView"), "ThumbnailGrid").transform;
		});
	}

	// the model and skill preview, a dev scene that no code loads: the model root (it clears its placeholder
	// model before the viewer shows the first), the viewer, the unit and skill panels, the orbiting camera;
	// the hero models are loaded by the code
	public static void Preview()
	{
		Prefabs.With[typeof(CameraMovement)] = new[] { typeof(Camera) };
		Prefabs.ByPath["SkillPreviewPanel.skillCardPrefab"] = typeof(MP_SkillCard);
		SceneBuilder b = Scenes.Builder(typeof(ModelRoot), typeof(PreviewMode), typeof(ChangeUnitPanel), typeof(CameraMovement), typeof(SkillPreviewPanel));
		ModelRoot root = b.Find<ModelRoot>();
		b.Done(() => root.myUnit = root.myUnitMale = root.myUnitFemale = null);
	}

	public static void BattleResult()
	{
		SceneBuilder b = new SceneBuilder();
		UIBattleResult r = b.Add<UIBattleResult>("UIBattleResultScene");
		// a teammate's panel sits in its exp card
		for (int i = 1; i <= 4; i++)
			b.AddUnder<UIPanel>(b.AddUnder<UIAddExpCard>(r, "ExpCard" + i), "Teammate" + i);
		b.Done(() => {
			// a card's thumbnail is in no page
			foreach (UIAddExpCard card in b.All<UIAddExpCard>())
				Object.DestroyImmediate(card.unitThumb.parent.gameObject);
			// the screen's intro: its whoops, then the items
			AnimationClip intro = new AnimationClip { name = "BattleResultIntro", length = 1f };
			intro.AddEvent(new AnimationEvent { time = 0.3f, functionName = "WhoopCB" });
			intro.AddEvent(new AnimationEvent { time = 0.6f, functionName = "WhoopCB2" });
			intro.AddEvent(new AnimationEvent { time = 1f, functionName = "ShowItem" });
			r.gameObject.AddComponent<Animation>().clip = intro;
			r.ProgressRewardDesc = new[] { b.AddUnder<UILabel>(r, "Desc1"), b.AddUnder<UILabel>(r, "Desc2"), b.AddUnder<UILabel>(r, "Desc3") };
			// the level bonus and the turn bonus
			r.bonusRewardLabel = new[] { b.AddUnder<UILabel>(r, "LevelBonus"), b.AddUnder<UILabel>(r, "TurnBonus") };
			r.bonusRewardObject = new[] { Reward(r, "LevelBonusReward"), Reward(r, "TurnBonusReward") };
			// a line per opened chest, as many as the battle's chest sprites
			r.LabelPickedItem = new[] { b.AddUnder<UILabel>(r, "PickedItem1"), b.AddUnder<UILabel>(r, "PickedItem2"), b.AddUnder<UILabel>(r, "PickedItem3") };
		});
	}

	// a reward slot: its icons are its own parts
	static UIBattleRewardObject Reward(Component parent, string name)
	{
		SceneBuilder s = new SceneBuilder();
		UIBattleRewardObject o = s.Add<UIBattleRewardObject>(name);
		s.Done(() => o.transform.parent = parent.transform);
		return o;
	}

	static T Need<T>(Component c) where T : Component { return Need<T>(c.gameObject); }

	static T Need<T>(GameObject go) where T : Component { return go.GetComponent<T>() ?? go.AddComponent<T>(); }

	static GameObject Hidden(GameObject go)
	{
		go.SetActive(false);
		return go;
	}
}

/*
 * Floating bar shown over a battle unit. Start sets its look once from the owner; LateUpdate then
 * tracks the owner's screen position, shows HP, and runs SetupInfo and SetupComboInfo each frame.
 * Those two methods read the shared input handler and scene controller to show a hit/heal estimate
 * or a combo marker while a skill target is being chosen. Both cache what they last showed and
 * redo the work only when the focus or target changes.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

public class UnitPanel : MonoBehaviour {

	public UILabel Name;
	public Unit		Owner;
	public Camera	Camera;

	// Skill ActivePart
	public UILabel		LabelInfo;
	
	// Combo State
	public UISprite		Bar;
	public UISprite		Orb;
	public UISprite		comboSprite;
	
	public UIProgressBar ProgessBar;
	
	/// <summary>
	/// Together with focusedUnit, caches the skill whose estimate is on LabelInfo, so SetupInfo
	/// does not recompute it every frame.
	/// </summary>
	public int focusedSkillID = -1;
	public Unit	focusedUnit;
	/// <summary>
	/// Last confirm-state flag and target cell seen by SetupComboInfo; a change to either triggers
	/// a recheck.
	/// </summary>
	bool possibleComboInfo = false;
	Grid lastTarget = null;

	/// <summary>
	/// Shared by all panels and fetched once by the first panel to start.
	/// </summary>
	static StageInputHandler sih = null;
	static SceneController sc = null;

	public void SetName(string s) {
		this.Name.text = s;
	}	

	/// <summary>
	/// Scratch result object that is passed to the element and terrain probes, which take a
	/// BattleInfo argument.
	/// </summary>
	static BattleLogic.BattleInfo dummyInfo = new BattleLogic.BattleInfo();

	void Start() {
		
		gameObject.transform.localScale = new Vector3(1f, 1f, 1f);

		if (sih == null) { sih = StageInputHandler.GetInstance(); }
		if (sc == null) { sc = SceneController.GetInstance(); }
		
		// Without an owner the method returns early, leaving the name and info labels as they
		// were.
		if (Owner != null) {
			if (Owner.GetFaction() != Unit.Faction.Player) {
				// Enemy Bar
				Bar.color = new Color (0.7f, 0.13f, 0.13f);
			}
			
			
			// Maps the owner's element to one orb sprite; an element not listed leaves the sprite
			// unchanged.
			if (Owner.unitElement == Unit.Element.None) {
				Orb.spriteName = "orb_0";
			} 
			if (Owner.unitElement == Unit.Element.Wind) {
				Orb.spriteName = "orb_1";
			}
			if (Owner.unitElement == Unit.Element.Water) {
				Orb.spriteName = "orb_2";
			}
			if (Owner.unitElement == Unit.Element.Fire) {
				Orb.spriteName = "orb_3";
			}
			if (Owner.unitElement == Unit.Element.Light) {
				Orb.spriteName = "orb_4";
			}
			if (Owner.unitElement == Unit.Element.Earth) {
				Orb.spriteName = "orb_5";
			}
			if (Owner.unitElement == Unit.Element.Darkness) {
				Orb.spriteName = "orb_6";
			}
		}
		else {
			return;
		}
		
		AvatarObject avatar = null;

		// Setup Name
		Name.text = string.Empty;

		// The name comes from a co-op avatar looked up by the owner's UID (skipped for AI-owned or
		// AI-controlled units), or from the ally avatar cache for a borrowed unit outside co-op;
		// otherwise the label stays empty and is hidden.
		if (sc.IsCoOp && !Owner.ownerUID.Equals("AI") && !Owner.aiTakeOver)
			avatar = sc.GetCoOpAvatarObjWithUID(Owner.ownerUID);
		else if (!sc.IsCoOp && Owner.isBorrowed)
			avatar = ClientData.instance.allyAvatarCache;

		if (avatar != null) {
			Name.text = avatar.name;
		}

		if (string.IsNullOrEmpty(Name.text)) {
			Name.gameObject.SetActive(false);
		}

		// Skill Activename
		LabelInfo.gameObject.SetActive(false);
		comboSprite.gameObject.SetActive(false);
	}
	
	void LateUpdate() {
		// Unity's null check is also true for a destroyed owner, so the panel removes itself along
		// with the owner.
		if (Owner == null) {
			GameObject.Destroy(gameObject);
			return;
		}

		if (!Owner.gameObject.activeSelf) {
			// Once inactive, this object no longer gets LateUpdate, so it stays hidden until
			// something else reactivates it.
			gameObject.SetActive(false);
			return;
		}

		if (Camera == null || UICamera.currentCamera == null)
			return;
		

		// Projects the owner to screen space with the battle camera, then back into the UI
		// camera's world, and moves the bar 0.095 world units below that point.
		Vector3 pos = Camera.WorldToScreenPoint(Owner.transform.position);
		pos.z = 0;

		Vector3 offset = UICamera.currentCamera.ScreenToWorldPoint(pos);


		gameObject.transform.position = new Vector3(offset.x, offset.y - 0.095f, pos.z);

        // E.g. 30 HP of 120 fills the bar to 0.25.
        float ratio = (float)Owner.HP / (float)Owner.MaxHP;
        ProgessBar.value = ratio;

        SetupInfo();
		SetupComboInfo();
	}
	
	/// <summary>
	/// Shows the estimate only while a skill target is being chosen or confirmed and the focused
	/// unit and skill suit this owner.
	/// </summary>
	void SetupInfo() {
		// 「going to use skill」
		bool activeState = sih.GetCurrentState() == StageInputHandler.StageInputStates.SelectSkillTargetState;
		bool initiateState = sih.GetCurrentState() == StageInputHandler.StageInputStates.ConfirmTargetState;
		
		bool disable = sc.gameState.CurrentSkill == null || (!activeState && !initiateState)||
			sih.FocusedUnit == null;

		Skill focusedSkill = null;
		if (!disable) {
			focusedSkill = sc.gameState.CurrentSkill.skill;
			// Songs never show it; damage skills show it only on units not friendly to the focused
			// unit, heal skills only on friendly ones, and any other usage never shows it.
			disable |= focusedSkill.IsSong;
			if (Skill.UsageDamage( focusedSkill.usage )) {
				disable |= sih.FocusedUnit.IsFriendly(Owner);
			} else if (Skill.UsageHeal( focusedSkill.usage  )) {
				disable |= !sih.FocusedUnit.IsFriendly(Owner);
			} else {
				disable = true;
			}

			if ( !disable ) {
				// In the confirm state the owner must be on an effect cell; while selecting, a
				// skill or effect cell is also accepted. A missing grid skips this check.
				Grid g = MapContainer.GetInstance().GetGrid( Owner.gridPos );
				if ( g != null ) {
					if ( initiateState ) {
						disable = g.FXGridState != Grid.FXState.EffectCell;
					} else {
						disable = g.FXGridState != Grid.FXState.SkillCell && g.FXGridState != Grid.FXState.EffectCell;
					}
				}
			}
		}
		
		if (disable) {
			// Clearing focusedUnit makes the next enabled frame rebuild the label even when the
			// skill is the same.
			focusedUnit = null;
			LabelInfo.gameObject.SetActive(false);			
			return;
		}

		if (focusedUnit == sih.FocusedUnit && focusedSkillID == sc.gameState.CurrentSkill.skill.id) {
			return;
		}

		focusedUnit = sih.FocusedUnit;
		focusedSkillID = focusedSkill.id;

		if (sc.gameState.CurrentState == GameState.State.SelectActionTarget) {
			// Element Indicator 
			LabelInfo.gameObject.SetActive(true);
			LabelInfo.text = string.Empty;
			
			string outputText = string.Empty;

			// A ratio above 1.02 adds a bonus line and below 0.98 a penalty line, each in its own
			// color; between them nothing is added. Terrain uses the same bounds.
			float ElementRate = BattleLogic.ProbeElementBonus(sih.FocusedUnit, Owner, focusedSkill, dummyInfo);
			if (ElementRate > 1.02f) {
				outputText = string.Concat("[FFFF33]", Caption.Get("unit_panel_element_1"), "[-]");
			} else if (ElementRate < 0.98f) {
				outputText = string.Concat("[FF3333]", Caption.Get("unit_panel_element_2"), "[-]");
			}

			ElementRate = BattleLogic.ProbeTerrainBonus(sih.FocusedUnit, Owner, focusedSkill, dummyInfo);
			if (ElementRate > 1.02f) {
				if (!string.IsNullOrEmpty(outputText)) { outputText += "\n"; }

				outputText += string.Concat("[FFFF33]", Caption.Get("unit_panel_terrain_1"), "[-]");
			} else if (ElementRate < 0.98f) {
				if (!string.IsNullOrEmpty(outputText)) { outputText += "\n"; }
				
				outputText += string.Concat("[FF3333]", Caption.Get("unit_panel_terrain_2"), "[-]");
			}

			if (!string.IsNullOrEmpty(outputText)) { outputText += "\n"; }
			// E.g. a probe value of 850 gives (1000 - 850) / 10 = 15; integer division drops the
			// remainder, and the clamp turns 1200 (giving -20) into 0.
			int evasionProb = (1000 - BattleLogic.ProbeEvasion(sih.FocusedUnit, Owner, focusedSkill)) / 10;
			evasionProb = Mathf.Clamp(evasionProb, 0, 100);

			// Skill estimation results
			BattleLogic.BattleInfo	battleInfo;
			int probeValue = BattleLogic.ProbeResultValue(sih.FocusedUnit, Owner, focusedSkill, out battleInfo);
			
			// Heal results show only the value; damage, life-steal and sudden-death results also
			// show the evasion figure; any other result adds nothing.
			if (battleInfo.Result == BattleLogic.BattleInfo.BattleResult.Heal) {
				outputText += string.Format("回復 {0}", probeValue);
			}
			else if (battleInfo.Result == BattleLogic.BattleInfo.BattleResult.Damage ||
					 battleInfo.Result == BattleLogic.BattleInfo.BattleResult.LifeSteal ||
					 battleInfo.Result == BattleLogic.BattleInfo.BattleResult.SuddenDeath) {
				outputText += string.Format("傷害 {0}\n迴避 {1}%", probeValue, evasionProb);
			}
			
			LabelInfo.text = outputText;
		} else {
			LabelInfo.gameObject.SetActive(false);	
		}

	}

	/// <summary>
	/// Shows the combo marker when, in the confirm state, the targeted cell is in the effect area
	/// and moving the focused unit there would let this friendly, comboable owner join a combo.
	/// </summary>
	void SetupComboInfo() {
		// 次の移動先がターゲットかどうか確認するよ
		bool possibleComboGrid = sih.GetCurrentState() == StageInputHandler.StageInputStates.ConfirmTargetState;

		// 変わらない時なら何も処理しない 意味ないね
		if (possibleComboInfo == possibleComboGrid && lastTarget == sih.TargetedCell) {
			return;
		}

		lastTarget = sih.TargetedCell;
		possibleComboInfo = possibleComboGrid;

		// Hidden first, so any failed check below leaves the marker off until the state or target
		// changes again.
		comboSprite.gameObject.SetActive(false);

		// そもそもターゲットが範囲に含まれていない
		if (lastTarget != null && lastTarget.FXGridState != Grid.FXState.EffectCell)
			return;
		
		// コンボ確認取りたくないや
		if (!possibleComboInfo)
			return;

		// スキル使ってない
		if (sc.gameState.CurrentSkill == null)
			return;

		// コンボ付かないスキル
		if (!sc.gameState.CurrentSkill.skill.CanTriggerCombo)
			return;

		// 自分と同じ
		if (sih.FocusedUnit == Owner || sih.FocusedUnit == null)
			return;

		// そもそも表示されてる人がコンボ付く人じゃないんです
		if (!Owner.IsComboable)
			return;

		// 自分と違うんです
		if (!sih.FocusedUnit.IsFriendly(Owner))
			return;

		// そもそも相手が範囲にいない..
		if (sih.FocusedUnit.ComboTrigger == null || sih.TargetedCell == null)
			return;
		
		// The combo check takes the target cell's position by reference; a result of 0 means no
		// combo.
		if (ActionCutscene.ComboTriggered(Owner, ref sih.TargetedCell.pos) == 0)
			return;		

		comboSprite.gameObject.SetActive(true);
		return;
	}
}

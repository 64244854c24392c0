/*
 * Models one battle piece on a grid map as a Unity component. It holds base stats, equipped
 * skills, buffs and passive effects, and rebuilds each effective stat on every read by layering
 * buffs, a running song and passive skills over the base value. Start loads class audio and
 * animations, builds the skill list and fills base stats from unit data, so stat reads before
 * Start see only field defaults. A turn flows from PopActions, which fills the static
 * action-button list, through Move and MoveCoroutine along an A* path, then UseSkill and
 * ActionCoroutine for the chosen skill, with Wounding and Death applying results to targets. Most
 * steps read and write the SceneController singleton's game state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

/// <summary>
/// Start makes the required Rigidbody kinematic and turns off gravity, so the physics engine never
/// moves the unit; all motion comes from code and tweens.
/// </summary>
[RequireComponent (typeof(Rigidbody))]
public class Unit : MonoBehaviour
{
	/// <summary>
	/// ConvertToFaction only ever yields Player, Neutral or Enemy from a team number; Invalid is
	/// never produced by it.
	/// </summary>
	public enum Faction
	{
		Player,
		Neutral,
		Enemy,
		Invalid,
	};

	public enum Type
	{
		None,
		Infanter,
		Lancer,
		Knight,
		Mage,
		Archer,
	};

	/// <summary>
	/// All and None sit outside the elemental values; the UnitElement getter swaps Earth with Fire
	/// and Water with Wind under a reverse buff and leaves Light and Darkness alone.
	/// </summary>
	public enum Element
	{
		All = -1,
		None = 0,
		Light,
		Darkness,
		Earth,
		Water,
		Fire,
		Wind
	};

	/// <summary>
	/// Because All is -1, HP starts at 0 and Max equals 11, the count of real properties from HP
	/// through MagicPower. GetProperty and GetRowProperty return -1 for All and Max.
	/// </summary>
	public enum Property
	{
		All = -1,
		HP,
		MaxHP,
		MOV,
		Attack,
		Deffence,
		HitRate,
		Dodge,
		Critical,
		Counter,
		Block,
		MagicPower,
		Max
	};

	/// <summary>
	/// Bit flags combined by GetAttitudeFlags: Self 1, Friendly 2, Hostile 4, Neutral 8, and All 15
	/// is the four ORed together; Ignore is 0, no bits set.
	/// </summary>
	public enum Attitude
	{
		Ignore,
		Self = 1,
		Friendly = 2,
		Hostile = 4,
		Neutral = 8,
		All = 15,
	};

	/// <summary>
	/// Pairs a skill with its remaining use count. A count of -2 marks a skill that is used without
	/// consumption: ConsumeSkill returns true without decrementing it, and Start gives every fixed
	/// skill this count.
	/// </summary>
	public class EquipSkill
	{
		public Skill skill;
		public ObscuredInt Num;

		public EquipSkill()
		{
			skill = null;
			Num = 0;
		}

		public EquipSkill(int id, int count)
		{
			skill = Skill.GetSkill(id);
			Num = count;
		}

		/// <summary>
		/// True for a positive count or the -2 marker; 0, -1 and any other negative count are
		/// unavailable.
		/// </summary>
		public bool IsAvailable
		{
			get
			{
				return Num > 0 || Num == -2;
			}
		}
	};

	/// <summary>
	/// Filled lazily by the IsActived setter from the first SkinnedMeshRenderer in the children;
	/// the new modifier hides the inherited Component.renderer member.
	/// </summary>
	private new SkinnedMeshRenderer renderer;
	public EquipSkill defAtkSkill;
	private FXMarker fxMarker;

	private ObscuredBool isActived = false;
	/// <summary>
	/// Index used to identify this unit inside the baked stage commands for activation, moves and
	/// skills.
	/// </summary>
	public int initIdx = -1;
	public int multiPlayDataIdx = -1;

	public int UnitID = -1, Lv = 1;
	/// <summary>
	/// Awake overwrites HP with -1, and initUnitValue treats any negative HP as a request to fill
	/// it to MaxHP, so an HP assigned between Awake and Start is kept.
	/// </summary>
	public ObscuredInt HP = 15, MaxHP = 15;
	public int Team;

	private float height = 1.0f;

	/// <summary>
	/// Returns the stored height regardless of HP, unlike Height.
	/// </summary>
	public float rawHeight
	{
		get
		{
			return height;
		}
	}

	/// <summary>
	/// Meant for props: logs a warning for non-props but still answers. Returns 0 once HP is 0 or
	/// below, so a destroyed prop stops adding height.
	/// </summary>
	public float Height
	{
		get
		{
			if (!isProp)
			{
				Debug.LogWarning("Getting height of non-prop unit!!");
			}
			if (HP > 0)
			{
				return height;
			}
			else
			{
				return 0;
			}
		}
		set
		{
			height = value;
		}
	}

	/// <summary>
	/// A darkened tint and half global lighting mark an activated unit; white and full lighting are
	/// applied when the flag is cleared.
	/// </summary>
	private static Color activatedColor = new Color(0.35f, 0.35f, 0.35f);
	private static Color inactiveColor = Color.white;

	private static float activatedGA = 0.5f;
	private static float inactiveGA = 1.0f;
	/// <summary>
	/// Animation speed for movement; waitingTimeFactor is its inverse, 1 / 1.75 ≈ 0.571, so a 0.42
	/// s base delay becomes about 0.24 s.
	/// </summary>
	public static float moveTimeScale = 1.75f;
	/// <summary>
	/// PushBackActionButton refuses to add a button once the shared list holds this many.
	/// </summary>
	public static int actionButtonCountMax = 7;
	public static bool fireUnitClick = false;

	/// <summary>
	/// The parameter is ignored; the signature matches the message box callback used in
	/// CheckingWinLoseCondition. Runs the turn-over check and the win/lose check, then unfreezes
	/// the table that the chest pickup may have frozen.
	/// </summary>
	public static void CheckEveryThing(GameObject go)
	{
		SceneController.GetInstance().panelInfo.actionList.CheckTurnOver();
		SceneController.GetInstance().CheckWinLoseCondition();
		TableCreator.Freeze(false);
	}

	/// <summary>
	/// When the unit stands on a chest cell that has no prop on it, input is frozen and a pickup
	/// effect is spawned at the unit. A player unit takes the next chest item and runs the checks
	/// at once; any other faction shows a lost-item message whose close callback runs the checks.
	/// Off a chest, the checks run immediately. Every branch ends in CheckEveryThing, which
	/// unfreezes.
	/// </summary>
	private void CheckingWinLoseCondition()
	{
		var sc = SceneController.GetInstance();

		if (sc.CheckChest(gridPos.X, gridPos.Y) && sc.GetProp(gridPos) == null)
		{
			TableCreator.Freeze(true);

			var fx = Instantiate(sc.GetVFXPrefab("FX/GetItem"), Vector3.zero, Quaternion.identity) as GameObject;
			fx.transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z);

			if (GetFaction() == Faction.Player)
			{
				var sb = new System.Text.StringBuilder();
				// The item comes from the static opened-chest counter, not the cell: the first
				// chest picked this stage uses entry 0, the second entry 1, so pickup order
				// decides which item is awarded.
				var item = ClientData.instance.stageCache.chest[QuestPassData.OpenedChest];
				
				int rarity = item.GetRarity();

				sc.panelInfo.AddChest(QuestPassData.OpenedChest, rarity);
				// Advanced after the panel entry is added, so the panel receives the index of the
				// chest just opened.
				++QuestPassData.OpenedChest;

				CheckEveryThing(null);
			}
			else
			{
				StageMode.instance.MsgBox.Show(Caption.Get("LostItemInBattleCaption"), Caption.Get("LostItemInBattle"), CheckEveryThing, false);
			}
		}
		else
		{
			CheckEveryThing(null);
		}
	}

	/// <summary>
	/// Applies the tint to the cached renderer and passes the lighting value to the avatar config
	/// and to every avatar body, head slot and weapon slot found in the children. The renderer must
	/// already be cached; only the IsActived setter calls this, after its null check.
	/// </summary>
	private void SetColorAndGA(Color c, float ga)
	{
		renderer.material.color = c;

		var avat = GetComponent<AvatarConfig>();
		if (avat != null)
		{
			avat.SetGlobalLighting(ga);
		}
		AvatarBody[] AvatarBodies = this.GetComponentsInChildren<AvatarBody>();
		if (AvatarBodies != null)
		{
			foreach (AvatarBody avatarbody in AvatarBodies)
			{
				avatarbody.SetGA(ga);
			}
		}

		HeadSlot HeadSlot = this.GetComponentInChildren<HeadSlot>();
		if (HeadSlot != null)
		{
			HeadSlot.SetGA(ga);
		}

		var WeaponSlots = this.GetComponentsInChildren<WeaponSlot>();
		foreach (WeaponSlot weaponslot in WeaponSlots)
		{
			weaponslot.SetGA(ga);
		}
	}

	public bool IsActived
	{
		get
		{
			return isActived;
		}
		set
		{
			// Returns early when the value is unchanged or the object is inactive, so repeated
			// sets neither enqueue a second command nor rerun the chest and win/lose checks.
			if ((bool)isActived == value || gameObject == null || !gameObject.activeSelf)
			{
				return;
			}

			// cached it in order to prevent painful search
			if (renderer == null)
			{
				renderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
			}
			if (renderer == null)
			{
				// Without any skinned mesh in the children the flag itself stays unchanged, not
				// just the visuals.
				return;
			}

			var sc = SceneController.GetInstance();
			isActived = value;
			if (isActived)
			{
				// Records where the unit finished; Move later snaps the unit back to this cell
				// before a new walk, so a redone move starts from here.
				lastGridPos = gridPos;
				// The activation is recorded in the stage command queue with the current turn
				// count.
				sc.EnqueueCommand(StageCommand.BakeActivatedCommand(this.initIdx, sc.gameState.TurnCount));

				SetColorAndGA(activatedColor, activatedGA);
				CheckingWinLoseCondition();
				StageInputHandler.GetInstance().ChangeState<InitialState>();
			}
			else
				SetColorAndGA(inactiveColor, inactiveGA);

			// Team value 0 is the player team here, because Faction.Player casts to 0; team 1
			// units, though also Player faction, get no thumbnail update.
			if (!sc.IsCoOp && Team == (int)Faction.Player)
			{
				BattleThumbnail.SetActive(this, isActived);
			}
		}
	}

	public bool waitForAnimationComplete = false;
	public float waitingTimeFactor
	{
		get
		{
			return 1.0f / moveTimeScale;
		}
	}

	private bool aiRandom;
	public int size = 1;
	public bool isProp = false;
	public AI.AIType aiType;
	public bool GetAIRandom()
	{
		return aiRandom;
	}
	public void SetAIRandom(bool b)
	{
		aiRandom = b;
	}

	public string title;
	public bool IsMoved = false;

	public Collider colliderCache;

	/// <summary>
	/// Outside co-op every unit counts as the local player's own; in co-op only units whose owner
	/// UID matches the logged-in user.
	/// </summary>
	public bool IsOwnUnitInCoOp()
	{

		return (!SceneController.GetInstance().IsCoOp || ownerUID == ClientData.instance.UserData.UID);
	}


	public string ownerUID;
	public bool aiTakeOver = false;
	public Element unitElement;
	/// <summary>
	/// Buffs are scanned in list order and the first nullify or reverse buff decides the result, so
	/// with a reverse buff listed before a nullify buff the reversal wins. Example: a Fire unit
	/// holding a reverse buff reads as Earth; Light, Darkness and None reach the default case and
	/// stay as they are.
	/// </summary>
	public Element UnitElement
	{
		get
		{
			for (int i = 0; i < buffs.Count; ++i)
			{
				if (buffs[i].type == Buff.Type.ElementNullify)
				{
					return Element.None;
				}

				if (buffs[i].type == Buff.Type.ElementReverse)
				{
					switch (unitElement)
					{
						case Element.Earth:
							return Element.Fire;
						case Element.Water:
							return Element.Wind;
						case Element.Fire:
							return Element.Earth;
						case Element.Wind:
							return Element.Water;
						default:
							return unitElement;
					}
				}
			}

			return unitElement;
		}
		set
		{
			unitElement = value;
		}
	}

	/// <summary>
	/// -2 marks a value not yet loaded. The first read fetches unit data for UnitID and caches the
	/// gender, or 0 when no data exists; later changes to UnitID are not reflected.
	/// </summary>
	private int _gender = -2;
	public int gender
	{
		get
		{
			if (_gender == -2)
			{
				var udo = ClientData.GetUnitData(UnitID);
				_gender = udo == null ? 0 : udo.gender;
			}
			return _gender;
		}
	}
	
	private int magicPower;
	public UnitNumericalData.TalentType groupType;
	public int MagicPower
	{
		get
		{
			// The stat is built in a fixed order: base value, each ModifyProperty buff on this property in
			// list order, the live song (only while fewer than 3 turns have passed since it
			// started), then the passive skill effect.
			int val = magicPower;

			for (int i = 0; i < buffs.Count; ++i)
			{
				if (buffs[i].type == Buff.Type.ModifyProperty &&
					buffs[i].affectedProperty == Property.MagicPower)
				{
					val = CalcBuffProp(val, buffs[i].propertyMultiplier, buffs[i].propertyAdder);
				}
			}
			var LT_targ = SceneController.GetInstance().AliveTactics;
			// The song counts while the turn count minus its start turn is below 3: a song started
			// on turn 5 applies on turns 5, 6 and 7 and stops applying on turn 8.
			if (LT_targ.isSinging && SceneController.GetInstance().gameState.TurnCount -
				SceneController.GetInstance().AliveTactics.ActiveTurn < 3)
			{
				// A song usable on both sides reaches every unit; an enemy-only song reaches units
				// not friendly to the singer; an ally-only song reaches the singer's own faction.
				// With no singer set, IsFriendly returns false, so only the enemy-only case
				// applies.
				if (Skill.UsageEnemy(LT_targ.SongSKill.usage) && Skill.UsageAlly(LT_targ.SongSKill.usage))
					val = UseLiveSongBuffValue(val, Property.MagicPower, LT_targ.SongSKill.buffIDs);
				else if (Skill.UsageEnemy(LT_targ.SongSKill.usage))
				{
					if (!IsFriendly(SceneController.GetInstance().AliveTactics.UseUnit))
						val = UseLiveSongBuffValue(val, Property.MagicPower, LT_targ.SongSKill.buffIDs);
				}
				else if (Skill.UsageAlly(LT_targ.SongSKill.usage))
				{
					if (IsFriendly(SceneController.GetInstance().AliveTactics.UseUnit))
						val = UseLiveSongBuffValue(val, Property.MagicPower, LT_targ.SongSKill.buffIDs);
				}
			}

			// Passive effects come last, after buffs and the song, so their ratio also scales the
			// bonuses added before them.
			PassiveSkill.Effect ptp = GetBasicProp(Property.MagicPower);
			if (ptp != null)
			{
				val = CalcBuffProp(val, ptp.GetRatio(), ptp.GetAdder());
			}

			return val;
		}
		set
		{
			magicPower = value;
		}
	}

	private int moveSpeed = 2;
	/// <summary>
	/// Same layering as MagicPower but without the song step; HitRate, Dodge, Critical, Block and
	/// CounterAtk also skip it, so only MagicPower, Attack and Deffence respond to a running song.
	/// </summary>
	public int MOV
	{
		get
		{
			int val = moveSpeed;

			for (int i = 0; i < buffs.Count; ++i)
			{
				if (buffs[i].type == Buff.Type.ModifyProperty &&
					buffs[i].affectedProperty == Property.MOV)
				{
					val = CalcBuffProp(val, buffs[i].propertyMultiplier, buffs[i].propertyAdder);
				}
			}

			PassiveSkill.Effect ptp = GetBasicProp(Property.MOV);
			if (ptp != null)
			{
				val = CalcBuffProp(val, ptp.GetRatio(), ptp.GetAdder());
			}

			return val;
		}
		set
		{
			moveSpeed = value;
		}
	}

	private int attack;
	/// <summary>
	/// Base value, then ModifyProperty buffs on Attack in list order, then the song within its
	/// 3-turn window, then the passive effect.
	/// </summary>
	public int Attack
	{
		get
		{
			int val = attack;

			for (int i = 0; i < buffs.Count; ++i)
			{
				if (buffs[i].type == Buff.Type.ModifyProperty &&
					buffs[i].affectedProperty == Property.Attack)
				{
					val = CalcBuffProp(val, buffs[i].propertyMultiplier, buffs[i].propertyAdder);
				}
			}

			var LT_targ = SceneController.GetInstance().AliveTactics;
			if (LT_targ.isSinging && SceneController.GetInstance().gameState.TurnCount -
				SceneController.GetInstance().AliveTactics.ActiveTurn < 3)
			{
				if (Skill.UsageEnemy(LT_targ.SongSKill.usage) && Skill.UsageAlly(LT_targ.SongSKill.usage))
					val = UseLiveSongBuffValue(val, Property.Attack, LT_targ.SongSKill.buffIDs);
				else if (Skill.UsageEnemy(LT_targ.SongSKill.usage))
				{
					if (!IsFriendly(SceneController.GetInstance().AliveTactics.UseUnit))
						val = UseLiveSongBuffValue(val, Property.Attack, LT_targ.SongSKill.buffIDs);
				}
				else if (Skill.UsageAlly(LT_targ.SongSKill.usage))
				{
					if (IsFriendly(SceneController.GetInstance().AliveTactics.UseUnit))
						val = UseLiveSongBuffValue(val, Property.Attack, LT_targ.SongSKill.buffIDs);
				}
			}

			PassiveSkill.Effect ptp = GetBasicProp(Property.Attack);
			if (ptp != null)
			{
				val = CalcBuffProp(val, ptp.GetRatio(), ptp.GetAdder());
			}

			return val;
		}
		set
		{
			attack = value;
		}
	}

	private int defence;
	/// <summary>
	/// Built in the same order as Attack, reading buffs and the song for the Deffence property.
	/// </summary>
	public int Deffence
	{
		get
		{
			int val = defence;

			for (int i = 0; i < buffs.Count; ++i)
			{
				if (buffs[i].type == Buff.Type.ModifyProperty &&
					buffs[i].affectedProperty == Property.Deffence)
				{
					val = CalcBuffProp(val, buffs[i].propertyMultiplier, buffs[i].propertyAdder);
				}
			}
			var LT_current = SceneController.GetInstance().AliveTactics;
			if (LT_current.isSinging && SceneController.GetInstance().gameState.TurnCount -
				SceneController.GetInstance().AliveTactics.ActiveTurn < 3)
			{
				if (Skill.UsageEnemy(LT_current.SongSKill.usage) && Skill.UsageAlly(LT_current.SongSKill.usage))
					val = UseLiveSongBuffValue(val, Property.Deffence, LT_current.SongSKill.buffIDs);
				else if (Skill.UsageEnemy(LT_current.SongSKill.usage))
				{
					if (!IsFriendly(SceneController.GetInstance().AliveTactics.UseUnit))
						val = UseLiveSongBuffValue(val, Property.Deffence, LT_current.SongSKill.buffIDs);
				}
				else if (Skill.UsageAlly(LT_current.SongSKill.usage))
				{
					if (IsFriendly(SceneController.GetInstance().AliveTactics.UseUnit))
						val = UseLiveSongBuffValue(val, Property.Deffence, LT_current.SongSKill.buffIDs);
				}
			}

			PassiveSkill.Effect ptp = GetBasicProp(Property.Deffence);
			if (ptp != null)
			{
				val = CalcBuffProp(val, ptp.GetRatio(), ptp.GetAdder());
			}

			return val;
		}
		set
		{
			defence = value;
		}
	}

	private int hitRate;
	public int HitRate
	{
		get
		{
			int val = hitRate;

			for (int i = 0; i < buffs.Count; ++i)
			{
				if (buffs[i].type == Buff.Type.ModifyProperty &&
					buffs[i].affectedProperty == Property.HitRate)
				{
					val = CalcBuffProp(val, buffs[i].propertyMultiplier, buffs[i].propertyAdder);
				}
			}

			PassiveSkill.Effect ptp = GetBasicProp(Property.HitRate);
			if (ptp != null)
			{
				val = CalcBuffProp(val, ptp.GetRatio(), ptp.GetAdder());
			}

			return val;
		}
		set
		{
			hitRate = value;
		}
	}
		
	private int dodge;
	public int Dodge
	{
		get
		{
			int val = dodge;

			for (int i = 0; i < buffs.Count; ++i)
			{
				if (buffs[i].type == Buff.Type.ModifyProperty &&
					buffs[i].affectedProperty == Property.Dodge)
				{
					val = CalcBuffProp(val, buffs[i].propertyMultiplier, buffs[i].propertyAdder);
				}
			}

			PassiveSkill.Effect ptp = GetBasicProp(Property.Dodge);
			if (ptp != null)
			{
				val = CalcBuffProp(val, ptp.GetRatio(), ptp.GetAdder());
			}

			return val;
		}
		set
		{
			dodge = value;
		}
	}

	private int criticalHit;
	public int Critical
	{
		get
		{
			int val = criticalHit;

			for (int i = 0; i < buffs.Count; ++i)
			{
				if (buffs[i].type == Buff.Type.ModifyProperty &&
					buffs[i].affectedProperty == Property.Critical)
				{
					val = CalcBuffProp(val, buffs[i].propertyMultiplier, buffs[i].propertyAdder);
				}
			}

			PassiveSkill.Effect ptp = GetBasicProp(Property.Critical);
			if (ptp != null)
			{
				val = CalcBuffProp(val, ptp.GetRatio(), ptp.GetAdder());
			}

			return val;
		}
		set
		{
			criticalHit = value;
		}
	}

	private int block;
	public int Block
	{
		get
		{
			int val = block;

			for (int i = 0; i < buffs.Count; ++i)
			{
				if (buffs[i].type == Buff.Type.ModifyProperty &&
					buffs[i].affectedProperty == Property.Block)
				{
					val = CalcBuffProp(val, buffs[i].propertyMultiplier, buffs[i].propertyAdder);
				}
			}

			PassiveSkill.Effect ptp = GetBasicProp(Property.Block);
			if (ptp != null)
			{
				val = CalcBuffProp(val, ptp.GetRatio(), ptp.GetAdder());
			}

			return val;
		}
		set
		{
			block = value;
		}
	}

	private int counterAtk;
	public int CounterAtk
	{
		get
		{
			int val = counterAtk;

			for (int i = 0; i < buffs.Count; ++i)
			{
				if (buffs[i].type == Buff.Type.ModifyProperty &&
					buffs[i].affectedProperty == Property.Counter)
				{
					val = CalcBuffProp(val, buffs[i].propertyMultiplier, buffs[i].propertyAdder);
				}
			}

			PassiveSkill.Effect ptp = GetBasicProp(Property.Counter);
			if (ptp != null)
			{
				val = CalcBuffProp(val, ptp.GetRatio(), ptp.GetAdder());
			}

			return val;
		}
		set
		{
			counterAtk = value;
		}
	}

	/// <summary>
	/// Multiplies, truncates toward zero, adds, truncates again. Example: value 10, pm 1.25, pa 3
	/// gives (int)12.5 = 12, then 15. Here pm is a plain factor, unlike UseLiveSongBuffValue, which
	/// divides its multiplier by 100.
	/// </summary>
	private int CalcBuffProp(int value, float pm, float pa)
	{
		value = (int)(value * pm);
		value = (int)(value + pa);
		return value;
	}

	/// <summary>
	/// Always queries the passive skill as the Player faction, whatever this unit's team. A
	/// UnitPresent effect is used only if some unit in the scene has an ID listed in its param;
	/// otherwise the InBattle effect is returned. Returns null with no passive skill or no matching
	/// effect, and a UnitPresent effect with null param always falls through.
	/// </summary>
	private PassiveSkill.Effect GetBasicProp(Property target)
	{
		if (passiveSkills != null)
		{
			// check self
			var sc = SceneController.GetInstance();

			var prop = passiveSkills.getPSEffect(Faction.Player, PassiveSkill.TriggerTime.UnitPresent, PassiveSkill.Type.Property, target);
			if (prop != null)
			{
				bool found = false;

				if (sc != null && prop.param != null)
				{
					found = (sc.Units.Exists(u => prop.param.Contains(u.UnitID)));
				}

				if (found)
				{
					return prop;
				}
			}

			prop = passiveSkills.getPSEffect(Faction.Player, PassiveSkill.TriggerTime.InBattle, PassiveSkill.Type.Property, target);
			if (prop != null)
			{
				return prop;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the effective value with buffs, song and passives applied; HP and MaxHP have no
	/// modifiers. Returns -1 for All, Max or any other value.
	/// </summary>
	public int GetProperty(Property p)
	{
		if (p == Property.HP) return HP;
		if (p == Property.MaxHP) return MaxHP;
		if (p == Property.MOV) return MOV;
		if (p == Property.Attack) return Attack;
		if (p == Property.Deffence) return Deffence;

		if (p == Property.HitRate) return HitRate;
		if (p == Property.Dodge) return Dodge;
		if (p == Property.Critical) return Critical;
		if (p == Property.Block) return Block;
		if (p == Property.MagicPower) return MagicPower;
		if (p == Property.Counter) return CounterAtk;
		return -1;
	}

	/// <summary>
	/// Returns the stored base values with no buffs, song or passive effects, for comparison with
	/// GetProperty; -1 for All or Max.
	/// </summary>
	public int GetRowProperty(Property p)
	{
		if (p == Property.HP) return HP;
		if (p == Property.MaxHP) return MaxHP;
		if (p == Property.MOV) return moveSpeed;
		if (p == Property.Attack) return attack;
		if (p == Property.Deffence) return defence;

		if (p == Property.HitRate) return hitRate;
		if (p == Property.Dodge) return dodge;
		if (p == Property.Critical) return criticalHit;
		if (p == Property.Block) return block;
		if (p == Property.MagicPower) return magicPower;
		if (p == Property.Counter) return counterAtk;

		return -1;
	}

	/// <summary>
	/// Units are friendly when their factions match, so teams 0 and 1 are friendly to each other
	/// and two Neutral units are friendly too. Null always gives false.
	/// </summary>
	public bool IsFriendly(Unit subject)
	{
		if (subject == null)
		{
			return false;
		}
		return GetFaction() == subject.GetFaction();
	}

	public Faction GetFaction()
	{
		return ConvertToFaction(Team);
	}

	/// <summary>
	/// Team 1 or below (including negatives) maps to Player, 2 to Neutral, and 3 or above to Enemy.
	/// </summary>
	public static Faction ConvertToFaction(int team)
	{
		if (team <= 1)
		{
			return Faction.Player;
		}
		if (team == 2)
		{
			return Faction.Neutral;
		}
		return Faction.Enemy;
	}

	/// <summary>
	/// Example: a Player unit compared with itself gives Self | Friendly = 3; a Player unit against
	/// an Enemy gives 4; any pair involving a Neutral gives 8, or 9 when both arguments are the
	/// same Neutral unit.
	/// </summary>
	public static int GetAttitudeFlags(Unit A, Unit B)
	{
		int flags = 0;

		if (A == B)
		{
			flags |= (int)Attitude.Self;
		}

		if (A.GetFaction() == Faction.Neutral || B.GetFaction() == Faction.Neutral)
		{
			flags |= (int)Attitude.Neutral;
		}
		else
		{
			flags |= A.IsFriendly(B) ? (int)Attitude.Friendly : (int)Attitude.Hostile;
		}

		return flags;
	}

	/// <summary>
	/// comboAbility is -1 until first read, then 0 or 1. The first read of this or ComboTrigger
	/// scans Skills in order, keeps the first skill that can trigger a combo and caches the answer,
	/// so Skills changes made afterwards are not seen, and a read before Start fills Skills caches
	/// 0.
	/// </summary>
	public bool IsComboable
	{
		get
		{
			if (comboAbility < 0)
			{
				comboAbility = 0;
				foreach (var es in Skills)
				{
					if (es.skill.CanTriggerCombo)
					{
						comboSkill = es;
						comboAbility = 1;
						break;
					}
				}
			}
			return comboAbility == 1 ? true : false;
		}
	}

	private int comboAbility = -1;

	private EquipSkill comboSkill;
	/// <summary>
	/// Shares the cache with IsComboable; null when no equipped skill can trigger a combo.
	/// </summary>
	public EquipSkill ComboTrigger
	{
		get
		{
			if (comboAbility < 0)
			{
				comboAbility = 0;
				foreach (var es in Skills)
				{
					if (es.skill.CanTriggerCombo)
					{
						comboSkill = es;
						comboAbility = 1;
						break;
					}
				}
			}
			return comboSkill;
		}
	}
	// tell if this unit is borrowed in this battle stage
	public bool isBorrowed;

	public Animation animCache;

	/// <summary>
	/// The logical cell; MoveCoroutine only writes it after the walk finishes, so during a move it
	/// still holds the starting cell.
	/// </summary>
	public Point gridPos = new Point(0, 0);
	// cached for combo counsumed
	public Point lastGridPos = new Point(0, 0);
	public Vector3 LastPostion;

	/// <summary>
	/// Kept sorted by priority in ascending order by ApplyBuff, and every stat getter applies buffs
	/// in this order.
	/// </summary>
	public List<EquippedBuff> buffs = new List<EquippedBuff>();
	/// <summary>
	/// Keyed by buff id, so each id has at most one visual regardless of stack count;
	/// songBuffsEffect holds the visuals attached by a running song in the same way.
	/// </summary>
	public Dictionary<int, BuffEffect> normalBuffsEffect = new Dictionary<int, BuffEffect>();
	public Dictionary<int, BuffEffect> songBuffsEffect = new Dictionary<int, BuffEffect>();

	public List<EquipSkill> Skills;
	public PassiveSkill passiveSkills;
	public SongController questGoal;

	/// <summary>
	/// Static and shared by every unit, so only one action menu exists at a time; each unit's Awake
	/// empties it.
	/// </summary>
	public static List<ActionButton> actionButtons;
	/// <summary>
	/// Invoked at the end of MoveCoroutine and, for team 0, at the end of ActionCoroutine; UseSkill
	/// sets it to return input to the initial state.
	/// </summary>
	public System.Action actionEndingCallback;

	/// <summary>
	/// Destination stored by Move and read by MoveCoroutine, which starts a frame later.
	/// </summary>
	private int moveX;
	private int moveY;

	public Horse Horse;
	public BattleSpeaker Speaker;
	public bool godOfWarActivated;

	public List<Material> meshMatCaches;
	public List<Material> skinMeshMatCaches;

	public UnitPanel panel;

	/// <summary>
	/// Counts existing copies of buffID and refreshes each copy's activation turn. For a
	/// single-stack HP-over-time buff the copy keeps the larger-magnitude HP value. A new copy is
	/// added only while the count is below the maximum stack: with a maximum of 3 and two present a
	/// third is added, with three present only the refresh happens. A visual is created only when
	/// no copy existed before, then the list is re-sorted by priority.
	/// </summary>
	public void ApplyBuff(int buffID, float propMult, int propAdd, int hpEffValue)
	{
		var sc = SceneController.GetInstance();

		// find existed
		bool FXNotAdd = false;
		int stack = 0;

		for (int i = 0; i < buffs.Count; ++i)
		{
			if (buffs[i].id == buffID)
			{
				++stack;
				buffs[i].activationTurn = SceneController.GetInstance().gameState.TurnCount;
				FXNotAdd = true;
				var type = Buff.GetType(buffID);
				if (Buff.GetMaxStackCount(buffID) == 1)
				{
					if (type == Buff.Type.ModifyProperty)
					{
						continue;
					}
					else if (type == Buff.Type.AffectHPOverTime)
					{
						buffs[i].hpEffectValue = MiscUtilities.AbsMax(buffs[i].hpEffectValue, hpEffValue);
					}
				}
			}
		}

		// add new
		if (stack < Buff.GetMaxStackCount(buffID))
		{
			var eb = new EquippedBuff();
			eb.id = buffID;
			eb.activationTurn = sc.gameState.TurnCount;
			eb.timesUsed = 0;
			eb.hpEffectValue = hpEffValue;
			buffs.Add(eb);

			if (!FXNotAdd)
			{
				// A buff without its own effect name falls back to the default song effect prefab;
				// otherwise its named prefab is spawned and attached to this unit.
				if (string.IsNullOrEmpty(eb.BuffFX))
				{
					var g = Instantiate(sc.GetVFXPrefab("FX/Skill/Song4")) as GameObject;
					BuffEffect newBuffFX = new BuffEffect(g, this.transform);
					if (!normalBuffsEffect.ContainsKey(eb.id))
						normalBuffsEffect.Add(eb.id, newBuffFX);
				}
				else
				{
					var g = Instantiate(sc.GetVFXPrefab(eb.BuffFX)) as GameObject;
					BuffEffect newBuffFX = new BuffEffect(g, this.transform);
					if (!normalBuffsEffect.ContainsKey(eb.id))
						normalBuffsEffect.Add(eb.id, newBuffFX);
				}
			}
		}

		// order by priority
		buffs.Sort((EquippedBuff a, EquippedBuff b) =>
		{
			return a.priority.CompareTo(b.priority);
		});
	}


	/// <summary>
	/// After each removal the index is reset to -1, so the loop's increment restarts the scan at 0;
	/// every debuff is removed wherever it sits. Removing any debuff copy also closes and drops the
	/// single visual registered for its id.
	/// </summary>
	public void RemoveAllDebuff()
	{
		if (buffs == null || normalBuffsEffect == null) return;
		for(int i = 0; i < buffs.Count; ++i){
			if(buffs[i].effectType == Buff.EffectType.debuff){
				if (normalBuffsEffect.ContainsKey(buffs[i].id))
				{
					normalBuffsEffect[buffs[i].id].BuffFX.CloseBuff();
					normalBuffsEffect.Remove(buffs[i].id);
				}
				buffs.RemoveAt(i);
				i = -1;
			}
		}
	}

	/// <summary>
	/// Applies each song buff whose prototype modifies the given property, treating the multiplier
	/// as a percentage. Example: 40 with multiplier 150 and adder 5 gives (int)(40 * 150 / 100) =
	/// 60, then 65. Each id in the list must index Buff.protoBuffs.
	/// </summary>
	public int UseLiveSongBuffValue(int TempResult, Property Application, List<int> TempBuffIDList)
	{
		for (int i = 0; i < TempBuffIDList.Count; ++i)
		{
			var arOffset = TempBuffIDList[i];

			if (Buff.protoBuffs[arOffset].type == Buff.Type.ModifyProperty &&
				Buff.protoBuffs[arOffset].affectedProperty == Application)
			{
				TempResult = (int)(TempResult * Buff.protoBuffs[arOffset].propertyMultiplier / 100.0f);
				TempResult += Buff.protoBuffs[arOffset].propertyAdder;
			}
		}
		return TempResult;
	}

	/// <summary>
	/// A skill is banned when any own InvalidateSkillType buff lists its skill type, or when a
	/// running song carries such a buff and reaches this unit under the same side rules the stat
	/// getters use. The song check here depends only on isSinging, with no 3-turn window.
	/// </summary>
	public bool SkillIsBanned(Skill skill)
	{
		for (int i = 0; i < buffs.Count; ++i)
		{
			if (buffs[i].type == Buff.Type.InvalidateSkillType)
			{
				for (int j = 0; j < buffs[i].invalidSkillType.Count; ++j)
				{
					if (skill.skillType == buffs[i].invalidSkillType[j])
					{
						return true;
					}
				}
			}
		}
		var LT_targ = SceneController.GetInstance().AliveTactics;
		if (LT_targ.isSinging)
		{
			for (int i = 0; i < LT_targ.SongSKill.buffIDs.Count; ++i)
			{
				var arOffset = LT_targ.SongSKill.buffIDs[i];

				if (Buff.protoBuffs[arOffset].type == Buff.Type.InvalidateSkillType)
				{
					for (int j = 0; j < Buff.protoBuffs[arOffset].invalidSkillType.Count; ++j)
					{
						if (skill.skillType == Buff.protoBuffs[arOffset].invalidSkillType[j])
						{
							if (Skill.UsageEnemy(LT_targ.SongSKill.usage) && Skill.UsageAlly(LT_targ.SongSKill.usage))
								return true;
							else if (Skill.UsageEnemy(LT_targ.SongSKill.usage))
							{
								if (!IsFriendly(SceneController.GetInstance().AliveTactics.UseUnit))
									return true;
							}
							else if (Skill.UsageAlly(LT_targ.SongSKill.usage))
							{
								if (IsFriendly(SceneController.GetInstance().AliveTactics.UseUnit))
									return true;
							}
						}
					}
				}
			}
		}

		return false;
	}

	public AudioClip SFXJump, SFXFall, SFXStep, SFXWhoop, SFXHit, SFXCriticalHit, SFXBlock;
	public bool HitFlag = false;

	/// <summary>
	/// Sound callbacks play the class clips loaded by LoadClassConfig through this object's
	/// AudioSource; HitCallback only raises HitFlag, and CastCallback does nothing.
	/// </summary>
	public void WhoopCallback()
	{
		SystemSFX.GetInstance().Play(audio, SFXWhoop);
	}
	public void HitCallback()
	{
		HitFlag = true;
	}
	public void StepCallback()
	{
		SystemSFX.GetInstance().Play(audio, SFXStep);
	}
	public void LandingCallback()
	{
		SystemSFX.GetInstance().Play(audio, SFXFall);
	}
	public void JumpCallback()
	{
		SystemSFX.GetInstance().Play(audio, SFXJump);
	}
	public void CastCallback()
	{
	}

	/// <summary>
	/// Level-scaled stats come from each stat's maximum and growth curve in unit data at Lv; Block,
	/// Counter, MOV, element and size are copied as they are. HP is filled to MaxHP only when still
	/// negative. Unit data for UnitID must exist; Start returns before calling this when it does
	/// not.
	/// </summary>
	void initUnitValue()
	{
		var ud = ClientData.GetUnitData(UnitID);

		MaxHP = UnitNumericalData.getNewHp(ud.maxHP, (UnitNumericalData.TalentType)ud.curveHP, Lv);
		if (HP < 0)
		{
			HP = MaxHP;
		}

		// MagicPower, MOV and UnitElement go through their property setters, which only store the
		// base field, so the other stats write their fields directly with the same effect.
		MagicPower = UnitNumericalData.getNewMp(ud.maxMag, (UnitNumericalData.TalentType)ud.curveMag, Lv);
		attack = UnitNumericalData.getNewAtk(ud.maxAtk, (UnitNumericalData.TalentType)ud.curveAtk, Lv);
		defence = UnitNumericalData.getNewDef(ud.maxDef, (UnitNumericalData.TalentType)ud.curveDef, Lv);
		hitRate = UnitNumericalData.getNewHit(ud.maxHit, (UnitNumericalData.TalentType)ud.curveHit, Lv);

		dodge = UnitNumericalData.getNewDod(ud.maxDod, (UnitNumericalData.TalentType)ud.curveDod, Lv);
		criticalHit = UnitNumericalData.getNewCrt(ud.maxCri, (UnitNumericalData.TalentType)ud.curveCri, Lv);
		block = ud.block;
		counterAtk = ud.counter;

		MOV = ud.move;
		UnitElement = (Element)ud.element;
		size = ud.size;
	}

	/// <summary>
	/// Adds an AudioSource when missing, caches the Animation and forces it to keep animating
	/// off-screen; an Animation component must be present. Resets Skills, sets HP to -1 as the fill
	/// marker, empties the shared button list, and enables the collider only outside stage mode.
	/// </summary>
	void Awake()
	{
		var a = GetComponent<AudioSource>();
		if (a == null)
		{
			gameObject.AddComponent<AudioSource>();
		}

		animCache = GetComponent<Animation>();


		animCache.cullingType = AnimationCullingType.AlwaysAnimate;

		Skills = new List<EquipSkill>();
		HP = -1;
		defAtkSkill = null;

		if (actionButtons == null)
		{
			actionButtons = new List<ActionButton>();
		}
		actionButtons.Clear();

		colliderCache = collider;
		if (GlobalStates.CurrentMode == GlobalStates.Mode.StageMode)
		{
			colliderCache.enabled = false;
		}
		else
		{
			colliderCache.enabled = true;
		}
	}

	/// <summary>
	/// Class type 2 adds IgnoreGeoLimit, type 3 adds IgnoreEnemy, and any other type keeps Ordinary
	/// alone; the result is the flag cast to int.
	/// </summary>
	public int GetMoveOptionFlag()
	{
		var flag = SceneController.GridSelectionFlag.Ordinary;

		var cd = ClientData.instance;
		var classID = ClientData.GetUnitData(UnitID)._class;
		var jobType = cd.StaticClassData[classID].type;

		switch (jobType)
		{
			case 2:
				flag |= SceneController.GridSelectionFlag.IgnoreGeoLimit;
				break;
			case 3:
				flag |= SceneController.GridSelectionFlag.IgnoreEnemy;
				break;
			default:
				break;
		}

		return (int)flag;
	}

	/// <summary>
	/// Creates the list when absent, so it can run before any Awake, then returns every button to
	/// the pool and empties the list.
	/// </summary>
	public static void ClearActionButtons()
	{
		if (actionButtons == null)
		{
			actionButtons = new List<ActionButton>();
		}
		foreach (var i in actionButtons)
			TrashMan.despawn(i.gameObject);
		actionButtons.Clear();
	}

	public void CloseActions()
	{
		ClearActionButtons();
	}

	/// <summary>
	/// Spawns a pooled button under the action list panel. Returns false when the list already
	/// holds 7, the pool is missing, the spawn fails, or a skill button has no EquipSkill. Ordinary
	/// buttons sit at offset times their index; End and Stay always go to slot 3. Example: with two
	/// skill buttons, Stay still sits at slot 3, leaving slot 2 empty.
	/// </summary>
	public bool PushBackActionButton(GameState.Actions ac, bool animate = true, EquipSkill es = null)
	{
		if (actionButtons.Count >= actionButtonCountMax || TrashMan.instance == null)
		{
			return false;
		}
		var backOrEnd = (ac == GameState.Actions.End || ac == GameState.Actions.Stay);

		var trans = SceneController.GetInstance().panelInfo.actionList.gameObject.transform;
		var button = TrashMan.spawn(ActionButton.GetPrefabRef(), trans.position, Quaternion.identity);
		if (button == null)
		{
			return false;
		}
		button.transform.parent = SceneController.GetInstance().panelInfo.actionList.gameObject.transform;
		button.transform.localScale = ActionButton.scale;

		if (!backOrEnd)
		{
			button.transform.localPosition = ActionButton.offset * actionButtons.Count;
		}
		else
		{
			button.transform.localPosition = ActionButton.offset * 3;
		}
		var script = button.GetComponent<ActionButton>();
		script.Actions = ac;
		script.cap.color = ActionButton.normalC;

		string skillName = string.Empty;
		int num = -1;

		// Only skill buttons show an icon.
		if (script.Actions != GameState.Actions.Skill)
		{
			script.Icon.gameObject.SetActive(false);
		}

		if (ac == GameState.Actions.Skill)
		{
			var banned = false;

			if (es == null)
			{
				Debug.LogError("Please setup EquipSkill for this button");
				return false;
			}

			skillName = es.skill.Name;

			var ud = ClientData.GetUnitData(UnitID);
			// Fixed skills show no count and never pass banned = true to Setup; a ban shows only
			// through the caption colour.
			if (ud.fixedSkill.Contains(es.skill.id))
			{
				script.IsFixedSkill = true;
				script.cap.color = SkillIsBanned(es.skill) ? ActionButton.bannedFixedC : ActionButton.fixedC;
				num = -1;
			}
			else
			{
				script.IsFixedSkill = false;
				var scene = SceneController.GetInstance();
				// For own units the count is refreshed from the co-op session or client inventory
				// and written into es.Num; borrowed units keep their current Num, and num stays -1
				// so no count text is shown.
				if (!isBorrowed)
				{
					if (scene.IsCoOp)
					{
						num = scene.GetSkillCountCoOp(this, es.skill.id);
					}
					else
					{
						num = ClientData.instance.GetSkillNum(es.skill.id);

					}
					es.Num = num;
				}
				// Out of stock
				if (es.Num <= 0 || SkillIsBanned(es.skill))
				{
					banned = true;
				}
			}
			script.equippedSkill = es;
			script.Setup(ac, es.skill.id, banned);
		}
		else
			script.Setup(ac);

		// A count of 3 shows "x3"; -1 shows nothing.
		script.Num.text = (num < 0) ? string.Empty : "x" + num.ToString();
		actionButtons.Add(script);

		// The tween target is the slot's current Y, captured before the start offset is added, so
		// the button slides from the offset into its slot. The delay grows with the list size, so
		// buttons arrive one after another.
		if (animate)
		{
			var parms = new TweenParms();
			parms.Ease(EaseType.EaseOutCubic);
			parms.Prop("localPosition", new PlugVector3Y(button.transform.localPosition.y));
			parms.Delay(ActionButton.delay + ActionButton.delayDelta * (float)actionButtons.Count);
			HOTween.To(button.transform, ActionButton.delayDelta * 2, parms);
			button.transform.localPosition += ActionButton.tweenStartOffset;
		}

		return true;
	}

	/// <summary>
	/// Replaces the menu with a single Back button, placed without animation.
	/// </summary>
	public void PopActionCancel()
	{
		CloseActions();
		SceneController.GetInstance().panelInfo.actionList.gameObject.SetActive(true);
		PushBackActionButton(GameState.Actions.Back, false);
	}

	/// <summary>
	/// Menu for the singer of the running song: Keep Singing and End, with the camera aimed near
	/// the unit.
	/// </summary>
	public void PopSongActions()
	{
		CloseActions();
		SceneController.GetInstance().MainCamera.LookAt(ShiftCameraPos(transform.position));
		SceneController.GetInstance().gameState.CurrentState = GameState.State.SelectAction;

		if (actionButtons == null)
		{
			actionButtons = new List<ActionButton>();
		}

		SceneController.GetInstance().panelInfo.actionList.gameObject.SetActive(true);
		PushBackActionButton(GameState.Actions.KeepSinging);
		PushBackActionButton(GameState.Actions.End);
	}

	/// <summary>
	/// Confirmation menu of OK and Cancel, both placed without animation.
	/// </summary>
	public void PopCheckActions()
	{
		CloseActions();
		SceneController.GetInstance().panelInfo.actionList.gameObject.SetActive(true);
		PushBackActionButton(GameState.Actions.OK, false);
		PushBackActionButton(GameState.Actions.Cancel, false);
	}

	/// <summary>
	/// Shows the song menu only when a song is running and this unit is its singer; every other
	/// case gets the normal menu.
	/// </summary>
	public void PopActions()
	{
		if (SceneController.GetInstance().AliveTactics.isSinging &&
			SceneController.GetInstance().AliveTactics.UseUnit == this)
			PopSongActions();
		else
			PopNormalActions();
	}
	/// <summary>
	/// Moves the point 0.8 back along the camera's forward direction flattened onto the ground.
	/// Example: a camera facing +Z yields a point 0.8 toward -Z. A camera pointing straight down
	/// flattens to a zero vector, which Normalize leaves at zero, so the point is unchanged.
	/// </summary>
	public Vector3 ShiftCameraPos(Vector3 oPos)
	{
		Vector3 aVectorToForward = SceneController.GetInstance().MainCamera.transform.forward;
		aVectorToForward.y = 0;
		aVectorToForward.Normalize();
		Vector3 xTarPos = oPos - aVectorToForward * 0.8f;
		return xTarPos;
	}
	/// <summary>
	/// One skill button per equipped skill in Skills order, then Stay. Since buttons past the
	/// seventh are refused, a unit with seven skills gets no Stay button.
	/// </summary>
	public void PopNormalActions()
	{

		CloseActions();
		SceneController.GetInstance().MainCamera.LookAt(ShiftCameraPos(transform.position));
		SceneController.GetInstance().gameState.CurrentState = GameState.State.SelectAction;

		if (actionButtons == null)
		{
			actionButtons = new List<ActionButton>();
		}

		SceneController.GetInstance().panelInfo.actionList.gameObject.SetActive(true);
		foreach (var eq in Skills)
		{
			PushBackActionButton(GameState.Actions.Skill, true, eq);
		}

		PushBackActionButton(GameState.Actions.Stay);
	}

	/// <summary>
	/// Invalid or unstandable cells are only logged; the unit still moves there. World X comes from
	/// the column, Z from the row, and Y from the cell height.
	/// </summary>
	public void SetPosition(Point p)
	{
		if (!MapContainer.GetInstance().IsValidGridPos(p))
		{
			Debug.LogError("Invalid cell pos " + p.ToString());
		}
		if (!MapContainer.GetInstance().IsStandable(p.X, p.Y))
		{
			Debug.LogError("Un-standable cell pos " + p.ToString());
		}

		gridPos = p;
		transform.position = new Vector3(p.X, MapContainer.GetInstance().GetGridHeight(p), p.Y);
	}

	/// <summary>
	/// If the unit has walked since its last activation it first snaps back to lastGridPos, so a
	/// new destination is always walked from the cell the unit held before. The move command is
	/// recorded before the walk starts, and gridPos only changes when MoveCoroutine ends.
	/// </summary>
	public void Move(Point p)
	{
		if (gridPos != lastGridPos)
		{
			SetPosition(lastGridPos);
		}

		var sc = SceneController.GetInstance();
		var gs = sc.gameState;

		gs.CurrentAction = GameState.Actions.Move;

		moveX = p.X;
		moveY = p.Y;

		gs.CurrentState = GameState.State.Moving;
		sc.SetGridCallback(null);

		sc.EnqueueCommand(StageCommand.BakeMoveCommand(this.initIdx, ref p, gs.TurnCount));
		StartCoroutine(MoveCoroutine());
	}

	/// <summary>
	/// Slides a friendly unit being walked through 0.2 along (1, 0, 1) over about 1/6 s, holds for
	/// passTime, then slides back over about 1/5 s. The final frame's elapsed value can pass 1, so
	/// the last line snaps exactly to the origin.
	/// </summary>
	IEnumerator PassShift(float passTime)
	{
		float elaspedTime = 0;
		Vector3 origin = transform.position;

		while (elaspedTime < 1)
		{
			elaspedTime += Time.deltaTime * 6;
			Vector3 pos = origin;
			pos += new Vector3(1, 0, 1) * 0.2f * elaspedTime;
			transform.position = pos;
			yield return null;
		}

		yield return new WaitForSeconds(passTime);

		elaspedTime = 0;
		while (elaspedTime < 1)
		{
			elaspedTime += Time.deltaTime * 5;
			Vector3 pos = origin + new Vector3(1, 0, 1) * 0.2f * (1.0f - elaspedTime);
			transform.position = pos;
			yield return null;
		}

		transform.position = origin;
	}

	/// <summary>
	/// Returns false when the skill is not equipped or its count is 0 or below, including -1; -2
	/// means unlimited and is never decremented. For own units the local decrement is replaced by
	/// the count reported by the co-op session or client inventory after consuming there; borrowed
	/// units keep only the local decrement.
	/// </summary>
	public bool ConsumeSkill(int id)
	{
		var es = Skills.Find(e => e.skill.id == id);

		if (es == null)
		{
			// skill not found
			return false;
		}

		if (es.Num == -2)
		{
			// act without consumption
			return true;
		}

		if (es.Num <= 0)
		{
			return false;
		}

		--es.Num;

		if (!isBorrowed)
		{
			var scene = SceneController.GetInstance();
			if (scene.IsCoOp)
			{
				es.Num = scene.ComsumeSkillCoOp(this, id);
			}
			else
			{
				ClientData.instance.ConsumeSkill(id);
				es.Num = ClientData.instance.GetSkillNum(id);
			}
		}

		return true;
	}

	/// <summary>
	/// Clears selection and cells, records the move and then the skill command, consumes the skill
	/// for the player team, plays a voice line, then runs the cutscene chosen by skill kind.
	/// Afterwards it marks the unit activated and, for team 0, hands control back before clearing
	/// the AI acting flag.
	/// </summary>
	public IEnumerator ActionCoroutine()
	{
		var sc = SceneController.GetInstance();
		sc.isKnockEnemy = false;
		BattlePanel.CurrentUnit = null;
		CloseActions();
		sc.TurnOffCells();
		var gs = sc.gameState;
		var skill = gs.CurrentSkill.skill;

		IEnumerator corout = null;
		var ud = ClientData.GetUnitData(UnitID);

		// The pending move command is finalized before the skill command is enqueued, so the
		// command stream records the move ahead of the skill.
		sc.FinalizeMoveCmd();
		sc.EnqueueCommand(
			StageCommand.BakeSkillCommand(
				gs.CurrentUnit.initIdx,
				ref gs.CurrentTargetGrid.pos,
				skill.id,
				gs.TurnCount));

		// Only team 0 consumes a use; a failed consumption is logged and the action still goes
		// ahead.
		if (Team == (int)Faction.Player)
		{
			// consume skill count
			if (!ConsumeSkill(skill.id))
			{
				Debug.LogWarning("Failed to consume skill " + skill.id.ToString());
			}
		}

		HandleCutInOrCV(skill);

		// A song replaces any running song, starts at this unit's cell and turn, and spawns its
		// effect. Each song buff then attaches a visual to every unit it reaches, skipping the
		// singer when IsReduceSelf is set. Dictionary.Add throws if a unit already holds a song
		// visual under the same buff id, so earlier song visuals must be cleared first.
		if (skill.skillType == Skill.Type.Song)
		{
			LiveTactics aliveSong = sc.AliveTactics;
			if (aliveSong.isSinging)
			{
				aliveSong.StopSinging();
			}
			aliveSong.StartSinging(skill, this, gridPos, sc.gameState.TurnCount);
			aliveSong.CreateSkillFX(Instantiate(SceneController.GetInstance().GetVFXPrefab(skill.SongFXName)) as GameObject, skill.SongBGMName, transform);
			for (int BuffIndex = 0; BuffIndex < skill.buffIDs.Count; BuffIndex++)
			{
				int target = skill.buffIDs[BuffIndex];
				if (string.IsNullOrEmpty(Buff.protoBuffs[target].buffFX))
				{
					// The default effect name is written into the shared prototype, so every later
					// read of this buff sees it too.
					Buff.protoBuffs[target].buffFX = "FX/Skill/Song4";
				}
				for (int UnitIndex = 0; UnitIndex < sc.Units.Count; UnitIndex++)
				{
					Unit TargetUnit = sc.Units[UnitIndex];
					if (!(skill.IsReduceSelf && TargetUnit == this))
					{
						if (Skill.UsageEnemy(skill.usage) && Skill.UsageAlly(skill.usage))
						{

						}
						else if (Skill.UsageEnemy(skill.usage))
						{
							if (TargetUnit.IsFriendly(this))
								continue;
						}
						else if (Skill.UsageAlly(skill.usage))
						{
							if (!TargetUnit.IsFriendly(this))
								continue;
						}
						BuffEffect newBuffFX = new BuffEffect(Instantiate(SceneController.GetInstance().GetVFXPrefab(Buff.protoBuffs[target].buffFX)) as GameObject, TargetUnit.transform);
						TargetUnit.songBuffsEffect.Add(target, newBuffFX);
					}
				}
			}
			corout = ActionCutscene.SongAction();
		}
		else
		{
			// Any non-song skill used by the current singer ends its song.
			if (sc.AliveTactics.UseUnit == this)
				sc.AliveTactics.StopSinging();

			if (Skill.UsageHeal(skill.usage))
			{
				corout = ActionCutscene.HealAction();
			}
			else if (skill.IDName.Equals("Lead"))
			{
				corout = ActionCutscene.LeadAction();
			}
			else if (skill.IDName.Equals("Blink") || skill.IDName.Equals("Teleport"))
			{
			}
			else if (skill.IsMagic)
			{
				corout = ActionCutscene.MagicAttack();
			}
			else if (skill.skillType == Skill.Type.Summon)
			{
				corout = ActionCutscene.SummonAction();
			}
			else
			{
				corout = ActionCutscene.MeleeAttack();
			}
		}

		// Steps the chosen cutscene by hand and forwards each yielded value, so its waits happen
		// inside this coroutine.
		while (corout != null && corout.MoveNext())
		{
			yield return corout.Current;
		}

		// After damage or debuff skills a unit speaks: the knock-enemy line when Death set
		// isKnockEnemy during this action, otherwise the after-attack line.
		if (skill.skillType != Skill.Type.Song)
		{
			if (Skill.UsageDamage(skill.usage) || Skill.UsageDebuff(skill.usage))
			{
				if (sc.isKnockEnemy)
				{
					StartCoroutine(sc.RandomUnitSpeak(
						SceneController.SpeakEvent.knockEnemy, UnitID));
				}
				else
				{
					StartCoroutine(sc.RandomUnitSpeak(
						SceneController.SpeakEvent.afterAttack, UnitID));
				}
			}
		}

		LineScript.Close();

		gs.CurrentState = GameState.State.SelectUnit;
		// With godOfWarActivated the unit is not marked activated and only lastGridPos is updated,
		// so its next Move starts from here; the flag is cleared either way.
		if (!godOfWarActivated)
		{
			IsActived = true;
		}
		else
		{
			lastGridPos = gridPos;
		}
		godOfWarActivated = false;

		// Team 0 runs the ending callback. Outside co-op, if the turn is not over it selects the
		// next unit when this one is activated, or reselects this one otherwise; in co-op input
		// returns to the initial state.
		if (Team == 0)
		{
			if (actionEndingCallback != null)
			{
				actionEndingCallback();
			}
			if (!sc.IsCoOp)
			{
				if (!sc.panelInfo.actionList.CheckTurnOver())
				{
					if (IsActived)
					{
						sc.SelectNextUnit();
					}
					else
					{
						StageInputHandler.GetInstance().SelectUnitBypass(this);
					}
				}
			}
			else
			{
				StageInputHandler.GetInstance().ChangeState<InitialState>();
			}
		}

		EnemyAI.unitIsActing = false;
		yield return null;
	}

	/// <summary>
	/// The roll is 0 to 99; 50 or below, 51 of 100 rolls, with a Speaker tries a dialog line. Buff
	/// or heal skills on allies use the buff line; other skills use the attack line plus a CV
	/// event. When no line is shown, random unit speech and, for attacks, a before-attack CV event
	/// play instead.
	/// </summary>
	private void HandleCutInOrCV(Skill skill)
	{
		// Cut in or CV
		SceneController sc = SceneController.GetInstance();
		int value = UnityEngine.Random.Range(0, 100);
		if (value > -10)
		{
			bool cutin = false;
			if (value <= 50 && Speaker != null)
			{
				bool needDialogEvent = false;
				string spk;
				if (Skill.UsageAlly(skill.usage))
				{
					if (Skill.UsageBuff(skill.usage) || Skill.UsageHeal(skill.usage))
					{
						spk = BattleSpeaker.GetDialog(Speaker.DialogData.buff);
					}
					else
					{
						spk = BattleSpeaker.GetDialog(Speaker.DialogData.CVAttack);
						needDialogEvent = true;
					}
				}
				else
				{
					spk = BattleSpeaker.GetDialog(Speaker.DialogData.CVAttack);
					needDialogEvent = true;
				}

				if (!string.IsNullOrEmpty(spk))
				{
					LineScript.Show(UnitID, spk);

					if (needDialogEvent)
					{
						SceneController.GetInstance().SpeakerID_BeforeAtk = UnitID;
						CVManager.GetInstance().CVSpeak(
							SceneController.SpeakEvent.CVAttack, this, spk);
					}
					cutin = true;
				}
			}


			if (!cutin)
			{
				if (Skill.UsageAlly(skill.usage))
				{
					if (Skill.UsageBuff(skill.usage) || Skill.UsageHeal(skill.usage))
					{
						StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.buff, UnitID));
					}
					else
					{
						sc.SpeakerID_BeforeAtk = UnitID;
						CVManager.GetInstance().CVSpeak(
							SceneController.SpeakEvent.beforeAttack, this, string.Empty);
						StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.beforeAttack, UnitID));
					}
				}
				else
				{
					sc.SpeakerID_BeforeAtk = UnitID;
					CVManager.GetInstance().CVSpeak(
						SceneController.SpeakEvent.beforeAttack, this, string.Empty);
					StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.beforeAttack, UnitID));
				}
			}
		}
	}

	/// <summary>
	/// Finds an A* path from gridPos to the stored target and walks it cell by cell, turning to
	/// face each cell. An unreachable target is logged and the walk stops.
	/// </summary>
	IEnumerator MoveCoroutine()
	{
		var sc = SceneController.GetInstance();
		var gameState = sc.gameState;
		Animation HorseAnim = null;
		Transform trans = transform;
		if (Horse != null)
		{
			HorseAnim = Horse.animation;
		}

		Point movTarget = new Point(moveX, moveY);

		SpatialAStar<Grid, Grid> pf = new SpatialAStar<Grid, Grid>(MapContainer.GetInstance().Grids);

		var path = pf.Search(gridPos, movTarget, null, null);

		if (path == null)
		{
			Debug.LogError("Cell unreachable!!!!!!!!!!!!!!!");
			yield break;
		}

		// wait cell indicator fade
		yield return new WaitForSeconds(0.151f * waitingTimeFactor);

		// Every path cell is lit first; the starting cell is then unlit and removed because the
		// unit already stands on it.
		foreach (var g in path)
		{
			g.LitSwitch(true);
		}
		// skip the starting cell
		path.First.Value.LitSwitch(false);
		path.RemoveFirst();

		Vector3 target = transform.position;
		Vector3 origin = transform.position;

		float moveTime = 0.42f * waitingTimeFactor;
		float elaspedTime = 0;

		while (path.Count > 0)
		{
			var g = path.First.Value;
			target = new Vector3(g.transform.position.x, transform.position.y, g.transform.position.z);
			elaspedTime = 0;
			transform.LookAt(target);
			path.RemoveFirst();

			bool isJump = false;

			// A height change above 0.3 from the current height is a jump, for example 0 to 0.5,
			// while 0 to 0.2 is a run. At the default scale a jump step takes 0.55 × 0.571 ≈ 0.31
			// s and a run step 0.35 × 0.571 = 0.2 s; the 0.3 s pre-jump wait is not scaled.
			if (Mathf.Abs(g.Height - origin.y) > 0.3f)
			{
				moveTime = 0.55f * waitingTimeFactor;
				animCache.CrossFade("Jump", 0.2f * waitingTimeFactor);
				animation["Jump"].speed = moveTimeScale;
				animation["Run"].speed = moveTimeScale;

				if (HorseAnim != null)
				{
					HorseAnim.CrossFade("Jump", 0.2f * waitingTimeFactor);
					HorseAnim["Jump"].speed = moveTimeScale;
					HorseAnim["Run"].speed = moveTimeScale;
				}

				//jumping
				yield return new WaitForSeconds(0.3f);
				isJump = true;
			}
			else
			{
				moveTime = 0.35f * waitingTimeFactor;
				animCache.CrossFade("Run", 0.3f * waitingTimeFactor);
				animation["Jump"].speed = moveTimeScale;
				animation["Run"].speed = moveTimeScale;
				if (HorseAnim != null)
				{
					HorseAnim.CrossFade("Run", 0.3f * waitingTimeFactor);
					HorseAnim["Jump"].speed = moveTimeScale;
					HorseAnim["Run"].speed = moveTimeScale;
				}
			}

			// A friendly unit standing on the cell shifts aside, holding 1.5 s during a jump and
			// 0.6 s during a run; the walker's own cell is ignored.
			var pass_unit = sc.GetUnit(g.pos);
			if (pass_unit != null && pass_unit != this && pass_unit.IsFriendly(this))
			{
				if (isJump)
				{
					pass_unit.StartCoroutine(pass_unit.PassShift(1.5f));
				}
				else
				{
					pass_unit.StartCoroutine(pass_unit.PassShift(0.6f));
				}
			}

			elaspedTime = 0;

			// Four tweens drive a jump: rise to the higher of the two heights plus 0.85 over 45%
			// of moveTime, fall to the cell height starting after that rise and lasting 65%, and
			// move X and Z linearly over the whole moveTime. Example: moveTime 0.31 s rises for
			// about 0.14 s and falls for about 0.2 s.
			if (isJump)
			{
				var hopRatio = 0.45f;
				var hopHeight = 0.85f;

				TweenParms parms = new TweenParms();
				parms.Ease(EaseType.EaseOutCubic);
				parms.Prop("position", new PlugVector3Y(Mathf.Max(g.Height, origin.y) + hopHeight));
				HOTween.To(trans, moveTime * hopRatio, parms);

				parms = new TweenParms();
				parms.Prop("position",
					new PlugVector3Y(g.Height));
				parms.Ease(EaseType.EaseInCubic);
				parms.Delay(moveTime * hopRatio);
				HOTween.To(trans, moveTime * 0.65f, parms);

				parms = new TweenParms();
				parms.Prop("position",
					new PlugVector3X(target.x));
				parms.Ease(EaseType.Linear);
				HOTween.To(trans, moveTime, parms);

				parms = new TweenParms();
				parms.Prop("position",
					new PlugVector3Z(target.z));
				parms.Ease(EaseType.Linear);
				HOTween.To(trans, moveTime, parms);
			}

			// Runs set the position by linear interpolation each frame; jumps leave the transform
			// to the tweens and use this loop only for timing and camera tracking.
			while (elaspedTime < moveTime)
			{
				elaspedTime += Time.deltaTime;
				float inter = Mathf.Min(1.0f, elaspedTime / moveTime);
				Vector3 pos = origin + (inter * (target - origin));
				if (!isJump)
				{
					trans.position = pos;
				}
				sc.MainCamera.LookAt(ShiftCameraPos(trans.position));
				yield return null;
			}

			if (isJump)
			{
				yield return new WaitForSeconds(0.21f * waitingTimeFactor);
			}

			// Snaps to the exact cell position and height, removing any interpolation or tween
			// drift before the next step starts from here.
			target.y = g.Height;
			trans.position = target;
			// update and continue
			origin = target;

			g.LitSwitch(false);

			if (isJump)
			{
				yield return new WaitForSeconds(0.2f * waitingTimeFactor);
				animCache.CrossFade("Idle", 0.12f);
				if (HorseAnim != null)
				{
					HorseAnim.CrossFade("Idle", 0.12f);
				}
				yield return new WaitForSeconds(0.351f * waitingTimeFactor);
			}
		}

		sc.MainCamera.LookAt(transform.position);
		animCache.CrossFade("Idle", 0.3f * waitingTimeFactor);
		if (HorseAnim != null)
		{
			HorseAnim.CrossFade("Idle", 0.3f * waitingTimeFactor);
		}
		// The logical cell is updated only now, after the last step.
		gridPos.X = moveX;
		gridPos.Y = moveY;

		// The shared acting flag is cleared for non-player turns, co-op or auto play; during an
		// ordinary player turn it is left as is.
		if (gameState.CurrentTurn != 0 || sc.IsCoOp || sc.IsInAutoPlay)
		{
			EnemyAI.unitIsActing = false;
		}

		if (actionEndingCallback != null)
		{
			actionEndingCallback();
		}

		yield break;
	}

	public bool isWounding = false;
	/// <summary>
	/// Applies one result to the target u, with this unit as the actor whose song ends when damage
	/// is dealt. Steps run in order: heal, damage with sudden death and life steal, block, flee,
	/// then the death check. Whenever the damage display declines, the coroutine stops at once.
	/// </summary>
	public IEnumerator Wounding(
		BattleLogic.BattleInfo info,
		Unit u,
		bool checkDeath = true,
		int skillID = -1)
	{
		var sc = SceneController.GetInstance();

		isWounding = true;

		if (info.Result == BattleLogic.BattleInfo.BattleResult.Heal)
		{
			// Healing clamps at MaxHP: HP 10 of 15 healed by 8 ends at 15.
			u.HP = Mathf.Clamp(u.HP + info.Damage, 0, u.MaxHP);
			if (!sc.PopDamageDisplay(u, info))
			{
				yield break;
			}
		}

		if (info.isDealingDamage())
		{
			if (sc.AliveTactics.UseUnit == this)
				sc.AliveTactics.StopSinging();
			// Sudden death sets damage to MaxHP + 1, so with MaxHP 15 the damage becomes 16 and HP
			// clamps to 0 whatever it was.
			if (info.isSuddenDeath())
				info.Damage = u.MaxHP + 1;
			u.HP = Mathf.Clamp(u.HP - info.Damage, 0, u.MaxHP);
			if (!sc.PopDamageDisplay(u, info))
			{
				yield break;
			}

			// The current unit heals by half the damage, rounded down, and the display shows the
			// HP actually gained: 9 damage gives +4, but at 14 of 15 HP only 1 is shown. The
			// original damage is restored afterwards for the checks below.
			if (info.Result == BattleLogic.BattleInfo.BattleResult.LifeSteal)
			{
				Unit originUnit = sc.gameState.CurrentUnit;
				if (originUnit != null)
				{
					// hp increased by dealing damage
					var oldHP = originUnit.HP;
					var realDamage = info.Damage;
					originUnit.HP = Mathf.Clamp(originUnit.HP + info.Damage / 2, 0, originUnit.MaxHP);
					info.Damage = originUnit.HP - oldHP;
					if (!sc.PopDamageDisplay(originUnit, info))
					{
						yield break;
					}
					info.Damage = realDamage;
				}
			}

			if (info.Damage > 0)
			{
				u.PlayAnimation("Wound", 0.3f);
			}

			var gs = sc.gameState;
			// A skill ID of -1 selects the skill currently chosen in the game state.
			var skill = (skillID < 0) ? gs.CurrentSkill.skill : Skill.GetSkill(skillID);

			GameObject hitFX;
			if (skill.HitFXName != null && skill.HitFXName != string.Empty)
			{
				hitFX = Instantiate(sc.GetVFXPrefab(skill.HitFXName), u.transform.position, Quaternion.identity) as GameObject;

				if (hitFX == null)
				{
					Debug.Log("" + skill.HitFXName);
				}

			}

			yield return new WaitForSeconds(0.51f);

			u.PlayAnimation("Idle", 0.3f);
		}
		if (info.Result == BattleLogic.BattleInfo.BattleResult.Block)
		{
			if (!sc.PopDamageDisplay(u, info))
			{
				yield break;
			}
			u.animCache.CrossFade("Block", 0.2f * waitingTimeFactor);
			SceneController.GetInstance().MainCamera.Shake();
			SystemSFX.GetInstance().Play(audio, SFXBlock);

			yield return new WaitForSeconds(0.6f);

			u.animCache.CrossFade("Idle", 0.3f * waitingTimeFactor);
		}
		if (info.Result == BattleLogic.BattleInfo.BattleResult.Flee)
		{
			if (!sc.PopDamageDisplay(u, info))
			{
				yield break;
			}
			u.animCache.CrossFade("Dodge", 0.2f * waitingTimeFactor);
			yield return new WaitForSeconds(1.1f);

			u.animCache.CrossFade("Idle", 0.3f * waitingTimeFactor);
		}

		// Passing checkDeath as false lets the caller handle a target left at 0 HP.
		if (checkDeath && u.HP <= 0)
		{
			Death(u);
		}

		isWounding = false;
	}

	/// <summary>
	/// Removes u from the scene or the prop map at once and deactivates it without an animation.
	/// Quest goal, normal and song buff visuals and the thumbnail are read from this instance while
	/// removal uses u, so both refer to one unit only when called as u.DeathNoAnim(u).
	/// </summary>
	public void DeathNoAnim(Unit u)
	{
		var sc = SceneController.GetInstance();
		if (u.isProp)
		{
			sc.RemoveProp(u);
			MapContainer.GetInstance().Grids[u.gridPos.X, u.gridPos.Y].UpdateFXGridPos();
		}
		else
		{
			sc.RemoveUnit(u);
		}
		if (questGoal != null)
		{
			questGoal.enabled = false;
		}

		if (normalBuffsEffect != null)
		{
			foreach (KeyValuePair<int, BuffEffect> effect in normalBuffsEffect)
			{
				effect.Value.BuffFX.CloseBuff();
			}
		}

		BattleThumbnail.Disable(this);

		u.RemoveAllDebuff();
		if (songBuffsEffect != null) songBuffsEffect.Clear();
		if (u.Team == 0) sc.numNonEnemyDeath++;
		u.gameObject.SetActive(false);
	}

	/// <summary>
	/// Lets a random witness speak, adds u to the current turn's dead list, removes it from the
	/// scene or the prop map, and closes its effects. The fade-out runs on the coroutine hub rather
	/// than on u, so it does not depend on u's own object staying active.
	/// </summary>
	public void Death(Unit u)
	{
		var sc = SceneController.GetInstance();

		// yell at target

		var witness = sc.RandomSpeakingUnit();
		if (witness != null)
		{
			// A hostile witness sets isKnockEnemy, which ActionCoroutine reads to choose its line;
			// a witness that is the dying unit says a retreat line; other friendly witnesses say
			// nothing.
			if (!witness.IsFriendly(u))
			{
				// add extra scream event for hatred
				sc.isKnockEnemy = true;
				CoroutineHub.GetInstance().StartCoroutine(sc.UnitSpeak(witness, SceneController.SpeakEvent.allyKnockEnemy));
			}
			else if (witness == u)
			{
				// add extra scream event for hatred
				CoroutineHub.GetInstance().StartCoroutine(sc.UnitSpeak(witness, SceneController.SpeakEvent.retreat));
			}

		}

		sc.CurrentTurnDeadUnits.Add(u);
		if (u.isProp)
		{
			sc.RemoveProp(u);
			MapContainer.GetInstance().Grids[u.gridPos.X, u.gridPos.Y].UpdateFXGridPos();
		}
		else
		{
			sc.RemoveUnit(u);
		}
		BattleThumbnail.Disable(this);

		if (questGoal != null)
		{
			questGoal.enabled = false;
		}

		if (normalBuffsEffect != null)
		{
			foreach (KeyValuePair<int, BuffEffect> effect in normalBuffsEffect)
			{
				effect.Value.BuffFX.CloseBuff();
			}
		}

		u.RemoveAllDebuff();
		if (songBuffsEffect != null) songBuffsEffect.Clear();

		if (u.Team == 0)
		{
			sc.numNonEnemyDeath++;
		}

		if (!dying)
		{
			CoroutineHub.GetInstance().StartCoroutine(u.DeadCorountine());
		}
	}

	private bool dying = false;
	/// <summary>
	/// Plays Dead, waits 0.5 s, spawns the death effect slightly above the unit, waits 0.5 s, then
	/// swaps every renderer to one additive material, keeping the originals in the material caches.
	/// Alpha falls by 0.5 per second, about 2 s, before the object is deactivated.
	/// </summary>
	IEnumerator DeadCorountine()
	{
		dying = true;

		animCache.CrossFade("Dead", 0.3f * waitingTimeFactor);

		yield return new WaitForSeconds(0.5f);

		GameObject hit = Instantiate(SceneController.GetInstance().GetVFXPrefab("FX/Dead")) as GameObject;
		if (hit != null)
		{
			hit.transform.position = transform.position;
			hit.transform.Translate(new Vector3(0, 0.1f, 0));
		}

		yield return new WaitForSeconds(0.5f);

		MeshRenderer[] MeshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
		SkinnedMeshRenderer[] SkinnedMeshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		Shader shader;
		shader = Shader.Find("Particles/Additive");
		Material mat = new Material(shader);
		if (meshMatCaches == null)
		{
			meshMatCaches = new List<Material>();
		}
		if (skinMeshMatCaches == null)
		{
			skinMeshMatCaches = new List<Material>();
		}
		meshMatCaches.Clear();
		skinMeshMatCaches.Clear();

		foreach (MeshRenderer m in MeshRenderers)
		{
			meshMatCaches.Add(m.material);
			m.material = mat;
		}

		foreach (SkinnedMeshRenderer m in SkinnedMeshRenderers)
		{
			skinMeshMatCaches.Add(m.material);
			m.material = mat;
		}

		float a = 1.0f;
		while (a > 0.0f)
		{
			a -= Time.deltaTime * 0.5f;
			mat.SetColor("_TintColor", new Color(1.0f, 1.0f, 0.3f, a));
			yield return null;
		}

		yield return new WaitForSeconds(0.15f);

		gameObject.SetActive(false);

		isWounding = false;
		dying = false;
	}

	/// <summary>
	/// Makes the same decisions as ActionCoroutine without cutscenes, speech, commands or song
	/// visuals; Blink and Teleport have their own handlers here. Team 0 outside co-op only runs the
	/// turn-over check; every other case clears the AI acting flag.
	/// </summary>
	public void ActionWithoutAnimation()
	{
		var sc = SceneController.GetInstance();
		sc.isKnockEnemy = false;
		BattlePanel.CurrentUnit = null;
		CloseActions();
		sc.TurnOffCells();

		var gs = sc.gameState;
		var skill = gs.CurrentSkill.skill;
		var ud = ClientData.GetUnitData(UnitID);
		if (Team == (int)Faction.Player)
		{
			// consume skill count
			if (!ConsumeSkill(skill.id))
			{
				Debug.LogWarning("Failed to consume skill " + skill.id.ToString());
			}
		}

		if (skill.skillType == Skill.Type.Song)
		{
			LiveTactics aliveSong = sc.AliveTactics;
			if (aliveSong.isSinging)
			{
				aliveSong.StopSinging();
			}

			aliveSong.StartSinging(skill, this, gridPos, sc.gameState.TurnCount);
			ActionCutscene.SongActionNoAnim();

		}
		else
		{
			if (sc.AliveTactics.UseUnit == this)
				sc.AliveTactics.StopSinging();

			if (Skill.UsageHeal(skill.usage))
			{
				ActionCutscene.HealActionNoAnim();
			}
			else if (skill.IDName.Equals("Lead"))
			{
				ActionCutscene.LeadActionNoAnim();
			}
			else if (skill.IDName.Equals("Blink"))
			{
				ActionCutscene.BlinkActionNoAnim();
			}
			else if (skill.IDName.Equals("Teleport"))
			{
				ActionCutscene.TeleportActionNoAnim();
			}
			else if (skill.IsMagic)
			{
				ActionCutscene.MagicAttackNoAnim();
			}
			else if (skill.skillType == Skill.Type.Summon)
			{
				ActionCutscene.SummonActionNoAnim();
			}
			else
			{
				ActionCutscene.MeleeAttackNoAnim();
			}
		}

		gs.CurrentState = GameState.State.SelectUnit;
		if (!godOfWarActivated)
		{
			IsActived = true;
		}
		else
		{
			lastGridPos = gridPos;
		}
		godOfWarActivated = false;
		if (Team == 0 && !sc.IsCoOp)
		{
			sc.panelInfo.actionList.CheckTurnOver();
		}
		else
		{
			EnemyAI.unitIsActing = false;
		}
	}

	/// <summary>
	/// Changes HP only: no display, sudden death or life steal. A target at 0 HP is removed and
	/// deactivated at once, skipping Death's dead list, buff cleanup and team 0 death counter.
	/// </summary>
	public void WoundingNoAnim(
		BattleLogic.BattleInfo info,
		Unit u,
		bool checkDeath = true)
	{
		if (info.Result == BattleLogic.BattleInfo.BattleResult.Heal)
		{
			u.HP = Mathf.Clamp(u.HP + info.Damage, 0, u.MaxHP);
		}

		if (info.isDealingDamage())
		{
			if (SceneController.GetInstance().AliveTactics.UseUnit == this)
				SceneController.GetInstance().AliveTactics.StopSinging();
			u.HP = Mathf.Clamp(u.HP - info.Damage, 0, u.MaxHP);
		}

		if (checkDeath && u.HP <= 0)
		{
			if (u.isProp)
			{
				SceneController.GetInstance().RemoveProp(u);
				MapContainer.GetInstance().Grids[u.gridPos.X, u.gridPos.Y].UpdateFXGridPos();
			}
			else
			{
				SceneController.GetInstance().RemoveUnit(u);
			}
			u.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Lights global cells for songs or effect cells around the target, collects every effect cell
	/// into the shared game state list, then aims the camera at the midpoint between this unit and
	/// the first effect cell, raised by that cell's height. With no effect cells it only logs a
	/// warning.
	/// </summary>
	public void PrepareAttack(Point target)
	{
		var sc = SceneController.GetInstance();
		var gs = sc.gameState;
		var skill = gs.CurrentSkill.skill;

		if (skill.IsSong)
		{
			sc.LightUpGlobalCells(skill.usage, this, Grid.FXState.EffectCell);
		}
		else
		{
			sc.LightUpEffectCells(this, target, skill);
		}
		if (gs.CurrentEffectedGrids == null)
		{
			gs.CurrentEffectedGrids = new List<Grid>();
		}

		sc.GetCellsOfState(ref gs.CurrentEffectedGrids, Grid.FXState.EffectCell);

		if (gs.CurrentEffectedGrids.Count == 0)
		{
			Debug.LogWarning("No effect cells!!");
			return;
		}

		// move camera to gaze
		var targetV = gs.CurrentEffectedGrids[0].transform.position;
		targetV.y += gs.CurrentEffectedGrids[0].Height;
		var midPoint = (targetV + this.transform.position) / 2.0f;
		sc.MainCamera.LookAt(midPoint, false);
	}

	/// <summary>
	/// Relies on cells already lit in the effect state, as PrepareAttack leaves them, and only
	/// collects them. Input is disabled before the action and restored by the ending callback; with
	/// no effect cells it returns before disabling input.
	/// </summary>
	public void UseSkill()
	{
		GameState gs = SceneController.GetInstance().gameState;


		if (gs.CurrentEffectedGrids == null)
		{
			gs.CurrentEffectedGrids = new List<Grid>();
		}

		SceneController.GetInstance().GetCellsOfState(ref gs.CurrentEffectedGrids, Grid.FXState.EffectCell);

		// move camera to gaze
		if (gs.CurrentEffectedGrids.Count == 0)
		{
			Debug.LogError("No effect cells!!");
			return;
		}

		var targetV = gs.CurrentEffectedGrids[0].transform.position;
		targetV.y += gs.CurrentEffectedGrids[0].Height;
		var midPoint = (targetV + this.transform.position) / 2.0f;
		SceneController.GetInstance().MainCamera.LookAt(midPoint, false);

		StageInputHandler.GetInstance().ChangeState<DisabledState>();

		actionEndingCallback = () =>
		{
			StageInputHandler.GetInstance().ChangeState<InitialState>();
		};
		StartCoroutine(ActionCoroutine());
	}

	/// <summary>
	/// Clips missing on this unit are skipped; the horse mirrors the fade only when it has a clip
	/// with the same name.
	/// </summary>
	public void PlayAnimation(string animName, float crossFadeTime = 0.3f)
	{
		if (animation.GetClip(animName) == null)
		{
			return;
		}

		animation.CrossFade(animName, crossFadeTime);
		if (Horse != null)
		{
			if (Horse.animation.GetClip(animName) != null)
			{
				Horse.animation.CrossFade(animName, crossFadeTime);
			}

		}
	}

	/// <summary>
	/// Outside stage mode only the Rigidbody is set up. In stage mode it adds a shadow, a team ring
	/// raised 0.42 and parented to the unit, and an HP panel; without a SceneController it destroys
	/// any child horse and this component. It then creates the speaker, loads class config and
	/// skills, the passive skill and base stats.
	/// </summary>
	public void Start()
	{
		rigidbody.isKinematic = true;
		rigidbody.useGravity = false;

		if (GlobalStates.CurrentMode != GlobalStates.Mode.StageMode)
		{
			return;
		}

		gameObject.AddComponent<FS_ShadowSimple>();

		// create UI panel
		GameObject panelGo = null;
		this.panel = null;

		// create buff storage
		if (buffs == null)
		{
			buffs = new List<EquippedBuff>();
		}

		var sc = SceneController.GetInstance();
		if (sc != null)
		{
			// In stage mode the collider stays disabled, matching Awake.
			collider.enabled = false;

			// create fxmarker for detecting perfect attribute bounsa
			var marker = Instantiate(sc.GetVFXPrefab("FX/TeamRing")) as GameObject;
			fxMarker = marker.GetComponent<FXMarker>();
			fxMarker.transform.position = transform.position;
			var localPos = fxMarker.transform.localPosition;
			localPos.y += 0.42f;
			fxMarker.transform.localPosition = localPos;
			fxMarker.transform.parent = transform;
			fxMarker.Team = Team;

			// create UI for showing HP level
			panelGo = Instantiate(sc.GetVFXPrefab("UI/Prefab/UnitPanel")) as GameObject;
			panelGo.transform.parent = SceneController.GetInstance().UnitPanelLayer.transform;

			this.panel = panelGo.GetComponent<UnitPanel>();
			this.panel.Owner = this;
			this.panel.Camera = SceneController.GetInstance().MainCamera.gameObject.GetComponent<Camera>();
		}
		else
		{
			Horse horse = GetComponentInChildren<Horse>();
			if (horse != null)
			{
				Destroy(horse.gameObject);
			}
			Destroy(this);
			return;
		}

		// An invalid ID or missing unit data returns before initUnitValue, leaving base stats at
		// their field defaults.
		if (UnitID < 0)
		{
			Debug.LogError("Invalid unit ID!!");
			return;
		}

		Speaker = gameObject.AddComponent<BattleSpeaker>();
		Speaker.UnitID = UnitID;
		Speaker.Init();

		// A speaker that fails to initialize is removed, leaving Speaker null, which
		// HandleCutInOrCV checks.
		if (Speaker.IsFailed)
		{
			Destroy(Speaker);
			Speaker = null;
		}

		var udo = ClientData.GetUnitData(UnitID);
		if (udo == null)
		{
			Debug.LogError("Missing unit data for " + UnitID.ToString());
			return;
		}
		LoadClassConfig(udo._class);
		// init levels
		// pooling may cause unit havning preinit skills
		if (Skills == null)
		{
			Skills = new List<EquipSkill>();
		}
		if (Skills.Count == 0)
		{
			// add preinit skills 
			for (int i = 0; i < udo.fixedSkill.Count; i++)
			{
				// Fixed skills get the -2 marker, so they never run out and ConsumeSkill never
				// reduces them.
				Skills.Add(new EquipSkill(udo.fixedSkill[i], -2));
			}

			var cd = ClientData.instance;
			var ud = cd.UserData;
			var uo = cd.GetUnit(UnitID);
			if (ud != null && uo != null && Team == 0)
			{
				// Up to three chosen skills are added for team 0, with counts taken from the
				// user's inventory or 0 if absent. Example: skill1 5, skill2 -1 and skill3 a fixed
				// skill adds only skill 5.
				var skids = new int[] { uo.skill1, uo.skill2, uo.skill3 };
				for (int i = 0; i < skids.Length; ++i)
				{
					var skid = skids[i];
					var count = 0;

					if (skid < 0 || udo.fixedSkill.Contains(skid))
					{
						continue;
					}

					if (ud.skills.Exists(e => e.id == skid))
					{
						var oc = ud.skills.Find(e => e.id == skid);
						count = oc.num;
					}

					Skills.Add(new EquipSkill(skid, count));
				}
			}
		}

		passiveSkills = PassiveSkill.GetPassive(udo.passiveSkill);

		initUnitValue();
	}

	/// <summary>
	/// Any class other than 0 first loads class 0, so base sounds and animations load before the
	/// class's own entries. Each call ends by playing Idle and, after 0.02 s, moving it to a random
	/// point between 0 and 0.8 of its length, so units started together do not share one Idle
	/// phase.
	/// </summary>
	private void LoadClassConfig(int classID)
	{
		// base settings
		if (classID != 0)
		{
			LoadClassConfig(0);
		}

		Animation animation = GetComponent<Animation>();

		var classConfig = ClientData.instance.GetClassConfig(classID);
		if (classConfig != null)
		{
			// update SFX
			if (classConfig.sfx != null)
			{
				if (classConfig.sfx.jump != null)
				{
					SFXJump = AssetManager.GetInstance().LoadAudioClip(classConfig.sfx.jump);
				}
				if (classConfig.sfx.fall != null)
				{
					SFXFall = AssetManager.GetInstance().LoadAudioClip(classConfig.sfx.fall);
				}
				if (classConfig.sfx.step != null)
				{
					SFXStep = AssetManager.GetInstance().LoadAudioClip(classConfig.sfx.step);
				}
				if (classConfig.sfx.whoop != null)
				{
					SFXWhoop = AssetManager.GetInstance().LoadAudioClip(classConfig.sfx.whoop);
				}
				if (classConfig.sfx.hit != null)
				{
					SFXHit = AssetManager.GetInstance().LoadAudioClip(classConfig.sfx.hit);
				}
				if (classConfig.sfx.block !=null)
				{
					SFXBlock = AssetManager.GetInstance().LoadAudioClip(classConfig.sfx.block);
				}
				if (classConfig.sfx.critical != null)
				{
					SFXCriticalHit = AssetManager.GetInstance().LoadAudioClip(classConfig.sfx.critical);              
				}
			}

			// add animations
			if (classConfig.animation != null)
			{
				foreach (var i in classConfig.animation)
				{
					// Each entry maps an animation name to a clip asset; a clip that fails to load
					// is logged and skipped, leaving that name unset.
					var clip = AssetManager.GetInstance().LoadAnimClip(i.Value);
					if (clip == null)
					{
						Debug.LogError("AnimClip \"" + i.Value + "\" not found!!");
					}
					else
					{
						animation.AddClip(clip, i.Key);
					}
				}
			}
		}

		animation.Play("Idle");
		StartCoroutine(MiscUtilities.DelayedLambda0Arg(0.02f,
			() =>
			{
				var t = UnityEngine.Random.Range(0.0f, 0.8f);
				AnimationState animState = animation["Idle"];
				animState.normalizedTime = t;
			}));
	}

	void Update()
	{
	}

	void OnMouseDown()
	{
	}

	void OnMouseUp()
	{
	}

}

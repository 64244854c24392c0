/*
 * Plans and plays out turns for computer-controlled units on a grid map. SetupAIs wires the
 * planning methods into a DecisionTree stored in TestAI. Condition nodes call
 * ConditionShouldSummon, EnemyInSight and ConditionShouldHeal, and action nodes call
 * MoveTowardEnemy, AttackEnemy, SummonMinion and similar planners. Every planner writes its choice
 * (moveTo, skillToUseIndex, skillTarget, weakestUnit) into the static currentNote, and
 * ExecuteThought later reads that note to move the unit, fire the skill and clear it.
 * SkillAOEScore and SkillAOEDamage expand a skill's pattern into affected cells for scoring.
 * SetupAITargets puts quest goals into enemyNote and allyNote and has to run after SetupAIs, which
 * empties them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

//AI behaviors
public class AI {

    /// <summary>
    /// Stored in a unit's aiType and tested by the criteria built in SetupAIs. AIRandom casts a
    /// random int from 0 to 5 back into this enum, so the members must stay numbered 0 to 5 without
    /// gaps.
    /// </summary>
    public enum AIType {
        Aggresive = 0,   // Attack enemy ASAP, skill usage priority by PSP/power
        Passive,         // Ignore most of the enemy, only target VIP and defend
        Driven,          // Ignore enemy, always try to finish the objectives
        HealerAttack,    // For healer class (healer attack)
        HealerDefense,   // For healer class (healer defense and move)
        SkillByHPRate    // Only working for BOSS
    }

    #region Fields

    /// <summary>
    /// Filled by SetupAIs, which builds the tree in a local variable of the same name and only
    /// stores it here as its last step; it is null until then.
    /// </summary>
    public static DecisionTree TestAI;
    
    public List<DecisionTree> AIs = new List<DecisionTree>();
    
    #endregion

    #region Methods
    #region General

	/// <summary>
	/// Per-side goal notes. SetupAIs empties their targetUnits and targetCells lists.
	/// SetupAITargets then adds defend goals to enemyNote and assassinate or occupy goals to
	/// allyNote; nothing shown here fills neutralNote.
	/// </summary>
	public static AINoteToSelf enemyNote = new AINoteToSelf();
	public static AINoteToSelf allyNote = new AINoteToSelf();
	public static AINoteToSelf neutralNote = new AINoteToSelf();
	/// <summary>
	/// The note every planner in this class reads and writes. It starts null, and SetupAIs creates
	/// one if it is still null. ExecuteThought clears it after each unit's action.
	/// </summary>
	public static AINoteToSelf currentNote = null;

    /// <summary>
    /// Play the AI made decision (move and attack).
    /// </summary>
    /// <param name='ego'>
    /// Unit itself.
    /// </param>
    /// <param name='skipAnims'>
    /// Skip animations.
    /// </param>
	public static IEnumerator ExecuteThought(Unit ego, bool skipAnims = false) {
		
		// Plays the plan in currentNote in two phases: first the move to moveTo, then the skill at
		// skillTarget. EnemyAI.unitIsActing is the handshake with the animation code. It is set
		// true before each animated step, and the coroutine yields every frame until other code
		// sets it false again, so if the flag is never cleared the coroutine never finishes. Every
		// exit path clears the note, so the next unit starts from an empty plan.
		SceneController sc = SceneController.GetInstance();
        
        if (currentNote.HasMoveTarget()) {
			EnemyAI.unitIsActing = true;
			if (skipAnims) {
				// Skipping: set the unit position directly.
				sc.SetUnitGridPos(ego, currentNote.moveTo);
				// With no animation to report the move, a baked move command is queued directly
				// from ego.initIdx, the target cell and the current turn count, and the move is
				// then finalized the same way as in the animated branch.
				sc.EnqueueCommand(StageCommand.BakeMoveCommand(ego.initIdx, ref currentNote.moveTo, sc.gameState.TurnCount));

				sc.FinalizeMoveCmd();
			} else {
				ego.Move(currentNote.moveTo);
				sc.FinalizeMoveCmd();
				// Wait for move -- this will also wait until the choice is over.
				while (EnemyAI.unitIsActing)
					yield return null;
			}
            
            // Taken after the move has finished or been set directly, so lastGridPos holds the
            // cell the unit acts from.
            ego.lastGridPos = ego.gridPos;
        }

        if(currentNote.HasSkillTarget())
        {
            // GetGrid may give null for a skillTarget off the map. The null check below then skips
            // the action, and unitIsActing is reset at the end of the method.
            sc.gameState.CurrentTargetGrid = MapContainer.GetInstance().GetGrid(currentNote.skillTarget);

            // The unit, skill and target cell are written to the shared game state before
            // PrepareAttack is called. CurrentEffectedGrids is read from that same state right
            // after it.
            sc.gameState.CurrentUnit = ego;
            sc.gameState.CurrentSkill = ego.Skills[currentNote.skillToUseIndex];
			
			EnemyAI.unitIsActing = true;

            Grid targetCell = sc.gameState.CurrentTargetGrid;

            if (targetCell != null)
            {

                ego.PrepareAttack(currentNote.skillTarget);

                // An empty affected area means the skill would hit nothing. The unit is marked as
                // having acted, and the note and flag are reset here because the yield break skips
                // the cleanup at the end.
                if (sc.gameState.CurrentEffectedGrids.Count == 0)
                {
                    ego.IsActived = true;
                    currentNote.Clear();
					EnemyAI.unitIsActing = false;
                    yield break;
                }

				// The scene's skipAITurn forces the instant path even when the caller asked for
				// animations.
				if (skipAnims || sc.skipAITurn) {
					// Use skill & apply result
					ego.ActionWithoutAnimation();
				} else {
					// Start action
					ego.StartCoroutine(ego.ActionCoroutine());

					// Wait for action
					while (EnemyAI.unitIsActing)
						yield return null;
				}
			}
        }
        else
        {
            // With no skill target the unit still ends its turn: it is marked as having acted
            // without taking any action.
            ego.IsActived = true;
        }

		// Reached after both phases, including when the target cell was null. Resetting the flag
		// here keeps a stale true from blocking the next unit's waits.
		EnemyAI.unitIsActing = false;
        
        currentNote.Clear();
    }

    /// <summary>
    /// Evaluate the AOE skill's score and if can't use at the position, then return -1.
    /// </summary>
    /// <returns>
    /// The score.
    /// </returns>
    /// <param name='ego'>
    /// AI actor.
    /// </param>
    /// <param name='skillId'>
    /// Skill Id.
    /// </param>
    /// <param name='stand'>
    /// Position where AI stand.
    /// </param>
    /// <param name='target'>
    /// Target position.
    /// </param>
    public static float SkillAOEScore(Unit ego, int skillId, Point stand, Point target)
    {
        // Scores a skill cast from stand at target by listing the cells it would touch and
        // weighting whoever stands on them. Returns -1 when target is off the map or a line skill
        // is not aimed along a row or column. A pattern outside the four handled cases leaves the
        // list empty and scores 0.
        List<Point> effectPoints = new List<Point>();
		float score = 0f;
        if(!MapContainer.GetInstance().IsValidGridPos(target))
        {
            return -1f;
        }
        
        Skill skill = ego.Skills[skillId].skill;
		
		Point skillRange = skill.GetRange();
        switch (skill.Pattern)
        {
        // Circle hits only the aimed cell.
        case Skill.AttackPattern.Circle:
            effectPoints.Add(target);
            break;
        case Skill.AttackPattern.BombAE:
            {
                // BombAE covers a diamond of Manhattan radius EffectedRange centred on target: for
                // each column offset i, the row offset runs up to range - |i|. With range 1 that
                // is five cells, the centre and its four neighbours.
                int range = skill.EffectedRange;
                for(int i = -range; i <= range; i++)
                {
                    int y = range - Mathf.Abs(i);
                    for(int j = -y; j <= y; j++)
                    {
                        effectPoints.Add(target + new Point(i, j));
                    }            
                }
            }
            break;
        case Skill.AttackPattern.FlashAE:
            {
                // FlashAE is centred on the caster's stand cell, not on target: a diamond of
                // radius range Max, with cells nearer than AbsMin dropped. With Max 2 and AbsMin 1
                // this is the 13-cell diamond minus its centre, 12 cells.
                int range = skillRange.Max;
                Point zeroPt = new Point(0, 0);
                for(int i = -range; i <= range; i++)
                {
                    int y = range - Mathf.Abs(i);
                    for(int j = -y; j <= y; j++)
                    {
                        Point temp = new Point(i, j);
					    if(temp.ManhattanDistance(zeroPt) < skillRange.AbsMin) {
						    continue; //Min
					    }
                        effectPoints.Add(stand + temp);
                    }            
                }
            }
            break;
        case Skill.AttackPattern.LineAE:
            {
                Point d2 = (target - stand);
                // Rejects a target on the caster's own cell, any diagonal, and any offset with
                // both axes non-zero, so only a target sharing a row or column passes.
                if(d2.X == d2.Y || (d2.X == 0 && d2.Y == 0) || (d2.X != 0 && d2.Y != 0))
                    return -1;
                // Unit step toward the target along the shared axis. For example, stand (2,2) and
                // target (2,5) give d2 (0,3) and direction (0,1).
                Point direction = d2.X == 0 ? new Point(0, d2.Y > 0 ? 1 : -1) : new Point(d2.X > 0 ? 1 : -1, 0);
                // Cells run from range Min to range Max along that direction, however far away
                // target is. With Min 1 and Max 3 the example yields (2,3), (2,4) and (2,5).
                for(int i = skillRange.Min; i <= skillRange.Max ; i++)
                {
                    effectPoints.Add(stand + direction * i);
                }
            }
            break;
        }
        // Penalize own position, allies and friendly units; reward enemies.
        Unit u;
        // The stand cell is checked before its occupant, so it always costs -2, whether or not
        // anyone stands there. On other cells, an empty cell or the caster adds nothing, a
        // teammate -1.8, a friendly unit -1.2, anyone else +1, or +2 if currentNote marks them as
        // a target unit. Example: a blast over the stand cell, one teammate and two enemies, one
        // of them a target, scores -2 - 1.8 + 1 + 2 = -0.8.
        for (int i = 0; i < effectPoints.Count; ++i)
        {
            u = SceneController.GetInstance().GetUnit(effectPoints[i]);
			if (effectPoints[i] == stand) {
                score += -2;
			}
			else if(u == null || u == ego) {
                continue;
			}
            else if(ego.Team == u.Team) { // 相同陣營計算（理論上target底下等於ego會先跳過）
                score += -1.8f;
            }
            else if(ego.IsFriendly(u)) { // 友好陣營計算
                score += -1.2f;
            }
			else { // 非友軍狀態檢查是否敵人
                score += currentNote.IsTargetUnit(u) ? 2 : 1;
            }
        }
		return score;
    }

    /// <summary>
    /// Evaluate the AOE skill's damage and if can't use at the position, then return -1.
    /// </summary>
    /// <returns>
    /// The damage.
    /// </returns>
    /// <param name='ego'>
    /// AI actor.
    /// </param>
    /// <param name='skillId'>
    /// Skill Id.
    /// </param>
    /// <param name='stand'>
    /// Position where AI stand.
    /// </param>
    /// <param name='target'>
    /// Target position.
    /// </param>
    public static int SkillAOEDamage(Unit ego, int skillId, Point stand, Point target)
    {
        // Uses the same cell expansion as SkillAOEScore, but sums the result values BattleLogic
        // probes for each occupant instead of fixed weights. Values on the stand cell, on
        // teammates and on friendly units are subtracted, and values on everyone else are added.
        // Off-map targets and badly aimed lines return -1, just as in the score version.
        List<Point> effectPoints = new List<Point>();
		int damage = 0;
        if(!MapContainer.GetInstance().IsValidGridPos(target))
        {
            return -1;
        }

        Skill skill = ego.Skills[skillId].skill;

        Point skillRange = skill.GetRange();
        switch (skill.Pattern)
        {
        case Skill.AttackPattern.Circle:
            effectPoints.Add(target);
            break;
        case Skill.AttackPattern.BombAE:
            {
                int range = skill.EffectedRange;
                for (int i = -range; i <= range; i++)
                {
                    int y = range - Mathf.Abs(i);
                    for (int j = -y; j <= y; j++)
                    {
                        effectPoints.Add(target + new Point(i, j));
                    }
                }
            }
            break;
        case Skill.AttackPattern.FlashAE:
            {
                int range = skillRange.Max;
                Point zeroPt = new Point(0, 0);
                for (int i = -range; i <= range; i++)
                {
                    int y = range - Mathf.Abs(i);
                    for (int j = -y; j <= y; j++)
                    {
                        Point temp = new Point(i, j);
					    if(temp.ManhattanDistance(zeroPt) < skillRange.AbsMin) {
						    continue; //Min
					    }
                        effectPoints.Add(stand + temp);
                    }
                }
            }
            break;
        case Skill.AttackPattern.LineAE:
            {
                Point d2 = (target - stand);
                if (d2.X == d2.Y || (d2.X == 0 && d2.Y == 0) || (d2.X != 0 && d2.Y != 0))
                    return -1;
                Point direction = d2.X == 0 ? new Point(0, d2.Y > 0 ? 1 : -1) : new Point(d2.X > 0 ? 1 : -1, 0);
                for (int i = skillRange.Min; i <= skillRange.Max; i++)
                {
                    effectPoints.Add(stand + direction * i);
                }
            }
            break;
        }
        
        Unit u;
        for (int i = 0; i < effectPoints.Count; ++i)
        {
            u = SceneController.GetInstance().GetUnit(effectPoints[i]);
            if (u == null)
            {
                continue;
            }
            // The probed evasion is mapped to (1000 - evasion) / 10 and clamped to 0..100, and the
            // value is dropped when this reaches 100. Because of integer division that happens
            // only for evasion 0 or below. Evasion 0 gives 100 and a zero value, while evasion 1
            // gives 999 / 10 = 99 and the value counts.
            int initRes = (1000 - BattleLogic.ProbeEvasion(ego, u, skill)) / 10;
            initRes = Mathf.Clamp(initRes, 0, 100);
            BattleLogic.BattleInfo info = null;
            int value = BattleLogic.ProbeResultValue(ego, u, skill, out info);
            if (initRes == 100) {
                value = 0;
            }

            // Unlike SkillAOEScore there is no skip for the caster, so a caster inside its own
            // area subtracts the value probed on itself.
            if (effectPoints[i] == stand)
            {
                damage -= value;
            }
            else if(ego.Team == u.Team) // 相同陣營計算（理論上target底下等於ego會先跳過）
            {
                damage -= value;
            }
            else if(ego.IsFriendly(u)) // 友好陣營計算
            {
                damage -= value;
            }
            else // 非友軍狀態檢查是否敵人
            {
                damage += value;
            }
        }

        return damage;
    }
    /// <summary>
    /// Finds a path toward the enemy.
    /// </summary>
    /// <param name='ego'>
    /// Unit itself.
    /// </param>
    public static void MoveTowardEnemy(Unit ego)
    {

        // Plans only the move for an attacker. It picks one reference skill, scores every
        // reachable empty cell by the enemies that skill could reach from there, and writes the
        // best cell to currentNote.moveTo. When no cell reaches an enemy it paths toward enemies
        // with A*, and as a last resort it takes a cell near the weakest enemy. It writes no skill
        // fields; in SetupAIs its node leads on to AttackEnemy or SummonMinion.
        SceneController sc = SceneController.GetInstance();
        MapContainer c = MapContainer.GetInstance();

        // Clears any leftover highlight, because the cell lists below are read back from whichever
        // cells carry the MoveCell or SkillCell state.
        sc.TurnOffCells();
        sc.gameState.CurrentAction = GameState.Actions.Move;

        // Select usable attack skill
		bool isAOE = false;
        // The reference skill is the first usable damage skill. Each later skill that ignores
        // height limits or is an area skill overrides it, and the loop stops at the first skill
        // that is both. For skills [sword, fire area, bow ignoring height], s goes 0, 1, 2.
        // hasMeleeSkill records any usable skill with max range 1 seen before that stop.
        int s = -1;
        bool hasMeleeSkill = false;
		Point skillRange = new Point(1, 1);
        for (int i = 0; i < ego.Skills.Count; i++) // Changed to let enemy AI to use all skills.
        {
            Unit.EquipSkill es = ego.Skills[i];
            if (!es.IsAvailable || !AISkillUsageAllowed(ego, es.skill.id) || !Skill.UsageDamage(es.skill.usage))
                continue;

			Point sRange = es.skill.GetRange();
            if (sRange.Max == 1)
                hasMeleeSkill = true;
				
			if (s == -1 || es.skill.IgnoreGeoLimit || es.skill.IsAOE) {
				s = i;
				skillRange = es.skill.GetRange();
			}

			if (es.skill.IgnoreGeoLimit && es.skill.IsAOE) // Optimize: for AOE only...
				break;
        }

        if (s < 0 || s >= ego.Skills.Count)
        {
            Debug.LogWarning("No usable attack skill");
            currentNote.ClearMove();
            return;
        }

        List<Unit> enemyList = new List<Unit>();

        // Marks every cell the unit can reach within MOV (range 0 to MOV) as MoveCell, so the list
        // below can be read back by that state.
        sc.LightUpCells(ego.gridPos,
            new Point(0, ego.MOV),
            (GameState.Turn)ego.Team,
            ego.GetMoveOptionFlag(),
            Grid.FXState.MoveCell);

        // Get the cells that are available to move to
        List<Grid> moveToCells = null;
        sc.GetCellsOfState(ref moveToCells, Grid.FXState.MoveCell);

        // Remove all occupied cells
        moveToCells.RemoveAll(g =>
        {
            // Cells held by other units are dropped, but the unit's own cell stays, so staying put
            // remains an option.
            Unit u = sc.GetUnit(g.pos);
            return u != null && u != ego;
        });

		// Every unit outside the caster's faction counts as an enemy here, whatever its team.
		enemyList = sc.GetUnitsExcluFac(ego.GetFaction()); // Get enemy list
        if (enemyList.Count <= 0)
        {
            currentNote.ClearMove();
            Debug.LogWarning("No enemy");
            return;
        }

        // Weakest first
        Comparison<Unit> comparer = (a, b) =>
        {
            // Weakest first: ascending HP ratio. Ratios less than 0.05 apart count as equal and
            // are ordered by lower Deffence, so 0.40 vs 0.43 goes by Deffence, while 0.40 vs 0.50
            // puts 0.40 first. enemyList[0] is then the weakest enemy, which both fallbacks use.
            float ah = (float)(int)a.HP / (float)(int)a.MaxHP;
            float bh = (float)(int)b.HP / (float)(int)b.MaxHP;
            if (Mathf.Abs(ah - bh) < 0.05f)
            {
                return a.Deffence.CompareTo(b.Deffence);
            }
            else
            {
                return ah.CompareTo(bh);
            }
        };
        enemyList.Sort(comparer);
        
        // The current cell is the A* start point below.
        Grid mostOptimalGrid = c.GetGrid(ego.gridPos);
        Grid fallbackGrid = mostOptimalGrid;

        sc.TurnOffCells();

        // Determine which cell is the best to stand at
        int bestGridId2 = -1;
        int bestGridId = -1;
        // bestScore2 tracks the smallest distance found, so it starts at int.MaxValue. bestScore
        // starts at 0, so a cell must reach at least one enemy to be chosen.
        int bestScore2 = int.MaxValue;
        int bestScore = 0;

        List<Grid> targetCells = null;

        Skill skill = ego.Skills[s].skill;
        isAOE = skill.IsAOE;
        if (skill.Pattern == Skill.AttackPattern.BombAE)
        {
            // A blast reaches past its cast range by its radius, so the max reach is widened; for
            // example, range (1,3) with EffectedRange 1 becomes (1,4).
            skillRange.Y += skill.EffectedRange;
        }

        for (int i = 0; i < moveToCells.Count; ++i)
        {
            Grid moveToCell = moveToCells[i];

            Unit targetU = null;

            // The previous cell's SkillCell highlight is cleared before lighting from this cell;
            // otherwise the read-back would mix both areas.
            sc.TurnOffCells();
            sc.LightUpCells(moveToCell.pos, skillRange, (GameState.Turn)ego.Team,
				skill.GetOptionFlag(), Grid.FXState.SkillCell);
            sc.GetCellsOfState(ref targetCells, Grid.FXState.SkillCell);

            int score = 0;
            // Area skills add 1 per enemy in reach. Single-target skills keep the best rank
            // instead: an enemy at index k of the weakest-first list scores Count - k. With 4
            // enemies and reachable ones at indices 1 and 3, the cell scores max(3, 1) = 3.
            targetCells.ForEach(g =>
            {
                targetU = sc.GetUnit(g.pos);

                if (targetU == null)
                    return;
                if (ego.IsFriendly(targetU))
                    return;
                if (isAOE)
                {
                    // Count every enemy in the area
                    score += 1;
                }
                else
                {
                    // Weaker enemies give a higher score
                    int targetCnt = enemyList.FindIndex(u => targetU == u);
                    if (score < enemyList.Count - targetCnt)
                    {
                        score = enemyList.Count - targetCnt;
                    }
                }
            });

            // Strict > keeps the earliest cell on ties, in the order GetCellsOfState returned
            // them.
            if (score > bestScore) {
                bestGridId = i;
                bestScore = score;
            }

            // Fallback: closest cell to the weakest enemy
            int d = moveToCell.pos.ManhattanDistance(enemyList[0].gridPos);
            if (d < bestScore2 && d >= skillRange.Min) {
                bestScore2 = d;
                bestGridId2 = i;
            }
        }
        sc.TurnOffCells();
        // Any cell with an enemy in reach ends the plan here.
        if (bestGridId >= 0 && bestGridId < moveToCells.Count) {
            currentNote.moveTo = moveToCells[bestGridId].pos;
            return;
        }
        
        //No target within reach
        SpatialAStar<Grid, Grid> astar = new SpatialAStar<Grid, Grid>(c.Grids);

		LinkedList<Grid> path = null;
		bestScore = 999;

		for (int i = 0; i < enemyList.Count; ++i) {
			path = astar.Search(mostOptimalGrid.pos, enemyList[i].gridPos, null, ego);
			if (path != null) {
				// Units with a melee skill are scored against range 1, even when the reference
				// skill reaches farther.
				int rangeVal = skillRange.Max; // Use max range
				if (hasMeleeSkill)
					rangeVal = 1;
					
				for (int j = 0; j < moveToCells.Count; ++j) {
					int curScore = EnemyAI.CalculateScoreAdvPath(moveToCells[j].pos, path, rangeVal);
					if (curScore < bestScore) {
						bestScore = curScore;
						bestGridId = j;
					}
				}
			}
		}
		// A score below 999 means some enemy had a path; otherwise the min-distance fallback cell
		// is used.
		if (bestScore < 999) {
            currentNote.moveTo = moveToCells[bestGridId].pos;
		} else {
            currentNote.moveTo = moveToCells[bestGridId2].pos;
		}
	}
	
	/// <summary>
	/// Returns the higher-Power skill of two indices. If either index is negative the larger one
	/// wins, so a real index always beats -1. Equal Power returns idx2, so in the callers, which
	/// pass the examined skill second, that skill replaces the current best on ties.
	/// </summary>
	public static int GetStrongerSkillIdx(Unit u, int idx1, int idx2) {
		if (idx1 < 0 || idx2 < 0)
			return Mathf.Max(idx1, idx2);
		
		if (u.Skills[idx1].skill.Power > u.Skills[idx2].skill.Power) {
			return idx1;
		}
		return idx2;
	}
	

	public static bool AISkillUsageAllowed(Unit unit, int skillID)
	{
		// Only team 0 units with autoUseSkill off are limited: they may use only the skills listed
		// in their ClientData fixedSkill, and a missing unit record or fixedSkill list blocks
		// every skill. Any other unit may use any skill with a non-negative id.
		if (unit == null || skillID < 0) {
			return false;
		}

		if (!SceneController.GetInstance().autoUseSkill &&
			unit.Team == 0) {

			var unitData = ClientData.GetUnitData(unit.UnitID);
			if (unitData == null) {
				return false;
			}
			if (unitData.fixedSkill == null ||
				!unitData.fixedSkill.Contains(skillID)) {
				return false;
			}
		}

		return true;
	}

    public static void AttackEnemy(Unit ego) {
        // Chooses the skill and target from the cell the unit will stand on: moveTo if a move is
        // planned, otherwise the current cell. It tries every usable damage skill and keeps the
        // best area result in bestIdx and bestTarget. Circle skills also track the weakest
        // reachable enemy in currentNote.weakestUnit, which is not reset here, so comparisons
        // start from whatever the note already holds. It writes skillTarget and skillToUseIndex
        // but moves nothing.
        SceneController sc = SceneController.GetInstance();
		sc.gameState.CurrentAction = GameState.Actions.Skill;
		int bestIdx = -1;
		// Starts at -999 so the first scored candidate is accepted, even with a negative area
		// score.
		float bestScore = -999;
		Point bestTarget;
		bestTarget = new Point();

		Point target;
		target = new Point();
		if (currentNote.HasMoveTarget()) {
			target = currentNote.moveTo;
		} else {
			target = ego.gridPos;
		}
		
		// Height of the standing cell, used to rule out targets more than 0.51 higher.
		float attackerHeight = MapContainer.GetInstance().GetGridHeight(target);

        // Determinate the skill should use in the case let AI to only use ALL of its skills
        //  if it has no MELEE attack or its desination cannot deal enough damage
        int skillLoopCnt = 0;
        
		for (skillLoopCnt = 0; skillLoopCnt < ego.Skills.Count; skillLoopCnt++)
        {
            Unit.EquipSkill es = ego.Skills[skillLoopCnt];
            Skill skill = es.skill;
            if (!es.IsAvailable ||
				!AISkillUsageAllowed(ego, skill.id) ||
				ego.SkillIsBanned(skill) ||
				!Skill.UsageDamage(skill.usage))
                continue;
            {
				switch (skill.Pattern)
                {
                case Skill.AttackPattern.Circle:
					// Large units (size 3) reach one cell farther and scan a full square instead
					// of a diamond. The loops below then drop the 3x3 block under the unit and the
					// four (±2, ±2) corners. Example: Range 1 on a size-3 unit gives range1 = 2
					// and 25 - 9 - 4 = 12 target cells, while a normal unit with Range 1 gets its
					// 4 neighbours.
					int range1 = skill.Range;
					if (ego.size == 3)
						range1 = skill.Range + 1;
					
                    for (int i = -range1; i <= range1; i++)
                    {
                        int y = range1 - Mathf.Abs(i);
						if (ego.size == 3)
							y = range1;
						
                        for (int j = -y; j <= y; j++)
                        {
                            // The caster's own cell is skipped, and for IsReduceMelee skills so
                            // are the four adjacent cells.
                            if (i == 0 && j == 0 || skill.IsReduceMelee && Mathf.Abs(i) + Mathf.Abs(j) <= 1)
                                continue;
							if (ego.size == 3)
							{
								if (Mathf.Abs(i) <= 1 && Mathf.Abs(j) <= 1 ||
									Mathf.Abs(i) == 2 && Mathf.Abs(j) == 2)
									continue;
							}

                            Point tp = target + new Point(i, j);
							// Unless the skill ignores terrain, a cell more than 0.51 above the
							// standing cell cannot be hit; lower cells are always allowed.
							if (!skill.IgnoreGeoLimit &&
                                MapContainer.GetInstance().GetGridHeight(tp) - attackerHeight > 0.51f)//获取当前从地图Map获取的级别坐标，减去预知将要攻击的坐标计算级别计算ARGIS高度判定是否会阻塞
                                continue;

                            Unit u = sc.GetUnit(tp);

                            if (u == null || ego.IsFriendly(u))
                            {
                                continue;
                            }
                            
                            // The first enemy found becomes the weakest target. After that, a unit
                            // that currentNote marks as a target beats one that is not. Between
                            // units of equal priority, an HP ratio lower by more than 0.01 wins,
                            // and within 0.01 the lower Deffence wins. The skill index that
                            // reaches the unit is stored with it.
                            if (currentNote.weakestUnit == null)
                            {
                                currentNote.weakestUnit = u;
                                currentNote.singleTargetSkillIndex = skillLoopCnt;
                            }
                            else
                            {
                                bool isTargetHighPriority = currentNote.IsTargetUnit(currentNote.weakestUnit);
                                bool isUHighPriority = currentNote.IsTargetUnit(u);

                                if (isTargetHighPriority != isUHighPriority)
                                {
                                    // Highest priority first
                                    if (isUHighPriority)
                                    {
                                        currentNote.weakestUnit = u;
                                        currentNote.singleTargetSkillIndex = skillLoopCnt;
                                    }
                                    // This continue also skips the score update below for this
                                    // cell.
                                    continue;
                                }

                                // Weakest first
                                float hpRate = (float)(int)currentNote.weakestUnit.HP / (float)(int)currentNote.weakestUnit.MaxHP;
                                float uHpRate = (float)(int)u.HP / (float)(int)u.MaxHP;
                                
                                if ((Mathf.Abs(hpRate - uHpRate) <= 0.01 && currentNote.weakestUnit.Deffence > u.Deffence)
                                    || (Mathf.Abs(hpRate - uHpRate) > 0.01 && hpRate > uHpRate)) // 正常判斷敵人血量
                                {
                                    currentNote.weakestUnit = u;
                                    currentNote.singleTargetSkillIndex = skillLoopCnt;
                                }
                            }

							// Every reachable enemy scores a flat 1 for a Circle skill, so among
							// Circle skills only Power decides, via GetStrongerSkillIdx.
							// bestTarget moves only while the examined skill is the winner.
							int tScore = 1;
							
							if (tScore >= bestScore)
							{
								if(tScore == bestScore)
								{
									bestIdx = GetStrongerSkillIdx(ego, bestIdx, skillLoopCnt);
								}
								else
								{
									bestIdx = skillLoopCnt;
								}
								bestScore = tScore;
								if (bestIdx == skillLoopCnt)
									bestTarget = tp;
							}
						}
                    }
                    break;
                case Skill.AttackPattern.BombAE:
					// Blast centres are tried around the standing cell with the same size-3
					// widening as Circle, skipping the 3x3 block under a large unit. Each centre
					// is scored by SkillAOEScore with the standing cell as stand.
					int range2 = skill.Range;
					if (ego.size == 3)
						range2 = skill.Range + 1;
					
					for (int i = -range2; i <= range2; i++) {
						int y = range2 - Mathf.Abs(i);
						if (ego.size == 3)
							y = range2;
						for (int j = -y; j <= y; j++) {
							if (i == 0 && j == 0)
								continue;
							if (ego.size == 3)
							{
								if (Mathf.Abs(i) <= 1 && Mathf.Abs(j) <= 1)
									continue;
							}

							Point temp = target + new Point(i, j);
							float score = SkillAOEScore(ego, skillLoopCnt, target, temp);

							// Equal scores go to the stronger skill, and a higher score always
							// takes the examined skill. The two ifs act as if/else because
							// bestScore is only overwritten after both have run.
							if (score >= bestScore) {
								if(score == bestScore) {
									bestIdx = GetStrongerSkillIdx(ego, bestIdx, skillLoopCnt);
								}
								
								if (score != bestScore)
									bestIdx = skillLoopCnt;
								bestScore = score;
								if (bestIdx == skillLoopCnt)
									bestTarget = temp;
							}

						}
					}
					break;
				case Skill.AttackPattern.LineAE:
					// One cell beside the standing cell in each direction gives the aim, and
					// SkillAOEScore extends it along that row or column. For size 3 the list also
					// holds diagonal offsets, for which SkillAOEScore returns -1.
					List<Point> targets = new List<Point>();
					if (ego.size == 3) {
						targets.Add(target + new Point(1, 0));
						targets.Add(target + new Point(1, 1));
						targets.Add(target + new Point(1, -1));
						targets.Add(target + new Point(-1, 0));
						targets.Add(target + new Point(-1, 1));
						targets.Add(target + new Point(-1, -1));
						targets.Add(target + new Point(0, 1));
						targets.Add(target + new Point(1, 1));
						targets.Add(target + new Point(-1, 1));
						targets.Add(target + new Point(0, -1));
						targets.Add(target + new Point(1, -1));
						targets.Add(target + new Point(-1, -1));
					} else {
						targets.Add(target + new Point(1, 0));
						targets.Add(target + new Point(-1, 0));
						targets.Add(target + new Point(0, 1));
						targets.Add(target + new Point(0, -1));
					}

					float score2;
					for (int i = 0; i < targets.Count; i++) {
						score2 = SkillAOEScore(ego, skillLoopCnt, target, targets[i]);
						if (score2 >= bestScore) {
							if(score2 == bestScore)
							{
								bestIdx = GetStrongerSkillIdx(ego, bestIdx, skillLoopCnt);
							}
							
							if (score2 != bestScore)
								bestIdx = skillLoopCnt;
							bestScore = score2;
							if (bestIdx == skillLoopCnt)
								bestTarget = targets[i];
						}
					}
                break;
                case Skill.AttackPattern.FlashAE:
                    // FlashAE is centred on the caster, so it is scored once, with target equal to
                    // the standing cell.
                    float flashScore = SkillAOEScore(ego, skillLoopCnt, target, target);

                    if (flashScore >= bestScore)
                    {
						if(flashScore == bestScore)
						{
							bestIdx = GetStrongerSkillIdx(ego, bestIdx, skillLoopCnt);
						}
						
						if (flashScore != bestScore)
							bestIdx = skillLoopCnt;
                        bestScore = flashScore;
                        if (bestIdx == skillLoopCnt)
                            bestTarget = target;
                    }
                break;
                default:
					Debug.LogError("!!!!!!!!!!!!!!!!!!!!");
				    break;
                }
            }
        }

        // Nothing scored above 0 and there is no single target, so the note's skill fields are
        // left as they were.
        if (bestScore <= 0 && currentNote.weakestUnit == null)
        {
            sc.TurnOffCells();
            Debug.LogWarning("No target!!");
            return;
        }

        // Determine skill with the these factor: higher priority, lower dmg
        // (1) exist if single target skill exist
        // (2) match skill power

        if (bestScore <= 1 && currentNote.weakestUnit != null)
        {
            Skill sSkill = ego.Skills[currentNote.singleTargetSkillIndex].skill;
            Skill aoeSkill = ego.Skills[bestIdx].skill;

            if (sSkill.Power > aoeSkill.Power)
            {
				currentNote.skillTarget = currentNote.weakestUnit.gridPos;
                currentNote.skillToUseIndex = currentNote.singleTargetSkillIndex;
                return;
            }
        }
       
        currentNote.skillTarget = bestTarget;
        currentNote.skillToUseIndex = bestIdx;
    }
    #endregion
    #region Passive AI

    public static bool ConditionShouldSummon(Unit ego)
    {
        // True when the unit should summon this turn. A summon-type skill must be among the skills
        // the unit may use, be available and allowed, and have a vacant cell within its range
        // around the planned standing cell. Only the first summon skill found is checked.
        Unit.EquipSkill s = null;
        int loops = ego.Skills.Count;

        // equal to SkillByHPRate behavior controller
        if (ego.aiType == AIType.SkillByHPRate)
        {
            // SkillByHPRate units unlock skill slots by HP. At 70% HP or more only the first slot
            // counts, from 30% up to 70% the first two, and below 30% the first three, never more
            // than the unit has. Example: 50/100 = 0.5 gives 2.
            float HPRate = (float)(int)ego.HP / (float)(int)ego.MaxHP;
            if (HPRate < 0.3f)
            {
                loops = 3;
            }
            else if (HPRate < 0.7f)
            {
                loops = 2;
            }
            else
            {
                loops = 1;
            }
            loops = Mathf.Min(loops, ego.Skills.Count);
        }

        for (int i = 0; i < loops; i++)
        {
            if (ego.Skills[i].skill.skillType == Skill.Type.Summon)
            {
                s = ego.Skills[i];
                break;
            }
        }

        if (s == null || !s.IsAvailable)
            return false;
        if (!AISkillUsageAllowed(ego, s.skill.id))
        {
            return false;
        }

        SceneController sc = SceneController.GetInstance();
        Point target = new Point();
        if(currentNote.HasMoveTarget())
        {
            target = currentNote.moveTo;
        }
        else
        {
            target = ego.gridPos;
        }

        Point eRange = s.skill.GetRange();
        // Looks for a free cell between the range min and max around the standing cell; without
        // one, no minion can be placed.
        Grid cell = sc.GetVacantCellAroundPos(target, eRange.Max, eRange.Min);
        if (cell == null)
            return false;

        // Even when every check passes, summoning happens only on even turn counts.
        return sc.gameState.TurnCount % 2 == 0;
    }

    public static void SummonMinion(Unit ego)
    {
        // Places the summon: it finds an available summon skill among the same HP-limited slots
        // and writes that skill and a vacant cell near the standing cell into the note. It does
        // not check AISkillUsageAllowed itself. In SetupAIs every SummonMinion node is attached
        // with true under a node whose criterion is ConditionShouldSummon, which does check it.
        SceneController sc = SceneController.GetInstance();
        sc.gameState.CurrentAction = GameState.Actions.Skill;

        Point target = new Point();
        if(currentNote.HasMoveTarget())
            target = currentNote.moveTo;
        else
            target = ego.gridPos;

        int loops = ego.Skills.Count;

        // equal to SkillByHPRate behavior controller
        if (ego.aiType == AIType.SkillByHPRate)
        {
            float HPRate = (float)(int)ego.HP / (float)(int)ego.MaxHP;
            if (HPRate < 0.3f)
            {
                loops = 3;
            }
            else if (HPRate < 0.7f)
            {
                loops = 2;
            }
            else
            {
                loops = 1;
            }
            loops = Mathf.Min(loops, ego.Skills.Count);
        }

        int summonIndex = -1;
        for (int i = 0; i < loops; ++i)
        {
            // TurnCount + i is passed through MiscUtilities.WrapInt with loops as the bound, so
            // the slot tried first depends on the turn count.
            int loc = MiscUtilities.WrapInt(sc.gameState.TurnCount + i, loops, 0);
            if (ego.Skills[loc].skill.skillType == Skill.Type.Summon && ego.Skills[loc].IsAvailable)
            {
                summonIndex = loc;
                break;
            }
        }

        // With no available summon skill the note is left unchanged.
        if (summonIndex < 0)
            return;
        
        Point eRange = ego.Skills[summonIndex].skill.GetRange();
        Grid cell = sc.GetVacantCellAroundPos(target, eRange.Max, eRange.Min);
        if (cell == null)
            return;

        currentNote.skillTarget = cell.pos;
        currentNote.skillToUseIndex = summonIndex;
    }
    #endregion

    #region Driven AI

    /// <summary>
    /// Finds a path toward the enemy, choosing skills based on the HP rate of the unit.
    /// </summary>
    /// <param name='ego'>
    /// Unit itself.
    /// </param>
    public static void MoveTowardEnemyByHPRate(Unit ego)
    {

        // Plans move, skill and target in one pass for SkillByHPRate units. For every reachable
        // cell and every skill the HP rule allows, it probes damage on concrete targets and keeps
        // the cell, skill and target with the highest value. When nothing was recorded it falls
        // back to A* pathing as MoveTowardEnemy does. Unlike MoveTowardEnemy, it also fills
        // skillTarget and skillToUseIndex.
        SceneController sc = SceneController.GetInstance();
        MapContainer c = MapContainer.GetInstance();

        sc.TurnOffCells();
        sc.gameState.CurrentAction = GameState.Actions.Move;

        bool isAOE = false;
        List<int> vSkillIdx = new List<int>();
        bool hasMeleeSkill = false;
        Point skillRange = new Point(1, 1);

        int loops = 0;

        // Same HP ladder as ConditionShouldSummon: below 30% HP unlocks three skill slots, below
        // 70% two, otherwise one.
        float HPRate = (float)(int)ego.HP / (float)(int)ego.MaxHP;
        if (HPRate < 0.3f)
        {
            loops = 3;
        }
        else if (HPRate < 0.7f)
        {
            loops = 2;
        }
        else
        {
            loops = 1;
        }
        loops = Mathf.Min(loops, ego.Skills.Count);

        // Only slots within the ladder are checked, and vSkillIdx collects the slot indices of the
        // usable damage skills among them.
        for (int i = 0; i < loops; i++)
        {
            Unit.EquipSkill es = ego.Skills[i];
            if (!es.IsAvailable
				|| !AISkillUsageAllowed(ego, es.skill.id)
				|| !Skill.UsageDamage(es.skill.usage))
                continue;

			Point sRange = es.skill.GetRange();
			if (sRange.Max == 1)
                hasMeleeSkill = true;

            vSkillIdx.Add(i);
        }

        if (vSkillIdx.Count == 0 || vSkillIdx.Count > loops)
        {
            Debug.LogWarning("No usable attack skill");
            currentNote.ClearMove();
            return;
        }


        List<Unit> enemyList = new List<Unit>();

        sc.LightUpCells(ego.gridPos,
            new Point(0, ego.MOV),
            (GameState.Turn)ego.Team,
            ego.GetMoveOptionFlag(),
            Grid.FXState.MoveCell);

        // Get the cells that are available to move to
        List<Grid> moveToCells = null;
        sc.GetCellsOfState(ref moveToCells, Grid.FXState.MoveCell);

        // Remove all occupied cells
        moveToCells.RemoveAll(g =>
        {
            Unit u = sc.GetUnit(g.pos);
            return u != null && u != ego;
        });

		enemyList = sc.GetUnitsExcluFac(ego.GetFaction());
        if (enemyList.Count <= 0)
        {
            currentNote.ClearMove();
            Debug.LogWarning("No enemy");
            return;
        }

        // Weakest first
        Comparison<Unit> comparer = (a, b) =>
        {
            float ah = (float)(int)a.HP / (float)(int)a.MaxHP;
            float bh = (float)(int)b.HP / (float)(int)b.MaxHP;
            if (Mathf.Abs(ah - bh) < 0.05f)
            {
                return a.Deffence.CompareTo(b.Deffence);
            }
            else
            {
                return ah.CompareTo(bh);
            }
        };
        enemyList.Sort(comparer);


        Grid mostOptimalGrid = c.GetGrid(ego.gridPos);
        Grid fallbackGrid = mostOptimalGrid;

        sc.TurnOffCells();

        // Determine which cell is the best to stand at
        int bestGridId2 = -1;
        int bestGridId = -1;
        int bestScore2 = int.MaxValue;
        // bestScore starts at 0 and the tests below use >=, so an evaluation returning exactly 0
        // still records its cell, and a later equal result replaces an earlier one.
        int bestScore = 0;
		// bestAttackId and bestAttackTarget keep these starting values when no evaluation was
		// recorded, and are written to the note as they are.
		int bestAttackId = -1;
		Point bestAttackTarget = new Point();

        for (int i = 0; i < moveToCells.Count; ++i)
        {
            for (int d = 0; d < vSkillIdx.Count; d++)
            {

                List<Grid> cells = null;
                Skill skill = ego.Skills[vSkillIdx[d]].skill;

				// Overwritten for each skill, so after the loops skillRange holds the last
				// examined skill's range, which the A* fallback uses.
				skillRange = skill.GetRange();
                isAOE = skill.IsAOE;
                if (skill.Pattern == Skill.AttackPattern.BombAE)
                {
                    skillRange.Y += skill.EffectedRange;
                }

                Grid moveToCell = moveToCells[i];

                // Height of the candidate standing cell; skills bound by terrain skip targets more
                // than 0.51 above it.
                float largestDist = MapContainer.GetInstance().GetGridHeight(moveToCell.pos);//计算获取Layers级别

                int score = 0;
                switch (skill.Pattern)
                {
                    case Skill.AttackPattern.Circle:
						// Same reach and exclusions as the Circle scan in AttackEnemy, but centred
						// on the candidate cell instead of the planned one.
						int range1 = skill.Range;
						if (ego.size == 3)
							range1 = skill.Range + 1; //for direct attack
						
                        for (int x = -range1; x <= range1; x++)
                        {
                            int y = range1 - Mathf.Abs(x);
							if (ego.size == 3)
								y = range1;
							
                            for (int z = -y; z <= y; z++)
                            {
                                if (x == 0 && z == 0
                                    || skill.IsReduceMelee && Mathf.Abs(x) + Mathf.Abs(z) <= 1)
                                    continue;
								if (ego.size == 3)
								{
									if (Mathf.Abs(x) <= 1 && Mathf.Abs(z) <= 1 ||
										Mathf.Abs(x) == 2 && Mathf.Abs(z) == 2)
										continue;
								}
    
                                Point newPt = moveToCell.pos + new Point(x, z);
                                if (!skill.IgnoreGeoLimit && 
                                    MapContainer.GetInstance().GetGridHeight(newPt) - largestDist > 0.51f)
                                    continue;

                                Unit u = sc.GetUnit(newPt);

                                if (u == null || ego.IsFriendly(u))
                                    continue;

                                {
                                    // Same weakest-target bookkeeping as in AttackEnemy; its
                                    // continue also skips the damage scoring for this cell.
                                    if (currentNote.weakestUnit == null)
                                    {
                                        currentNote.weakestUnit = u;
                                        currentNote.singleTargetSkillIndex = vSkillIdx[d];
                                    }
                                    else
                                    {
                                        bool isTargetHighPriority = currentNote.IsTargetUnit(currentNote.weakestUnit);
                                        bool isUHighPriority = currentNote.IsTargetUnit(u);

                                        if (isTargetHighPriority != isUHighPriority)
                                        {
                                            // Highest priority first
                                            if (isUHighPriority)
                                            {
                                                currentNote.weakestUnit = u;
                                                currentNote.singleTargetSkillIndex = vSkillIdx[d];
                                            }
                                            continue;
                                        }

                                        // Weakest first
                                        float hpRate = (float)(int)currentNote.weakestUnit.HP / (float)(int)currentNote.weakestUnit.MaxHP;
                                        float uHpRate = (float)(int)u.HP / (float)(int)u.MaxHP;
                                        if ((Mathf.Abs(hpRate - uHpRate) <= 0.01 && currentNote.weakestUnit.Deffence > u.Deffence)
                                            || (Mathf.Abs(hpRate - uHpRate) > 0.01 && hpRate > uHpRate))
                                        {
                                            currentNote.weakestUnit = u;
                                            currentNote.singleTargetSkillIndex = vSkillIdx[d];
                                        }
                                    }
                                }

								// Damage score with the same evasion rule as SkillAOEDamage: the
								// value is dropped when the probed evasion is 0 or below.
								int initRes = (1000 - BattleLogic.ProbeEvasion(ego, u, skill)) / 10;
								initRes = Mathf.Clamp(initRes, 0, 100);
								BattleLogic.BattleInfo info = null;
								score = BattleLogic.ProbeResultValue(ego, u, skill, out info);
								if (initRes == 100) {
									score = 0;
								}


								// On equal values the stronger skill of the two is kept, while the
								// target and cell are still overwritten with the current ones.
								if (score >= bestScore)
								{
									if(score == bestScore)
									{
										bestAttackId = GetStrongerSkillIdx(ego, bestAttackId, vSkillIdx[d]);
									}
									else
									{
										bestAttackId = vSkillIdx[d];
									}
									
                                    bestScore = score;
                                    bestAttackTarget = newPt;
					
								    bestGridId = i;
                                }
                            }
                        }
                        break;

                    case Skill.AttackPattern.BombAE:
						int range2 = skill.Range;
						if (ego.size == 3)
							range2 = skill.Range + 1;
						
						for (int x = -range2; x <= range2; x++) {
							int y = range2 - Mathf.Abs(x);
							if (ego.size == 3)
								y = range2;
							for (int z = -y; z <= y; z++) {
								if (x == 0 && z == 0)
									continue;
								if (ego.size == 3)
								{
									if (Mathf.Abs(x) <= 1 && Mathf.Abs(z) <= 1)
										continue;
								}
								
								Point newPt = moveToCell.pos + new Point(x, z);
								// SkillAOEDamage nets enemy values against allied ones. An off-map
								// centre returns -1 and never beats a best of 0 or more.
								score = SkillAOEDamage(ego, vSkillIdx[d], moveToCell.pos, newPt);
								if (score >= bestScore) {
									if(score == bestScore) {
										bestAttackId = GetStrongerSkillIdx(ego, bestAttackId, vSkillIdx[d]);
									} else {
										bestAttackId = vSkillIdx[d];
									}

									bestScore = score;
									bestAttackTarget = newPt;

									bestGridId = i;
								}

							}
						}
						break;
					case Skill.AttackPattern.LineAE:
						// Same aim offsets as in AttackEnemy; the diagonal ones make
						// SkillAOEDamage return -1.
						List<Point> targets = new List<Point>();
						if (ego.size == 3) {
							targets.Add(moveToCell.pos + new Point(1, 0));
							targets.Add(moveToCell.pos + new Point(1, 1));
							targets.Add(moveToCell.pos + new Point(1, -1));
							targets.Add(moveToCell.pos + new Point(-1, 0));
							targets.Add(moveToCell.pos + new Point(-1, 1));
							targets.Add(moveToCell.pos + new Point(-1, -1));
							targets.Add(moveToCell.pos + new Point(0, 1));
							targets.Add(moveToCell.pos + new Point(1, 1));
							targets.Add(moveToCell.pos + new Point(-1, 1));
							targets.Add(moveToCell.pos + new Point(0, -1));
							targets.Add(moveToCell.pos + new Point(1, -1));
							targets.Add(moveToCell.pos + new Point(-1, -1));
						} else {
							targets.Add(moveToCell.pos + new Point(1, 0));
							targets.Add(moveToCell.pos + new Point(-1, 0));
							targets.Add(moveToCell.pos + new Point(0, 1));
							targets.Add(moveToCell.pos + new Point(0, -1));
						}

						for (int j = 0; j < targets.Count; j++) {
							score = SkillAOEDamage(ego, vSkillIdx[d], moveToCell.pos, targets[j]);

							if (score >= bestScore) {
								if(score == bestScore) {
									bestAttackId = GetStrongerSkillIdx(ego, bestAttackId, vSkillIdx[d]);
								} else {
									bestAttackId = vSkillIdx[d];
								}

								bestScore = score;
								bestAttackTarget = targets[j];
								bestGridId = i;
							}
						}
					break;
					case Skill.AttackPattern.FlashAE:
						// FlashAE is centred on the candidate cell itself.
						score = SkillAOEDamage(ego, vSkillIdx[d], moveToCell.pos, moveToCell.pos);
						
						if (score >= bestScore) {
							if(score == bestScore) {
								bestAttackId = GetStrongerSkillIdx(ego, bestAttackId, vSkillIdx[d]);
							} else {
								bestAttackId = vSkillIdx[d];
							}
							
							bestScore = score;
							bestAttackTarget = moveToCell.pos;

							bestGridId = i;
						}
					break;
					default:
						Debug.LogError("!!!!!!!!!!!!!!!!!!!!");
					break;
                }
                // Fallback: closest cell to the weakest enemy
                int d2 = moveToCell.pos.ManhattanDistance(enemyList[0].gridPos);
                if (d2 < bestScore2 && d2 >= skillRange.Min) {
                    bestScore2 = d2;
                    bestGridId2 = i;
                }
            }
        }

        sc.TurnOffCells();

        // Any recorded result picks the cell; otherwise the A* search below runs.
        if (bestGridId >= 0 && bestGridId < moveToCells.Count)
        {
            currentNote.moveTo = moveToCells[bestGridId].pos;
        }
        else
        {
            //No target within reach
            SpatialAStar<Grid, Grid> astar = new SpatialAStar<Grid, Grid>(c.Grids);

            LinkedList<Grid> path = null;
            int pathScore = 999;

            for (int i = 0; i < enemyList.Count; ++i)
            {
                path = astar.Search(mostOptimalGrid.pos, enemyList[i].gridPos, null, ego);

                if (path != null)
                {
                    // Units with a melee skill score against range 1; others use the last examined
                    // skill's max range.
                    int RangeValue = skillRange.Max; // Use max range

                    if (hasMeleeSkill)
                        RangeValue = 1;

                    for (int j = 0; j < moveToCells.Count; ++j)
                    {
                        int curScore = EnemyAI.CalculateScoreAdvPath(moveToCells[j].pos, path, RangeValue);
                        
                        if (curScore < pathScore)
                        {
                            pathScore = curScore;
                            bestGridId = j;
                        }
                    }
                }
            }

            // 999 means no enemy had a path; in that case the closest cell at least the min range
            // from the weakest enemy is used.
            if (pathScore < 999)
            {
                currentNote.moveTo = moveToCells[bestGridId].pos;
            }
            else
            {
                currentNote.moveTo = moveToCells[bestGridId2].pos;
            }
        }


        if (bestScore < 0 && currentNote.weakestUnit == null)
        {
            sc.TurnOffCells();
            Debug.LogWarning("No target!!");
            return;
        }

        // Written even when only the move fallback ran, in which case these are the starting
        // values.
        currentNote.skillTarget = bestAttackTarget;
        currentNote.skillToUseIndex = bestAttackId;
    }
	
    #endregion

    #region Healer AI

    public static bool ConditionShouldHeal(Unit ego)
    {
        // Decides whether a heal is worth doing and plans it. The usable heal skill with the
        // longest Range is chosen, the first one on ties. Allies below 90% HP are tried from most
        // injured to least. The first one within range of the current cell is healed in place;
        // otherwise the first empty reachable cell within range of that ally becomes moveTo.
        // Returns true when a skill target was set.
        int range = -1;
        int skillIdx = -1;
        for (int i = 0; i < ego.Skills.Count; i++)
        {
            Skill skill = ego.Skills[i].skill;
            if (!ego.Skills[i].IsAvailable ||
				!AISkillUsageAllowed(ego, skill.id) ||
				ego.SkillIsBanned(skill) ||
				!Skill.UsageHeal(skill.usage))
                continue;

            if (range < skill.Range)
            {
                range = skill.Range;
                skillIdx = i;
            }
        }
        
        if (range == -1)
            return false;

        // Clearing first makes HasSkillTarget at the end reflect only this search.
        currentNote.Clear();

        List<Unit> targets = new List<Unit>();
        foreach (Unit u in SceneController.GetInstance().Units)
        {
            // Check team but not species
            if (!ego.IsFriendly(u) || !u.gameObject.activeSelf)
                continue;
            // Only friendly units with an active object and an HP ratio under 0.9 qualify; for
            // example, 45 of 50 HP is exactly 0.9 and is left out.
            if ((float)(int)u.HP / (float)(int)u.MaxHP < 0.9f)
            {
                targets.Add(u);
            }
        }

        if (targets.Count == 0)
            return false;
        
        targets.Sort((a, b) =>
        {
            float ah = (float)(int)a.HP / (float)(int)a.MaxHP;
            float bh = (float)(int)b.HP / (float)(int)b.MaxHP;
            return ah.CompareTo(bh);
        });
        
        // Marks the reachable cells as MoveCell so they can be read back; the highlight is left
        // on.
        SceneController.GetInstance().LightUpCells(
            ego.gridPos,
            new Point(0, ego.MOV),
            (GameState.Turn)ego.Team,
            ego.GetMoveOptionFlag(),
            Grid.FXState.MoveCell);

        List<Grid> placeCanMove = null;
        SceneController.GetInstance().GetCellsOfState(ref placeCanMove, Grid.FXState.MoveCell);

        for (int i = 0; i < targets.Count; ++i)
        {
            Point tp = targets[i].gridPos;

            // Distance is measured from where the unit stands now, so no move is planned when the
            // ally is already in range.
            if (tp.ManhattanDistance(ego.gridPos) <= range)
            {
                currentNote.ClearMove();
                currentNote.skillTarget = targets[i].gridPos;
                currentNote.skillToUseIndex = skillIdx;
                break;
            }
            for (int j = 0; j < placeCanMove.Count; ++j)
            {
                Point tempPt = placeCanMove[j].pos;

                // Occupied cells are removed from the list as they are met, so later targets scan
                // fewer cells. j steps back so the cell that moved into slot j is not skipped.
                if (SceneController.GetInstance().GetUnit(tempPt) != null)
                {
                    placeCanMove.RemoveAt(j);
                    j--;
                }
                else if (tp.ManhattanDistance(tempPt) <= range)
                {
                    currentNote.moveTo = tempPt;
                    currentNote.skillTarget = targets[i].gridPos;
                    currentNote.skillToUseIndex = skillIdx;
                    // This break leaves the cell loop. The outer loop then stops too, so the
                    // most injured reachable ally keeps the planned heal.
                    break;
                }
            }
            if (currentNote.HasSkillTarget())
                break;
        }

        return currentNote.HasSkillTarget();
    }
	
    public static bool EnemyInSight(Unit ego)
    {
        
        // Condition node for passive units. It picks the reference skill and the best cell exactly
        // as MoveTowardEnemy does, but without the A* fallback, so moveTo is set only when some
        // cell brings an enemy within reach. It then runs AttackEnemy from that cell and returns
        // true when a skill target was chosen.
        SceneController sc = SceneController.GetInstance();
        MapContainer c = MapContainer.GetInstance();

        sc.TurnOffCells();
        sc.gameState.CurrentAction = GameState.Actions.Move;

        bool isAOE = false;
        int s = -1;
        bool hasMeleeSkill = false;
        Point skillRange = new Point(1, 1);
        for (int i = 0; i < ego.Skills.Count; i++)
        {
            Unit.EquipSkill es = ego.Skills[i];
            if (!es.IsAvailable
				|| !AISkillUsageAllowed(ego, es.skill.id)
				|| !Skill.UsageDamage(es.skill.usage))
                continue;
            
			Point sRange = es.skill.GetRange();
			if (sRange.Max == 1)
                hasMeleeSkill = true;

            if (s == -1 || es.skill.IgnoreGeoLimit || es.skill.IsAOE) {
                s = i;
				skillRange = es.skill.GetRange();
            }

            if (es.skill.IgnoreGeoLimit && es.skill.IsAOE) // Optimize: for AOE only...
                break;
        }

        if (s < 0 || s >= ego.Skills.Count)
        {
            Debug.LogWarning("No usable attack skill");
            currentNote.ClearMove();
            return false;
        }

        // Cleared only after a usable skill was found; the early exit above clears just the move.
        currentNote.Clear();
        List<Unit> enemyList = new List<Unit>();

        sc.LightUpCells(ego.gridPos,
            new Point(0, ego.MOV),
            (GameState.Turn)ego.Team,
            ego.GetMoveOptionFlag(),
            Grid.FXState.MoveCell);

        // Get the cells that are available to move to
        List<Grid> moveToCells = null;
        sc.GetCellsOfState(ref moveToCells, Grid.FXState.MoveCell);

        // Remove all occupied cells
        moveToCells.RemoveAll(g =>
        {
            Unit u = sc.GetUnit(g.pos);
            return u != null && u != ego;
        });

		enemyList = sc.GetUnitsExcluFac(ego.GetFaction());

        if (enemyList.Count <= 0)
        {
            currentNote.ClearMove();
            Debug.LogWarning("No enemy");
            return false;
        }

        // Weakest first
        Comparison<Unit> comparer = (a, b) =>
        {
            float ah = (float)(int)a.HP / (float)(int)a.MaxHP;
            float bh = (float)(int)b.HP / (float)(int)b.MaxHP;
            if (Mathf.Abs(ah - bh) < 0.05f)
            {
                return a.Deffence.CompareTo(b.Deffence);
            }
            else
            {
                return ah.CompareTo(bh);
            }
        };
        enemyList.Sort(comparer);
        
        Grid mostOptimalGrid = c.GetGrid(ego.gridPos);
        Grid fallbackGrid = mostOptimalGrid;

        sc.TurnOffCells();

        // Determine which cell is the best to stand at
        int bestGridId = -1;
        int bestScore = 0;

        List<Grid> targetCells = null;

        Skill skill = ego.Skills[s].skill;
        isAOE = skill.IsAOE;
        if (skill.Pattern == Skill.AttackPattern.BombAE)
        {
            skillRange.Y += skill.EffectedRange;
        }

        for(int i = 0; i < moveToCells.Count; ++i)
        {
            Grid moveToCell = moveToCells[i];

            Unit targetU = null;

            sc.TurnOffCells();
            sc.LightUpCells(moveToCell.pos, skillRange,  (GameState.Turn)ego.Team,
				skill.GetOptionFlag(), Grid.FXState.SkillCell); // 光亮作判斷之用 供下次判定調用
            sc.GetCellsOfState(ref targetCells, Grid.FXState.SkillCell);
            
            int score = 0;
            targetCells.ForEach(g =>
            {
                targetU = sc.GetUnit(g.pos);

                if (targetU == null)
                    return;
                if (ego.IsFriendly(targetU))
                    return;
                if (isAOE)
                {
                    score += 1; 
                }
                else
                {
                    int targetCnt = enemyList.FindIndex(u => targetU == u);
                    if (score < enemyList.Count - targetCnt)
                    {
                        score = enemyList.Count - targetCnt;
                    }
                }
            });
            
            if (score > bestScore) {
                bestGridId = i;
                bestScore = score;
            }
        }

        sc.TurnOffCells();
        // Without such a cell moveTo is not set here, and AttackEnemy uses moveTo only when
        // HasMoveTarget reports one.
        if (bestGridId >= 0 && bestGridId < moveToCells.Count) {
            currentNote.moveTo = moveToCells[bestGridId].pos;
        }

        AttackEnemy(ego);
        return currentNote.HasSkillTarget();
    }
    #endregion
	
    // New AI workflow
    public static void AIRandom(Unit ego) {
        // Only units flagged by GetAIRandom get a new type. Random.Range with ints excludes its
        // max, so the +1 makes all six types, 0 to 5, possible.
        if (ego.GetAIRandom()) {
            ego.aiType = (AIType)UnityEngine.Random.Range((int)AIType.Aggresive, (int)AIType.SkillByHPRate + 1);
        }
    }

    public static void StartSinging(Unit ego) {
        // Casts the unit's first song skill unless an allied singer is already active. The skill
        // index goes into the note first and is cleared again when no highlighted cell holds a
        // unit.
        int s = ego.Skills.FindIndex(es => es.skill.IsSong);
        if (s < 0) {
            return;
        }
        if (!ego.Skills[s].IsAvailable ||
            !AISkillUsageAllowed(ego, ego.Skills[s].skill.id) ||
            ego.SkillIsBanned(ego.Skills[s].skill))
            return;
        
        SceneController sc = SceneController.GetInstance();
        // If sceneController is singing and the singer is an ally of this unit. Then keep singing.
        if (sc.AliveTactics.isSinging && sc.AliveTactics.UseUnit != null &&
		    ego.IsFriendly(sc.AliveTactics.UseUnit)) {
            return;
        }
	List<Grid> placeCanSkilledCells = null;
	Skill tSkill = ego.Skills[s].skill;
	currentNote.skillToUseIndex = s;

	// Lights every cell the song's usage allows across the map, and the first SkillCell holding a
	// unit becomes the target. Find does not check which side that unit is on, and the highlight
	// is not turned off here.
	sc.LightUpGlobalCells(tSkill.usage, ego, Grid.FXState.SkillCell);
	sc.GetCellsOfState(ref placeCanSkilledCells, Grid.FXState.SkillCell);
	Grid useCell = placeCanSkilledCells.Find(g => sc.GetUnit(g.pos) != null);

	if(null == useCell){
	    currentNote.ClearSkill();
	    return;
	}

	currentNote.skillTarget = useCell.pos;
    }
    
	public static void MoveTowardGoal(Unit ego) {
        // Moves toward the quest goals in currentNote. Goals are the target cells as given, plus
        // cells from which the unit's attacks reach each active target unit. For each goal with an
        // A* path it picks the reachable cell that scores best against that path. When no goal has
        // a path, it heads for the first goal directly. The result goes to moveTo; no skill is
        // chosen here.
        if(currentNote.targetCells.Count == 0 && currentNote.targetUnits.Count == 0)
        {
            return;
        }

		currentNote.ClearMove();

		bool isLine = false;
		int longestRange = -1;
		int shortestRange = 9999;
		// Shortest and longest Range over usable damage skills that are not line attacks; together
		// they set the ring of cells around target units to aim for.
		for (int i = 0; i < ego.Skills.Count; i++) {
			Skill s = ego.Skills[i].skill;
			if (!ego.Skills[i].IsAvailable ||
			    !AISkillUsageAllowed(ego, s.id) ||
			    ego.SkillIsBanned(s) ||
			    s.Pattern == Skill.AttackPattern.LineAE ||
				!Skill.UsageDamage(s.usage))
				continue;
			shortestRange = Mathf.Min(s.Range, shortestRange);
			longestRange = Mathf.Max(s.Range, longestRange);
		}

		// Can not find anything for skill-pos decision, try to find long range attack.
		if (shortestRange >= 9999) {
			// With no other qualifying skill, the first line skill in the list is used if it
			// qualifies. isLine then keeps only cells sharing a row or column with the target.
			Unit.EquipSkill lineAttack = ego.Skills.Find(eqsk => eqsk.skill.Pattern == Skill.AttackPattern.LineAE);
			if (lineAttack != null && lineAttack.IsAvailable && AISkillUsageAllowed(ego, lineAttack.skill.id) && !ego.SkillIsBanned(lineAttack.skill) && Skill.UsageDamage(lineAttack.skill.usage)) {
				isLine = true;
				shortestRange = lineAttack.skill.Range;
				longestRange = lineAttack.skill.Range;
			}
		}

		SceneController.GetInstance().gameState.CurrentAction = GameState.Actions.Move;
		
		// Assume that this is a escaping unit (boss/VIP/player)
		if (currentNote.targetUnits.Count > 0) {
			// Sorts the note's own list in place, lowest raw HP first, so the weakest target
			// unit's cells come first in destination.
			currentNote.targetUnits.Sort((a, b) => 
			{
				int ah = (int)a.HP;
				int bh = (int)b.HP;
				return ah.CompareTo(bh);
			});
		}

        // A copy, so adding unit-derived cells does not grow the note's targetCells.
        List<Point> destination = new List<Point> (currentNote.targetCells);
		int targetCnt = destination.Count; 

        if (currentNote.targetUnits.Count != 0)
        {
            for(int i = 0; i < currentNote.targetUnits.Count; ++i)
            {
                if (!currentNote.targetUnits[i].gameObject.activeSelf)
                    continue;

                Point tu = currentNote.targetUnits[i].gridPos;
                // EnemyAI.GetRawPosInRange supplies the ring between the shortest and longest
                // range; invalid and occupied cells are skipped below.
                List<Point> vPos = EnemyAI.GetRawPosInRange(tu, longestRange, shortestRange);
                
				if (vPos != null) {
					foreach (var pt in vPos)
					{
						if (!MapContainer.GetInstance().IsValidGridPos(pt))
							continue;
                        if (SceneController.GetInstance().GetUnit(pt) != null)
                            continue;
						
                        // Line attacks need a straight line to the target
                        if (isLine && !(pt.X == tu.X || pt.Y == tu.Y))
                            continue;
						
                        destination.Add(pt);
                    }
                }
			}
		}

        SpatialAStar<Grid, Grid> astar = new SpatialAStar<Grid, Grid>(MapContainer.GetInstance().Grids);
      
        SceneController.GetInstance().LightUpCells(ego.gridPos,
			new Point(0, ego.MOV),
			(GameState.Turn)ego.Team,
			ego.GetMoveOptionFlag(),
			Grid.FXState.MoveCell);
        
        List<Grid> moveToCells = null;
        SceneController.GetInstance().GetCellsOfState(ref moveToCells, Grid.FXState.MoveCell);
        // The current cell is put first, so standing still competes with every reachable cell.
        moveToCells.Insert(0, MapContainer.GetInstance().Grids[ego.gridPos.X, ego.gridPos.Y]);

        // Marks "no destination yet"; IsValid after the loop tests for it.
        Point dest = new Point(-int.MaxValue, -int.MaxValue);

        // Each goal with a path overwrites dest, so the last reachable goal in the list decides.
        // dest first takes the goal itself and keeps it only if no free move cell scores below
        // 9999.
        for (int i = 0; i < destination.Count; ++i)
        {
            Point curDest = destination[i];

            LinkedList<Grid> path = astar.Search(ego.gridPos, curDest, null, null);

            if (path == null)
                continue;
            
            dest = curDest;
            int bestScore = 9999;
            
            foreach (Grid cellToMove in moveToCells)
            {
                Unit u = SceneController.GetInstance().GetUnit(cellToMove.pos);
                if (u != null && u != ego)
                    continue;

                // Lower scores win. Range 0 is passed here, where the attack planners pass a skill
                // range.
                int score = EnemyAI.CalculateScoreAdvPath(cellToMove.pos, path, 0);

                if (score < bestScore)
                {
                    bestScore = score;
                    dest = new Point(cellToMove.pos);
                }
            }
            
        }

        // No goal had a path. Each free move cell is scored against destination[0] with
        // EnemyAI.CalculateScoreAdv, and the lowest score wins.
        if(!dest.IsValid() && destination.Count > 0) //if the unit is blocked
        {
            int bestScore = 9999;
            
            foreach (Grid cellToMove in moveToCells)
            {
                Unit u = SceneController.GetInstance().GetUnit(cellToMove.pos);
                if (u != null && u != ego)
                    continue;
                
                int score = EnemyAI.CalculateScoreAdv(cellToMove.pos, destination[0], 0);
                
                if (score < bestScore)
                {
                    dest = cellToMove.pos;
                    bestScore = score;
                }
            }
        }

        // Assign copies dest into the note; with no destinations at all, the marker itself is
        // assigned.
        currentNote.moveTo.Assign(dest);
    }

    public static void SetupAIs()
    {
        // Builds the shared decision tree and stores it in AI.TestAI. Following the attachments
        // from emptyAction: SkillByHPRate units go to MoveTowardEnemyByHPRate, and Passive units
        // to ConditionShouldSummon, then EnemyInSight, then StartSinging. Healers try
        // ConditionShouldHeal; failing that, HealerDefense units go to ConditionShouldSummon and
        // other healers to MoveTowardEnemy. Aggresive units go to MoveTowardEnemy, and all
        // remaining units to MoveTowardGoal, then AttackEnemy. Most chains end at useAIRandom.
        DecisionTree TestAI = new DecisionTree();

        // Guarantees a note and both of its goal lists exist before any planner runs.
        if (currentNote == null)
        {
            currentNote = new AINoteToSelf();
        }

        if (currentNote.targetUnits == null)
        {
            currentNote.targetUnits = new List<Unit>();
        }

        if (currentNote.targetCells == null)
        {
            currentNote.targetCells = new List<Point>();
        }

        EvaluationDelegate hasNoSkill = new EvaluationDelegate(ego => { return ego.Skills.Count == 0; });
        EvaluationDelegate isAIRandom = new EvaluationDelegate(ego => { return ego.GetAIRandom(); });
        EvaluationDelegate isAggresive = new EvaluationDelegate(ego => { return ego.aiType == AIType.Aggresive; });
        EvaluationDelegate isPassive = new EvaluationDelegate(ego => { return ego.aiType == AIType.Passive; });
        EvaluationDelegate isDriven = new EvaluationDelegate(ego => { return ego.aiType == AIType.Driven; });
        EvaluationDelegate isSkillByHPRate = new EvaluationDelegate(ego => { return ego.aiType == AIType.SkillByHPRate; });
        EvaluationDelegate isHealer = new EvaluationDelegate(ego => { return ego.aiType == AIType.HealerAttack
                                                  || ego.aiType == AIType.HealerDefense; });
        EvaluationDelegate isHealerDefense = new EvaluationDelegate(ego => { return ego.aiType == AIType.HealerDefense; });
        
        // The side notes are emptied on every setup, so goals from SetupAITargets must be added
        // after this call.
        enemyNote.targetUnits.Clear();
        enemyNote.targetCells.Clear();

        allyNote.targetUnits.Clear();
        allyNote.targetCells.Clear();

        neutralNote.targetUnits.Clear();
        neutralNote.targetCells.Clear();

        // End if the unit has no skill
        DecisionTreeNode emptyAction = new DecisionTreeNode();
        // Root criterion: a unit with no skills takes the true side straight to useAIRandom.
        emptyAction.criterion = hasNoSkill;
        emptyAction.debugComment = "conditionEndIfNoSkill";

        // Initial boot up
        DecisionTreeNode root = new DecisionTreeNode();

        DecisionTreeNode conditionIsAggresive, conditionIsSkillByHpRate, conditionIsHealer, conditionIsPassive, conditionIsHealerDefense;

        DecisionTreeNode useAIRandom = new DecisionTreeNode();
        useAIRandom.criterion = isAIRandom;
        useAIRandom.action = new ActionDelegate(AIRandom);
        useAIRandom.debugComment = "aiRandom";

        // Determine behavior based on type
        conditionIsAggresive = new DecisionTreeNode();
        conditionIsAggresive.criterion = isAggresive;
        conditionIsAggresive.debugComment = "conditionIsAggresive";

        conditionIsSkillByHpRate = new DecisionTreeNode();
        conditionIsSkillByHpRate.criterion = isSkillByHPRate;
        conditionIsSkillByHpRate.debugComment = "conditionIsSkillByHpRate";

        DecisionTreeNode ConditionShouldSummonNode = new DecisionTreeNode();
        ConditionShouldSummonNode.criterion = new EvaluationDelegate(ConditionShouldSummon);
        ConditionShouldSummonNode.debugComment = "ConditionShouldSummon";

        DecisionTreeNode summonMinionNode = new DecisionTreeNode();
        // A criterion that always holds, so this node's action always runs; the later a => true
        // nodes work the same way.
        summonMinionNode.criterion = new EvaluationDelegate(a => true);
        summonMinionNode.action = new ActionDelegate(SummonMinion);
        summonMinionNode.debugComment = "Summon minion";


        // Summon when ConditionShouldSummon holds; otherwise try EnemyInSight, and if that fails
        // too, StartSinging.
        ConditionShouldSummonNode.SetNode(summonMinionNode, true);
        summonMinionNode.SetNode(useAIRandom, true);

        DecisionTreeNode ConditionEnemyInSightNode = new DecisionTreeNode();
        ConditionEnemyInSightNode.criterion = new EvaluationDelegate(EnemyInSight);
        ConditionEnemyInSightNode.debugComment = "EnemyInSight";
        ConditionShouldSummonNode.SetNode(ConditionEnemyInSightNode, false);
        ConditionEnemyInSightNode.SetNode(useAIRandom, true);

        DecisionTreeNode SingNode = new DecisionTreeNode();
        SingNode.criterion = new EvaluationDelegate(a => true);
        SingNode.action = new ActionDelegate(StartSinging);
        SingNode.debugComment = "StartSinging";
        ConditionEnemyInSightNode.SetNode(SingNode, false);
        SingNode.SetNode(useAIRandom, true);

        DecisionTreeNode move1Node = new DecisionTreeNode();
        move1Node = new DecisionTreeNode();
        // The criterion is ConditionShouldSummon and the action MoveTowardEnemy: true leads to
        // SummonMinion, false to AttackEnemy.
        move1Node.criterion = new EvaluationDelegate(ConditionShouldSummon);
        move1Node.action = new ActionDelegate(MoveTowardEnemy);
        move1Node.debugComment = "MoveTowardEnemy";

        DecisionTreeNode attack1Node = new DecisionTreeNode();
        attack1Node.criterion = new EvaluationDelegate(a => true);
        attack1Node.action = new ActionDelegate(AttackEnemy);
        attack1Node.debugComment = "AttackEnemy";
        
        DecisionTreeNode summon1Node = new DecisionTreeNode();
        summon1Node.criterion = new EvaluationDelegate(a => true);
        summon1Node.action = new ActionDelegate(SummonMinion);
        summon1Node.debugComment = "Summon minion";

        move1Node.SetNode(attack1Node, false);
        attack1Node.SetNode(useAIRandom, true);

        move1Node.SetNode(summon1Node, true);
        summon1Node.SetNode(useAIRandom, true);

        DecisionTreeNode move2Node = new DecisionTreeNode();
        move2Node = new DecisionTreeNode();
        // Same shape for SkillByHPRate units: true leads to SummonMinion, and false goes straight
        // to useAIRandom, because MoveTowardEnemyByHPRate fills the skill fields itself.
        move2Node.criterion = new EvaluationDelegate(ConditionShouldSummon);
        move2Node.action = new ActionDelegate(MoveTowardEnemyByHPRate);
        move2Node.debugComment = "MoveTowardEnemyByHPRate";

        move2Node.SetNode(useAIRandom, false);

        DecisionTreeNode summon2Node = new DecisionTreeNode();
        summon2Node.criterion = new EvaluationDelegate(a => true);
        summon2Node.action = new ActionDelegate(SummonMinion);
        summon2Node.debugComment = "Summon minionByHPRate";
        
        move2Node.SetNode(summon2Node, true);
        summon2Node.SetNode(useAIRandom, true);

        // emptyAction is attached first, with no parent; every later node hangs below it.
        TestAI.AttachNode(emptyAction, null, true);
        TestAI.AttachNode(useAIRandom, emptyAction, true);

        // Type selection of NPC
        TestAI.AttachNode(conditionIsSkillByHpRate, emptyAction, false);
        TestAI.AttachNode(move2Node, conditionIsSkillByHpRate, true);

        // Passive enemy
        conditionIsPassive = new DecisionTreeNode();
        conditionIsPassive.criterion = isPassive;
        conditionIsPassive.debugComment = "conditionIsPassive";
        // The type checks form a chain on the false side: SkillByHpRate, then Passive, then
        // Healer, then Aggresive.
        TestAI.AttachNode(conditionIsPassive, conditionIsSkillByHpRate, false);
        TestAI.AttachNode(ConditionShouldSummonNode, conditionIsPassive, true);

        conditionIsHealer = new DecisionTreeNode();
        conditionIsHealer.criterion = isHealer;
        conditionIsHealer.debugComment = "conditionIsHealer";
        TestAI.AttachNode(conditionIsHealer, conditionIsPassive, false);
        TestAI.AttachNode(conditionIsAggresive, conditionIsHealer, false);

        // Healer ai
        DecisionTreeNode conditionShouldHealNode = new DecisionTreeNode();
        conditionShouldHealNode.criterion = new EvaluationDelegate(ConditionShouldHeal);
        conditionShouldHealNode.debugComment = "ConditionShouldHeal";
        TestAI.AttachNode(conditionShouldHealNode, conditionIsHealer, true);
        TestAI.AttachNode(useAIRandom, conditionShouldHealNode, true);

        // If defense mode, then reposition
        conditionIsHealerDefense = new DecisionTreeNode();
        conditionIsHealerDefense.criterion = isHealerDefense;
        conditionIsHealerDefense.debugComment = "conditionIsHealerDefense";
        TestAI.AttachNode(conditionIsHealerDefense, conditionShouldHealNode, false);
        // A healer with no heal planned summons if it is HealerDefense and otherwise advances with
        // MoveTowardEnemy.
        TestAI.AttachNode(move1Node, conditionIsHealerDefense, false);
        TestAI.AttachNode(ConditionShouldSummonNode, conditionIsHealerDefense, true);

        DecisionTreeNode moveTowardGoalNode = new DecisionTreeNode();
        moveTowardGoalNode.criterion = new EvaluationDelegate(a => true);
        moveTowardGoalNode.action = new ActionDelegate(MoveTowardGoal);
        moveTowardGoalNode.debugComment = "MoveTowardGoal";
        // Units that fail every type check, Driven among them, move toward quest goals and then
        // attack.
        TestAI.AttachNode(moveTowardGoalNode, conditionIsAggresive, false);

        DecisionTreeNode attackCurrentEnemy = new DecisionTreeNode();
        attackCurrentEnemy.criterion = new EvaluationDelegate(a => true);
        attackCurrentEnemy.action = new ActionDelegate(AttackEnemy);
        attackCurrentEnemy.debugComment = "AttackEnemy";
        TestAI.AttachNode(attackCurrentEnemy, moveTowardGoalNode, true);
        TestAI.AttachNode(useAIRandom, attackCurrentEnemy, true);

        // Aggresive units use the same move node as HealerAttack units.
        TestAI.AttachNode(move1Node, conditionIsAggresive, true);

        // Publishes the tree to the static field; the local above has the same name.
        AI.TestAI = TestAI;
    }

    public static void SetupAITargets()
    {
        // Turns the scene's quest conditions into AI goals. conditions[i] is a flat list of ints
        // read in steps of two: spot conditions as (x, y) pairs, unit conditions as a unit id
        // followed by an entry that is not read. Defend goals go to enemyNote, assassinate and
        // occupy goals to allyNote.
        var questcond = SceneController.GetInstance().questConditions;

        if (questcond == null) {
            Debug.LogError("Please setup quest conditions before calling SetupAIs");
            return;
        }

        for (int i = 0; i < questcond.conditionCount; ++i)
        {
            if (questcond.conditionTypes[i] == QuestConditionType.DefendSpot)
            {
                // Example: [3, 4, 5, 6] adds cells (3,4) and (5,6).
                for (int j = 0; j < questcond.conditions[i].Count; j += 2)
                {
                    enemyNote.targetCells.Add(new Point(questcond.conditions[i][j], questcond.conditions[i][j + 1]));
                }
            }
            else if (questcond.conditionTypes[i] == QuestConditionType.DefendVIP)
            {
                for (int j = 0; j < questcond.conditions[i].Count; j += 2)
                {
                    int vipId = questcond.conditions[i][j];
                    // Ids with no unit in the scene are skipped.
                    Unit u = SceneController.GetInstance().GetUnitWithID(vipId);
                    if (u != null)
                    {
                        enemyNote.targetUnits.Add(u);
                    }
                }
            }
            else if (questcond.conditionTypes[i] == QuestConditionType.Assassinate)
            {
                for (int j = 0; j < questcond.conditions[i].Count; j += 2) {
                    int vipId = questcond.conditions[i][j];
                    
                    Unit u = SceneController.GetInstance().GetUnitWithID(vipId);
                    if (u != null) {
                        allyNote.targetUnits.Add(u);
                    }
                }
            }
            else if (questcond.conditionTypes[i] == QuestConditionType.OccupySpot)
            {
                for (int j = 0; j < questcond.conditions[i].Count; j += 2)
                {
                    allyNote.targetCells.Add(new Point(questcond.conditions[i][j], questcond.conditions[i][j + 1]));
                }
            }
        }
    }
    #endregion
}

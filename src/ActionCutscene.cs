/*
 * Static helpers that resolve physical, magic, heal, song, lead, blink and summon skill actions on
 * a grid battlefield. Most actions come in two forms. The coroutine form stages camera moves,
 * dimming, the skill board, animations, cutscenes, VFX and voice lines around each BattleLogic
 * result. The NoAnim form applies the same kind of results at once. Entry points read the current
 * unit, skill, target grid and effected grids from SceneController's GameState, and several of
 * them share the static handledUnits set so no unit is struck twice. Physical attacks also recurse
 * for counters, gather combo partners for the combo routines, and push units through the
 * knockback/assault helpers. Nested coroutines are driven by MoveNext loops that re-yield each
 * step, so an inner sequence finishes before the outer one resumes.
 */
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// Every member is static, so nothing here is per-instance. Callers run the coroutine members with
/// a MonoBehaviour's StartCoroutine and call the NoAnim members directly.
/// </summary>
public class ActionCutscene
{
    /// <summary>
    /// Set by callers before an action runs. SongAction, HealAction, BlinkAction, MagicAttack and
    /// SummonAction invoke it at the very end and then reset it to null, so it fires at most once.
    /// PhysicalAttackAct, MeleeAttack, LeadAction and ComboAttackAct never touch it.
    /// </summary>
    public static System.Action actionEndingCallback = null;
    /// <summary>
    /// Shared dedupe set for the target-gathering loops. Each loop clears it first, so it only
    /// reflects the pass currently running. A unit standing on several effected cells is therefore
    /// handled once.
    /// </summary>
    static HashSet<Unit> handledUnits = new HashSet<Unit>();
    /// <summary>
    /// Resolves a physical skill instantly. With battleInfos null it computes one result per target
    /// and runs any special counter before its own hits land. A supplied list is read by target
    /// index and must hold one entry per target. Order of effects: facing, assault dash, per-target
    /// knockback and combo gathering, damage, combo follow-up, then ordinary counters.
    /// </summary>
    public static void PhysicalAttackActNoAnim(Unit attacker, Skill skill, List<Unit> targets, Grid targetGrid, List<BattleLogic.BattleInfo> battleInfos = null)
    {
        // A dead attacker does nothing. This also stops a counter from a unit that died earlier in
        // the same exchange.
        if (attacker.HP <= 0)
            return;

        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();

        // When the caller supplies results they are used as they stand and nothing is appended. In
        // that case specialCounterIndex, assultIndex and the counter lists stay empty.
        List<BattleLogic.BattleInfo> infos = battleInfos ?? new List<BattleLogic.BattleInfo>();
        int specialCounterIndex = -1;
        int assultIndex = -1;
        List<Unit> counteringUnits = new List<Unit>();
        List<BattleLogic.BattleInfo> counterInfos = new List<BattleLogic.BattleInfo>();
        List<Unit> comboUnits = new List<Unit>();
        List<BattleLogic.BattleInfo> comboInfos = new List<BattleLogic.BattleInfo>();

        // Counter and combo skills are flagged here. The flag goes to BattleLogic.GetResult and
        // also prevents combo gathering further down.
        bool notCounterable = (skill.IDName.Equals("Counter Attack") || skill.IDName.Equals("Combo Attack"));
        if (battleInfos == null)
        {
            for (int i = 0; i < targets.Count; i++)
            {
                var u = targets[i];

                BattleLogic.BattleInfo new_info = BattleLogic.GetResult(attacker, u, skill, notCounterable);

                if (new_info.Result == BattleLogic.BattleInfo.BattleResult.SpecialCounter)
                {
                    // infos starts empty in this branch, so infos.Count equals i and indexes
                    // targets directly. When several targets special-counter, only the last one is
                    // kept.
                    specialCounterIndex = infos.Count;
                }
                else if (new_info.Result == BattleLogic.BattleInfo.BattleResult.Counter)
                {
                    counteringUnits.Add(u);
                    counterInfos.Add(new_info);
                }

                if (skill.SelfMove > 0)
                {
                    // For skills that move their user, this records the last target as the dash
                    // goal.
                    assultIndex = infos.Count;
                }

                infos.Add(new_info);
            }

            // A special counter is resolved before the attacker's own hits are applied. The
            // countering target strikes with the counter skill at the attacker's current cell,
            // through this same method.
            if (specialCounterIndex >= 0)
            {
                var attackerList = new List<Unit>();
                Grid g = mc.Grids[attacker.gridPos.X, attacker.gridPos.Y];
                attackerList.Add(attacker);
                PhysicalAttackActNoAnim(targets[specialCounterIndex], Skill.GetSkill(Skill.CounterSkillIndex), attackerList, g);
            }
        }
        else
        {
            // With precomputed results, the action is dropped when the first target is already
            // dead.
            if (targets[0].HP <= 0)
                return;
        }

        // Keeps the attacker's own height in the look target so it turns only around the vertical
        // axis.
        Vector3 targetPos = new Vector3(targetGrid.transform.position.x, attacker.transform.position.y, targetGrid.transform.position.z);
        attacker.transform.LookAt(targetPos);

        if( assultIndex >= 0 )
        {
            // This is the raw grid offset; the knockback/assault helper clamps each axis to -1..1.
            // Example: attacker (2,2) and target (5,2) give (3,0), which becomes the step (1,0).
            Point assultDir = targets[assultIndex].gridPos - attacker.gridPos;
            KnockOrAssultNoAnim(attacker, assultDir, skill.Range, 0.3f, true);
        }

        List<int> allyIDBuffDebuff = new List<int>();
        List<int> allyIDBeenAttack = new List<int>();
        bool handleCombo = false;
        for (int i = 0; i < targets.Count; i++)
        {
            Unit u = targets[i];
            if (!u.isProp)
            u.transform.LookAt(new Vector3(attacker.transform.position.x, u.transform.position.y, attacker.transform.position.z));

            BattleLogic.BattleInfo info = infos[i];
            // Knockback pushes the target one cell directly away from the attacker. The move lands
            // before combo partners are searched around the target's lastGridPos.
            if (info.isKnockback())
            {
                KnockOrAssultNoAnim(u, u.gridPos - attacker.gridPos, 1);
            }

            // Combo gathering needs a comboable result, a skill that isn't a counter or combo, and
            // a skill with CanTriggerCombo.
            if (info.isComboable() && !notCounterable && skill.CanTriggerCombo)
            {
                // These checks only log and break into the debugger; gathering still goes on
                // afterwards.
                if (targets.Count != 1 || i != 0)
                {
                    Debug.LogError("Wrong target count");
                    Debug.DebugBreak();
                }

                if (u.size != 1)
                {
                    Debug.LogError("Not implemented yet");
                    Debug.DebugBreak();
                }

                // The candidate partner cells are the four orthogonal neighbours of the target's
                // lastGridPos.
                List<Point> checkpts = new List<Point>();
                checkpts.Add(u.lastGridPos + new Point(0, 1));
                checkpts.Add(u.lastGridPos + new Point(1, 0));
                checkpts.Add(u.lastGridPos + new Point(0, -1));
                checkpts.Add(u.lastGridPos + new Point(-1, 0));
                
                float targetHeight = mc.GetGridHeight(u.lastGridPos);
                for (int j = 0; j < checkpts.Count; j++)
                {
                    // A neighbour lying more than 0.51 below the target is skipped. Example: a
                    // target at height 2.0 and a neighbour at 1.0 differ by 1.0, so that neighbour
                    // can't join.
                    if (targetHeight - mc.GetGridHeight(checkpts[j]) > 0.51f)
                        continue;

                    Unit comboer = sc.GetUnitForCombo(checkpts[j]);
                    // Empty cells and the attacker itself never join the combo.
                    if (comboer == attacker || comboer == null)
                        continue;

                    if (!attacker.IsFriendly(comboer))
                        continue;

                    // A unit that isn't IsActived is accepted only if its gridPos still equals its
                    // lastGridPos.
                    if (!comboer.IsActived && !comboer.gridPos.Equal(comboer.lastGridPos))
                            continue;

                    // The candidate must own at least one skill with CanTriggerCombo.
                    bool hasComboSkill = false;
                    foreach (var es in comboer.Skills)
                    {
                        if (es.skill.CanTriggerCombo)
                        {
                            hasComboSkill = true;
                        }
                    }
                    if (!hasComboSkill)
                        continue;

                    // Each partner's result uses the shared combo skill against the target's state
                    // before this hit's damage. The first result that isn't plain Damage is kept,
                    // but it ends the search.
                    var comboInfo = BattleLogic.GetResult(comboer, u, Skill.GetSkill(Skill.ComboSkillIndex), notCounterable);
                    comboUnits.Add(comboer);
                    comboInfos.Add(comboInfo);
                    if (comboInfo.Result != BattleLogic.BattleInfo.BattleResult.Damage)
                        break;
                }
            }

            // comboUnits keeps growing across targets, so this reads true once any partner has
            // been found.
            handleCombo = comboUnits != null && comboUnits.Count > 0;
            // Damage is applied only after combo results were computed against the undamaged
            // target.
            u.WoundingNoAnim(info, u);
        }

        // The combo resolves against the first target at its current cell, which may already
        // reflect a knockback.
        if (handleCombo)
        {
            var tg = mc.GetGrid(targets[0].gridPos);
            ComboAttackActNoAnim(comboUnits, Skill.GetSkill(Skill.ComboSkillIndex), targets[0], tg, comboInfos);
        }

        // Ordinary counters come last. Each countering unit attacks the attacker with the counter
        // skill, in the order the counters were found.
        List<Unit> units = new List<Unit>();
        Grid g2 = mc.Grids[attacker.gridPos.X, attacker.gridPos.Y];
        units.Add(attacker);
        for (int i = 0; i < counteringUnits.Count; i++)
        {
            PhysicalAttackActNoAnim(counteringUnits[i], Skill.GetSkill(Skill.CounterSkillIndex), units, g2);
        }
    }

    /// <summary>
    /// Animated twin of PhysicalAttackActNoAnim. It adds multi-hit rounds, the skill board, camera
    /// work, an optional cutscene, waiting for the animation's hit moment, unique FX, combo and
    /// total-damage panels, voice lines, and buff/debuff announcements once the attack ends.
    /// </summary>
    public static IEnumerator PhysicalAttackAct(Unit attacker, Skill skill, List<Unit> targets, Grid targetGrid, List<BattleLogic.BattleInfo> battleInfos = null)
    {
        if (attacker.HP <= 0)
            yield break;

        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();

        List<BattleLogic.BattleInfo> infos = battleInfos ?? new List<BattleLogic.BattleInfo>();
        int specialCounterIndex = -1;
        int assultIndex = -1;
        List<Unit> counteringUnits = new List<Unit>();
        List<BattleLogic.BattleInfo> counterInfos = new List<BattleLogic.BattleInfo>();
        List<Unit> comboUnits = new List<Unit>();
        List<BattleLogic.BattleInfo> comboInfos = new List<BattleLogic.BattleInfo>();

        bool notCounterable = (skill.IDName.Equals("Counter Attack") || skill.IDName.Equals("Combo Attack"));
        // The hit count is clamped to 1..50. A multiHit of 0 still gives one round; a multiHit of
        // 3 with two targets yields six results.
        int multiHit = Mathf.Clamp(skill.multiHit, 1, 50);
        if (battleInfos == null)
        {
            SkillBoard.Show(skill.id);

            Vector3 targetPos = new Vector3(targetGrid.transform.position.x, attacker.transform.position.y, targetGrid.transform.position.z);
            attacker.transform.LookAt(targetPos);
            sc.MainCamera.LookAt(targetPos);
            sc.MainCamera.Zoom(sc.MainCamera.OriginalFoV - 3);

            // Results are stored round by round. Entry i + round*targets.Count belongs to target
            // i; with 2 targets and 3 hits, round 1 fills entries 2 and 3. The playback loop
            // indexes the list the same way.
            for (int j = 0; j < multiHit; j++)
            {
                for (int i = 0; i < targets.Count; i++)
                {
                    var u = targets[i];

                    // Only the first round may be countered; every later round is passed as not
                    // counterable.
                    BattleLogic.BattleInfo new_info = BattleLogic.GetResult(attacker, u, skill, notCounterable || j != 0);

                    if (new_info.Result == BattleLogic.BattleInfo.BattleResult.SpecialCounter)
                    {
                        // During round 0, infos.Count equals i, so the index lines up with
                        // targets.
                        specialCounterIndex = infos.Count;
                    }
                    else if (new_info.Result == BattleLogic.BattleInfo.BattleResult.Counter)
                    {
                        counteringUnits.Add(u);
                        counterInfos.Add(new_info);
                    }

                    if (skill.SelfMove > 0)
                    {
                        // Unlike the NoAnim form, this stores the target index itself rather than
                        // a position in infos.
                        assultIndex = i;
                    }

                    infos.Add(new_info);
                }
            }

            if (specialCounterIndex >= 0)
            {
                var attackerList = new List<Unit>();
                Grid g = mc.Grids[attacker.gridPos.X, attacker.gridPos.Y];
                attackerList.Add(attacker);
                // The special counter plays out in full, nested inside this coroutine, before the
                // attacker's own sequence goes on.
                IEnumerator e = PhysicalAttackAct(targets[specialCounterIndex], Skill.GetSkill(Skill.CounterSkillIndex), attackerList, g);
                while (e.MoveNext())
                    yield return e.Current;
            }
        }
        else
        {
            if (targets[0].HP <= 0)
                yield break;
        }

        // Re-checked because the special counter may have killed the attacker.
        if (attacker.HP <= 0)
            yield break;

        {
            // With a cutscene, the unit panel is hidden and the coroutine polls once per frame
            // until the cutscene reports IsFinished. Without one, a fixed 0.57 s pause takes its
            // place. The panel is shown again either way.
            CutsceneAction CA = ShowCutscene(attacker, skill);

            if (CA != null)
            {
                SceneController.GetInstance().SetUnitPanelVisbility(false);
                while (!CA.IsFinished)
                {
                    yield return null;
                }
            }
            else
            {
                yield return new WaitForSeconds(0.57f);
            }
            SceneController.GetInstance().SetUnitPanelVisbility(true);
        }

        attacker.PlayAnimation(skill.animName, 0.3f);
        // HitFlag is set outside this code. Clearing it before the wait makes only a flag raised
        // during this animation count.
        attacker.HitFlag = false;
        if( assultIndex >= 0 )
        {
            Point assultDir = targets[assultIndex].gridPos - attacker.gridPos;
            // The dash tween has a 0.3 s delay, so it starts along with the attack animation.
            KnockOrAssult(attacker, assultDir, skill.Range, 0.3f, true);
        }
        float animStart = Time.realtimeSinceStartup;
        // Waits for the hit moment, but never more than 4 real seconds. realtimeSinceStartup
        // ignores Time.timeScale.
        while (!attacker.HitFlag && (Time.realtimeSinceStartup - animStart) < 4f)
        {
            yield return null;
        }
        attacker.HitFlag = false;
        // Ori plays the skill's unique caster FX, if it has one, and waits out its length before
        // damage is shown.
        IEnumerator o = Ori(skill, attacker);
        while (o.MoveNext())
            yield return o.Current;

        List<int> allyIDBuffDebuff = new List<int>();
        List<int> allyIDBeenAttack = new List<int>();
        bool handleCombo = false;
        // Tracks the last round that received the longer between-round pause.
        int multiHitCounter = 0;
        bool isComboListCompleted = false;
        for (int hitTime = 0; hitTime < multiHit; hitTime++)
        {
            for (int i = 0; i < targets.Count; i++)
            {
                Unit u = targets[i];
                if (!u.isProp)
                    u.transform.LookAt(new Vector3(attacker.transform.position.x, u.transform.position.y, attacker.transform.position.z));

                // The same round-by-round layout used to fill infos.
                BattleLogic.BattleInfo info = infos[i + hitTime * targets.Count];
                // Shows the passive skills that the result names for both sides.
                sc.panelInfo.SetPassiveSkills(info.APassiveSkillId, info.BPassiveSkillId);

                if (info.isDealingDamage())
                {
                    sc.MainCamera.Shake();
                    SystemSFX.GetInstance().Play(attacker.audio, info.IsCriticalHit ? attacker.SFXCriticalHit : attacker.SFXHit);
                    if (info.isKnockback())
                    {
                        Point center = attacker.gridPos;
                        // For BombAE skills with an area, units off the target cell are pushed
                        // away from the blast centre instead of the attacker. Example: blast at
                        // (4,4) and unit at (5,4) give the step (1,0).
                        if (skill.Pattern == Skill.AttackPattern.BombAE && skill.EffectedRange > 0 && u.gridPos != sc.gameState.CurrentTargetGrid.pos)
                        {
                            center = sc.gameState.CurrentTargetGrid.pos;
                        }
                        KnockOrAssult(u, u.gridPos - center, 1);
                    }
                }

                // First unit check if can combo
                if (targets.Count == 1 && !isComboListCompleted)
                {
                    // The combo list is built once, on the first hit of a single-target attack,
                    // and reused for later rounds.
                    bool comboPreReq = info.isComboable();

                    PassiveSkill.Effect prop = u.passiveSkills.getSpecialEffect();
                    // If the target's special passive reports isAnalysis and isOccurrence, no
                    // combo happens and that passive is shown.
                    if (comboPreReq &&
                        prop != null &&
                        prop.isAnalysis() &&
                        prop.isOccurrence())
                    {
                        sc.panelInfo.SetPassiveSkills(u.passiveSkills.id, -1);
                        comboPreReq = false;
                    }

                    if (comboPreReq)
                    {
                        // Counter/combo skills, or skills that can't trigger a combo, end the
                        // check here. The target-count and size checks log and drop the combo.
                        if (notCounterable || !skill.CanTriggerCombo)
                        {
                            comboPreReq = false;
                        }
                        else if (targets.Count != 1 || i != 0)
                        {
                            comboPreReq = false;
                            Debug.LogError("WTF?!?!?! Wrong target count!");
                        }
                        else if (u.size != 1)
                        {
                            comboPreReq = false;
                            Debug.LogError("Not implemented yet!!");
                        }
                    }

                    if (comboPreReq)
                    {
                        float height = mc.GetGridHeight(u.lastGridPos);
                        bool comboInterrupted = false;

                        // Sorts every friendly unit (except the attacker) that has a ComboTrigger
                        // by whether its skill ignores the height limit. Units with the limit are
                        // tried first.
                        List<Unit> meleeComboer = new List<Unit>();
                        List<Unit> rangedComboer = new List<Unit>();
                        for (int j = 0; j < sc.Units.Count; j++)
                        {
                            Unit comboer = sc.Units[j];
                            if (comboer == attacker)
                                continue;

                            if (!attacker.IsFriendly(comboer))
                                continue;

                            Unit.EquipSkill es = comboer.ComboTrigger;
                            if (es == null)
                                continue;

                            if (!es.skill.IgnoreGeoLimit)
                            {
                                meleeComboer.Add(comboer);
                            }
                            else
                            {
                                rangedComboer.Add(comboer);
                            }
                        }

                        foreach (var comboer in meleeComboer)
                        {
                            // ComboTriggered only reads this position, despite taking it by ref.
                            // It checks range from the partner, and height for height-limited
                            // skills, against the target's lastGridPos, which a knockback earlier
                            // this hit has already updated.
                            int comboType = ComboTriggered(comboer, ref u.lastGridPos);
                            if (comboType == 0)
                                continue;

                            // Height-limited partners use the combo skill; the others use
                            // ComboChootSkillIndex. Both are marked not counterable.
                            BattleLogic.BattleInfo comboInfo = BattleLogic.GetResult(comboer, u, Skill.GetSkill(Skill.ComboSkillIndex), true);
                            comboUnits.Add(comboer);
                            comboInfos.Add(comboInfo);

                            // The first non-comboable result stops the height-limited list and
                            // also skips every ranged partner. That result stays in the list and
                            // is still played.
                            if (!comboInfo.isComboable())
                            {
                                comboInterrupted = true;
                                break;
                            }
                        }

                        // Ranged partners are considered only when no height-limited partner broke
                        // the chain.
                        if (!comboInterrupted)
                        {
                            foreach (var comboer in rangedComboer)
                            {
                                int comboType = ComboTriggered(comboer, ref u.lastGridPos);
                                if (comboType == 0)
                                    continue;

                                BattleLogic.BattleInfo comboInfo = BattleLogic.GetResult(comboer, u, Skill.GetSkill(Skill.ComboChootSkillIndex), true);
                                comboUnits.Add(comboer);
                                comboInfos.Add(comboInfo);

                                if (!comboInfo.isComboable())
                                    break;
                            }
                        }
                    }

                    // Fixed after the first evaluation and reused for every later hit.
                    handleCombo = comboUnits != null && comboUnits.Count > 0;
                    isComboListCompleted = true;
                }

                if (handleCombo)
                {
                    Debug.Log("Combo");
                    // During a combo, Wounding gets false as its third argument and every nonzero
                    // hit adds to the total combo panel.
                    u.StartCoroutine(u.Wounding(info, u, false, skill.id));

                    if (info.Damage != 0)
                        TotalComboPanel.GetInstance().UpdateCount(info.Damage);
                }
                else
                {
                    if (comboUnits != null && comboUnits.Count > 0)
                    {
                        Debug.Log("Combo");
                        u.StartCoroutine(u.Wounding(info, u, false, skill.id));

                        if (info.Damage != 0)
                            TotalComboPanel.GetInstance().UpdateCount(info.Damage);
                    }
                    else
                    {
                        Debug.Log("Non-Combo");
                        // Without a combo, the total panel counts only multi-hit damage, and
                        // Wounding gets true.
                        if (multiHit > 1 && info.Damage != 0)
                            TotalComboPanel.GetInstance().UpdateCount(info.Damage);

                        u.StartCoroutine(u.Wounding(info, u, true, skill.id));
                    }
                }

                // Pacing: the first target of each round after round 0 waits 1.2/multiHit seconds;
                // every other hit waits 0.17 s. Example: multiHit 3 gives a 0.4 s pause before
                // each later round.
                if (multiHit > 1 && multiHitCounter != hitTime)
                {
                    multiHitCounter = hitTime;
                    yield return new WaitForSeconds(1.2f / multiHit);
                }
                else
                {
                    yield return new WaitForSeconds(0.17f);
                }

                // Collects each struck unit once for the buff/debuff lines after the attack.
                if (!allyIDBuffDebuff.Contains(u.UnitID))
                {
                    allyIDBuffDebuff.Add(u.UnitID);
                }
                // Each damaged unit says its beenAttacked line once, however many rounds hit it.
                if (info.isDealingDamage() && !allyIDBeenAttack.Contains(u.UnitID))
                {
                    allyIDBeenAttack.Add(u.UnitID);
                    CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.beenAttacked, u, "");
                }
            }
        }

        if (allyIDBeenAttack.Count > 0)
        {
            // A single follow-up line from one randomly picked damaged unit.
            sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.beenAttacked, allyIDBeenAttack[Random.Range(0, allyIDBeenAttack.Count)]));
        }

        // The attacker returns to Idle 0.1 s later, without holding up this coroutine.
        attacker.StartCoroutine(MiscUtilities.DelayedLambda0Arg(0.1f,
                ()=> {
                        attacker.PlayAnimation("Idle", 0.3f);
                     }
            ));

        // The combo runs after every main hit has been shown and before the camera is reset.
        if (handleCombo)
        {
            Grid targetCombodGrid = mc.GetGrid(targets[0].gridPos);
            IEnumerator e = ComboAttackAct(comboUnits, Skill.GetSkill(Skill.ComboSkillIndex), targets[0], targetCombodGrid, comboInfos);
            while (e.MoveNext())
                yield return e.Current;
        }

        sc.MainCamera.Zoom(0);
        FX.LightScene(0.6f);

        // The skill board stays open for 0.67 s after the scene is lit again.
        yield return new WaitForSeconds(0.67f);
        SkillBoard.Close();

        List<Unit> units = new List<Unit>();
        Grid g2 = mc.Grids[attacker.gridPos.X, attacker.gridPos.Y];
        units.Add(attacker);
        // Counters play one at a time, each nested to completion, after the attack has finished.
        for (int i = 0; i < counteringUnits.Count; i++)
        {
            IEnumerator e = PhysicalAttackAct(counteringUnits[i], Skill.GetSkill(Skill.CounterSkillIndex), units, g2);
            while (e.MoveNext())
                yield return e.Current;
        }

        // For each buff the skill carries, a random struck unit voices receiveBuff both directly
        // and through RandomUnitSpeak, using the same picked index. Debuffs use their own random
        // pick. buffIDs index Buff.protoBuffs directly.
        if (allyIDBuffDebuff.Count > 0)
        {
            for (int countBuff = 0; countBuff < skill.buffIDs.Count; countBuff++)
            {
                int buffID = skill.buffIDs[countBuff];
                if (Buff.protoBuffs[buffID].effectType == Buff.EffectType.buff)
                {
                    int index = Random.Range(0, allyIDBuffDebuff.Count);
                    CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveBuff, SceneController.GetInstance().Units.Find(u => u.UnitID == allyIDBuffDebuff[index]));
                    sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveBuff, allyIDBuffDebuff[index]));
                }
                if (Buff.protoBuffs[buffID].effectType == Buff.EffectType.debuff)
                {
                    sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveDebuff, allyIDBuffDebuff[Random.Range(0, allyIDBuffDebuff.Count)]));
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 when the unit can't join a combo on target. It returns 1 when its combo skill is
    /// height-limited and the height check passes, and 2 when that skill ignores height. The first
    /// skill with CanTriggerCombo is the primary. A distance outside the primary's Min..Max is
    /// still accepted if another combo-capable skill covers it, but the height rule always comes
    /// from the primary.
    /// </summary>
    public static int ComboTriggered(Unit comboer, ref Point target)
    {
        var mc = MapContainer.GetInstance();

        Unit.EquipSkill comboTrigger = comboer.Skills.Find(delegate(Unit.EquipSkill ues)
                                                                    { return ues.skill.CanTriggerCombo; }
                                                           );
        if (comboTrigger == null)
        {
            return 0;
        }

        Point comboRange = comboTrigger.skill.GetRange();
        // Example: partner at (2,2) and target at (4,3) give distance 3. A primary range of 1..1
        // fails unless another combo skill covers 3.
        int mDist = comboer.gridPos.ManhattanDistance(target);

        if (mDist > comboRange.Max || mDist < comboRange.Min)
        {
            if (!comboer.Skills.Exists(
                    delegate(Unit.EquipSkill es)
                    {
                        if (!es.skill.CanTriggerCombo || es.skill == comboTrigger.skill)
                            return false;

                        Point range = es.skill.GetRange();
                        return (mDist<=range.Max && mDist>=range.Min);
                    }
                  )
               )
            {
                return 0;
            }
        }

        if (!comboTrigger.skill.IgnoreGeoLimit)
        {
            // Compares the target cell with the partner's lastGridPos, not its gridPos.
            float tHeight = mc.GetGridHeight(target);
            float cHeight = mc.GetGridHeight(comboer.lastGridPos);

            // Fails when the target is more than 0.51 higher than the partner; a lower target is
            // always allowed.
            if (tHeight - cHeight > 0.51f)
                return 0;

            return 1;
        }

        return 2;
    }

    /// <summary>
    /// Applies combo hits instantly. battleInfos must line up index by index with attackers. Each
    /// hit is applied with Wounding's third argument false; death is checked once, after all hits.
    /// </summary>
    public static void ComboAttackActNoAnim(List<Unit> attackers, Skill skill, Unit target, Grid targetGrid, List<BattleLogic.BattleInfo> battleInfos)
    {
        if (battleInfos == null)
        {
            Debug.LogError("WTF!!!!!");
            return;
        }

        Vector3 targetPos = target.transform.position;

        foreach (Unit u in attackers)
        {
            // Reuses one vector and overwrites its height for each attacker, so every attacker
            // turns only horizontally.
            targetPos.y = u.transform.position.y;
            u.transform.LookAt(targetPos);
        }

        for (int i = 0; i < attackers.Count; i++)
        {
            Unit attacker = attackers[i];
            if (!target.isProp)
            target.transform.LookAt(new Vector3(attacker.transform.position.x, target.transform.position.y, attacker.transform.position.z));
            target.WoundingNoAnim(battleInfos[i], target, false);
        }

        // Death is resolved here, so a target that falls mid-combo still takes the remaining hits
        // first.
        if (target.HP <= 0)
        {
            target.DeathNoAnim(target);
        }

    }

    /// <summary>
    /// Plays the combo partners one after another. For each partner it frames the pair, waits for
    /// the hit moment (up to 3 s), updates the combo total, voices the partner, shakes the camera
    /// and starts the target's Wounding without waiting for it. After all partners, it waits until
    /// the target stops wounding and then applies death.
    /// </summary>
    public static IEnumerator ComboAttackAct(List<Unit> attackers, Skill skill, Unit target, Grid targetGrid, List<BattleLogic.BattleInfo> battleInfos)
    {
        if (battleInfos == null)
        {
            Debug.LogError("WTF!!!!!");
            yield break;
        }

        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        SkillBoard.Show(skill.id);

        Vector3 targetPos = target.transform.position;

        foreach (Unit u in attackers)
        {
            targetPos.y = u.transform.position.y;
            u.transform.LookAt(targetPos);
        }

        for (int i = 0; i < attackers.Count; i++)
        {
            Unit attacker = attackers[i];

            // Example: attacker x 2 and target x 6 put the camera on x 4; z is averaged the same
            // way.
            Vector3 targetPosX = new Vector3((attacker.transform.position.x + targetPos.x) * 0.5f, attacker.transform.position.y, (attacker.transform.position.z + targetPos.z) * 0.5f);
            sc.MainCamera.LookAt(targetPosX, false);
            attacker.HitFlag = false;
            attacker.PlayAnimation(skill.animName, 0.3f);

            float time = 0;
            // The timeout counts Time.deltaTime, so it follows the game's time scale, unlike the
            // real-time waits elsewhere. After 3 s it forces HitFlag true.
            while (!attacker.HitFlag)
            {
                time += Time.deltaTime;

                if (time > 3f)
                    attacker.HitFlag = true;

                yield return null;
            }
            attacker.HitFlag = false;

            if (battleInfos[i].Damage != 0)
                TotalComboPanel.GetInstance().UpdateCount(battleInfos[i].Damage);

            if (!target.isProp)
                target.transform.LookAt(new Vector3(attacker.transform.position.x, target.transform.position.y, attacker.transform.position.z));
            
            CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.beforeAttack, attacker);

            sc.MainCamera.Shake();
            SystemSFX.GetInstance().Play(attacker.audio, attacker.SFXHit);
            // Wounding coroutines from several partners may overlap on the same target.
            target.StartCoroutine(target.Wounding(battleInfos[i], target, false, skill.id));
            attacker.StartCoroutine(MiscUtilities.DelayedLambda0Arg(0.1f,
                    () =>
                    {
                        attacker.PlayAnimation("Idle", 0.3f);
                    }
                ));
        }

        // Death waits until target.isWounding goes false, so the final hit reaction has finished.
        while (target.isWounding)
            yield return null;

        if (target.HP <= 0)
        {
            target.Death(target);
        }

        yield return new WaitForSeconds(0.37f);

        SkillBoard.Close();
    }

    /// <summary>
    /// Instantly moves a unit one cell along dir, or for an assault as far as empty cells allow.
    /// Each axis of dir is clamped to -1..1 first. The move happens only if the destination is
    /// empty, standable and at most 0.5 higher than the starting cell.
    /// </summary>
    public static void KnockOrAssultNoAnim(Unit u, Point dir, int maxRange, float delay=0, bool isAssult=false)
    {
        dir.X = Mathf.Clamp(dir.X, -1, 1);
        dir.Y = Mathf.Clamp(dir.Y, -1, 1);
        
        Point destPos = u.gridPos;
        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        
        float initHeight = mc.GetGridHeight(u.gridPos);

        if (isAssult)
        {
            // The slide stops before the first occupied cell or the first invalid cell, so destPos
            // ends on the last free cell reached.
            while (sc.GetUnit(destPos + dir) == null)
            {
                if (!mc.IsValidGridPos(destPos + dir))
                    break;
                destPos += dir;
            }
        }
        else
        {
            destPos += dir;
        }

        float deltaHeight = mc.GetGridHeight(destPos);

        bool success = sc.GetUnit(destPos) == null && mc.IsStandable(destPos.X, destPos.Y);

        success = success && (deltaHeight - initHeight) <= 0.5f;

        if (success)
        {
            sc.SetUnitGridPos(u, destPos);
        }
    }
    /// <summary>
    /// Animated form of KnockOrAssultNoAnim. An assault also stops before a rise of more than 0.6
    /// or once it is maxRange cells from the start. Example: maxRange 2 from (0,0) with step (1,0)
    /// reaches (2,0). An assault skips the final 0.5 height rule.
    /// </summary>
    static void KnockOrAssult(Unit u, Point dir, int maxRange, float delay=0, bool isAssult=false)
    {
        dir.X = Mathf.Clamp(dir.X, -1, 1);
        dir.Y = Mathf.Clamp(dir.Y, -1, 1);
        
        Point destPos = u.gridPos;
        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        
        float initHeight = mc.GetGridHeight(u.gridPos);

        float cHeight = 0;
        if (isAssult)
        {
            while (sc.GetUnit(destPos + dir) == null)
            {
                cHeight = mc.GetGridHeight(destPos);
                float hHeight = mc.GetGridHeight(destPos + dir);

                if (!mc.IsValidGridPos(destPos + dir) ||
                     (hHeight - cHeight) > 0.6f ||
                     u.gridPos.ManhattanDistance(destPos) >= maxRange)
                        break;

                destPos += dir;
            }
        }
        else
        {
            destPos += dir;
        }

        cHeight = mc.GetGridHeight(destPos);
        bool success = sc.GetUnit(destPos) == null && mc.IsStandable(destPos.X, destPos.Y);
        success = success && (isAssult || (cHeight - initHeight) <= 0.5f);

        if (success)
        {
            // Tweens to a world position built directly from the cell indices and the cell height,
            // over 0.5 s with an ease-out.
            TweenParms parms = new TweenParms();
            parms.Ease(EaseType.EaseOutCubic);
            parms.Prop("position", new Vector3(destPos.X, mc.GetGridHeight(destPos), destPos.Y));
            // The scene controller's grid bookkeeping is updated only when the tween completes.
            parms.OnComplete(() => sc.SetUnitGridPos(u, destPos)).Delay(delay);
            // gridPos and lastGridPos change at once, so combo and knockback logic run later in
            // the same frame already see the new cell.
            u.lastGridPos = destPos;
            u.gridPos = u.lastGridPos;
            HOTween.To(u.transform, 0.5f, parms);
        }
    }


    /// <summary>
    /// Gathers the unit or prop on each effected cell, filtered by the skill's ally/enemy usage and
    /// deduplicated, and orders them nearest first. It then resolves them instantly through
    /// PhysicalAttackActNoAnim and finally sets the God of War flag if its passive occurs and any
    /// target died.
    /// </summary>
    public static void MeleeAttackNoAnim()
    {
        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        GameState gs = sc.gameState;

        Unit CurrentUnit = gs.CurrentUnit;
        List<Unit> targets = new List<Unit>();
        handledUnits.Clear();
        foreach (var g in gs.CurrentEffectedGrids)
        {
            Unit u = sc.GetUnit(g.pos);
            if (u == null)
            {
                u = sc.GetProp(g.pos);
            }
            if (!Skill.UsageAlly(gs.CurrentSkill.skill.usage) && CurrentUnit.IsFriendly(u))
                continue;
            if (!Skill.UsageEnemy(gs.CurrentSkill.skill.usage) && !CurrentUnit.IsFriendly(u))
                continue;

            if (u != null && !handledUnits.Contains(u))
            {
                targets.Add(u);
                handledUnits.Add(u);
            }
        }

        // Ordered by Manhattan distance from the attacker. List.Sort is unstable, so targets at
        // equal distance can come in any order.
        targets.Sort((a, b) =>
                     {
                        int da = a.gridPos.ManhattanDistance(CurrentUnit.gridPos);
                        int db = b.gridPos.ManhattanDistance(CurrentUnit.gridPos);
                        return da.CompareTo(db);
                     });

        PhysicalAttackActNoAnim(CurrentUnit, gs.CurrentSkill.skill, targets, gs.CurrentTargetGrid);

        PassiveSkill.Effect prop = CurrentUnit.passiveSkills.getSpecialEffect();
        if (prop!=null && prop.isGodOfWar() && prop.isOccurrence())
        {
            bool canGoW = targets.Exists(t => t.HP <= 0);
            if (canGoW)
            {
                CurrentUnit.godOfWarActivated = true;
            }
        }
    }

    /// <summary>
    /// Animated melee entry point. It darkens the scene, gathers targets the same way as the NoAnim
    /// form, orders them, plays PhysicalAttackAct, and then checks God of War.
    /// </summary>
    public static IEnumerator MeleeAttack()
    {
        FX.DarkScene(0.5f);

        yield return new WaitForSeconds(0.57f);

        UIPSkillPanel.instance.Reset();
        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        GameState gs = sc.gameState;

        Unit CurrentUnit = gs.CurrentUnit;
        List<Unit> targets = new List<Unit>();
        handledUnits.Clear();
        if (gs.CurrentEffectedGrids == null)
        {
            Debug.LogWarning("WTF?????????????????");
        }

        foreach (var g in gs.CurrentEffectedGrids)
        {
            Unit u = sc.GetUnit(g.pos);
            if (u == null)
            {
                u = sc.GetProp(g.pos);
            }
            if (!Skill.UsageAlly(gs.CurrentSkill.skill.usage) && CurrentUnit.IsFriendly(u))
                continue;
            if (!Skill.UsageEnemy(gs.CurrentSkill.skill.usage) && !CurrentUnit.IsFriendly(u))
                continue;

            if (u != null && !handledUnits.Contains(u))
            {
                targets.Add(u);
                handledUnits.Add(u);
            }
        }

        Skill currentSkill = gs.CurrentSkill.skill;

        Point center = CurrentUnit.gridPos;
        // Skills that move targets and blast an area are ordered around the target cell instead of
        // the attacker.
        if (currentSkill.TargetMove > 0 &&
            currentSkill.Pattern == Skill.AttackPattern.BombAE &&
            currentSkill.EffectedRange > 0)
        {
            center = gs.CurrentTargetGrid.pos;
        }

        targets.Sort((a, b) =>
                     {
                        int da = a.gridPos.ManhattanDistance(center);
                        int db = b.gridPos.ManhattanDistance(center);
                        return da.CompareTo(db);
                     });

        // For skills that move targets, the order becomes farthest first.
        if (currentSkill.TargetMove > 0)
            targets.Reverse();

        IEnumerator e = PhysicalAttackAct(CurrentUnit, currentSkill, targets, gs.CurrentTargetGrid);
        while (e.MoveNext())
            yield return e.Current;

        // God of War needs the attacker's special passive to occur and at least one gathered
        // target to end at 0 HP; the passive is shown as well.
        PassiveSkill.Effect prop = CurrentUnit.passiveSkills.getSpecialEffect();
        if (prop != null && prop.isGodOfWar() && prop.isOccurrence())
        {
            bool canGoW = targets.Exists(t => t.HP <= 0);
            if (canGoW)
            {
                sc.panelInfo.SetPassiveSkills(CurrentUnit.passiveSkills.id, -1);
                CurrentUnit.godOfWarActivated = true;
            }
        }
    }
    /// <summary>
    /// Sets up the song action state and collects the effected cells without any animation. It
    /// applies no effects itself: it records the lit cells in CurrentEffectedGrids, turns the
    /// highlights off, and turns the singer toward the map's centre cell.
    /// </summary>
    public static void SongActionNoAnim()
    {
        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        GameState gs = sc.gameState;
        Unit usingSkillUnit = gs.CurrentUnit;

        BattlePanel.CurrentUnit = usingSkillUnit;
        gs.CurrentAction = GameState.Actions.Skill;
        gs.CurrentState = GameState.State.MeleeAttacking;
        Skill skill = gs.CurrentSkill.skill;

        // Lights every cell the skill's usage reaches as an EffectCell, so the next call can
        // collect them.
        sc.LightUpGlobalCells(skill.usage, usingSkillUnit, Grid.FXState.EffectCell);
        // Set Effected Grids
            if (gs.CurrentEffectedGrids == null)
            {
                gs.CurrentEffectedGrids = new List<Grid>();
            }
        // CurrentEffectedGrids is passed by ref, which is why it is created first when null.
        sc.GetCellsOfState(ref gs.CurrentEffectedGrids, Grid.FXState.EffectCell);

        // Needs at least one effected cell, because index 0 is read.
        Vector3 pos = gs.CurrentEffectedGrids[0].transform.position;
        pos.y += gs.CurrentEffectedGrids[0].Height;
        Vector3 look = (pos + usingSkillUnit.transform.position) / 2;
        sc.TurnOffCells();
        int xLength = mc.Grids.GetLength(0);
        int yLength = mc.Grids.GetLength(1);
        // The centre cell uses integer halves; on a 9x7 map that is cell (4,3).
        float LookAtCenterX = mc.Grids[xLength / 2, yLength / 2].transform.position.x;
        float LookAtCenterZ = mc.Grids[xLength / 2, yLength / 2].transform.position.z;
        usingSkillUnit.transform.LookAt(new Vector3(LookAtCenterX, usingSkillUnit.transform.position.y, LookAtCenterZ));
    }
    /// <summary>
    /// Animated song. It performs the same state setup and cell collection as the NoAnim form and
    /// queues buff/debuff voice lines. It then frames the effected area, faces the singer toward
    /// the map centre, plays the skill animation and an optional cutscene, relights the scene and
    /// fires actionEndingCallback.
    /// </summary>
    public static IEnumerator SongAction()
    {
        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        GameState gs = sc.gameState;
        Unit usingSkillUnit = sc.gameState.CurrentUnit;

        BattlePanel.CurrentUnit = usingSkillUnit;
        gs.CurrentAction = GameState.Actions.Skill;
        gs.CurrentState = GameState.State.MeleeAttacking;
        Skill skill = gs.CurrentSkill.skill;

        sc.LightUpGlobalCells(skill.usage, usingSkillUnit, Grid.FXState.EffectCell);
        // Set Effected Grids
            if (gs.CurrentEffectedGrids == null)
            {
                gs.CurrentEffectedGrids = new List<Grid>();
            }
        sc.GetCellsOfState(ref gs.CurrentEffectedGrids, Grid.FXState.EffectCell);

        // Show buff & debuff.
        List<int> allyIDBuffDebuff = new List<int>();
        // Units with Team 3 are left out of the voice-line pool.
        foreach (var g in gs.CurrentEffectedGrids)
        {
            Unit findAllyUnit = sc.GetUnit(g.pos);
            if (findAllyUnit != null && findAllyUnit.Team != 3)
            {
                allyIDBuffDebuff.Add(findAllyUnit.UnitID);
            }
        }
        if (allyIDBuffDebuff.Count > 0)
        {
            // Voice lines are only queued here, before the animation plays, and run in parallel
            // with it.
            for (int i = 0; i < skill.buffIDs.Count; i++)
            {
                int buffID = gs.CurrentSkill.skill.buffIDs[i];
                if (Buff.protoBuffs[buffID].effectType == Buff.EffectType.buff)
                {
                    sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveBuff,allyIDBuffDebuff[Random.Range(0, allyIDBuffDebuff.Count)]));
                }
                if (Buff.protoBuffs[buffID].effectType == Buff.EffectType.debuff)
                {
                    sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveDebuff, allyIDBuffDebuff[Random.Range(0, allyIDBuffDebuff.Count)]));
                }
            }
        }

        // The camera aims midway between the caster and the first effected cell, raised to that
        // cell's height.
        Vector3 pos = gs.CurrentEffectedGrids[0].transform.position;
        pos.y += gs.CurrentEffectedGrids[0].Height;
        Vector3 look = (pos + usingSkillUnit.transform.position) / 2;
        sc.MainCamera.LookAt(look);

        sc.TurnOffCells();

        Debug.Log("SongAction");
        // Non-physical actions open the skill board with -1 instead of a skill id.
        SkillBoard.Show(-1);
        FX.DarkScene(0.5f);
        usingSkillUnit.HitFlag = false;

        yield return new WaitForSeconds(0.57f);


        int xLength = mc.Grids.GetLength(0);
        int yLength = mc.Grids.GetLength(1);
        float LookAtCenterX = mc.Grids[xLength / 2, yLength / 2].transform.position.x;
        float LookAtCenterZ = mc.Grids[xLength / 2, yLength / 2].transform.position.z;
        usingSkillUnit.transform.LookAt(new Vector3(LookAtCenterX, usingSkillUnit.transform.position.y, LookAtCenterZ));
        sc.MainCamera.LookAt(new Vector3(usingSkillUnit.transform.position.x, usingSkillUnit.transform.position.y, usingSkillUnit.transform.position.z));
        sc.MainCamera.Zoom(sc.MainCamera.OriginalFoV + 5f);

        yield return new WaitForSeconds(0.57f);
        // The song has no hit moment: the animation starts and the coroutine moves straight on to
        // the cutscene or the fixed pause.
        usingSkillUnit.PlayAnimation(skill.animName, 0.3f);

        CutsceneAction CA = ShowCutscene(usingSkillUnit, skill);
        if (CA != null)
        {
            SceneController.GetInstance().SetUnitPanelVisbility(false);
            while (!CA.IsFinished)
            {
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(0.57f);
        }
        SceneController.GetInstance().SetUnitPanelVisbility(true);

        usingSkillUnit.PlayAnimation("Idle", 0.3f);

        FX.LightScene(0.6f);
        yield return new WaitForSeconds(0.67f);
        SkillBoard.Close();

        if (actionEndingCallback != null)
        {
            actionEndingCallback();
            actionEndingCallback = null;
        }
    }

    /// <summary>
    /// Applies the skill's BattleLogic result to every distinct unit on the effected cells,
    /// immediately. Props are not looked up and there is no ally/enemy filter here.
    /// </summary>
    public static void HealActionNoAnim()
    {
        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        GameState gs = sc.gameState;

        Unit CurrentUnit = gs.CurrentUnit;

        CurrentUnit.transform.LookAt(
                new Vector3(gs.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, gs.CurrentTargetGrid.transform.position.z)
                );

        CurrentUnit.HitFlag = false;
        handledUnits.Clear();
        foreach (Grid g in gs.CurrentEffectedGrids)
        {
            Unit u = sc.GetUnit(g.pos);
            if (u != null && !handledUnits.Contains(u))
            {
                BattleLogic.BattleInfo info = BattleLogic.GetResult(CurrentUnit, u, gs.CurrentSkill.skill, false);
                u.WoundingNoAnim(info, u);
                handledUnits.Add(u);
            }
        }
    }

    /// <summary>
    /// Animated heal. It darkens and frames the target, plays the animation and optional cutscene,
    /// and waits up to 4 real seconds for the hit moment. It then processes each distinct unit on
    /// the effected cells in turn, 0.47 s apart, with FX, results and voice lines, and finally
    /// relights the scene and fires actionEndingCallback.
    /// </summary>
    public static IEnumerator HealAction()
    {
        Debug.Log("HealAction");
        SkillBoard.Show(-1);
        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        FX.DarkScene(0.5f);

        yield return new WaitForSeconds(0.57f);

        GameState GameState = sc.gameState;
        Unit CurrentUnit = GameState.CurrentUnit;

        CurrentUnit.transform.LookAt(
                new Vector3(GameState.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, GameState.CurrentTargetGrid.transform.position.z)
                );

        sc.MainCamera.LookAt(new Vector3(GameState.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, GameState.CurrentTargetGrid.transform.position.z));
        sc.MainCamera.Zoom(sc.MainCamera.OriginalFoV + 5f);

        yield return new WaitForSeconds(0.57f);

        var gs = sc.gameState;
        CurrentUnit.PlayAnimation(gs.CurrentSkill.skill.animName, 0.3f);

        // Cleared before the cutscene, so a hit moment raised during the cutscene also ends the
        // later wait.
        CurrentUnit.HitFlag = false;

        CutsceneAction CA = ShowCutscene(CurrentUnit, gs.CurrentSkill.skill);

        if (CA != null)
        {
            SceneController.GetInstance().SetUnitPanelVisbility(false);
            while (!CA.IsFinished)
            {
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(0.57f);
        }
        SceneController.GetInstance().SetUnitPanelVisbility(true);

        float animStart = Time.realtimeSinceStartup;
        while (!CurrentUnit.HitFlag && (Time.realtimeSinceStartup - animStart) < 4f)
        {
            yield return null;
        }

        CurrentUnit.HitFlag = false;

        BattleLogic.BattleInfo info = null;
        List<int> allyIDBuffDeBuff = new List<int>();
        List<int> allyIDBeenAttack = new List<int>();

        handledUnits.Clear();
        foreach (Grid g in GameState.CurrentEffectedGrids)
        {
            Unit u = sc.GetUnit(g.pos);
            if (u != null && !handledUnits.Contains(u))
            {
                // Start cast FX
                if (!string.IsNullOrEmpty(gs.CurrentSkill.skill.TargetFXName))
                {
                    GameObject hit = UnityEngine.Object.Instantiate(sc.GetVFXPrefab(gs.CurrentSkill.skill.TargetFXName)) as GameObject;
                    hit.transform.position = u.transform.position;
                }
                // End cast FX
                handledUnits.Add(u);
                info = BattleLogic.GetResult(CurrentUnit, u, GameState.CurrentSkill.skill, false);
                sc.panelInfo.SetPassiveSkills(info.APassiveSkillId, info.BPassiveSkillId);
                // Either way the unit's Wounding starts after 0.47 s; a Heal result first triggers
                // the unit's receiveBuff line.
                if (info.Result == BattleLogic.BattleInfo.BattleResult.Heal)
                {
                    CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveBuff, u);
                    yield return new WaitForSeconds(0.47f);
                    u.StartCoroutine(u.Wounding(info, u));
                }
                else
                {
                    yield return new WaitForSeconds(0.47f);
                    u.StartCoroutine(u.Wounding(info, u));
                }
                allyIDBuffDeBuff.Add(u.UnitID);
                if (info.isDealingDamage())
                {
                    allyIDBeenAttack.Add(u.UnitID);
                    CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.beenAttacked, u, "");
                }
            }
        }
        // A damage line takes priority. Otherwise a heal line plays only when the last processed
        // result was a Heal, because info holds the final unit's result.
        if (allyIDBeenAttack.Count > 0)
        {
            sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.beenAttacked, allyIDBeenAttack[Random.Range(0, allyIDBeenAttack.Count)]));
        }
        else if (info != null && info.Result == BattleLogic.BattleInfo.BattleResult.Heal && allyIDBuffDeBuff.Count > 0)
        {
            sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveBuff, allyIDBuffDeBuff[Random.Range(0, allyIDBuffDeBuff.Count)]));
        }

        CurrentUnit.PlayAnimation("Idle", 0.3f);

        sc.MainCamera.Zoom(0);
        FX.LightScene(0.6f);

        yield return new WaitForSeconds(0.67f);
        SkillBoard.Close();
        if (allyIDBuffDeBuff.Count > 0)
        {
            for (int i = 0; i < gs.CurrentSkill.skill.buffIDs.Count; i++)
            {
                int buffID = gs.CurrentSkill.skill.buffIDs[i];
                if (Buff.protoBuffs[buffID].effectType == Buff.EffectType.buff)
                {
                    int index = Random.Range(0, allyIDBuffDeBuff.Count);
                    CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveBuff, SceneController.GetInstance().Units.Find(u => u.UnitID == allyIDBuffDeBuff[index]));
                    sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveBuff, allyIDBuffDeBuff[index]));
                }
                if (Buff.protoBuffs[buffID].effectType == Buff.EffectType.debuff)
                {
                    sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveDebuff, allyIDBuffDeBuff[Random.Range(0, allyIDBuffDeBuff.Count)]));
                }
            }
        }
        if (actionEndingCallback != null)
        {
            actionEndingCallback();
            actionEndingCallback = null;
        }
    }

    /// <summary>
    /// Instantly clears IsActived and IsMoved on each distinct unit standing on an effected cell.
    /// </summary>
    public static void LeadActionNoAnim()
    {
        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        GameState gs = sc.gameState;

        List<int> allyID = new List<int>();
        handledUnits.Clear();
        foreach (Grid g in gs.CurrentEffectedGrids)
        {
            Unit u = sc.GetUnit(g.pos);
            if (u != null && !handledUnits.Contains(u))
            {
                u.IsActived = false;
                u.IsMoved = false;
                handledUnits.Add(u);
            }
        }
    }


    /// <summary>
    /// Unique caster FX. This runs only when the skill has a TargetFXName and a positive
    /// UniqueFXAnimationTime. The FX spawns at the caster, facing the target cell turned -90
    /// degrees about Y, and the coroutine waits that time in milliseconds; 1500 waits 1.5 s.
    /// </summary>
    static IEnumerator Ori(Skill skill, Unit u)
    {
        if (skill.TargetFXName != string.Empty && skill.UniqueFXAnimationTime > 0)
        {
            GameObject uo = UnityEngine.Object.Instantiate(SceneController.GetInstance().GetVFXPrefab(skill.TargetFXName)) as GameObject;

            GameState gs = SceneController.GetInstance().gameState;
            u.transform.LookAt(new Vector3(gs.CurrentTargetGrid.transform.position.x, u.transform.position.y, gs.CurrentTargetGrid.transform.position.z));
            uo.transform.position = u.transform.position;
            uo.transform.rotation = u.transform.rotation;
            uo.transform.Rotate(new Vector3(0, -90, 0));

            float delay = skill.UniqueFXAnimationTime * 0.001f;

            yield return new WaitForSeconds(delay);
        }
    }

    /// <summary>
    /// Animated lead action. It frames the target, plays "Atk_0" and waits until HitFlag is raised,
    /// then plays Ori. After that it clears IsActived and IsMoved on each distinct unit on the
    /// effected cells, with an FX and a 0.47 s pause per unit when the skill has a TargetFXName.
    /// Buff/debuff voice lines come from the caster.
    /// </summary>
    public static IEnumerator LeadAction()
    {
        Debug.Log("LeadAction");
        SkillBoard.Show(-1);
        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        FX.DarkScene(0.5f);

        yield return new WaitForSeconds(0.57f);

        GameState GameState = sc.gameState;
        Unit CurrentUnit = GameState.CurrentUnit;

        CurrentUnit.transform.LookAt(
                new Vector3(GameState.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, GameState.CurrentTargetGrid.transform.position.z)
                );

        sc.MainCamera.LookAt(new Vector3(GameState.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, GameState.CurrentTargetGrid.transform.position.z));
        sc.MainCamera.Zoom(sc.MainCamera.OriginalFoV + 5f);

        yield return new WaitForSeconds(0.57f);

        CurrentUnit.PlayAnimation("Atk_0", 0.3f);

        CurrentUnit.HitFlag = false;

        while (!CurrentUnit.HitFlag)
        {
            yield return null;
        }

        var gs = sc.gameState;
        IEnumerator e = Ori(gs.CurrentSkill.skill, CurrentUnit);
        while (e.MoveNext())
            yield return e.Current;

        CurrentUnit.HitFlag = false;

        List<int> allyID = new List<int>();
        handledUnits.Clear();
        foreach (Grid g in gs.CurrentEffectedGrids)
        {
            Unit u = sc.GetUnit(g.pos);
            if (u != null && !handledUnits.Contains(u))
            {
                handledUnits.Add(u);

                if (gs.CurrentSkill.skill.TargetFXName != string.Empty)
                {
                    Debug.Log(gs.CurrentSkill.skill.TargetFXName);
                    GameObject hit = UnityEngine.Object.Instantiate(sc.GetVFXPrefab(gs.CurrentSkill.skill.TargetFXName)) as GameObject;
                    hit.transform.position = u.transform.position;

                    yield return new WaitForSeconds(0.47f);
                }
                u.IsActived = false;
                u.IsMoved = false;
                if (u.Team != 3)
                {
                    allyID.Add(u.UnitID);
                }
            }
        }

        // Every buff or debuff line here is voiced by the caster, not by the affected units.
        for (int i = 0; i < gs.CurrentSkill.skill.buffIDs.Count; i++)
        {
            int buffID = gs.CurrentSkill.skill.buffIDs[i];
            if (Buff.protoBuffs[buffID].effectType == Buff.EffectType.buff)
            {
                CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveBuff, CurrentUnit);
                sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveBuff, CurrentUnit.UnitID));
            }
            else if (Buff.protoBuffs[buffID].effectType == Buff.EffectType.debuff)
            {
                sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveDebuff, CurrentUnit.UnitID));
            }
        }

        CurrentUnit.PlayAnimation("Idle", 0.3f);

        sc.MainCamera.Zoom(0);
        FX.LightScene(0.6f);

        yield return new WaitForSeconds(0.67f);
        SkillBoard.Close();
    }

    /// <summary>
    /// Instantly moves the caster onto the first effected cell, which must exist.
    /// </summary>
    public static void BlinkActionNoAnim()
    {
        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        GameState gs = sc.gameState;

        Unit CurrentUnit = gs.CurrentUnit;

        Point cellPosition = gs.CurrentEffectedGrids[0].pos;
        Vector3 blinkTo = sc.GetCell3DPosWithProps(cellPosition);

        sc.SetUnitGridPos(CurrentUnit, cellPosition);
    }

    /// <summary>
    /// Animated blink. It frames the target, plays "Atk_0", waits until HitFlag is raised and plays
    /// Ori. It then shows the skill FX at both ends, moves the caster to the first effected cell,
    /// voices buff/debuff lines, and resets camera and lighting in steps before firing
    /// actionEndingCallback.
    /// </summary>
    public static IEnumerator BlinkAction()
    {
        Debug.Log("BlinkAction");
        SkillBoard.Show(-1);
        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        FX.DarkScene(0.5f);

        yield return new WaitForSeconds(0.57f);

        GameState GameState = sc.gameState;
        Unit CurrentUnit = GameState.CurrentUnit;

        CurrentUnit.transform.LookAt(
                new Vector3(GameState.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, GameState.CurrentTargetGrid.transform.position.z)
                );

        sc.MainCamera.LookAt(new Vector3(GameState.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, GameState.CurrentTargetGrid.transform.position.z));
        sc.MainCamera.Zoom(sc.MainCamera.OriginalFoV + 5f);

        yield return new WaitForSeconds(0.57f);

        CurrentUnit.PlayAnimation("Atk_0", 0.3f);

        CurrentUnit.HitFlag = false;

        while (!CurrentUnit.HitFlag)
        {
            yield return null;
        }

        var gs = sc.gameState;
        IEnumerator e = Ori(gs.CurrentSkill.skill, CurrentUnit);
        while (e.MoveNext())
            yield return e.Current;

        CurrentUnit.HitFlag = false;

        Point cellPosition = GameState.CurrentEffectedGrids[0].pos;
        // World position of the destination, including props, used to place the arrival FX.
        Vector3 blinkTo = sc.GetCell3DPosWithProps(cellPosition);
        // One FX copy marks the departure point and one the arrival; the caster moves onto the
        // cell 0.47 s later, inside this block.
        if (gs.CurrentSkill.skill.TargetFXName != string.Empty)
        {
            Debug.Log(gs.CurrentSkill.skill.TargetFXName);

            GameObject hitFrom= UnityEngine.Object.Instantiate(sc.GetVFXPrefab(gs.CurrentSkill.skill.TargetFXName)) as GameObject;
            hitFrom.transform.position = CurrentUnit.transform.position;

            GameObject hitTo = UnityEngine.Object.Instantiate(sc.GetVFXPrefab(gs.CurrentSkill.skill.TargetFXName)) as GameObject;
            hitTo.transform.position = blinkTo;

            yield return new WaitForSeconds(0.47f);

            sc.SetUnitGridPos(CurrentUnit, cellPosition);
        }

        yield return new WaitForSeconds(0.47f);

        for (int i = 0; i < gs.CurrentSkill.skill.buffIDs.Count; i++)
        {
            int buffID = gs.CurrentSkill.skill.buffIDs[i];
            if (Buff.protoBuffs[buffID].effectType == Buff.EffectType.buff)
            {
                CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveBuff, CurrentUnit);
                sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveBuff, CurrentUnit.UnitID));
            }
            else if (Buff.protoBuffs[buffID].effectType == Buff.EffectType.debuff)
            {
                sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveDebuff, CurrentUnit.UnitID));
            }
        }

        CurrentUnit.PlayAnimation("Idle", 0.3f);


        yield return new WaitForSeconds(0.47f);
        sc.MainCamera.Zoom(0);

        yield return new WaitForSeconds(0.67f);

        FX.LightScene(0.6f);

        yield return new WaitForSeconds(0.67f);
        SkillBoard.Close();

        if (actionEndingCallback != null)
        {
            actionEndingCallback();
            actionEndingCallback = null;
        }
    }

    public static void TeleportActionNoAnim()
    {
        Debug.LogError("NOT IMPLEMENTED YET!!");
    }

    public static IEnumerator TeleportAction()
    {
        Debug.Log("TeleportAction");
        yield break;
    }

    /// <summary>
    /// Instantly applies a magic skill to the unit, or failing that the prop, on each effected
    /// cell. Each one is handled once. The ally/enemy usage filter applies only to non-props, so
    /// props are always struck. The God of War flag is set when its passive occurs and a struck
    /// unit ends at 0 HP.
    /// </summary>
    public static void MagicAttackNoAnim()
    {
        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        GameState gs = sc.gameState;

        Unit CurrentUnit = gs.CurrentUnit;

        CurrentUnit.transform.LookAt(
                new Vector3(gs.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, gs.CurrentTargetGrid.transform.position.z)
                );

        CurrentUnit.HitFlag = false;

        List<FXCallback> callbackList = new List<FXCallback>();
        List<int> allyIDBuffDebuff = new List<int>();
        List<int> allyIDBeenAttack = new List<int>();
        float time = gs.CurrentSkill.skill.delay;

        handledUnits.Clear();
        foreach (Grid g in gs.CurrentEffectedGrids)
        {
            Unit u = sc.GetUnit(g.pos);

            if (u == null)
            {
                u = sc.GetProp(g.pos);
            }

            if (u != null)
            {
                // A unit is marked handled before the usage filter runs, so a filtered unit is not
                // reconsidered through another cell.
                if (handledUnits.Contains(u))
                {
                    continue;
                }
                handledUnits.Add(u);
                if (!u.isProp)
                {
                    if (!Skill.UsageAlly(gs.CurrentSkill.skill.usage) && CurrentUnit.IsFriendly(u))
                        continue;
                    if (!Skill.UsageEnemy(gs.CurrentSkill.skill.usage) && !CurrentUnit.IsFriendly(u))
                        continue;

                    u.transform.LookAt(
                        new Vector3(CurrentUnit.transform.position.x, u.transform.position.y, CurrentUnit.transform.position.z)
                        );
                }

                BattleLogic.BattleInfo info = BattleLogic.GetResult(CurrentUnit, u, gs.CurrentSkill.skill, false);

                u.WoundingNoAnim(info, u);
            }

            PassiveSkill.Effect prop = CurrentUnit.passiveSkills.getSpecialEffect();
            if (prop != null && prop.isGodOfWar() && prop.isOccurrence())
            {
                bool canGoW = u != null && u.HP <= 0;
                if (canGoW)
                {
                    CurrentUnit.godOfWarActivated = true;
                }
            }
        }
    }

    /// <summary>
    /// Returns the CutsceneAction from the skill's cutscene prefab, loaded from the "Cutscene/" VFX
    /// path, with the unit set as actor. It returns null when the skill names no cutscene, when the
    /// prefab is missing (logged), or when the prefab has no CutsceneAction. Callers treat null as
    /// a fixed pause.
    /// </summary>
    static CutsceneAction ShowCutscene(Unit u, Skill sk)
    {
        if (string.IsNullOrEmpty(sk.cutscene))
        {
            return null;
        }
        var prefab = SceneController.GetInstance().GetVFXPrefab("Cutscene/" +  sk.cutscene);
        if (prefab == null)
        {
            Debug.LogError("Skill " + sk.id.ToString() + ":" + sk.cutscene + " not found!");
            return null;
        }

        var obj = UnityEngine.Object.Instantiate(prefab) as GameObject;
        var CA = obj.GetComponent<CutsceneAction>();
        if (CA != null)
        {
            CA.SetActor(u.gameObject);
            return CA;
        }
        return null;
    }

    /// <summary>
    /// Animated magic attack with two per-cell paths. If the skill has a per-cell FX and no unique
    /// caster FX, results wait for each FX's FXCallback to report a hit. Otherwise results apply
    /// cell by cell, 0.17 s apart. The coroutine then pads out the skill's delay, relights the
    /// scene, voices buff/debuff lines and fires actionEndingCallback.
    /// </summary>
    public static IEnumerator MagicAttack()
    {
        Debug.Log("MagicAttack");
        SkillBoard.Show(-1);
        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        FX.DarkScene(0.5f);

        yield return new WaitForSeconds(0.57f);

        GameState GameState = sc.gameState;
        Unit CurrentUnit = GameState.CurrentUnit;

        CurrentUnit.transform.LookAt(
                new Vector3(GameState.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, GameState.CurrentTargetGrid.transform.position.z)
                );

        sc.MainCamera.LookAt(new Vector3(GameState.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, GameState.CurrentTargetGrid.transform.position.z));
        sc.MainCamera.Zoom(sc.MainCamera.OriginalFoV + 5f);

        GameState gs = sc.gameState;

        CurrentUnit.PlayAnimation(gs.CurrentSkill.skill.animName, 0.3f);

        CurrentUnit.HitFlag = false;

        CutsceneAction CA = ShowCutscene(CurrentUnit, gs.CurrentSkill.skill);
        if (CA != null)
        {
            SceneController.GetInstance().SetUnitPanelVisbility(false);
            while (!CA.IsFinished)
            {
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(0.57f);
        }
        SceneController.GetInstance().SetUnitPanelVisbility(true);

        float animStart = Time.realtimeSinceStartup;
        while (!CurrentUnit.HitFlag && (Time.realtimeSinceStartup - animStart) < 4f)
        {
            yield return null;
        }

        CurrentUnit.HitFlag = false;

        IEnumerator e = Ori(gs.CurrentSkill.skill, CurrentUnit);
        while (e.MoveNext())
            yield return e.Current;

        List<FXCallback> callbackList = new List<FXCallback>();
        List<int> allyIDBuffDebuff = new List<int>();
        List<int> allyIDBeenAttack = new List<int>();
        List<int> targetTeam = new List<int>();
        float time = gs.CurrentSkill.skill.delay;
        handledUnits.Clear();
        UIPSkillPanel.instance.Reset();
        foreach (Grid g in GameState.CurrentEffectedGrids)
        {
            Unit u = sc.GetUnit(g.pos);

            if (u == null)
            {
                u = sc.GetProp(g.pos);
            }
            if (!Skill.UsageAlly(gs.CurrentSkill.skill.usage) && CurrentUnit.IsFriendly(u))
                continue;
            if (!Skill.UsageEnemy(gs.CurrentSkill.skill.usage) && !CurrentUnit.IsFriendly(u))
                continue;

            // Per-cell FX and Ori's unique FX exclude each other: this path needs
            // UniqueFXAnimationTime of 0 or less.
            if (!string.IsNullOrEmpty(gs.CurrentSkill.skill.TargetFXName) && gs.CurrentSkill.skill.UniqueFXAnimationTime <= 0)
            {
                GameObject hit = UnityEngine.Object.Instantiate(sc.GetVFXPrefab(gs.CurrentSkill.skill.TargetFXName)) as GameObject;

                hit.transform.position = new Vector3(g.transform.position.x, g.Height, g.transform.position.z);

                FXCallback fc = hit.GetComponent<FXCallback>();
                if (fc!=null)
                {
                    // Only the first cell holding a given unit gets that unit as its FX target and
                    // joins the wait list. FX on other cells still play, but nothing waits for
                    // them.
                    fc.Target = null;
                    if (u != null && !handledUnits.Contains(u))
                    {
                        handledUnits.Add(u);
                        fc.Target = u;
                        callbackList.Add(fc);
                    }

                    fc.TargetGrid = g;
                    fc.Caster = CurrentUnit;
                }
            }
            else
            {
                // The immediate path, taken when no per-cell FX is used.
                if (u != null && !handledUnits.Contains(u))
                {
                    if (!u.isProp)
                    {
                        u.transform.LookAt(
                                new Vector3(CurrentUnit.transform.position.x, u.transform.position.y, CurrentUnit.transform.position.z)
                                );
                    }
                    handledUnits.Add(u);
                    BattleLogic.BattleInfo info = BattleLogic.GetResult(CurrentUnit, u, gs.CurrentSkill.skill, false);
                    sc.panelInfo.SetPassiveSkills(info.APassiveSkillId, info.BPassiveSkillId);

                    u.StartCoroutine(u.Wounding(info, u));

                    allyIDBuffDebuff.Add(u.UnitID);

                    if (info.isDealingDamage())
                    {
                        allyIDBeenAttack.Add(u.UnitID);
                        CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.beenAttacked, u, "");
                    }

                    PassiveSkill.Effect prop = CurrentUnit.passiveSkills.getSpecialEffect();
                    if ( prop != null && 
                            prop.isGodOfWar() && 
                            prop.isOccurrence() && 
                            u.HP <= 0)
                    {
                        sc.panelInfo.SetPassiveSkills(CurrentUnit.passiveSkills.id, -1);
                        CurrentUnit.godOfWarActivated = true;
                    }
                }

                // time starts at the skill's delay and loses each cell's pause. Example: delay 1.0
                // over three immediate cells leaves about 0.49 s, minus three frames, for the wait
                // after the callbacks.
                time -= 0.17f + Time.deltaTime;
                yield return new WaitForSeconds(0.17f);
            }
        }

        // Polls one pending FX per frame. Destroyed FX objects compare equal to null in Unity and
        // are dropped. Hit ones apply their result and are removed without yielding, so the next
        // entry is checked in the same frame. The post-decrement keeps the following entry from
        // being skipped after a removal.
        int idx = 0;
        while (callbackList.Count > 0)
        {
            // The index is passed through MiscUtilities.WrapInt with the current count before
            // every access, because removals shrink the list.
            idx = MiscUtilities.WrapInt(idx, callbackList.Count);
            FXCallback fc = callbackList[idx];
            if (fc == null)
            {
                callbackList.RemoveAt(idx--);
                continue;
            }
            Unit u = fc.Target;
            if (u != null && fc.IsHit)
            {
                u.transform.LookAt(new Vector3(CurrentUnit.transform.position.x, u.transform.position.y, CurrentUnit.transform.position.z));
                BattleLogic.BattleInfo info = BattleLogic.GetResult(CurrentUnit, u, gs.CurrentSkill.skill, false);
                sc.panelInfo.SetPassiveSkills(info.APassiveSkillId, info.BPassiveSkillId);

                u.StartCoroutine(u.Wounding(info, u));

                allyIDBuffDebuff.Add(u.UnitID);

                if (info.isDealingDamage())
                {
                    allyIDBeenAttack.Add(u.UnitID);
                    CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.beenAttacked, u, "");
                }

                PassiveSkill.Effect prop = CurrentUnit.passiveSkills.getSpecialEffect();
                if ( prop != null && 
                        prop.isGodOfWar() && 
                        prop.isOccurrence() && 
                        u.HP <= 0)
                {
                    CurrentUnit.godOfWarActivated = true;
                }

                callbackList.RemoveAt(idx--);
                continue;
            }

            ++idx;
            yield return null;
        }
        callbackList.Clear();

        yield return null;

        if (allyIDBeenAttack.Count > 0)
        {
            sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.beenAttacked, allyIDBeenAttack[Random.Range(0, allyIDBeenAttack.Count)]));
        }

        // Waits out whatever part of the skill's delay the per-cell pauses didn't use.
        while (time > 0)
        {
            time -= Time.deltaTime;
            yield return null;
        }

        CurrentUnit.PlayAnimation("Idle", 0.3f);

        sc.MainCamera.Zoom(0);
        FX.LightScene(0.6f);

        yield return new WaitForSeconds(0.67f);
        SkillBoard.Close();
        if (allyIDBuffDebuff.Count > 0)
        {
            for (int i = 0; i < gs.CurrentSkill.skill.buffIDs.Count; i++)
            {
                int buffID = gs.CurrentSkill.skill.buffIDs[i];
                if (Buff.protoBuffs[buffID].effectType == Buff.EffectType.buff)
                {
                    int index = Random.Range(0, allyIDBuffDebuff.Count);
                    CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveBuff, SceneController.GetInstance().Units.Find(u => u.UnitID == allyIDBuffDebuff[index]));
                    sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveBuff, allyIDBuffDebuff[index]));
                }
                if (Buff.protoBuffs[buffID].effectType == Buff.EffectType.debuff)
                {
                    sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveDebuff, allyIDBuffDebuff[Random.Range(0, allyIDBuffDebuff.Count)]));
                }
            }
        }
        if (actionEndingCallback != null)
        {
            actionEndingCallback();
            actionEndingCallback = null;
        }
        // Clears the passive skill display that the hits above filled in.
        sc.panelInfo.SetPassiveSkills(-1, -1);
    }


    /// <summary>
    /// Animated summon. It follows MagicAttack's flow, but acts only on empty effected cells, and
    /// places a summoned unit instead of computing damage. With per-cell FX the summon appears when
    /// that cell's FX reports a hit; otherwise it appears at once, with 0.17 s between cells.
    /// </summary>
    public static IEnumerator SummonAction()
    {
        // 開啟FX視覺效果
        SkillBoard.Show(-1);
        MapContainer mc = MapContainer.GetInstance();
        SceneController sc = SceneController.GetInstance();
        FX.DarkScene(0.5f);
        yield return new WaitForSeconds(0.57f);

        GameState GameState = sc.gameState;
        Unit CurrentUnit = GameState.CurrentUnit;
        GameState gs = sc.gameState;
        Skill CurrentSkill = gs.CurrentSkill.skill;

        CurrentUnit.transform.LookAt(
                new Vector3(gs.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, gs.CurrentTargetGrid.transform.position.z)
                );

        sc.MainCamera.LookAt(new Vector3(gs.CurrentTargetGrid.transform.position.x, CurrentUnit.transform.position.y, gs.CurrentTargetGrid.transform.position.z));
        sc.MainCamera.Zoom(sc.MainCamera.OriginalFoV + 5f);

        CurrentUnit.PlayAnimation(CurrentSkill.animName, 0.3f);

        CurrentUnit.HitFlag = false;

        CutsceneAction CA = ShowCutscene(CurrentUnit, CurrentSkill);
        if (CA != null)
        {
            SceneController.GetInstance().SetUnitPanelVisbility(false);
            while (!CA.IsFinished)
            {
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(0.57f);
        }
        SceneController.GetInstance().SetUnitPanelVisbility(true);

        while (!CurrentUnit.HitFlag)
        {
            yield return null;
        }

        CurrentUnit.HitFlag = false;

        IEnumerator e = Ori(CurrentSkill, CurrentUnit);
        while (e.MoveNext())
            yield return e.Current;

        List<FXCallback> callbackList = new List<FXCallback>();
        List<int> allyIDBuffDebuff = new List<int>();
        List<int> allyIDBeenAttack = new List<int>();
        List<int> targetTeam = new List<int>();
        float time = CurrentSkill.delay;
        handledUnits.Clear();
        UIPSkillPanel.instance.Reset();
        foreach (Grid g in gs.CurrentEffectedGrids)
        {
            Unit u = sc.GetUnit(g.pos);

            // Occupied cells never receive a summon.
            if (u != null)
                continue;

            if (!string.IsNullOrEmpty(CurrentSkill.TargetFXName) && CurrentSkill.UniqueFXAnimationTime <= 0)
            {
                GameObject hit = UnityEngine.Object.Instantiate(sc.GetVFXPrefab(CurrentSkill.TargetFXName)) as GameObject;

                hit.transform.position = new Vector3(g.transform.position.x, g.Height, g.transform.position.z);

                FXCallback fc = hit.GetComponent<FXCallback>();
                if (fc != null)
                {
                    fc.Target = null;
                    fc.TargetGrid = g;
                    fc.Caster = CurrentUnit;

                    // Every FX with a callback is awaited here, because each one corresponds to a
                    // different empty cell.
                    callbackList.Add(fc);
                }
            }
            else
            {
                SummonUnit(CurrentUnit, CurrentSkill, g);
            }
            time -= 0.17f + Time.deltaTime;
            yield return new WaitForSeconds(0.17f);
        }


        int idx = 0;
        while (callbackList.Count > 0)
        {
            idx = MiscUtilities.WrapInt(idx, callbackList.Count);
            FXCallback fc = callbackList[idx];
            if (fc == null)
            {
                callbackList.RemoveAt(idx--);
                continue;
            }
            if (fc.IsHit)
            {
                // Summons for the caster stored on the FX, which was set to the current unit.
                SummonUnit(fc.Caster, CurrentSkill, fc.TargetGrid);

                callbackList.RemoveAt(idx--);
                continue;
            }

            ++idx;
            yield return null;
        }
        callbackList.Clear();

        yield return null;

        while (time > 0)
        {
            time -= Time.deltaTime;
            yield return null;
        }

        CurrentUnit.PlayAnimation("Idle", 0.3f);

        sc.MainCamera.Zoom(0);
        FX.LightScene(0.6f);

        yield return new WaitForSeconds(0.67f);
        SkillBoard.Close();

        // allyIDBuffDebuff is never added to in this coroutine, so this block only runs if that
        // changes.
        if (allyIDBuffDebuff.Count > 0)
        {
            for (int i = 0; i < CurrentSkill.buffIDs.Count; i++)
            {
                int buffID = CurrentSkill.buffIDs[i];
                if (Buff.protoBuffs[buffID].effectType == Buff.EffectType.buff)
                {
                    int index = Random.Range(0, allyIDBuffDebuff.Count);
                    CVManager.GetInstance().CVSpeak(SceneController.SpeakEvent.receiveBuff, SceneController.GetInstance().Units.Find(u => u.UnitID == allyIDBuffDebuff[index]));
                    sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveBuff, allyIDBuffDebuff[index]));
                }
                if (Buff.protoBuffs[buffID].effectType == Buff.EffectType.debuff)
                {
                    sc.StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.receiveDebuff, allyIDBuffDebuff[Random.Range(0, allyIDBuffDebuff.Count)]));
                }
            }
        }

        if (actionEndingCallback != null)
        {
            actionEndingCallback();
            actionEndingCallback = null;
        }
        sc.panelInfo.SetPassiveSkills(-1, -1);
    }

    /// <summary>
    /// Instantly summons on each empty effected cell with the current unit's skill.
    /// </summary>
    public static void SummonActionNoAnim()
    {
        SceneController sc = SceneController.GetInstance();
        GameState gs = sc.gameState;
        // As in SummonAction, summons go only to empty cells.
        foreach (Grid g in gs.CurrentEffectedGrids)
        {
            if (sc.GetUnit(g.pos) == null)
                SummonUnit(gs.CurrentUnit, gs.CurrentSkill.skill, g);
        }
    }

    /// <summary>
    /// Adds a Melee-job unit on the target cell for the caster's team, using skill.Power as
    /// AddUnit's first argument. The summon copies the caster's rotation and level. Skills of any
    /// type other than Summon do nothing here.
    /// </summary>
    static void SummonUnit(Unit caster, Skill skill, Grid targetCell)
    {
        if (skill.skillType != Skill.Type.Summon)
        {
            return;
        }

        Unit summon = null;

        summon = SceneController.GetInstance().AddUnit(skill.Power, targetCell.pos.X, targetCell.pos.Y, (int)UnitLogic.Job.Melee, caster.Team);

        summon.transform.localRotation = caster.transform.localRotation;
        summon.Lv = caster.Lv;
        // A summon that joins Team 0 is moved to Team 1.
        if (summon.Team == 0)
        {
            summon.Team = 1;
        }
    }

}

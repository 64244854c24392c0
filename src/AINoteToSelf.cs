 /*
  * Holds one AI unit's planned move and skill use between decisions: a move point, a skill target
  * point with its skill index, and the target cells and units. Clear resets the move and skill
  * parts to their sentinels and leaves the target lists as they are.
  */
 using System.Collections.Generic;

public class AINoteToSelf
{
  public  Unit weakestUnit;
  /// <summary>
  /// int.MinValue + 1 is the no-target value that the Clear methods restore.
  /// </summary>
  public Point moveTo = new Point(int.MinValue + 1, int.MinValue + 1);
  public Point skillTarget = new Point (int.MinValue + 1, int.MinValue + 1);
  public int skillToUseIndex = -1;
  public int singleTargetSkillIndex = -1;
  public List<Point> targetCells = new List<Point> ();
  public List<Unit> targetUnits = new List<Unit > (); 

  public bool IsTargetUnit(Unit u){
    if (targetUnits != null && targetUnits.Count > 0){
      for(int i = 0; i < targetUnits.Count; i++){
        if(targetUnits[i].UnitID == u.UnitID){ 
          return true;
        }
      }
    }
    return false;
  }

  public bool HasMoveTarget () {
    return moveTo.IsValid ();
  }

  public bool HasSkillTarget () {
    return skillTarget.IsValid () && skillToUseIndex >= 0;
  }

  public void ClearMove () {
    moveTo.X = moveTo.Y = int.MinValue + 1;
  }

  public void ClearSkill () {
    skillTarget.X = skillTarget.Y = int.MinValue + 1;
    skillToUseIndex = -1;
    weakestUnit = null;
    singleTargetSkillIndex = -1;
  }

  public void Clear () {
    ClearMove ();
    ClearSkill ();
  }
}

/*
 * Represents one skill button in the preview. SetSkill fills its icon and caption. UseSkill
 * alternates between playing the skill's effects and stopping a running song effect. Playing
 * starts the caster's skill animation through the scene root, spawns the target effect at once and
 * the hit effect 0.47 s later, and attaches any song effect to the visible caster. isSkillActive
 * and songFX carry the running song between the two coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MP_SkillCard : MonoBehaviour
{
    public int skillID;
    public UISprite skillClass;
    public UILabel skillName;
    public Skill skillObj;

    public bool isSkillActive = false;
    private SongController songFX = null;
    public UISprite activeTips;



    public void UseSkill()
    {
        // isSkillActive becomes true only when a skill has a song effect, so a skill without one
        // replays its effects on every click.
        if (isSkillActive)
        {
            StartCoroutine(CloseSkillFX());
        }
        else
        {
            StartCoroutine(UseSkillFX());
        }
    }



    public void SetSkill(Skill s)
    {
        skillID = s.id;
        // The caption key is built from the ID, e.g. id 12 gives "Skill_12".
        skillName.text = Caption.Get("Skill_" + s.id);

        skillClass.spriteName = StuffsCard.GetSkillIconName(s.id);
        StuffsCard.CheckSkillIcon(skillClass, s.id);

        skillObj = s;

    }

    public IEnumerator UseSkillFX()
    {
        PreviewMode pMode = PreviewMode.instance;
        ModelRoot mRoot = pMode.SceneRoot;
        // Captured once before the wait, so the hit effect lands where the marker was when the
        // skill started.
        Vector3 hitPos = pMode.SkillPositon.transform.position;

        PreviewMode.instance.SceneRoot.SetSkillAnim(skillObj);

        if (!string.IsNullOrEmpty(skillObj.TargetFXName))
        {
            GameObject hit = Instantiate(Resources.Load(skillObj.TargetFXName)) as GameObject;
            // The target effect sits at ground height (y = 0) under the marker.
            hit.transform.position = new Vector3(hitPos.x, 0, hitPos.z);

            FXCallback fc = hit.GetComponent<FXCallback>();
            if (fc != null)
            {
                fc.targetPos = pMode.SkillPositon.transform;
                // The creation avatar counts as caster only while it is active; otherwise the
                // loaded unit model is used.
                if (mRoot.myUnit != null && mRoot.myUnit.gameObject.activeInHierarchy)
                {
                    fc.casterPos = mRoot.myUnit.transform;
                }
                else
                {
                    fc.casterPos = mRoot.UnitModel.transform;
                }
            }
        }
        songFX = null;
        if (!string.IsNullOrEmpty(skillObj.SongFXName))
        {
            isSkillActive = true;

            GameObject song = Instantiate(Resources.Load(skillObj.SongFXName)) as GameObject;
            songFX = song.GetComponent<SongController>();
            if (songFX == null)
            {
                songFX = song.AddComponent<SongController>();
            }
            songFX.CreateSong(skillObj.SongBGMName);

            Transform pos;
            if (mRoot.myUnit != null && mRoot.myUnit.gameObject.activeInHierarchy)
            {
                pos = mRoot.myUnit.transform;
            }
            else
            {
                pos = mRoot.UnitModel.transform;
            }
            // Parenting makes the song effect follow the caster; it sits 0.5 below the caster's
            // origin.
            songFX.transform.parent = pos;
            songFX.transform.position = new Vector3(pos.position.x, pos.position.y - 0.5f, pos.position.z);
        }

        yield return new WaitForSeconds(0.47f);
        if (!string.IsNullOrEmpty(skillObj.HitFXName))
        {
            GameObject hit = Instantiate(Resources.Load(skillObj.HitFXName), hitPos, Quaternion.identity) as GameObject;
        }
    }

    public IEnumerator CloseSkillFX()
    {
        // When no song effect was created, nothing happens and isSkillActive keeps its value.
        if (songFX != null)
        {
            yield return new WaitForSeconds(0.47f);
            songFX.CloseSong();
            isSkillActive = false;
        }
    }


    public delegate bool CardPredicate(Skill sk);


    void Start()
    {

    }

}

/*
 * Holds the model shown in the preview scene and everything that changes it. ChangeModel either
 * switches to a character-creation avatar or loads a unit prefab. A creation avatar is female or
 * male, built once and reused. A unit prefab has its weapons collected and its horse cloned;
 * either way, class animations are then loaded and Idle starts. The Set* methods record the
 * current move in nowMovement and play it through PlayAnimation, which drives the rider and any
 * horse together. The horse loops and LateUpdate read nowMovement to keep looping and weapon
 * visibility in step, and the char-gen methods step hair, face and colour choices and reapply them
 * to the avatar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ModelRoot : MonoBehaviour
{
    public GameObject UnitModel;//現在點到的unit會放在這裡
    public GameObject FloorRoot;
    public GameObject WallRoot;
    public GameObject HorseModel;
    public List<GameObject> WeaponModel;

    /// <summary>
    /// The creation avatar in use; after initialFemale or initialMale it points at myUnitFemale or
    /// myUnitMale.
    /// </summary>
    public FakeUnit myUnit;
    public FakeUnit myUnitMale;
    public FakeUnit myUnitFemale;

    //捏臉
    public CharactorGen CharGen;

    public UILabel HairIDLabel;
    public UILabel FaceIDLabel;

    public UISprite HairColorSprite;
    public UISprite SkinColorSprite;
    public UISprite EyesColorSprite;

    /// <summary>
    /// 1-based positions into CharGen's hair and face lists; reset to 3 on each switch to a
    /// creation avatar and wrapped to 1 by refreshLeadAvatar.
    /// </summary>
    private int hairStyle = 3;
    private int faceStyle = 3;


    public int UnitID;
    /// <summary>
    /// Name of the last move requested. Set* methods skip a repeat, and the horse loops and
    /// LateUpdate compare against it.
    /// </summary>
    private string nowMovement = string.Empty;

    void Awake()
    {
        // Removes a model left active in the scene so the first ChangeModel starts from an empty
        // root.
        if (UnitModel != null && UnitModel.gameObject.activeInHierarchy)
        {
            Destroy(UnitModel.gameObject);
            UnitModel = null;
        }
    }

    void LateUpdate()
    {
        // Looked up every frame; a unit with no data gets class -1.
        int classID = ClientData.GetUnitData(UnitID) != null ? ClientData.GetUnitData(UnitID)._class : -1;

        if ((classID == 2 || UnitID == 3000) && UnitModel != null)//射手隱藏射手的武器避免手上出現兩隻了
        {
            WeaponSlot[] ws = UnitModel.GetComponentsInChildren<WeaponSlot>();
            
            // Newly found weapon slots are added to WeaponModel so that SetWeaponState switches
            // them as well.
            foreach (WeaponSlot w in ws)
            {
                if (!WeaponModel.Exists(g => g.GetComponent<WeaponSlot>() == w))
                {
                    WeaponModel.Add(w.gameObject);
                }
                // The first slot under "Bone R Hand" that meets the condition is hidden and the
                // loop stops. It stays shown only while the move is Atk_0 and the weapon tick is
                // visible.
                if (w.transform.parent.name == "Bone R Hand")
                {
                    if (nowMovement != "Atk_0" || !PreviewMode.instance.UnitPanel.EquipWeapon_UITick.gameObject.activeInHierarchy)
                    {
                        w.gameObject.SetActive(false);
                        break;
                    }
                }
            }
        }


    }


    public void ChangeModel(int ID)
    {
        // Reselecting the current ID does nothing, so a model is never reloaded in place.
        if (ID == UnitID)
        {
            return;
        }
        UnitID = ID;

        // A creation avatar gets a fresh CharactorGen and style 3. ID 0 picks the female body and
        // 1 the male. The loaded unit model is hidden rather than destroyed, and any horse clone
        // is removed.
        if (UnitDataObject.IsMyMainUnit(UnitID))
        {
            PreviewMode.instance.UnitPanel.OpenCharUI(true);
            CharGen = new CharactorGen();

            hairStyle = 3;
            faceStyle = 3;

            if (UnitID == 0)
            {
                initialFemale();
            }
            else if (UnitID == 1)
            {
                initialMale();
            }

            refreshLeadAvatar();
            ControlLeadAvatar(true);

            initialAnimate(myUnit.gameObject);
            SetIdle();

            if (HorseModel != null)
            {
                Destroy(HorseModel);
                HorseModel = null;
            }

            PreviewMode.instance.UnitPanel.EquipHorseButton.gameObject.SetActive(false);
            return;
        }


        // Switching to a normal unit hides the avatar and the creation panel before loading.
        ControlLeadAvatar(false);
        PreviewMode.instance.UnitPanel.OpenCharUI(false);

        // ID 1205, for example, gives "Unit/1205.prefab". UnitID is already set, so after a failed
        // load a repeat request for the same ID returns at the first check.
        string path = "Unit/" + UnitID.ToString() + ".prefab";
        UnityEngine.Object prefab = AssetManager.GetInstance().LoadAsset(path);

        if (prefab == null)
        {
            Debug.LogWarning(" Error ID [" + UnitID + "] No this unit.");
            return;
        }

        // Only an active model is destroyed here.
        if (UnitModel != null && UnitModel.gameObject.activeInHierarchy)
        {
            Destroy(UnitModel);
        }

        if (HorseModel != null)
        {
            Destroy(HorseModel);
            HorseModel = null;
        }

        // Emptied or created so the list holds only slots of the model about to be spawned.
        if (WeaponModel != null)
        {
            WeaponModel.Clear();
        }
        else
        {
            WeaponModel = new List<GameObject>();
        }

        UnitModel = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
        FakeUnit fu = UnitModel.GetComponent<FakeUnit>();
        if (fu == null)
        {
            fu = UnitModel.AddComponent<FakeUnit>();
        }


        // A prefab carrying an AvatarConfig is refreshed and given a global lighting value of 1.
        AvatarConfig ac = UnitModel.GetComponent<AvatarConfig>();
        if (ac != null)
        {
            ac.Refresh();
            ac.SetGlobalLighting(1f);
        }


        // Parented under this root and placed at the world origin.
        UnitModel.transform.parent = this.transform;
        UnitModel.transform.position = Vector3.zero;


        WeaponSlot[] ws = UnitModel.GetComponentsInChildren<WeaponSlot>();

        foreach (WeaponSlot w in ws)
        {
            if (!WeaponModel.Exists(g => g == w.gameObject))
            {
                WeaponModel.Add(w.gameObject);
            }
        }

        // The weapon toggle is offered only when the model has weapon slots, and it starts ticked.
        if (ws.Length > 0)
        {
            PreviewMode.instance.UnitPanel.EquipWeaponButton.gameObject.SetActive(true);
            PreviewMode.instance.UnitPanel.EquipWeapon_UITick.gameObject.SetActive(true);
        }
        else
        {
            PreviewMode.instance.UnitPanel.EquipWeaponButton.gameObject.SetActive(false);
        }


        Horse h = UnitModel.GetComponentInChildren<Horse>();
        if (h != null)
        {
            // The horse is cloned and parented under the unit at zero local offset, and the prefab's
            // own horse is removed; the clone is what the toggle hides.
            HorseModel = Instantiate(h.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
            h.gameObject.SetActive(false);
            Destroy(h.gameObject);
            HorseModel.transform.parent = UnitModel.transform;
            MiscUtilities.ResetLocalTransformation(HorseModel.transform);

            fu.Horse = HorseModel.GetComponent<Horse>();
            fu.Horse.previewRider = fu;

            // The horse's Idle clip is added under the names Idle1 and Sit. PlayAnimation plays a
            // horse clip only when one with the same name exists, so this keeps the horse in step
            // with the rider's Idle1 and Sit.
            fu.Horse.animation.AddClip(Resources.Load("Unit/Animation/Horse/Idle") as AnimationClip, "Idle1");
            fu.Horse.animation.AddClip(Resources.Load("Unit/Animation/Horse/Idle") as AnimationClip, "Sit");

            PreviewMode.instance.UnitPanel.EquipHorseButton.gameObject.SetActive(true);
            PreviewMode.instance.UnitPanel.EquipHorse_UITick.gameObject.SetActive(true);
        }
        else
        {
            PreviewMode.instance.UnitPanel.EquipHorseButton.gameObject.SetActive(false);
        }
        // Animations are set up on the new model before Idle starts.
        initialAnimate(UnitModel);
        SetIdle();
    }


    #region CharGen
    public void initialFemale()
    {
        // Built only on first use and then reused, parented at this root's origin with a fixed
        // scale. CharGen.Gender 0 marks the female body.
        if (myUnitFemale == null)
        {
            UnitDataObject u = ClientData.GetUnitData(0);
            string path = u.GetModelPath();

            UnityEngine.Object mPrefab = AssetManager.GetInstance().LoadAsset(path);
            var model = Instantiate(mPrefab) as GameObject;
            model.transform.parent = this.gameObject.transform;
            model.transform.localPosition = Vector3.zero;
            model.transform.localScale = new Vector3(6.688723f, 6.688723f, 6.688723f);


            if (model == null)
            {
                return;
            }

            myUnitFemale = model.AddComponent<FakeUnit>();
            if (myUnitFemale == null)
            {
                return;
            }
        }

        myUnit = myUnitFemale;
        CharGen.Gender = 0;
    }

    public void initialMale()
    {
        // Same steps as initialFemale for the male body, loaded from unit data 1000 and marked
        // with Gender 1.
        if (myUnitMale == null)
        {
            UnitDataObject u = ClientData.GetUnitData(1000);
            string path = u.GetModelPath();
            UnityEngine.Object mPrefab = AssetManager.GetInstance().LoadAsset(path);


            var model = Instantiate(mPrefab) as GameObject;
            model.transform.parent = this.gameObject.transform;
            model.transform.localPosition = Vector3.zero;
            model.transform.localScale = new Vector3(6.700447f, 6.700447f, 6.700447f);

            if (model == null)
            {
                return;
            }

            myUnitMale = model.AddComponent<FakeUnit>();
            if (myUnitMale == null)
            {
                return;
            }
        }
        myUnit = myUnitMale;
        CharGen.Gender = 1;
    }

    #endregion








    #region Animation


    public void initialAnimate(GameObject target)
    {
        // A unit with no data uses class 0.
        UnitDataObject u = ClientData.GetUnitData(UnitID);
        int classID = u != null ? u._class : 0;

        LoadClassAnimConfig(target, classID);
        SetMiscAnimate(target.animation);
    }

    /// <summary>
    /// For any other class, one recursive call first adds the class 0 clips; then the class's own
    /// clips are added under their config keys. A clip that fails to load is logged and skipped.
    /// With playAutomatically off, clips start only when played explicitly.
    /// </summary>
    public static void LoadClassAnimConfig(GameObject target, int classID)
    {
        Animation anim = target.GetComponent<Animation>();

        //base animation config
        if (classID != 0)
        {
            LoadClassAnimConfig(target, 0);
        }

        ClientData.ClassConfig classConfig = ClientData.instance.GetClassConfig(classID);
        if (classConfig != null && classConfig.animation != null)
        {
            foreach (var kvp in classConfig.animation)
            {
                AnimationClip anime = AssetManager.GetInstance().LoadAnimClip(kvp.Value);
                if (anime == null)
                {
                    Debug.LogError("AnimClip \"" + kvp.Value + "\" not found!!");
                    continue;
                }
                anim.AddClip(anime, kvp.Key);
            }
        }
        //set as manual
        anim.playAutomatically = false;
    }
    /// <summary>
    /// Adds the shared Idle1 and Sit clips from Resources to the given model.
    /// </summary>
    public void SetMiscAnimate(Animation anim)
    {
        AnimationClip _idle1 = Resources.Load("Unit/Animation/Base/Idle1") as AnimationClip;
        AnimationClip _sit = Resources.Load("Unit/Animation/Base/Sit") as AnimationClip;

        anim.AddClip(_idle1, "Idle1");
        anim.AddClip(_sit, "Sit");
    }

    public void PlayAnimation(string animName, bool loop = true, float crossFadeTime = 0.3f)
    {
        // Plays on the loaded unit while it is active, otherwise on the creation avatar. A missing
        // clip of that name makes the call a no-op.
        GameObject targetUnit = UnitModel != null && UnitModel.activeSelf ? UnitModel : myUnit.gameObject;

        if (targetUnit == null || targetUnit.animation.GetClip(animName) == null)
        {
            return;
        }

        targetUnit.animation.CrossFade(animName, crossFadeTime);
        Horse h = targetUnit.GetComponentInChildren<Horse>();



        // When the horse has the same clip, the rider gets the default wrap mode and both
        // cross-fade together. Atk_0 and Jump also start a coroutine that keeps the two looping in
        // step.
        if (h != null && h.animation.GetClip(animName) != null)
        {
            targetUnit.animation.wrapMode = WrapMode.Default;
            h.animation.playAutomatically = false;
            h.animation.CrossFade(animName, crossFadeTime);
            if (animName == "Atk_0")
            {
                StopCoroutine("SetHorseAttackLoop");
                StartCoroutine(SetHorseAttackLoop(h.animation.GetClip(animName).length));
            }
            else if (animName == "Jump")
            {
                StopCoroutine("SetHorseJumpLoop");
                StartCoroutine(SetHorseJumpLoop(h.animation.GetClip(animName).length));
            }
        }
        else if (h == null)
        {
            if (animName == "Atk_0" || animName == "Jump")//解決沒騎馬攻擊結束，卻是攻擊姿勢的問題
            {
                targetUnit.animation.wrapMode = WrapMode.Loop;
            }
        }

        // loop controls only this step: when it is false, GoBackIdle returns to Idle after 0.9 s.
        if (!loop)
        {
            StartCoroutine(GoBackIdle());
        }
    }

    //解決沒騎馬攻擊結束，卻是攻擊姿勢的問題
    public IEnumerator GoBackIdle()
    {
        // Calls SetIdle after the delay, whatever move was chosen in the meantime.
        yield return new WaitForSeconds(0.9f);
        SetIdle();
    }


    public void SetIdle()
    {
        // Unlike the other Set* methods, there is no repeat check, so Idle always replays.
        // ChangeModel, horse toggling and GoBackIdle rely on that.
        nowMovement = "Idle";
        PlayAnimation(nowMovement, true, 0.3f);
    }

    public void SetMove()
    {
        // Each Set* method skips a repeat of the current move so a running clip is not restarted,
        // then records and plays the new one.
        if (nowMovement == "Run")
        {
            return;
        }

        nowMovement = "Run";
        PlayAnimation(nowMovement, true, 0.3f);
    }

    public void SetJump()
    {
        if (nowMovement == "Jump")
        {
            return;
        }

        nowMovement = "Jump";
        PlayAnimation(nowMovement, true, 0.3f);
    }

    public void SetAttack()
    {
        if (nowMovement == "Atk_0")
        {
            return;
        }

        nowMovement = "Atk_0";
        PlayAnimation(nowMovement, true, 0.3f);
    }

    public void SetWound()
    {
        if (nowMovement == "Wound")
        {
            return;
        }

        nowMovement = "Wound";
        PlayAnimation(nowMovement, true, 0.3f);
    }

    public void SetWalk()
    {
        if (nowMovement == "Walk")
        {
            return;
        }

        nowMovement = "Walk";
        PlayAnimation(nowMovement, true, 0.3f);
    }

    public void SetAtk1()
    {
        if (nowMovement == "Atk_1")
        {
            return;
        }

        nowMovement = "Atk_1";
        PlayAnimation(nowMovement, true, 0.3f);
    }

    public void SetCast()
    {
        if (nowMovement == "Cast")
        {
            return;
        }

        nowMovement = "Cast";
        PlayAnimation(nowMovement, true, 0.3f);
    }

    public void SetCasting()
    {
        if (nowMovement == "Casting")
        {
            return;
        }

        nowMovement = "Casting";
        PlayAnimation(nowMovement, true, 0.3f);
    }

    public void SetBlock()
    {
        if (nowMovement == "Block")
        {
            return;
        }

        nowMovement = "Block";
        PlayAnimation(nowMovement, true, 0.3f);
    }

    public void SetDodge()
    {
        if (nowMovement == "Dodge")
        {
            return;
        }

        nowMovement = "Dodge";
        PlayAnimation(nowMovement, true, 0.3f);
    }

    public void SetDead()
    {
        if (nowMovement == "Dead")
        {
            return;
        }

        nowMovement = "Dead";
        PlayAnimation(nowMovement, true, 0.3f);
    }

    public void SetIdle_1()
    {
        if (nowMovement == "Idle1")
        {
            return;
        }

        nowMovement = "Idle1";
        PlayAnimation(nowMovement, true, 0.3f);
    }

    public void SetSit()
    {
        if (nowMovement == "Sit")
        {
            return;
        }

        nowMovement = "Sit";
        PlayAnimation(nowMovement, true, 0.3f);
    }

    public void SetSkillAnim(Skill sk)
    {
        // Picks the same target as PlayAnimation. If the skill's animation name is empty or the
        // target lacks that clip, Atk_0 is used instead.
        GameObject targetUnit = UnitModel != null && UnitModel.activeSelf ? UnitModel : myUnit.gameObject;

        if (targetUnit == null || sk == null)
        {
            return;
        }

        string skillString = PreviewMode.GetSkillObj(sk.id).animName;
        if (string.IsNullOrEmpty(skillString) || targetUnit.animation.GetClip(skillString) == null)
        {
            nowMovement = "Atk_0";
        }
        else
        {
            nowMovement = skillString;
        }

        // Played with loop false, so GoBackIdle restores Idle 0.9 s later. Until then, a call to
        // SetAttack is skipped whenever nowMovement is Atk_0.
        PlayAnimation(nowMovement, false, 0.3f);

    }

    /// <summary>
    /// Each cycle waits the horse clip length less 0.2 s, blends rider and horse to Idle over 0.2
    /// s, then back into Jump. For a 1.0 s clip, that is Idle at 0.8 s and Jump again at 1.0 s. The
    /// loop ends when nowMovement changes or the horse is gone, checked after each wait.
    /// </summary>
    IEnumerator SetHorseJumpLoop(float hAnimLength)
    {
        while (nowMovement == "Jump")
        {
            yield return new WaitForSeconds(hAnimLength - 0.2f);
            if (nowMovement != "Jump")
            {
                yield break;
            }
            if (UnitModel.GetComponentInChildren<Horse>() == null)
            {
                yield break;
            }
            UnitModel.animation.CrossFade("Idle", 0.2f);
            UnitModel.GetComponentInChildren<Horse>().animation.CrossFade("Idle", 0.2f);
            yield return new WaitForSeconds(0.2f);
            if (nowMovement != "Jump")
            {
                yield break;
            }

            if (UnitModel.GetComponentInChildren<Horse>() == null)
            {
                yield break;
            }
            UnitModel.animation.CrossFade(nowMovement, 0.3f);
            UnitModel.GetComponentInChildren<Horse>().animation.CrossFade(nowMovement, 0.3f);

        }


    }

    /// <summary>
    /// Same cycle as SetHorseJumpLoop, for Atk_0.
    /// </summary>
    IEnumerator SetHorseAttackLoop(float hAnimLength)
    {
        while (nowMovement == "Atk_0")
        {
            yield return new WaitForSeconds(hAnimLength - 0.2f);
            if (nowMovement != "Atk_0")
            {
                yield break;
            }
            if (UnitModel.GetComponentInChildren<Horse>() == null)
            {
                yield break;
            }
            UnitModel.animation.CrossFade("Idle", 0.2f);
            UnitModel.GetComponentInChildren<Horse>().animation.CrossFade("Idle", 0.2f);
            yield return new WaitForSeconds(0.2f);
            if (nowMovement != "Atk_0")
            {
                yield break;
            }

            if (UnitModel.GetComponentInChildren<Horse>() == null)
            {
                yield break;
            }
            UnitModel.animation.CrossFade(nowMovement, 0.3f);
            UnitModel.GetComponentInChildren<Horse>().animation.CrossFade(nowMovement, 0.3f);
        }
    }
    #endregion

    //點換騎馬狀態
    public void SetHorseState()
    {
        // Without a cloned horse the button does nothing. Each toggle sets the tick to match the
        // horse and replays Idle.
        if (HorseModel == null)
        {
            return;
        }

        if (HorseModel.activeInHierarchy)
        {
            PreviewMode.instance.UnitPanel.EquipHorse_UITick.gameObject.SetActive(false);
            HorseModel.SetActive(false);
            SetIdle();
        }
        else if (!HorseModel.activeInHierarchy)
        {
            PreviewMode.instance.UnitPanel.EquipHorse_UITick.gameObject.SetActive(true);
            HorseModel.SetActive(true);
            SetIdle();
        }
    }

    public void SetWeaponState(bool active)
    {
        // With no collected weapons nothing changes. Otherwise the tick and every collected weapon
        // take the same state.
        if (WeaponModel.Count <= 0)
        {
            return;
        }
        PreviewMode.instance.UnitPanel.EquipWeapon_UITick.gameObject.SetActive(active);
        foreach (var w in WeaponModel)
        {
            w.SetActive(active);
        }
    }


    #region 捏臉微調refresh

    public void refreshLeadAvatar()
    {


        // Swatches, hair and face lookups and labels run only when PreviewMode.instance exists;
        // the avatar is refreshed with CharGen either way.
        if (PreviewMode.instance != null)
        {
            HairColorSprite.color = CharGen.otherColors[CharGen.HairColorID];
            EyesColorSprite.color = CharGen.otherColors[CharGen.EyesColorID];
            SkinColorSprite.color = CharGen.skinColors[CharGen.SkinColorID];

            List<int> list = CharGen.GetAvatarHairEyeList(CharGen.Gender == 0, 0);
            // Style numbers are 1-based and wrap to 1 past the list end: with 5 hairs, style 6
            // becomes 1 and selects list[0]. Argument 0 fetches the hair list and 1 the face list
            // for the current gender.
            if (hairStyle > list.Count)
            {
                hairStyle = 1;
            }
            CharGen.HairID = list[hairStyle - 1];


            list = CharGen.GetAvatarHairEyeList(CharGen.Gender == 0, 1);
            if (faceStyle > list.Count)
            {
                faceStyle = 1;
            }
            CharGen.FaceID = list[faceStyle - 1];


            // Shown with two digits, e.g. 3 as "03".
            HairIDLabel.text = string.Format("{0:00}", hairStyle);
            FaceIDLabel.text = string.Format("{0:00}", faceStyle);
        }


        CharactorGen.MyUnitRefresh(myUnit.gameObject, CharGen);
    }

    public void ControlLeadAvatar(bool open)
    {
        // Opening shows only the current avatar: both bodies are hidden first, so switching gender
        // leaves just one visible. Closing hides them all and shows the loaded unit.
        if (UnitModel != null)
            UnitModel.SetActive(!open);
        PreviewMode.instance.UnitPanel.CharUIButton.gameObject.SetActive(open);
        if (myUnit != null)
        {
            if (myUnitFemale != null)
                myUnitFemale.gameObject.SetActive(false);


            if (myUnitMale != null)
                myUnitMale.gameObject.SetActive(false);


            myUnit.gameObject.SetActive(open);
        }
    }

    /// <summary>
    /// Only increments; refreshLeadAvatar applies the wrap to 1.
    /// </summary>
    public void ChangeHairStyle()
    {
        hairStyle++;

        refreshLeadAvatar();
    }

    public void ChangeFaceStyle()
    {
        faceStyle++;

        refreshLeadAvatar();
    }

    public void ChangeHairColor()
    {
        // Colour IDs wrap to 0 at the first dimension of their palette; hair and eyes share
        // otherColors.
        CharGen.HairColorID++;
        if (CharGen.HairColorID >= CharGen.otherColors.GetLength(0))
        {
            CharGen.HairColorID = 0;
        }
        refreshLeadAvatar();
    }

    public void ChangeEyesColor()
    {
        CharGen.EyesColorID++;
        if (CharGen.EyesColorID >= CharGen.otherColors.GetLength(0))
        {
            CharGen.EyesColorID = 0;
        }
        refreshLeadAvatar();
    }

    public void ChangeSkinColor()
    {
        CharGen.SkinColorID++;
        if (CharGen.SkinColorID >= CharGen.skinColors.GetLength(0))
        {
            CharGen.SkinColorID = 0;
        }
        refreshLeadAvatar();
    }

    #endregion
}

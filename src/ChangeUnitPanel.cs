/*
 * Drives the unit preview from UI buttons. It reads a typed unit ID or steps through the unit
 * list, and forwards each choice to the shared scene root held by PreviewMode.instance. It also
 * forwards the horse, weapon and character-creation toggles there. The tick sprites double as the
 * visible on/off state for these toggles.
 */
using UnityEngine;

public class ChangeUnitPanel : MonoBehaviour
{
    public UIInput InputID;

    public UIButton EquipHorseButton;
    public UISprite EquipHorse_UITick;
    public UIButton EquipWeaponButton;
    public UISprite EquipWeapon_UITick;
    public UIButton CharUIButton;
    public UISprite CharUI_Tick;
    public GameObject CharGenUI;


    public bool openCharGen = true ;

    void Awake()
    {
        EquipHorseButton.disabledColor = Color.black;
    }

    public void ChangeUnit()
    {
        // An empty box is ignored.
        if (string.IsNullOrEmpty(InputID.value))
        {
            return;
        }

        // Convert.ToInt32 throws FormatException for text that is not a whole number, such as
        // "12a", so only numeric input reaches ChangeModel.
        int id = System.Convert.ToInt32(InputID.value);
        PreviewMode.instance.SceneRoot.ChangeModel(id);

    }

    public void ControlCharUI()
    {
        if (openCharGen)
        {
            openCharGen = false;
            OpenCharUI(false);
        }
        else
        {
            openCharGen = true;
            OpenCharUI(true);
        }
        CharUI_Tick.gameObject.SetActive(openCharGen);
    }

    public void OpenCharUI(bool showCharGen)
    {
        // The panel is shown only when both the request and openCharGen are true, so ChangeModel
        // asking to open it has no effect after the user has switched it off.
        CharGenUI.SetActive(showCharGen && openCharGen);
    }

    public void ControlHorse()
    {
        PreviewMode.instance.SceneRoot.SetHorseState();

    }

    public void ControlWeapon()
    {
        // The tick's visibility is taken as the current weapon state, and SetWeaponState then
        // flips the tick along with the weapons.
        if (EquipWeapon_UITick.gameObject.activeInHierarchy)
        {
            PreviewMode.instance.SceneRoot.SetWeaponState(false);
        }
        else
        {
            PreviewMode.instance.SceneRoot.SetWeaponState(true);
        }
    }

    public int GetCurrentIndex()
    {
        // Linear search for the scene root's UnitID; -1 means the current unit is not in unitList.
        for (int x = 0; x < PreviewMode.instance.unitList.Count; x++)
        {
            if (PreviewMode.instance.unitList[x] == PreviewMode.instance.SceneRoot.UnitID)
            {
                return x;
            }
        }
        return -1;
    }

    public void ChangeU_Next()
    {
        // With no match, GetCurrentIndex gives -1, so the step starts from index 0. The input box
        // is updated first so it shows the ID being loaded.
        int nowID = MiscUtilities.WrapInt(GetCurrentIndex() + 1, PreviewMode.instance.unitList.Count, 0);
        InputID.value = PreviewMode.instance.unitList[nowID].ToString();
        PreviewMode.instance.SceneRoot.ChangeModel(PreviewMode.instance.unitList[nowID]);
    }
    public void ChangeU_Last()
    {
        int nowID = MiscUtilities.WrapInt(GetCurrentIndex() - 1, PreviewMode.instance.unitList.Count, 0);
        InputID.value = PreviewMode.instance.unitList[nowID].ToString();
        PreviewMode.instance.SceneRoot.ChangeModel(PreviewMode.instance.unitList[nowID]);
    }
}

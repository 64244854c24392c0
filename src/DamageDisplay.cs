/*
 * Floating battle text shown over a unit. Init fills in the damage number, its colour, the flag
 * icons and the effect lines from a BattleInfo. Update keeps the text above its owner on the UI
 * camera, drifts it upward and fades it out, then despawns it through TrashMan after 1.5 seconds.
 */
using UnityEngine;

public class DamageDisplay : MonoBehaviour
{
    public GameObject Critical;
    public GameObject Combo;
    public GameObject Flee;
    public GameObject Block;

	public UILabel SP;
	public GameObject DamageObject;
	public UILabel Damage;
    public BattleLogic.BattleInfo Info;
    public Unit Owner;
    public Camera Camera;
    public UIPanel panel;
	public float lifetime = 0f;
	private float deathTime = 1.5f;
	private float fadeTime = 0.6f;
	private float driftTime = 0.3f;

    public static GameObject prefab = null;
    /// <summary>
    /// Loads the prefab from Resources once, then returns the cached reference.
    /// </summary>
    public static GameObject GetPrefabRef()
    {
        if (prefab == null)
        {
            prefab = (Resources.Load("UI/BattleResult") as GameObject);
        }

        return prefab;
    }

    public void Init()
    {
		// Resetting lifetime here, and alpha below, lets the same object start its timeline again
		// on each Init.
		this.lifetime = 0f;
        Flee.SetActive(false);
        Block.SetActive(false);
        DamageObject.SetActive(true);
        SP.gameObject.SetActive(true);
        DamageObject.SetActive(true);
        
        if (panel == null)
        {
            panel = this.GetComponent<UIPanel>();
        }
        panel.alpha = 1f;
        Damage.text = Info.Damage.ToString();
        // Heals are yellow; other hits are red when critical and pale otherwise.
        if (Info.Result != BattleLogic.BattleInfo.BattleResult.Heal)
        {
            if(Info.IsCriticalHit == true)
            {
                Damage.color = new Color(1f, 0.1f, 0.13f);
            }
            else
            {
                Damage.color = new Color(0.84f, 0.84f, 0.72f);
            }
        }
        else
        {
           Damage.color = new Color(1f, 1f, 0.3f);
        }

        Critical.SetActive(Info.IsCriticalHit);
        Combo.SetActive(Info.IsCombo);
        
        transform.localScale = new Vector3(0.57f, 0.57f, 0.37f);

        SP.text = string.Empty;

        // Flee, block and sudden death replace the number. Only other results list the element,
        // terrain and class advantages, one per line.
        if(Info.Result == BattleLogic.BattleInfo.BattleResult.Flee)
        {
            DamageObject.SetActive(false);
            Flee.SetActive(true);
        }
        else if(Info.Result == BattleLogic.BattleInfo.BattleResult.Block)
        {
            DamageObject.SetActive(false);
            Block.SetActive(true);
        }
        else if(Info.isSuddenDeath())
        {
            DamageObject.SetActive(false);
            SP.text = Caption.Get("SuddenDeath");
        }
        else
        {
            if(Info.ElementResult == BattleLogic.BattleInfo.ElementBalance.Overcome)
            {
                SP.text += Caption.Get("ElementMajor") + "\n";
            }
            if(Info.ElementResult == BattleLogic.BattleInfo.ElementBalance.Vulner)
            {
                SP.text += Caption.Get("ElementMinor") + "\n";
            }
            if(Info.TerrainResult == BattleLogic.BattleInfo.TerrainBalance.Overcome)
            {
                SP.text += Caption.Get("TerrainInhibit") + "\n";
            }
            if(Info.ClassesResult == BattleLogic.BattleInfo.ClassesBalance.Overcome)
            {
                SP.text += Caption.Get("ClassInhibit") + "\n";
            }
        }
    }

    void Update()
    {
        if (this.Owner == null)
        {
            return;
        }

        // The owner's position goes to screen space on the battle camera and back into world space
        // on the UI camera, with z zeroed for the conversion.
        Vector3 pos = Camera.WorldToScreenPoint( this.Owner.transform.position );
        pos.z = 0f;
        Vector3 convertedPos = UICamera.currentCamera.ScreenToWorldPoint(pos);

		// No drift for the first 0.3 s, then a rise of up to 0.2 by 1.5 s. At a lifetime of 0.9,
		// temp is (0.9-0.3)/1.2 = 0.5, so the label sits 0.295+0.1 above the owner.
		float temp = (lifetime > driftTime) ? (lifetime-driftTime)/(deathTime-driftTime) : 0f;
        transform.position = new Vector3(convertedPos.x, convertedPos.y+0.295f+Mathf.Lerp(0f,0.2f,temp), pos.z);

		this.lifetime += Time.deltaTime;
		
		// After 0.6 s alpha drops by 2 per second, so it is near zero about half a second later,
		// well before the despawn at 1.5 s.
		if (lifetime > this.fadeTime)
		{
			 panel.alpha -= Time.deltaTime * 2.0f;
		}
		
		if (lifetime > this.deathTime)
		{
			TrashMan.despawn(gameObject);
		}
    }
}

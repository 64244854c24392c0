/*
 * Keeps a static list of battle thumbnails, one per unit, laid out in a UIGrid under the static
 * parent, which must be assigned before Create is called. Create instantiates the prefab, hooks it
 * to the enclosing scroll view, fills it through Setup and registers it with Add. The other static
 * methods find a thumbnail by its owner unit to toggle its glow, grey mask or visibility. Clicking
 * a thumbnail selects its unit through StageInputHandler, but only on turn 0 with no auto play and
 * no unit acting.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleThumbnail : MonoBehaviour
{
	#region Fields
	int unitID = 0;
	/// <summary>
	/// Uniform local scale applied to each thumbnail when it is added.
	/// </summary>
	public static float scale = 1f;
	private Unit owner = null;

	public MyUnitSprite thumbImg = null;
	public UILabel nameLabel = null;
	public UISprite glow = null;
	public UISprite friendIcon = null;
	public UISprite activeMask = null;

    /// <summary>
    /// Shared handles, filled lazily by Create or Setup; OnClicked relies on Setup having set sc.
    /// </summary>
    private static SceneController sc = null;
    private static StageInputHandler sih = null;
	#endregion

	#region Static
	static List<BattleThumbnail> instances = null;
	static GameObject prefab = null;
	public static Transform parent = null;
	static UIScrollView scrollView = null;

	public static GameObject GetPrefab()
	{
		if(prefab == null)
		{
			// Loaded once and cached for later calls.
			prefab = Resources.Load("UI/Prefab/NewUI/UnitBattleThumb") as GameObject;
		}
		return prefab;
	}

	/// <summary>
	/// Create a thumbnail.
	/// </summary>
	/// <param name="u">Owned unit</param>
	/// <param name="capOrFriend">If the owned unit belongs to 0: enemy, 1: friend, 2: captain.</param>
	public static void Create(Unit u, int capOrFriend = 0)
	{
		if(parent == null)
		{
			Debug.LogError("Setup parent for BattleThumbnail");
			return;
		}

        if (sih == null) { sih = StageInputHandler.GetInstance(); }

		// Check if using NGUI's drag scroll view
		if(scrollView == null)
		{
			// The scroll view is the parent's parent; its callbacks are wired only once, setting
			// scrollHandling while a drag is under way and clearing it when the drag ends or the
			// motion stops.
			scrollView = parent.transform.parent.GetComponent<UIScrollView>();
            scrollView.onDragStarted = () =>
                {
                    StageInputHandler.GetInstance().scrollHandling = true;
                };
			scrollView.onDragFinished = () => 
			{
                StageInputHandler.GetInstance().scrollHandling = false;
            };
			scrollView.onStoppedMoving = () =>
				{
	                StageInputHandler.GetInstance().scrollHandling = false;
				};
		}


		GameObject go = NGUITools.AddChild(parent.gameObject, GetPrefab()) as GameObject;
        var bt = go.GetComponent<BattleThumbnail>();

		// Scroll the thumbnail view with all mouse buttons. (Not only the left mouse button) 
		var sv = parent.transform.parent.GetComponent<UIScrollView>();
		// Points the thumbnail's drag component at the same scroll view, so dragging on a
		// thumbnail scrolls the whole list.
		var dragSV = bt.GetComponent<UIDragScrollView>();
		dragSV.scrollView = sv;

        bt.Setup(u, capOrFriend);
        Add(bt);
	}

	public static void Clear()
	{
		// Destroys each registered thumbnail still alive and empties the list, creating the list
		// first when none exists yet.
		if(instances == null) { instances = new List<BattleThumbnail>(); }

		instances.ForEach(bt =>{ if(bt != null) { Object.Destroy(bt.gameObject); } });
		instances.Clear();
	}

	static void Add(BattleThumbnail bt)
	{
        if(instances == null)
		{
			instances = new List<BattleThumbnail>();
		}

        if (bt == null) { return; }

        // Resets the local transform left by AddChild before scaling, then repositions the grid so
        // the new entry takes its slot.
        MiscUtilities.ResetLocalTransformation(bt.transform);
        bt.transform.localScale = Vector3.one * scale;
        
		instances.Add(bt);

		UIGrid grid = parent.GetComponent<UIGrid>();
		grid.Reposition();
	}

    public static void SetActive(Unit u, bool actv = true)
    {
        BattleThumbnail target = GetThumbnail(u);
        if(target == null) { return; }

        // A true flag greys the entry with the mask and also turns its glow off; false only
        // removes the mask.
        target.SwitchActiveMask(actv);
        if(actv) { target.SwitchGlow(false); }
    }

    public static void SetGlow(Unit u, bool glow = true)
    {
        BattleThumbnail target = GetThumbnail(u);
        if (target == null) { return; }

        target.SwitchGlow(glow);
    }

	public static void SetAllGlow(bool glow)
	{
		if(instances == null) { return; }
        instances.ForEach(bt =>
            {
				if(bt != null) { bt.SwitchGlow(glow); }
            });
	}

    public static BattleThumbnail GetThumbnail(Unit u)
    {
        if (instances == null) { return null; }

        // Returns the first live entry whose owner is u, or null.
        var target = instances.Find(bt => 
            {
               return bt != null && bt.owner == u; 
            });

        return target;
    }

	public static void SetAllActive(bool actived)
	{
        if (instances == null) { return; }
        instances.ForEach(bt =>
            {
                if(bt != null)
				    { bt.SwitchActiveMask(actived); }
            });
	}

	public static void Disable(Unit u)
	{
        BattleThumbnail target = GetThumbnail(u);
        if (target == null) { return; }

        // Hidden thumbnails stay in the list, so Enable can show them again; the grid is
        // repositioned after each change.
        target.gameObject.SetActive(false);

        var grid = parent.GetComponent<UIGrid>();
        grid.Reposition();
	}

	public static void Enable(Unit u)
	{
        BattleThumbnail target = GetThumbnail(u);
        if (target == null) { return; }

		target.gameObject.SetActive(true);

		var grid = parent.GetComponent<UIGrid>();
		grid.Reposition();
	}

	#endregion
	public void Setup(Unit u, int capOrFriend = 0)
	{
        if (sc == null) { sc = SceneController.GetInstance(); }
        if (sih == null) { sih = StageInputHandler.GetInstance(); }

        if (u == null) { return; }

        owner = u;
		unitID = u.UnitID;

		if(thumbImg == null || nameLabel == null || glow == null || friendIcon == null || activeMask == null)
		{
			Debug.LogError("Bad setting: " + gameObject.name);
			return;
		}

        // The main unit shows an avatar: the ally avatar cache when capOrFriend is 2, otherwise
        // the player's own AvatarData. Other units show their unit sprite and caption.
        if (UnitDataObject.IsMyMainUnit(unitID))
        {
            if (capOrFriend == 2)
            {
                var ao = ClientData.instance.allyAvatarCache;
                thumbImg.Setup(ao);
                nameLabel.text = ao.name;
            }
            else
            {
                AvatarObject ao = capOrFriend == 2 ? null : ClientData.instance.AvatarData;
                thumbImg.Setup(ao);
                nameLabel.text = ao.name;

            }
        }
        else
        {
            thumbImg.Setup(unitID, false);
            nameLabel.text = Caption.Get("unit_" + unitID.ToString());
        }
        // The sprite is icon_friend for 2 and icon_leader for 1; for 0 the icon is hidden.
        friendIcon.spriteName = capOrFriend == 2 ? "icon_friend" : "icon_leader";
        friendIcon.gameObject.SetActive(capOrFriend != 0);

        // Since the mask was just hidden, the name colour ends up white here.
        activeMask.gameObject.SetActive(false);
        if (activeMask.gameObject.activeSelf)
            nameLabel.color = new Color(0.33725f, 0.33725f, 0.33725f);
        else
            nameLabel.color = Color.white;
	}

	public void SwitchGlow(bool toGlow)
	{
        glow.gameObject.SetActive(toGlow);
	}

    public void SwitchActiveMask(bool masked)
    {
        activeMask.gameObject.SetActive(masked);
        // The same grey Setup uses when the mask is active.
        nameLabel.color = masked ? new Color(0.33725f, 0.33725f, 0.33725f) : Color.white;
    }

	void Update()
	{
	}

    public void OnClicked()
    {
        // Ignored when the unit has already acted, an enemy unit is acting, it is not turn 0, auto
        // play is on, input is disabled or button clicks are blocked.
        if (owner == null || owner.IsActived || EnemyAI.unitIsActing) { return; }
        if (sc.gameState.CurrentTurn != 0 ||
            sc.autoPlay || sc.IsInAutoPlay || 
            sih.GetCurrentState() == StageInputHandler.StageInputStates.DisabledState || 
            sih.BlockButtonClick())
        { return; }
        
        if (glow == null || glow.gameObject == null) { return;  }
        // Glow state is read before the reset below: a glowing thumbnail only cancels and returns
        // input to the initial state, while an unlit one also selects its unit.
        var switchOn = glow.gameObject.activeSelf;

        sc.panelInfo.actionList.Cancel();
        sih.ExButtonClickFlag();
        sih.ChangeState<InitialState>();
        if(!switchOn)
            sih.SelectUnitBypass(owner);
    }
}

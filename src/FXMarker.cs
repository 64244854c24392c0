using UnityEngine;

// The ring under a unit, coloured by its team (Unit.Faction).
public class FXMarker : MonoBehaviour {

	public Color[] TeamColors = { new Color(0.2f, 0.5f, 1f), new Color(0.3f, 1f, 0.3f), new Color(1f, 0.2f, 0.2f), Color.white };

	int team;

	public int Team
	{
		get { return team; }
		set
		{
			team = value;
			renderer.material.color = TeamColors[value];
		}
	}
}

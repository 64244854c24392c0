using UnityEngine;

// Team panel of the unit status view; unitID is the unit shown there.
public class UISelectTeam : UIView {

	public int unitID;
}

/*
 * One log row, with name and text labels filled by the log panel on each clone.
 */
using UnityEngine;

public class UILogObject : MonoBehaviour {

	public UILabel NameLabel;
	public UILabel Label;

}

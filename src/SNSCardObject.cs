/*
 * Base class for social panel cards, carrying an avatar object.
 */
using UnityEngine;

public class SNSCardObject : MonoBehaviour
{
	public AvatarObject ao;
}

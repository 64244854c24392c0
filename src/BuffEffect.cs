/*
 * Wraps a buff effect object: gives it a SongController if it lacks one, starts it, parents it to
 * the owner and places it at a direct child named BuffFXAnchor, else the last Bone child, else the
 * owner.
 */
using UnityEngine;

public class BuffEffect
{
	public SongController BuffFX = null;

	public BuffEffect(GameObject buffPrefab, Transform Owner)
	{
		BuffFX = buffPrefab.GetComponent<SongController>();

		if (BuffFX == null)
			BuffFX = buffPrefab.AddComponent<SongController>();

		BuffFX.CreateBuff();

		buffPrefab.transform.parent = Owner;
		Vector3 spawnPos = Owner.position;

		foreach (Transform child in Owner)
		{
			if (child.name == "BuffFXAnchor")
			{
				spawnPos = child.position;
				break;
			}
			else if (child.name.StartsWith("Bone"))
			{
				spawnPos = child.position;
			}
		}

		buffPrefab.transform.position = spawnPos;
	}

	public void RemoveBuffFX()
	{
		BuffFX.CloseBuff ();
	}
}

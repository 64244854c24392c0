/*
 * Plain data holder pairing a UID string with an integer code.
 */
using UnityEngine;

public class TransferAcc {

	public string UID;
	public int code;
}

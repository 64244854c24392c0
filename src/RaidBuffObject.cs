/*
 * Plain fields for one raid buff: identity, price, effect time, value and an active flag.
 */
using UnityEngine;

public class RaidBuffObject {
    public int id;
    public string name;
    public int price;
    public int effectTime;
    public int value;
    public bool Active;
}

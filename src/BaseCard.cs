/*
 * Base card component whose Setup only logs a warning unless a subclass overrides it.
 */
using UnityEngine;

public class BaseCard : MonoBehaviour {
    public delegate bool CardPredicate(int cardDataID);

    public virtual void Setup(ObjectType type, int id)
    {
        Debug.LogWarning("Override this function");
    }
}

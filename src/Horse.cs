using UnityEngine;

// A mount under a unit; in the preview it carries the FakeUnit riding it.
public class Horse : MonoBehaviour {

	public FakeUnit previewRider;
}

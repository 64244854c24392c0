// Stand-in for NGUI's layout and scrolling (UIGrid, UIScrollView, SpringPanel, UIDragScrollView, UIDragObject).
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Sorting { None, Alphabetic }

	public Sorting sorting = Sorting.None;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	// Local change: cull cards outside the panel; nothing is drawn here, so CullContent hides nothing.
	public bool cullUnseen = false;
	bool mReposition;

	public bool repositionNow { set { if (value) mReposition = true; } }

	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i) list.Add(transform.GetChild(i));
		if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		return list;
	}

	public Transform GetChild(int index)
	{
		List<Transform> list = GetChildList();
		return index < list.Count ? list[index] : null;
	}

	public void AddChild(Transform t) { AddChild(t, true); }

	public void AddChild(Transform t, bool sort)
	{
		t.parent = transform;
		if (sort) mReposition = true;
	}

	public void Reposition()
	{
		mReposition = false;
		List<Transform> list = GetChildList();
		int x = 0, y = 0;
		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			if (!t.gameObject.activeSelf) continue;
			float z = t.localPosition.z;
			t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, z);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
	}

	public void CullContent()
	{
	}

	void Update()
	{
		if (mReposition) Reposition();
	}
}

public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	public OnDragNotification onStoppedMoving;
	public UIProgressBar verticalScrollBar;
	Vector3 mStartPos;
	Vector2 mStartOffset;

	void Awake()
	{
		mStartPos = transform.localPosition;
		UIPanel p = GetComponent<UIPanel>();
		if (p != null) mStartOffset = p.clipOffset;
	}

	// Back to where the view started: the panel's position and clip offset as they were at Awake.
	public void ResetPosition()
	{
		transform.localPosition = mStartPos;
		UIPanel p = GetComponent<UIPanel>();
		if (p != null) p.clipOffset = mStartOffset;
		if (verticalScrollBar != null) verticalScrollBar.value = 0f;
	}
}

// Moves its panel towards target, shifting the clip offset the other way, then turns itself off.
public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	void Update()
	{
		Vector3 before = transform.localPosition;
		float f = Mathf.Clamp01(strength * Time.deltaTime);
		Vector3 after = new Vector3(before.x + (target.x - before.x) * f, before.y + (target.y - before.y) * f, before.z + (target.z - before.z) * f);
		if (Mathf.Abs(target.x - after.x) + Mathf.Abs(target.y - after.y) + Mathf.Abs(target.z - after.z) < 0.01f)
		{
			after = target;
			enabled = false;
		}
		transform.localPosition = after;
		UIPanel p = GetComponent<UIPanel>();
		if (p != null) p.clipOffset = new Vector2(p.clipOffset.x - (after.x - before.x), p.clipOffset.y - (after.y - before.y));
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

public class UIDragObject : MonoBehaviour
{
	// Nothing drags objects here, so there is no movement to stop.
	public void CancelMovement()
	{
	}
}

// Stand-in for Prime31 TouchKit: recognizers keep their handlers; without a touch screen nothing fires them.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class TKAbstractGestureRecognizer
{
}

public class TKPanRecognizer : TKAbstractGestureRecognizer
{
	public Vector2 deltaTranslation;
	public event Action<TKPanRecognizer> gestureRecognizedEvent;
	public event Action<TKPanRecognizer> gestureCompleteEvent;
}

public class TKRotationRecognizer : TKAbstractGestureRecognizer
{
	public float deltaRotation;
	public event Action<TKRotationRecognizer> gestureRecognizedEvent;
	public event Action<TKRotationRecognizer> gestureCompleteEvent;
}

public class TouchKit : MonoBehaviour
{
	/// <summary>
	/// Only grows: nothing here removes a recognizer, unlike TouchKit, which can remove them.
	/// </summary>
	static List<TKAbstractGestureRecognizer> recognizers = new List<TKAbstractGestureRecognizer>();

	public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer) { recognizers.Add(recognizer); }
}

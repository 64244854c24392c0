/*
 * Gesture-recognizer states and swipe-direction flags; the combined directions are bit unions,
 * e.g. Vertical 20 = Up 4 | Down 16, and All 23 = 1|2|4|16.
 */
using System;

public enum TKGestureRecognizerState
{
	Possible = 0,
	Began = 1,
	FailedOrEnded = 2,
	RecognizedAndStillRecognizing = 3,
	Recognized = 4,
}

[Flags]
public enum TKSwipeDirection
{
	Left = 1,
	Right = 2,
	Up = 4,
	Down = 16,
	Horizontal = 3,
	Vertical = 20,
	All = 23,
}

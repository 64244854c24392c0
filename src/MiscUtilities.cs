/*
 * Small static helpers used across the game, some of them extension methods on Transform and List.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class MiscUtilities {

	public static void ResetLocalTransformation (this Transform t) {
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}

	public static IEnumerator DelayedLambda0Arg (float delay, Action action) {
		yield return new WaitForSeconds (delay);
		action ();
	}

	// Wraps value into [min, max): WrapInt(5, 5) is 0, WrapInt(-1, 5) is 4.
	public static int WrapInt (int value, int max, int min = 0) {
		int range = max - min;
		// Adding range before the second modulo makes C#'s negative remainders positive. For
		// WrapInt(-1, 5), -1 % 5 is -1, adding 5 gives 4, and 4 % 5 is 4. A range of zero would
		// divide by zero.
		return ((value - min) % range + range) % range + min;
	}

	public static void RandomShuffle<T> (this List<T> list) {
		for (int i = list.Count - 1; i > 0; i--) {
			// The integer Range excludes its upper bound, so j runs over 0..i. An element may stay
			// in place, and every ordering is equally likely.
			int j = UnityEngine.Random.Range (0, i + 1);
			T tmp = list [i];
			list [i] = list [j];
			list [j] = tmp;
		}
	}

	// The value of larger magnitude, sign kept.
	public static int AbsMax (int a, int b) {
		return Mathf.Abs (a) >= Mathf.Abs (b) ? a : b;
	}

	public static bool IsInvalidFloat (float f) {
		return float.IsNaN (f) || float.IsInfinity (f);
	}

	public static void Log (string msg, string color = null) {
		Debug.Log (color == null ? msg : "<color=" + color + ">" + msg + "</color>");
	}
}

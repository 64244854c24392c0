/*
 * Runs a list of event delegates when the chosen NGUI input event reaches this object. While they
 * run, current points at this component so the delegates can tell which button fired.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This script, when attached to a widget, will execute its event delegates when the chosen trigger occurs.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Message Extended")]
public class UIButtonMessageExtended : MonoBehaviour {
	public static UIButtonMessageExtended current;

	public enum Trigger {
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
		OnDoubleClick,
	}

	public Trigger trigger  = Trigger.OnPress;

	[HideInInspector]
	public List<EventDelegate> eventDelegates = new List<EventDelegate>();

	bool mStarted = false;

	void Start() { mStarted = true; }

	/// <summary>
	/// After the first Start, re-enabling replays the current highlight state, so an object enabled
	/// under the pointer fires its hover trigger.
	/// </summary>
	void OnEnable() { if (mStarted) OnHover(UICamera.IsHighlighted(gameObject)); }

	void OnHover(bool isOver) {
		if (enabled && ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut))) {
			current = this;
			EventDelegate.Execute(eventDelegates);
			current = null;
		}
	}

	void OnPress(bool isPressed) {
		if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))) {
			current = this;
			EventDelegate.Execute(eventDelegates);
			current = null;
		}
	}

	void OnSelect(bool isSelected) {
		// Losing selection always counts as hover-out, while gaining it counts as hover-over only
		// under the controller scheme.
		if (enabled && (!isSelected || UICamera.currentScheme == UICamera.ControlScheme.Controller))
			OnHover(isSelected);
	}

	void OnClick() {
		if (enabled && trigger == Trigger.OnClick) {
			current = this;
			EventDelegate.Execute(eventDelegates);
			current = null;
		}
	}

	void OnDoubleClick() {
		if (enabled && trigger == Trigger.OnDoubleClick) {
			current = this;
			EventDelegate.Execute(eventDelegates);
			current = null;
		}
	}
}

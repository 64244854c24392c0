using UnityEngine;

/// <summary>
/// Enums used by the Animation/Tween system.
/// </summary>

namespace AnimationOrTween
{
	/// <summary>
	/// Whether the animation will play forward, and then reverse, or will just play in reverse.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// Reverse and Forward use -1 and 1, the same values as the matching DisableCondition
		/// members.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// In what circumstances should the tweener automatically disable?
	/// </summary>

	public enum DisableCondition
	{
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}

	/// <summary>
	/// In what circumstances should the tweener enable its game object?
	/// </summary>

	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1,
		IgnoreDisabledState = 2,
	}

	/// <summary>
	/// Which method will be used to trigger the delegates.
	/// </summary>

	public enum Trigger
	{
		/// <summary>
		/// Values are implicit (0..13), so inserting a member shifts every later value.
		/// </summary>
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse,
	}
}

// The start and title scenes: "Init" (InitMode) and "Op"/"Title" (TitleMode).
using System;
using UnityEngine;

public static class TitleScenes
{
	// prefab paths whose component is not named by their last segment
	public static void Register()
	{
	}

	public static void Init() { Scenes.Build(typeof(InitMode), typeof(ButtonSFX)); }

	public static void Title() { Scenes.Build(typeof(TitleMode), typeof(ButtonSFX)); }
}

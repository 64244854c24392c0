public class StageTransitionController {

	// Matches the 0.35 s fade of Transition.FadeOut, so a scene loads once the screen is black.
	public static float fadeDelay = 0.35f;
}

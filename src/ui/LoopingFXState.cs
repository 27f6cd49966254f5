/*
 * Lists the phases of a looping effect: fade in, loop, fade out and ended.
 */
namespace aldetor.ui
{
	public enum LoopingFXState
	{
		FadeIn,
		Loop,
		FadeOut,
		Ended
	}
}

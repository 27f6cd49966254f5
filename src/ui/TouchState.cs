/*
 * Lists touch states, with None as the zero default, then up, down and pressed.
 */
namespace aldetor.ui
{
	public enum TouchState
	{
		None,
		Up,
		Down,
		Pressed
	}
}

/*
 * Scroll directions; None is the default zero value.
 */
namespace AudioNote.Model
{
	public enum ScrollDirection
	{
		None,
		Left,
		Right,
		Up,
		Down,
	}
}

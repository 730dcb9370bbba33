/*
 * Alignment choices for token output; align hints map only Center, Left and Right.
 */
namespace LANRORIA.Logger.Logging.Common.Pattern
{
	#region Alignment
	internal enum Alignment
	{
		Center,
		Left,
		Right,
		Default
	}
	#endregion
}
